// Stand-in for BepInEx (absent here): the base of a setting's value limits.
using System;

namespace BepInEx.Configuration
{
    public abstract partial class AcceptableValueBase
    {
        public Type ValueType { get; }
        protected AcceptableValueBase(Type valueType) { ValueType = valueType; }
        public abstract object Clamp(object value);
        public abstract bool IsValid(object value);
        public abstract string ToDescriptionString();
    }
}
