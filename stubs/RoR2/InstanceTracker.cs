// Stand-in for RoR2 (absent here): InstanceTracker, per-type lists of live instances that components add themselves to.
using System.Collections.Generic;

namespace RoR2
{
    public static partial class InstanceTracker
    {
        private static class Store<T> { public static readonly List<T> list = new List<T>(); }

        public static void Add<T>(T instance) where T : class { if (!Store<T>.list.Contains(instance)) Store<T>.list.Add(instance); }
        public static void Remove<T>(T instance) where T : class => Store<T>.list.Remove(instance);
        public static List<T> GetInstancesList<T>() where T : class
        {
            // Prunes destroyed objects and nulls on each read; RoR2 keeps entries until Remove.
            Store<T>.list.RemoveAll(i => i is UnityEngine.Object o ? !o : i == null);
            return Store<T>.list;
        }
        public static bool Any<T>() where T : class => GetInstancesList<T>().Count > 0;
        public static T FirstOrNull<T>() where T : class { var l = GetInstancesList<T>(); return l.Count > 0 ? l[0] : null; }
    }
}
