// Stand-in for RoR2 (absent here): EntityStateCatalog, the registered state types by index, and state creation.
using System;
using System.Collections.Generic;
using EntityStates;

namespace RoR2
{
    public static partial class EntityStateCatalog
    {
        private static readonly List<Type> stateIndexToType = new List<Type>();
        private static readonly Dictionary<Type, short> stateTypeToIndex = new Dictionary<Type, short>();
        public static ResourceAvailability availability;

        internal static void StandInAdd(IEnumerable<Type> types)
        {
            foreach (Type type in types)
            {
                if (type == null || stateTypeToIndex.ContainsKey(type)) continue;
                stateTypeToIndex[type] = (short)stateIndexToType.Count;
                stateIndexToType.Add(type);
            }
            availability.MakeAvailable();
        }

        public static Type GetStateType(short stateIndex) =>
            stateIndex >= 0 && stateIndex < stateIndexToType.Count ? stateIndexToType[stateIndex] : null;

        public static EntityState InstantiateState(Type stateType)
        {
            if (stateType == null || !typeof(EntityState).IsAssignableFrom(stateType) || stateType.IsAbstract) return null;
            // This only constructs the type in this stub, while RoR2 also applies the field values
            // that the state's EntityStateConfiguration sets.
            return (EntityState)Activator.CreateInstance(stateType);
        }

        public static EntityState InstantiateState(short stateIndex) => InstantiateState(GetStateType(stateIndex));

        public static EntityState InstantiateState(int stateIndex) => InstantiateState(GetStateType((short)stateIndex));

        public static EntityState InstantiateState(ref SerializableEntityStateType serializableStateType) =>
            InstantiateState(serializableStateType.stateType);

        public static EntityState InstantiateState(SerializableEntityStateType serializableStateType) =>
            InstantiateState(serializableStateType.stateType);
    }
}
