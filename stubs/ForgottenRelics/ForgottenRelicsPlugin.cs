// Stand-in for Forgotten Relics (absent here): the mod's plug-in, which hands its content (the Essence of Tar and its hidden marker) to the game's catalogs.
using BepInEx;
using RoR2.ContentManagement;

namespace FRCSharp
{
    [BepInPlugin("PlasmaCore.ForgottenRelics", "ForgottenRelics", "1.0.0")]
    public partial class ForgottenRelicsPlugin : BaseUnityPlugin
    {
        private void Awake() => ContentManager.collectContentPackProviders += add => add(new VF2ContentPackProvider());
    }
}
