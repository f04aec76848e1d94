// Stand-in for RoR2 (absent here): SpriteAsNumberManager, a health bar's number drawn with sprites (holds its values).
using UnityEngine;

namespace RoR2.UI
{
    public partial class SpriteAsNumberManager : MonoBehaviour
    {
        public int currentValue;
        public int maxValue;

        public void SetHitPointValues(int current, int max)
        {
            currentValue = current;
            maxValue = max;
        }
    }
}
