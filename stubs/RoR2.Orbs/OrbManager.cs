// Stand-in for RoR2 (absent here): OrbManager, which ages every travelling orb each physics frame and makes it arrive when its duration is up.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.Orbs
{
    public partial class OrbManager : MonoBehaviour
    {
        private static OrbManager instanceValue;
        public static OrbManager instance
        {
            get
            {
                if (!instanceValue) instanceValue = new GameObject("OrbManager").AddComponent<OrbManager>();
                return instanceValue;
            }
        }

        private readonly List<Orb> travelling = new List<Orb>();

        public void AddOrb(Orb orb)
        {
            orb.Begin();
            orb.age = 0f;
            travelling.Add(orb);
        }

        private void FixedUpdate()
        {
            foreach (Orb orb in new List<Orb>(travelling))
            {
                orb.age += Time.fixedDeltaTime;
                orb.Update();
                if (orb.age < orb.duration) continue;
                travelling.Remove(orb);
                orb.OnArrival();
            }
        }
    }
}
