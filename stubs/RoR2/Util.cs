// Stand-in for RoR2 (absent here): Util, the game's grab bag of helpers (sounds, rolls, names, maths).
using System.Text;
using UnityEngine;

namespace RoR2
{
    public static partial class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject)
            => string.IsNullOrEmpty(soundString) || !gameObject ? 0u : AkSoundEngine.PostEvent(soundString, gameObject);

        public static uint PlaySound(string soundString, GameObject gameObject, string RTPCstring, float RTPCvalue)
        {
            uint id = PlaySound(soundString, gameObject);
            if (id != 0u) AkSoundEngine.SetRTPCValue(RTPCstring, RTPCvalue, gameObject);
            return id;
        }

        public static bool CheckRoll(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null)
        {
            if (percentChance <= 0f) return false;
            int rolls = Mathf.CeilToInt(Mathf.Abs(luck));
            bool success = Random.Range(0f, 100f) < percentChance;
            for (int i = 0; i < rolls; i++)
            {
                bool again = Random.Range(0f, 100f) < percentChance;
                success = luck > 0f ? success || again : success && again;
            }
            return success;
        }

        public static bool CheckRoll(float percentChance, CharacterMaster master)
            => CheckRoll(percentChance, master ? master.luck : 0f, master);

        public static float Remap(float value, float inMin, float inMax, float outMin, float outMax)
            => outMin + (value - inMin) / (inMax - inMin) * (outMax - outMin);

        public static float OnHitProcDamage(float damageThatProccedIt, float damageStat, float damageCoefficient)
            => Mathf.Max(1f, damageThatProccedIt * damageCoefficient);

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward)
            => forward.sqrMagnitude > Mathf.Epsilon ? Quaternion.LookRotation(forward) : Quaternion.identity;

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 upwards)
            => forward.sqrMagnitude > Mathf.Epsilon && upwards.sqrMagnitude > Mathf.Epsilon ? Quaternion.LookRotation(forward, upwards) : Quaternion.identity;

        public static bool HasEffectiveAuthority(GameObject gameObject) => gameObject && (!gameObject.TryGetComponent(out UnityEngine.Networking.NetworkIdentity identity) || identity.hasAuthority);

        /// <summary>
        /// Only hasAuthority counts in this stub; RoR2 also grants it on an active server when the
        /// object has no client authority owner.
        /// </summary>
        public static bool HasEffectiveAuthority(UnityEngine.Networking.NetworkIdentity networkIdentity) => networkIdentity && networkIdentity.hasAuthority;

        public static Vector3 GetCorePosition(CharacterBody characterBody) => characterBody ? characterBody.corePosition : Vector3.zero;

        public static Vector3 GetCorePosition(GameObject gameObject)
        {
            if (!gameObject) return Vector3.zero;
            var body = gameObject.GetComponent<CharacterBody>();
            return body ? body.corePosition : gameObject.transform.position;
        }

        public static bool IsBodyInvincible(CharacterBody body)
            => body && (body.HasBuff(RoR2Content.Buffs.HiddenInvincibility) || body.HasBuff(RoR2Content.Buffs.Immune)
                || (body.healthComponent && body.healthComponent.godMode));

        public static NetworkUser LookUpBodyNetworkUser(GameObject bodyObject)
        {
            var body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            return body ? LookUpBodyNetworkUser(body) : null;
        }

        public static NetworkUser LookUpBodyNetworkUser(CharacterBody characterBody)
        {
            var master = characterBody ? characterBody.master : null;
            var pcmc = master ? master.playerCharacterMasterController : null;
            return pcmc ? pcmc.networkUser : null;
        }

        public static string BuildPrefabTransformPath(Transform root, Transform transform, bool appendCloneSuffix = false, bool includeRoot = false)
        {
            if (!root || !transform) return null;
            var parts = new System.Collections.Generic.List<string>();
            var t = transform;
            while (t && t != root) { parts.Add(t.name); t = t.parent; }
            if (includeRoot && root) parts.Add(appendCloneSuffix ? root.name + "(Clone)" : root.name);
            parts.Reverse();
            var sb = new StringBuilder();
            for (int i = 0; i < parts.Count; i++) { if (i > 0) sb.Append('/'); sb.Append(parts[i]); }
            return sb.ToString();
        }

        public static bool IsValid(Object obj) => obj;
    }
}
