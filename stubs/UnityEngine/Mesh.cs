// Stand-in for Unity (absent here): Mesh holding vertex data and sub-mesh triangles; bounds are computed from the vertices.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Vector3[] vertices { get => (Vector3[])vertexArray.Clone(); set => vertexArray = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); if (value >= 0 && subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value); }
        }

        public int[] triangles
        {
            get => subMeshes.SelectMany(t => t).ToArray();
            set { subMeshes = new List<int[]> { (int[])(value ?? new int[0]).Clone() }; RecalculateBounds(); }
        }

        public void SetTriangles(List<int> triangleList, int submesh) => SetTriangles(triangleList.ToArray(), submesh);
        public void SetTriangles(int[] triangleArray, int submesh)
        {
            if (subMeshCount <= submesh) subMeshCount = submesh + 1;
            subMeshes[submesh] = (int[])triangleArray.Clone();
            RecalculateBounds();
        }

        public void SetVertices(List<Vector3> inVertices) => vertexArray = inVertices.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        /// <summary>
        /// Only channel 0 is kept, and UVs given for any other channel are dropped in this stub,
        /// unlike Unity, which stores them on that channel.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> inUVs) { if (channel == 0) uv = inUVs.ToArray(); }

        /// <summary>
        /// Empty in this stub, while in Unity it hints that the mesh will be updated often.
        /// </summary>
        public void MarkDynamic() { }

        public void Clear()
        {
            vertexArray = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0];
            subMeshes = new List<int[]> { new int[0] };
            bounds = default;
        }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0) { bounds = default; return; }
            Vector3 min = vertexArray[0], max = vertexArray[0];
            foreach (Vector3 v in vertexArray) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

    }
}
