// Stand-in for Forgotten Relics (absent here): EssenceOfTarController, on a master that holds the Essence of Tar; it gives the essence back at each new body.
using RoR2;
using UnityEngine;

namespace FRCSharp
{
    public partial class EssenceOfTarController : MonoBehaviour
    {
        private CharacterMaster master;

        public static void Grant(CharacterMaster master)
        {
            master.inventory.GiveItemPermanent(VF2ContentPackProvider.tarCorruptionHiddenDef.itemIndex, 1);
            if (!master.GetComponent<EssenceOfTarController>()) master.gameObject.AddComponent<EssenceOfTarController>();
            master.inventory.GiveItemPermanent(VF2ContentPackProvider.essenceOfTarDef.itemIndex, 1);
        }

        private void Awake()
        {
            master = GetComponent<CharacterMaster>();
            master.onBodyStart += OnBodyStart;
        }

        private void OnBodyStart(CharacterBody body)
        {
            if (master.inventory.GetItemCountPermanent(VF2ContentPackProvider.essenceOfTarDef.itemIndex) <= 0)
                master.inventory.GiveItemPermanent(VF2ContentPackProvider.essenceOfTarDef.itemIndex, 1);
        }

        private void OnDestroy()
        {
            if (master) master.onBodyStart -= OnBodyStart;
        }
    }
}
