// Stand-in for RoR2 (absent here): EffectData, where and how an effect is spawned.
using UnityEngine;

namespace RoR2
{
    public partial class EffectData
    {
        public Vector3 origin;
        public Vector3 start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public Color32 color = new Color32(255, 255, 255, 255);
        public GameObject rootObject;
        public short modelChildIndex = -1;
        public float genericFloat;
        public uint genericUInt;
        public bool genericBool;
        public HurtBoxReference _hurtBoxReference;
        public GameObject networkedObject;
        public EffectData() { }
        public EffectData(Vector3 origin) { this.origin = origin; }

        public void SetNetworkedObjectReference(GameObject networkedObject) { this.networkedObject = networkedObject; rootObject = networkedObject; }
        public GameObject ResolveNetworkedObjectReference() => networkedObject;
        public void SetHurtBoxReference(HurtBox hurtBox) => _hurtBoxReference = HurtBoxReference.FromHurtBox(hurtBox);
        public void SetHurtBoxReference(GameObject gameObject) => _hurtBoxReference = HurtBoxReference.FromRootObject(gameObject);
        public EffectData Clone() => (EffectData)MemberwiseClone();
        public void Reset() { origin = start = Vector3.zero; rotation = Quaternion.identity; scale = 1f; rootObject = null; modelChildIndex = -1; genericFloat = 0f; genericUInt = 0; genericBool = false; }
    }
}
