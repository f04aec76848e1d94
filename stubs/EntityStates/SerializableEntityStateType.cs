// Stand-in for RoR2 (absent here): SerializableEntityStateType, a state type kept by its name.
using System;

namespace EntityStates
{
    [Serializable]
    public partial struct SerializableEntityStateType
    {
        [UnityEngine.SerializeField] private string _typeName;

        public SerializableEntityStateType(Type stateType) { _typeName = stateType?.FullName; }
        public SerializableEntityStateType(string typeName) { _typeName = typeName; }

        public string typeName
        {
            get => _typeName ?? "";
            private set => _typeName = value;
        }

        public Type stateType
        {
            get
            {
                if (string.IsNullOrEmpty(_typeName)) return null;
                Type type = Type.GetType(_typeName);
                if (type == null)
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                        if ((type = assembly.GetType(_typeName)) != null) break;
                return type != null && typeof(EntityState).IsAssignableFrom(type) ? type : null;
            }
            set => _typeName = value?.FullName;
        }
    }
}
