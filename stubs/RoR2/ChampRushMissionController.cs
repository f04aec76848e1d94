// Stand-in for RoR2 (absent here): ChampRushMissionController, the Champ Rush mission; its Reaper extracts the souls of bodies that allow it.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class ChampRushMissionController : NetworkBehaviour
    {
        public int soulsExtracted;

        public bool ReaperExtractSoul(CharacterBody body)
        {
            if (!body || body.CheckHandlingConfig(BodyHandlingOption.DisableSoulExtraction, false)) return false;
            soulsExtracted++;
            return true;
        }
    }
}
