// Stand-in for RoR2 (absent here): HurtBoxGroup, a model's hurt boxes with the main one; can switch them all off.
using UnityEngine;

namespace RoR2
{
    public partial class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = System.Array.Empty<HurtBox>();
        public HurtBox mainHurtBox;
        public int bullseyeCount;
        private int deactivatorCounter;

        public int hurtBoxesDeactivatorCounter
        {
            get => deactivatorCounter;
            set
            {
                bool wasOn = deactivatorCounter <= 0;
                deactivatorCounter = value;
                bool on = deactivatorCounter <= 0;
                if (on != wasOn) SetHurtboxesActive(on);
            }
        }

        public void SetHurtboxesActive(bool active)
        {
            foreach (var hurtBox in hurtBoxes) if (hurtBox) hurtBox.gameObject.SetActive(active);
        }

        public void OnDeathStart() => hurtBoxesDeactivatorCounter++;
    }
}
