// Stand-in for RoR2 (absent here): a damage type with its extended flags and skill source.
namespace RoR2
{
    public partial struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;
        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        { this.damageType = damageType; this.damageTypeExtended = damageTypeExtended; this.damageSource = damageSource; }
        public static DamageTypeCombo Generic => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo(damageType, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        public static implicit operator DamageTypeCombo(DamageTypeExtended extended) => new DamageTypeCombo(DamageType.Generic, extended, DamageSource.NoneSpecified);
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeCombo b)
            => new DamageTypeCombo(a.damageType | b.damageType, a.damageTypeExtended | b.damageTypeExtended, a.damageSource | b.damageSource);
        public static DamageTypeCombo operator &(DamageTypeCombo a, DamageTypeCombo b)
            => new DamageTypeCombo(a.damageType & b.damageType, a.damageTypeExtended & b.damageTypeExtended, a.damageSource & b.damageSource);
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageType b) { a.damageType |= b; return a; }
        public static DamageTypeCombo operator &(DamageTypeCombo a, DamageType b) { a.damageType &= b; return a; }
        public static DamageTypeCombo operator ~(DamageTypeCombo a) => new DamageTypeCombo(~a.damageType, ~a.damageTypeExtended, ~a.damageSource);
        public static bool operator ==(DamageTypeCombo a, DamageTypeCombo b)
            => a.damageType == b.damageType && a.damageTypeExtended == b.damageTypeExtended && a.damageSource == b.damageSource;
        public static bool operator !=(DamageTypeCombo a, DamageTypeCombo b) => !(a == b);
        public override bool Equals(object obj) => obj is DamageTypeCombo c && c == this;
        public override int GetHashCode() => (damageType, damageTypeExtended, damageSource).GetHashCode();
        public override string ToString() => $"{damageType}|{damageTypeExtended}|{damageSource}";
    }
}
