// Stand-in for the generated hook events of RoR2.DamageColor (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class DamageColor
    {
        public delegate global::UnityEngine.Color orig_FindColor(global::RoR2.DamageColorIndex colorIndex);
        public delegate global::UnityEngine.Color hook_FindColor(orig_FindColor orig, global::RoR2.DamageColorIndex colorIndex);
        /// <summary>
        /// Unlike MonoMod HookGen, subscribing only stores the handler; no method is detoured.
        /// </summary>
        public static event hook_FindColor FindColor;
        public static orig_FindColor Chain_FindColor(orig_FindColor body)
        {
            if (FindColor == null) return body;
            foreach (hook_FindColor hook in FindColor.GetInvocationList())
            {
                orig_FindColor inner = body;
                body = (global::RoR2.DamageColorIndex p0) => { return hook(inner, p0); };
            }
            return body;
        }
    }
}
