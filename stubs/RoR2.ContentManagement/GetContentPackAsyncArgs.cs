// Stand-in for RoR2 (absent here): GetContentPackAsyncArgs, the output pack and progress of a provider's generate step.
namespace RoR2.ContentManagement
{
    public partial class GetContentPackAsyncArgs
    {
        public ContentPack output = new ContentPack();
        public float progress;
        public void ReportProgress(float fraction) => progress = fraction;
    }
}
