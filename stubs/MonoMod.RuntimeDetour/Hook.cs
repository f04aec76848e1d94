// Stand-in for MonoMod.RuntimeDetour (absent here): a detour that checks its target and detour; the hooked stand-in method runs each applied one around its own body (StandInRun).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace MonoMod.RuntimeDetour
{
    public partial class Hook : IDisposable
    {
        // The applied hooks in the order they were applied; the last one applied runs outermost.
        private static readonly List<Hook> applied = new List<Hook>();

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
            if (!IsApplied) applied.Add(this);
            IsApplied = true;
        }

        public void Undo()
        {
            applied.Remove(this);
            IsApplied = false;
        }

        public void Dispose()
        {
            Undo();
            IsValid = false;
        }

        /// <summary>Runs a hooked stand-in method: the body (taking the instance, unless static, then the parameters) innermost,
        /// each applied Hook on the method around it, as the On.* events chain their hooks.</summary>
        public static object StandInRun(MethodBase method, Delegate body, params object[] args)
        {
            Func<object[], object> call = a => Invoke(body.Method, body.Target, a);
            foreach (Hook hook in applied.Where(h => h.Method == method).ToList())
            {
                Func<object[], object> inner = call;
                call = a => Invoke((MethodInfo)hook.Target, hook.DelegateTarget, a.Prepend(Original(hook.Target.GetParameters()[0].ParameterType, inner)).ToArray());
            }
            return call(args);
        }

        private static object Invoke(MethodInfo method, object target, object[] args) => method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);

        // The original as the detour's delegate type: it passes its arguments on to the next one in.
        private static Delegate Original(Type delegateType, Func<object[], object> inner)
        {
            MethodInfo invoke = delegateType.GetMethod("Invoke");
            ParameterExpression[] parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            Expression call = Expression.Invoke(Expression.Constant(inner), Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))));
            return Expression.Lambda(delegateType, invoke.ReturnType == typeof(void) ? call : Expression.Convert(call, invoke.ReturnType), parameters).Compile();
        }
    }
}
