// Stand-in for the generated hook events of RoR2.DroneScrapperController (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class DroneScrapperController
    {
        public delegate void orig_AssignDronesFromInteractor(global::RoR2.DroneScrapperController self, global::RoR2.Interactor activator);
        public delegate void hook_AssignDronesFromInteractor(orig_AssignDronesFromInteractor orig, global::RoR2.DroneScrapperController self, global::RoR2.Interactor activator);
        /// <summary>
        /// Unlike MonoMod HookGen, both events only store their handlers and detour no game method.
        /// </summary>
        public static event hook_AssignDronesFromInteractor AssignDronesFromInteractor;
        public static orig_AssignDronesFromInteractor Chain_AssignDronesFromInteractor(orig_AssignDronesFromInteractor body)
        {
            if (AssignDronesFromInteractor == null) return body;
            foreach (hook_AssignDronesFromInteractor hook in AssignDronesFromInteractor.GetInvocationList())
            {
                orig_AssignDronesFromInteractor inner = body;
                body = (global::RoR2.DroneScrapperController p0, global::RoR2.Interactor p1) => { hook(inner, p0, p1); };
            }
            return body;
        }
        public delegate void orig_BeginScrapping(global::RoR2.DroneScrapperController self, global::UnityEngine.Networking.NetworkInstanceId id, global::RoR2.DroneIndex droneIndex);
        public delegate void hook_BeginScrapping(orig_BeginScrapping orig, global::RoR2.DroneScrapperController self, global::UnityEngine.Networking.NetworkInstanceId id, global::RoR2.DroneIndex droneIndex);
        public static event hook_BeginScrapping BeginScrapping;
        /// <summary>
        /// HookGen has no Chain_ members; the last-subscribed handler ends up outermost.
        /// </summary>
        public static orig_BeginScrapping Chain_BeginScrapping(orig_BeginScrapping body)
        {
            if (BeginScrapping == null) return body;
            foreach (hook_BeginScrapping hook in BeginScrapping.GetInvocationList())
            {
                orig_BeginScrapping inner = body;
                body = (global::RoR2.DroneScrapperController p0, global::UnityEngine.Networking.NetworkInstanceId p1, global::RoR2.DroneIndex p2) => { hook(inner, p0, p1, p2); };
            }
            return body;
        }
    }
}
