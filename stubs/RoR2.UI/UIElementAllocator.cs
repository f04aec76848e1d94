// Stand-in for RoR2 (absent here): UIElementAllocator, keeps exactly N copies of an element prefab under a container.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2.UI
{
    public partial class UIElementAllocator<T> where T : Component
    {
        public readonly RectTransform containerTransform;
        public readonly GameObject elementPrefab;
        private readonly List<T> elementList = new List<T>();
        public readonly ReadOnlyCollection<T> elements;
        public Action<int, T> onCreateElement;
        public Action<int, T> onDestroyElement;

        public UIElementAllocator(RectTransform containerTransform, GameObject elementPrefab)
        {
            this.containerTransform = containerTransform;
            this.elementPrefab = elementPrefab;
            elements = elementList.AsReadOnly();
        }

        public void AllocateElements(int desiredElementCount)
        {
            while (elementList.Count > desiredElementCount)
            {
                int last = elementList.Count - 1;
                T element = elementList[last];
                onDestroyElement?.Invoke(last, element);
                elementList.RemoveAt(last);
                if (element) UnityEngine.Object.Destroy(element.gameObject);
            }
            while (elementList.Count < desiredElementCount)
            {
                GameObject go = UnityEngine.Object.Instantiate(elementPrefab, containerTransform, false);
                go.SetActive(true);
                T element = go.GetComponent<T>();
                elementList.Add(element);
                onCreateElement?.Invoke(elementList.Count - 1, element);
            }
        }
    }
}
