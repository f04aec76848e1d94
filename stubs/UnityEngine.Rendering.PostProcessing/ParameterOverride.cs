// Stand-in for Unity post-processing (absent here): ParameterOverride, a value with an override flag; volumes blend the overridden values.
namespace UnityEngine.Rendering.PostProcessing
{
    public abstract partial class ParameterOverride
    {
        public bool overrideState;
        internal abstract void Blend(ParameterOverride to, float t);
        internal abstract void SetFrom(ParameterOverride other);
    }

    public partial class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public ParameterOverride() : this(default, false) { }
        public ParameterOverride(T value) : this(value, false) { }
        public ParameterOverride(T value, bool overrideState) { this.value = value; this.overrideState = overrideState; }

        public void Override(T x) { overrideState = true; value = x; }

        public virtual void Interp(T from, T to, float t) => value = t > 0f ? to : from;

        internal override void Blend(ParameterOverride to, float t) => Interp(value, ((ParameterOverride<T>)to).value, t);
        internal override void SetFrom(ParameterOverride other) { value = ((ParameterOverride<T>)other).value; overrideState = other.overrideState; }

        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }
}
