// Stand-in for RoR2 (absent here): HurtBoxReference, a hurt box named by its entity object and index in its group (for net messages).
using UnityEngine;

namespace RoR2
{
    public partial struct HurtBoxReference
    {
        public GameObject rootObject;
        public byte hurtBoxIndexPlusOne;

        public static HurtBoxReference FromHurtBox(HurtBox hurtBox)
        {
            if (!hurtBox) return default;
            return new HurtBoxReference { rootObject = HurtBox.FindEntityObject(hurtBox), hurtBoxIndexPlusOne = (byte)(hurtBox.indexInGroup + 1) };
        }

        public static HurtBoxReference FromRootObject(GameObject rootObject) => new HurtBoxReference { rootObject = rootObject };

        public HurtBox ResolveHurtBox()
        {
            if (!rootObject) return null;
            var body = rootObject.GetComponent<CharacterBody>();
            var group = body ? body.hurtBoxGroup : null;
            if (!group) return null;
            int index = hurtBoxIndexPlusOne - 1;
            return index >= 0 && index < group.hurtBoxes.Length ? group.hurtBoxes[index] : group.mainHurtBox;
        }
    }
}
