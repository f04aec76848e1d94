// Stand-in for RoR2 (absent here): NamedAssetCollection<T>, a growable list of content assets found by name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace RoR2.ContentManagement
{
    public partial class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public int Length => items.Count;
        public int Count => items.Count;
        public T this[int index] { get => items[index]; set => items[index] = value; }

        public void Add(T[] newItems) { if (newItems != null) items.AddRange(newItems); }
        public void Add(T item) => items.Add(item);
        public void Clear() => items.Clear();
        public bool Contains(T item) => items.Contains(item);
        public T[] ToArray() => items.ToArray();
        public void CopyFrom(NamedAssetCollection<T> other) { items.Clear(); items.AddRange(other.items); }

        public static string NameOf(T item) => item switch
        {
            UnityEngine.Object asset => asset ? asset.name : null,
            Type type => type.FullName,
            _ => item?.ToString()
        };

        public T Find(string name)
        {
            foreach (T item in items) if (NameOf(item) == name) return item;
            return default;
        }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
