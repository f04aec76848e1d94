// Stand-in for RoR2 (absent here): IContentPackProvider, the interface a mod implements to hand its content to the game.
using System.Collections;

namespace RoR2.ContentManagement
{
    public partial interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }
}
