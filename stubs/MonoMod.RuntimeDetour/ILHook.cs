// Stand-in for MonoMod.RuntimeDetour (absent here): an IL hook whose manipulator runs, when applied, over an empty body (the game's IL is absent).
using System;
using System.Reflection;
using MonoMod.Cil;

namespace MonoMod.RuntimeDetour
{
    public partial class ILHook : IDisposable
    {
        public MethodBase Method { get; }
        public ILContext.Manipulator Manipulator { get; }
        public ILHookConfig Config { get; }
        public bool IsValid { get; private set; } = true;
        public bool IsApplied { get; private set; }

        public ILHook(MethodBase from, ILContext.Manipulator manipulator) : this(from, manipulator, new ILHookConfig()) { }
        public ILHook(MethodBase from, ILContext.Manipulator manipulator, ref ILHookConfig config) : this(from, manipulator, config) { }
        public ILHook(MethodBase from, ILContext.Manipulator manipulator, ILHookConfig config)
        {
            Method = from ?? throw new ArgumentNullException(nameof(from));
            Manipulator = manipulator ?? throw new ArgumentNullException(nameof(manipulator));
            Config = config;
            if (!config.ManualApply) Apply();
        }

        public void Apply()
        {
            if (!IsValid) throw new ObjectDisposedException(nameof(ILHook));
            if (IsApplied) return;
            ILContext.StandInRun(Method.DeclaringType?.FullName ?? "<Module>", Method.Name, Manipulator);
            IsApplied = true;
        }

        /// <summary>
        /// Undo only clears the flag and leaves the manipulator's run in place, unlike MonoMod,
        /// where Undo takes the manipulation off the method.
        /// </summary>
        public void Undo() => IsApplied = false;

        public void Dispose()
        {
            Undo();
            IsValid = false;
        }
    }
}
