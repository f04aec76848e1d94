// Stand-in for RoR2 (absent here): SurvivorDef, a playable character's entry (body, display, colour, tokens, sort position).
using UnityEngine;

namespace RoR2
{
    public partial class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public UnlockableDef unlockableDef;
        public Color primaryColor;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public string mainEndingEscapeFailureFlavorToken;
        public float desiredSortPosition;
        public bool hidden;
        public SurvivorIndex survivorIndex = SurvivorIndex.None;
        private string cachedNameValue;
        public string cachedName { get => cachedNameValue ?? name; set { cachedNameValue = value; name = value; } }
    }
}
