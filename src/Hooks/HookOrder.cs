using MonoMod.RuntimeDetour;

namespace PhainonMod.Hooks
{
    // Shared detour ordering: hooks built with LastConfig run after all others.
    internal static class HookOrder
    {
        internal const string All = "*";

        /// <summary>
        /// A new config is built on each read, so no caller can change one shared instance.
        /// </summary>
        internal static ILHookConfig LastConfig => new ILHookConfig { After = new[] { All } };
    }
}
