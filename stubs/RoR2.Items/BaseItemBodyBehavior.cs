// Stand-in for RoR2 (absent here): BaseItemBodyBehavior, a component an item puts on a body while held, with the body and stack count.
using UnityEngine;

namespace RoR2.Items
{
    public partial class BaseItemBodyBehavior : MonoBehaviour
    {
        public CharacterBody body;
        public int stack;

        public static T StandInUpdate<T>(CharacterBody body, int stack) where T : BaseItemBodyBehavior
        {
            T behavior = body.GetComponent<T>();
            if (stack <= 0) { if (behavior) Destroy(behavior); return null; }
            if (!behavior) { behavior = body.gameObject.AddComponent<T>(); behavior.body = body; }
            behavior.stack = stack;
            return behavior;
        }
    }
}
