using EntityStates;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PhainonMod.Modules
{
    // New EntityStates are discovered rather than listed one by one, every concrete state is
    // registered automatically as long as it lives in this assembly.
    internal static class States
    {
        internal static List<Type> entityStates = new List<Type>();

        internal static void RegisterStates()
        {
            Type[] myTypes;
            try
            {
                myTypes = typeof(States).Assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException ex)
            {
                // Types that fail to load come back as null entries. Dropping them lets every type
                // that did load still register, rather than losing all states.
                myTypes = ex.Types.Where(t => t != null).ToArray();
            }

            entityStates.AddRange(myTypes.Where(t => typeof(EntityStates.EntityState).IsAssignableFrom(t) && !t.IsAbstract));
        }
    }
}
