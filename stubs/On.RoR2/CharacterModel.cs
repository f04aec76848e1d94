// Stand-in for the generated hook events of RoR2.CharacterModel (absent here): orig_/hook_ delegates, events and Chain_ composers.
namespace On.RoR2
{
    public static partial class CharacterModel
    {
        public delegate void orig_RefreshObstructorsForCamera(global::RoR2.CameraRigController cameraRigController);
        public delegate void hook_RefreshObstructorsForCamera(orig_RefreshObstructorsForCamera orig, global::RoR2.CameraRigController cameraRigController);
        /// <summary>
        /// Unlike MonoMod HookGen, subscribing only stores the handler; the static method is not
        /// detoured.
        /// </summary>
        public static event hook_RefreshObstructorsForCamera RefreshObstructorsForCamera;
        public static orig_RefreshObstructorsForCamera Chain_RefreshObstructorsForCamera(orig_RefreshObstructorsForCamera body)
        {
            if (RefreshObstructorsForCamera == null) return body;
            foreach (hook_RefreshObstructorsForCamera hook in RefreshObstructorsForCamera.GetInvocationList())
            {
                orig_RefreshObstructorsForCamera inner = body;
                body = (global::RoR2.CameraRigController p0) => { hook(inner, p0); };
            }
            return body;
        }
    }
}
