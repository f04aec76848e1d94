using System.Runtime.CompilerServices;
using BaseVoiceoverLib;
using PhainonMod.Components;
using PhainonMod.Content;
using PhainonMod.Survivors;
using RoR2;

namespace PhainonMod.Modules
{
    // The half that touches BaseVoiceoverLib: only reached from SafeRegister, when the library is
    // installed.
    internal static partial class VoiceoverCompat
    {
        /// <summary>
        /// Gives PhainonBody its voice component for the skin the game shows (Phainon's own, or the
        /// Merc skin the clone keeps without the bundle model) and the lobby line. Not inlined, so
        /// a missing library throws inside SafeRegister's try.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Register()
        {
            SkinDef skin = PhainonModel.defaultSkin ? PhainonModel.defaultSkin : FirstSkin();
            var info = new VoiceoverInfo(typeof(PhainonVoiceoverComponent), skin, PhainonSurvivor.BodyName);
            info.selectActions += OnLobbySelect;
            info.Register();
            Log.Info($"Voice: {nameof(PhainonVoiceoverComponent)} registered for {PhainonSurvivor.BodyName} "
                     + $"(skin {(skin ? skin.name : "none")}), lobby line on select.");
        }

        // The first skin of the body's model, when the bundle model (and its skin) is not in use.
        private static SkinDef FirstSkin()
        {
            ModelLocator locator = PhainonContent.bodyPrefab ? PhainonContent.bodyPrefab.GetComponent<ModelLocator>() : null;
            ModelSkinController skins = locator && locator.modelTransform ? locator.modelTransform.GetComponent<ModelSkinController>() : null;
            return skins && skins.skins != null && skins.skins.Length > 0 ? skins.skins[0] : null;
        }
    }
}
