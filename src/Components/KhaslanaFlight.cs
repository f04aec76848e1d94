/*
 * Turns on flight for a body while this component is enabled, and undoes it when the component is
 * disabled. OnEnable saves alwaysAim and airControl, raises the channeled flight and anti-gravity
 * granter counts, and subscribes a landing counter. OnDisable lowers those counts, restores the
 * saved values and unsubscribes. If the form has ended while the body is in the air, the server
 * then adds the ignore-fall-damage buff. That buff is removed when the component is enabled again,
 * or when the static hook installed by InitHooks sees a Phainon body land. On the authority,
 * FixedUpdate lifts a flying body off the ground when the move input points upward.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace PhainonMod.Components
{
    // Keeps Khaslana flying: a flight granter, an anti-gravity granter, facing follows the aim and full
    // air control. Returning to the normal form while airborne grants fall-damage immunity until the first landing.
    public class KhaslanaFlight : MonoBehaviour
    {
        // Unground the flying body once the upward move input passes this.
        internal const float TakeOffMoveY = 0.05f;

        private CharacterBody body;
        private CharacterMotor characterMotor;
        private HealthComponent healthComponent;
        private KhaslanaSwapController swap;
        private ICharacterGravityParameterProvider gravityProvider;
        private ICharacterFlightParameterProvider flightProvider;
        /// <summary>
        /// Set by OnEnable and cleared by OnDisable, so each granter increment is made once and
        /// undone once, even when enable or disable repeats.
        /// </summary>
        private bool applied;
        /// <summary>
        /// Values in place before the form overrode them; OnDisable writes them back.
        /// </summary>
        private bool savedAlwaysAim;
        private float savedAirControl;
        /// <summary>
        /// Keeps OnHitGroundAuthority subscribed at most once.
        /// </summary>
        private bool landingHooked;

        /// <summary>
        /// True from the moment the server adds the fall buff until ClearFallGrace runs; it also
        /// stops TryGrantFallGrace from adding the buff a second time.
        /// </summary>
        public bool fallGracePending { get; private set; }

        /// <summary>
        /// Set to zero each time the landing handler is subscribed; raised by every authority
        /// landing after that.
        /// </summary>
        public int landingsWhileFlying { get; private set; }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            characterMotor = GetComponent<CharacterMotor>();
            healthComponent = GetComponent<HealthComponent>();
            swap = GetComponent<KhaslanaSwapController>();
            gravityProvider = GetComponent<ICharacterGravityParameterProvider>();
            flightProvider = GetComponent<ICharacterFlightParameterProvider>();
        }

        private void OnEnable()
        {
            // A still-pending grace is superseded: the re-entered form controls gravity again.
            ClearFallGrace("form re-entered");

            if (applied) return;
            applied = true;

            if (gravityProvider != null)
            {
                // The parameters are read, changed and assigned back so the provider holds the new
                // count. The count is raised by one rather than set, so other granters on the body
                // keep counting.
                var gravityParameters = gravityProvider.gravityParameters;
                gravityParameters.channeledAntiGravityGranterCount++;
                gravityProvider.gravityParameters = gravityParameters;
            }

            if (body)
            {
                savedAlwaysAim = body.alwaysAim;
                body.alwaysAim = true;
            }

            if (flightProvider != null)
            {
                var flightParameters = flightProvider.flightParameters;
                flightParameters.channeledFlightGranterCount++;
                flightProvider.flightParameters = flightParameters;
            }

            if (characterMotor)
            {
                savedAirControl = characterMotor.airControl;
                characterMotor.airControl = 1f;
                // Subscribes only when airControl is actually taken over, because OnDisable
                // removes the handler only if landingHooked is set.
                if (!landingHooked)
                {
                    landingHooked = true;
                    landingsWhileFlying = 0;
                    characterMotor.onHitGroundAuthority += OnHitGroundAuthority;
                }
            }

            Log.Info($"{BodyName()}: flight on ({Describe(savedAirControl, savedAlwaysAim)})");
        }

        private void OnDisable()
        {
            // Runs before the applied check, so the handler is removed whenever it was added.
            if (landingHooked)
            {
                landingHooked = false;
                if (characterMotor)
                {
                    characterMotor.onHitGroundAuthority -= OnHitGroundAuthority;
                }
            }

            if (!applied) return;
            applied = false;

            // Values from before the restore, captured for the log line only.
            var alwaysAimBeforeRestore = body && body.alwaysAim;
            float airControlBeforeRestore;
            string fallGrace;

            if (flightProvider != null && characterMotor)
            {
                var flightParameters = flightProvider.flightParameters;
                flightParameters.channeledFlightGranterCount--;
                flightProvider.flightParameters = flightParameters;
            }

            if (body)
            {
                body.alwaysAim = savedAlwaysAim;
            }

            if (gravityProvider != null && characterMotor)
            {
                var gravityParameters = gravityProvider.gravityParameters;
                gravityParameters.channeledAntiGravityGranterCount--;
                gravityProvider.gravityParameters = gravityParameters;
            }

            // NaN marks a missing motor in the log text.
            airControlBeforeRestore = characterMotor ? characterMotor.airControl : float.NaN;
            if (characterMotor)
            {
                characterMotor.airControl = savedAirControl;
            }

            // Runs after the restores and returns the suffix for the log line; it is empty when no
            // grace applies.
            fallGrace = TryGrantFallGrace();

            if (characterMotor && body)
            {
                Log.Info($"{BodyName()}: flight off ({Describe(airControlBeforeRestore, alwaysAimBeforeRestore)}){fallGrace}");
            }
        }

        private void FixedUpdate()
        {
            // Only the peer with authority over the motor moves it.
            if (!characterMotor || !characterMotor.hasEffectiveAuthority)
            {
                return;
            }

            // Lifting off from the ground while flying: force the motor off the ground so the
            // upward input takes effect.
            if (characterMotor.isFlying && characterMotor.isGrounded && characterMotor.moveDirection.y > TakeOffMoveY)
            {
                characterMotor.Motor.ForceUnground();
            }
        }

        private void OnHitGroundAuthority(ref CharacterMotor.HitGroundInfo hitGroundInfo)
        {
            // Counts authority landings; the shown code only ever increases it.
            landingsWhileFlying++;
        }

        // When the form ends while airborne, keep the body immune to fall damage until the first landing.
        private string TryGrantFallGrace()
        {
            // Buffs are applied on the server.
            if (!NetworkServer.active || !body || !characterMotor || !swap || swap.isKhaslana)
            {
                // No suffix is logged when this is not the server, a component is missing, or swap
                // still reports isKhaslana, for example when the component is disabled while the
                // form remains active.
                return "";
            }

            if (!healthComponent || !healthComponent.alive || characterMotor.isGrounded)
            {
                // A body on the ground or a dead body has no fall left to guard.
                return ", grounded or dead: no fall grace";
            }

            var ignoreFallDamageBuff = JunkContent.Buffs.IgnoreFallDamage;
            if (!ignoreFallDamageBuff)
            {
                Log.Warning($"{BodyName()}: JunkContent.Buffs.IgnoreFallDamage is null; no fall-damage grace after the form");
                return "";
            }

            // Repeated disables while airborne add only one buff.
            if (!fallGracePending)
            {
                body.AddBuff(ignoreFallDamageBuff);
                fallGracePending = true;
            }

            return $", airborne: fall grace {ignoreFallDamageBuff.name} (isHidden {ignoreFallDamageBuff.isHidden}) until the first landing";
        }

        // Removes the fall grace on landing or when the form is re-entered.
        private void ClearFallGrace(string reason)
        {
            if (!fallGracePending) return;
            // The flag is cleared on every peer, but the buff is removed only on the server and
            // only if the body still has it.
            fallGracePending = false;
            var ignoreFallDamageBuff = JunkContent.Buffs.IgnoreFallDamage;
            if (NetworkServer.active && body && ignoreFallDamageBuff && body.HasBuff(ignoreFallDamageBuff))
            {
                body.RemoveBuff(ignoreFallDamageBuff);
            }
            Log.Info($"{BodyName()}: fall grace cleared ({reason})");
        }

        private string Describe(float airControlBefore, bool alwaysAimBefore)
        {
            // "-" stands for a missing provider or motor. For example, with one flight granter and
            // one anti-gravity granter the output reads "granters g/f 1/1".
            var granters = gravityProvider == null || !characterMotor ? "-" : gravityProvider.gravityParameters.channeledAntiGravityGranterCount.ToString();
            var flighters = flightProvider == null || !characterMotor ? "-" : flightProvider.flightParameters.channeledFlightGranterCount.ToString();
            var airControl = characterMotor ? $"{airControlBefore:0.##}->{characterMotor.airControl:0.##}" : "-";
            var alwaysAim = body ? $"{alwaysAimBefore}->{body.alwaysAim}" : "-";
            var motor = characterMotor ? $", isFlying {characterMotor.isFlying}, useGravity {characterMotor.useGravity}" : "";
            return $"granters g/f {granters}/{flighters}, airControl {airControl}, alwaysAim {alwaysAim}{motor}";
        }

        private string BodyName()
        {
            // Falls back to this GameObject's name when there is no body.
            return body ? body.name : name;
        }

        internal static void InitHooks()
        {
            // Each call adds another handler, so call this once.
            On.RoR2.GlobalEventManager.OnCharacterHitGroundServer += OnCharacterHitGroundServer;
        }

        private static void OnCharacterHitGroundServer(On.RoR2.GlobalEventManager.orig_OnCharacterHitGroundServer orig, GlobalEventManager self, CharacterBody characterBody, CharacterMotor.HitGroundInfo hitGroundInfo)
        {
            // orig runs first, so the game handles the landing while the buff is still in place;
            // the grace ends only after that.
            orig(self, characterBody, hitGroundInfo);

            // Other bodies never carry this component's grace.
            if (!Content.PhainonContent.IsPhainonBody(characterBody))
            {
                return;
            }

            var flight = characterBody.GetComponent<KhaslanaFlight>();
            if (flight && flight.fallGracePending)
            {
                // The reason records the downward speed as a positive value and the current
                // health, with 0 shown when there is no health component.
                flight.ClearFallGrace($"landed at {Mathf.Abs(hitGroundInfo.velocity.y):0.#} m/s down, HP {(characterBody.healthComponent ? characterBody.healthComponent.health : 0f):0.#}");
            }
        }
    }
}
