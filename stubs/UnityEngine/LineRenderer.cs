// Stand-in for Unity (absent here): LineRenderer holding its positions and line settings.
namespace UnityEngine
{
    public partial class LineRenderer : Renderer
    {
        /// <summary>
        /// Starts with no positions, whereas a LineRenderer newly added in Unity holds two.
        /// </summary>
        private Vector3[] positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;
        public LineAlignment alignment { get; set; } = LineAlignment.View;
        public LineTextureMode textureMode { get; set; } = LineTextureMode.Stretch;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get => positions.Length;
            set { var next = new Vector3[value]; System.Array.Copy(positions, next, Mathf.Min(value, positions.Length)); positions = next; }
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
    }
}
