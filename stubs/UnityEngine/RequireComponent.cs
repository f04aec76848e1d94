// Stand-in for Unity (absent here): the RequireComponent attribute.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class RequireComponent : System.Attribute
    {
        public System.Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(System.Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(System.Type requiredComponent, System.Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(System.Type requiredComponent, System.Type requiredComponent2, System.Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }
}
