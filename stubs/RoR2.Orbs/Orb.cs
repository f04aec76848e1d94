// Stand-in for RoR2 (absent here): Orb, something that travels from an origin to a target hurt box over a duration and then arrives.
using UnityEngine;

namespace RoR2.Orbs
{
    public abstract partial class Orb
    {
        public Vector3 origin;
        public HurtBox target;
        public float duration;
        public float age;

        public virtual void Begin() { }
        public virtual void OnArrival() { }
        public virtual void Update() { }
    }
}
