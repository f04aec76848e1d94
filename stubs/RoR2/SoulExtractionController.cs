// Stand-in for RoR2 (absent here): SoulExtractionController, which decides whether a body's soul can be extracted (its handling config allows it).
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class SoulExtractionController : NetworkBehaviour
    {
        public static bool CanSoulBeExtracted(CharacterBody body)
            => body && body.healthComponent && body.healthComponent.alive && !body.CheckHandlingConfig(BodyHandlingOption.DisableSoulExtraction, false);
    }
}
