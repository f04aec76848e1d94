using PhainonMod.Visuals;
using UnityEngine;

namespace PhainonMod.Components
{
    /// Hands the core's particle renderers to the bloodthorn effects each time the core is enabled.
    internal sealed class BloodthornCoreParts : MonoBehaviour
    {
        ParticleSystemRenderer[] renderers;

        void OnEnable()
        {
            // Collected once, including inactive children, and reused on every later enable.
            if (renderers == null)
            {
                renderers = GetComponentsInChildren<ParticleSystemRenderer>(true);
            }
            BloodthornFx.ApplyCoreParts(renderers, transform);
        }
    }
}
