// Stand-in for MonoMod.RuntimeDetour (absent here): a detour that checks and records its target and detour (no code is patched here).
using System;
using System.Reflection;

namespace MonoMod.RuntimeDetour
{
    public partial class Hook : IDisposable
    {
        public MethodBase Method { get; }
        public MethodBase Target { get; }
        public object DelegateTarget { get; }
        public HookConfig Config { get; }
        public bool IsValid { get; private set; } = true;
        public bool IsApplied { get; private set; }

        public Hook(MethodBase from, Delegate to) : this(from, to.Method, to.Target, new HookConfig()) { }
        public Hook(MethodBase from, Delegate to, HookConfig config) : this(from, to.Method, to.Target, config) { }
        public Hook(MethodBase from, Delegate to, ref HookConfig config) : this(from, to.Method, to.Target, config) { }
        public Hook(MethodBase from, MethodInfo to) : this(from, to, null, new HookConfig()) { }
        public Hook(MethodBase from, MethodInfo to, HookConfig config) : this(from, to, null, config) { }
        public Hook(MethodBase from, MethodInfo to, object target) : this(from, to, target, new HookConfig()) { }
        public Hook(MethodBase from, MethodInfo to, object target, HookConfig config)
        {
            Method = from ?? throw new ArgumentNullException(nameof(from));
            Target = to ?? throw new ArgumentNullException(nameof(to));
            DelegateTarget = target;
            Config = config;
            // The detour takes the original first, then the instance (unless static), then the target's parameters.
            int expected = from.GetParameters().Length + (from.IsStatic || from.IsConstructor ? 0 : 1);
            ParameterInfo[] parameters = to.GetParameters();
            if (parameters.Length != expected + 1 || !typeof(Delegate).IsAssignableFrom(parameters[0].ParameterType))
                throw new InvalidOperationException($"Detour {to.DeclaringType?.Name}.{to.Name} does not fit {from.DeclaringType?.Name}.{from.Name}: it must take the original as a delegate, then {expected} argument(s).");
            if (!config.ManualApply) Apply();
        }

        public void Apply()
        {
            if (!IsValid) throw new ObjectDisposedException(nameof(Hook));
            IsApplied = true;
        }

        public void Undo() => IsApplied = false;

        public void Dispose()
        {
            Undo();
            IsValid = false;
        }
    }
}
