// Stand-in for the generated hook events of RoR2.Projectile.ProjectileController (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2.Projectile
{
    public static partial class ProjectileController
    {
        public delegate void orig_Start(global::RoR2.Projectile.ProjectileController self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.Projectile.ProjectileController self);
        public static event hook_Start Start;
        public static orig_Start Chain_Start(orig_Start body)
        {
            if (Start == null) return body;
            foreach (hook_Start hook in Start.GetInvocationList())
            {
                orig_Start inner = body;
                body = (global::RoR2.Projectile.ProjectileController p0) => { hook(inner, p0); };
            }
            return body;
        }
    }
}
