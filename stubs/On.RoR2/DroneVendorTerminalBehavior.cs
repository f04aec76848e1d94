// Stand-in for the generated hook events of RoR2.DroneVendorTerminalBehavior (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class DroneVendorTerminalBehavior
    {
        public delegate void orig_DispatchDrone(global::RoR2.DroneVendorTerminalBehavior self, global::RoR2.Interactor interactor);
        public delegate void hook_DispatchDrone(orig_DispatchDrone orig, global::RoR2.DroneVendorTerminalBehavior self, global::RoR2.Interactor interactor);
        /// <summary>
        /// Unlike MonoMod HookGen, subscribing only stores the handler and detours no game method.
        /// </summary>
        public static event hook_DispatchDrone DispatchDrone;
        public static orig_DispatchDrone Chain_DispatchDrone(orig_DispatchDrone body)
        {
            if (DispatchDrone == null) return body;
            foreach (hook_DispatchDrone hook in DispatchDrone.GetInvocationList())
            {
                orig_DispatchDrone inner = body;
                body = (global::RoR2.DroneVendorTerminalBehavior p0, global::RoR2.Interactor p1) => { hook(inner, p0, p1); };
            }
            return body;
        }
    }
}
