using PhainonMod.SkillStates.Base;
using UnityEngine;

namespace PhainonMod.Components
{
    /// <summary>
    /// A delayed weapon restore (PhainonSkillState.RestoreWeaponAfter): a timer on the body that,
    /// when it fires, shows the weapon again through SwordSheath.Show, unless a skill that started
    /// during the pause wants it hidden: then that skill gets it and restores it itself.
    /// </summary>
    public class WeaponRevealDelay : MonoBehaviour
    {
        private GameObject weapon;
        private float revealAt;

        internal static void Schedule(GameObject body, GameObject weapon, float delay)
        {
            if (!body || !weapon)
            {
                return;
            }
            WeaponRevealDelay timer = body.AddComponent<WeaponRevealDelay>();
            timer.weapon = weapon;
            timer.revealAt = Time.time + Mathf.Max(0f, delay);
        }

        private void Update()
        {
            if (Time.time < revealAt)
            {
                return;
            }
            // A state holding the weapon hidden keeps it; one that wants it hidden but found it
            // already gone takes it over. Otherwise it shows.
            if (weapon && !PhainonSkillState.WeaponHeldHidden(gameObject, weapon)
                && !PhainonSkillState.HandOverWeapon(gameObject, weapon, null))
            {
                SwordSheath.Show(gameObject, weapon);
            }
            Destroy(this);
        }
    }
}
