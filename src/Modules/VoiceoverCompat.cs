using System;
using System.Runtime.CompilerServices;
using RoR2;
using UnityEngine;

namespace PhainonMod.Modules
{
    /// <summary>
    /// Optional integration with BaseVoiceoverLib: registration runs at RoR2Application.onLoad,
    /// and a failure there only costs the voice lines.
    /// </summary>
    internal static partial class VoiceoverCompat
    {
        internal const string PluginGuid = "com.Moffein.BaseVoiceoverLib";

        /// <summary>
        /// Not inlined, so the library's types are only resolved when registration runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Init()
        {
            RoR2.RoR2Application.onLoad += SafeRegister;
        }

        /// <summary>
        /// Any exception from Register is caught, so a missing or changed library costs only the
        /// voice lines and the onLoad callback carries on.
        /// </summary>
        private static void SafeRegister()
        {
            try
            {
                Register();
            }
            catch (Exception e)
            {
                Log.Error("Voice: registering with BaseVoiceoverLib failed (no voice lines): " + e);
            }
        }

        private static void OnLobbySelect(GameObject mannequin)
        {
            // A mannequin already destroyed fails Unity's bool check and is skipped.
            if (PhainonVoice.Enabled && mannequin)
            {
                Util.PlaySound("Play_PhainonVO_Lobby", mannequin);
                Log.Info("Voice: Play_PhainonVO_Lobby posted (lobby)");
            }
        }
    }
}
