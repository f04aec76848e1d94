using PhainonMod.Content;
using PhainonMod.Modules;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Components
{
    // Khaslana's body behaviour: the heal on skill use, and the exit when a hit leaves the body dead.
    public class KhaslanaBodyBehaviour : MonoBehaviour, IOnTakeDamageServerReceiver
    {
        CharacterBody body;
        HealthComponent healthComponent;

        // Fraction of maximum health healed per skill use, from the config.
        public static float HealOnSkillFraction => Mathf.Clamp01(Config.khaslanaHealPerCast.Value);

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            healthComponent = GetComponent<HealthComponent>();
        }

        // Server-only: heals Khaslana by HealOnSkillFraction of her maximum health; returns the amount healed.
        internal static float HealOnHit(CharacterBody body)
        {
            var health = body ?
                body.healthComponent : null;
            if (!NetworkServer.active || !health || !PhainonContent.IsKhaslana(body))
                return 0f;
            // For example, a fraction of 0.05 on a maximum of 1000 heals 50.
            return health.HealFraction(HealOnSkillFraction, default);
        }

        // A lethal hit on Khaslana begins the master's exit, once.
        public void OnTakeDamageServer(DamageReport damageReport)
        {
            // This runs after the damage is applied, so a body that is not alive means this hit
            // was lethal.
            if (!healthComponent || healthComponent.alive || !PhainonContent.IsKhaslana(body)) return;
            var master = body.master;
            // The IsExiting check means several lethal hits begin the exit only once.
            if (!master || PhainonMod.Core.PhainonMasterState.IsExiting(master)) return;
            PhainonMod.Core.PhainonMasterState.BeginExit(master, "lethal");
        }
    }
}
