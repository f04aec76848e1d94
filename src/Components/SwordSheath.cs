using PhainonMod.Modules;
using PhainonMod.SkillStates.Base;
using PhainonMod.Visuals;
using RoR2;
using UnityEngine;

namespace PhainonMod.Components
{
    /// <summary>
    /// Phainon's sword comes out when he attacks and is put away again once no state has held it
    /// for Config "Sword Sheathe Delay" seconds (0 = at once). At rest it is put away. A state that
    /// draws it (PhainonSkillState.DrawSword) calls Draw on enter and Release on exit; a state
    /// that hid the weapon for its own clip gives it back through Show, which leaves a put-away
    /// sword hidden. Only the Phainon rig's WeaponMesh is handled; a model without it (the Merc
    /// placeholder) is left alone.
    /// </summary>
    public class SwordSheath : MonoBehaviour
    {
        internal const string WeaponEntry = "WeaponMesh";
        internal const string TipEntry = "SwordTip";

        // The draw and arrival sparkle: a gold flare that swells and fades.
        internal static float GlintSize = 0.6f;
        internal static float GlintGrow = 2.5f;
        internal static float GlintLife = 0.3f;

        private CharacterBody body;
        /// <summary>States that drew the sword and have not released it.</summary>
        private int holders;
        /// <summary>Out (drawn or within the delay after the last release) or put away.</summary>
        private bool drawn;
        /// <summary>When the sword goes away; negative while none is planned.</summary>
        private float sheatheAt = -1f;

        internal bool Sheathed => !drawn;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        private void Start()
        {
            // A state may already have drawn it on its first frame; otherwise he starts with it away.
            if (!drawn)
            {
                Sheathe("spawn");
            }
        }

        private void FixedUpdate()
        {
            if (drawn && holders == 0 && sheatheAt >= 0f && Time.time >= sheatheAt)
            {
                Sheathe("delay over");
            }
        }

        private Transform Sword => CinematicFx.ModelChild(body, WeaponEntry);

        private Transform ModelTransform => body && body.modelLocator ? body.modelLocator.modelTransform : null;

        /// <summary>The sword comes out for <paramref name="who"/>; with <paramref name="flash"/> it glints if it was away.</summary>
        internal void Draw(bool flash, string who)
        {
            holders++;
            sheatheAt = -1f;
            bool wasAway = !drawn;
            drawn = true;
            Transform sword = Sword;
            // A weapon that a state holds hidden for its own clip stays hidden; that state's
            // restore shows it, now that the sword is out.
            if (!sword || sword.gameObject.activeSelf || PhainonSkillState.WeaponHeldHidden(gameObject, sword.gameObject))
            {
                return;
            }
            sword.gameObject.SetActive(true);
            string glint = flash && wasAway ? SpawnGlint(ModelTransform, sword.position, who + " draw glint") : "no glint";
            Log.Debug($"SwordSheath: drawn for {who} ({glint}).");
        }

        /// <summary>One drawing state is done; the last one starts the sheathe delay.</summary>
        internal void Release()
        {
            holders = Mathf.Max(0, holders - 1);
            if (holders > 0 || !drawn)
            {
                return;
            }
            float delay = Mathf.Max(0f, Config.swordSheatheDelay.Value);
            if (delay <= 0f)
            {
                Sheathe("released");
                return;
            }
            sheatheAt = Time.time + delay;
        }

        private void Sheathe(string why)
        {
            drawn = false;
            sheatheAt = -1f;
            Transform sword = Sword;
            // A sword a state holds hidden is already out of sight; its restore asks Show, which
            // now keeps it away.
            if (sword && sword.gameObject.activeSelf)
            {
                sword.gameObject.SetActive(false);
                Log.Debug($"SwordSheath: put away ({why}).");
            }
        }

        private bool IsSword(GameObject weapon)
        {
            Transform sword = Sword;
            return sword && sword.gameObject == weapon;
        }

        /// <summary>
        /// Gives back a weapon a state hid: shown, unless it is the sword and the sword is put away
        /// (then the next Draw shows it).
        /// </summary>
        internal static void Show(GameObject body, GameObject weapon)
        {
            if (!weapon)
            {
                return;
            }
            SwordSheath sheath = body ? body.GetComponent<SwordSheath>() : null;
            if (sheath && sheath.Sheathed && sheath.IsSword(weapon))
            {
                return;
            }
            weapon.SetActive(true);
        }

        /// <summary>
        /// A short gold glint at the model's sword tip (or at <paramref name="position"/> without
        /// one), following the tip. Returns a note for the caller's log.
        /// </summary>
        internal static string SpawnGlint(Transform model, Vector3 position, string what)
        {
            ChildLocator locator = model ? model.GetComponent<ChildLocator>() : null;
            Transform tip = locator ? locator.FindChild(TipEntry) : null;
            FlareBillboard flare = FlareBillboard.Spawn("PhainonSwordGlint", CinematicFx.GoldFlare, PhainonEffects.PhainonGold,
                tip ? tip.position : position, GlintSize, CinematicFx.FlareSpin, PhainonEffects.PhainonGold, 0f);
            if (!flare)
            {
                return "none (no flare material)";
            }
            if (tip)
            {
                flare.Follow(tip, Vector3.zero);
            }
            flare.End(GlintLife, GlintGrow);
            return $"{what} at {(tip ? TipEntry : "the given point (no " + TipEntry + " entry)")}";
        }
    }
}
