// Stand-in for RoR2 (absent here): ChildLocator (global namespace, as in the game), a model's named transforms.
using System;
using UnityEngine;

public partial class ChildLocator : MonoBehaviour
{
    [Serializable]
    public struct NameTransformPair
    {
        public string name;
        public Transform transform;
    }

    public NameTransformPair[] transformPairs = Array.Empty<NameTransformPair>();
    public int Count => transformPairs.Length;

    public int FindChildIndex(string childName)
    {
        for (int i = 0; i < transformPairs.Length; i++) if (transformPairs[i].name == childName) return i;
        return -1;
    }

    public int FindChildIndex(Transform childTransform)
    {
        for (int i = 0; i < transformPairs.Length; i++) if (transformPairs[i].transform == childTransform) return i;
        return -1;
    }

    public Transform FindChild(string childName) => FindChild(FindChildIndex(childName));
    public Transform FindChild(int childIndex) => childIndex >= 0 && childIndex < transformPairs.Length ? transformPairs[childIndex].transform : null;
    public GameObject FindChildGameObject(string childName) { var t = FindChild(childName); return t ? t.gameObject : null; }
    public GameObject FindChildGameObject(int childIndex) { var t = FindChild(childIndex); return t ? t.gameObject : null; }
    public T FindChildComponent<T>(string childName) where T : Component { var t = FindChild(childName); return t ? t.GetComponent<T>() : null; }

    public void AddChild(string childName, Transform childTransform)
    {
        var pairs = transformPairs;
        Array.Resize(ref pairs, pairs.Length + 1);
        pairs[pairs.Length - 1] = new NameTransformPair { name = childName, transform = childTransform };
        transformPairs = pairs;
    }
}
