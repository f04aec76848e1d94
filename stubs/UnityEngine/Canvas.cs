// Stand-in for Unity (absent here): Canvas holding its settings; rootCanvas is the topmost canvas above it.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas : Behaviour
    {
        private static Material defaultMaterial;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t; t = t.parent)
                {
                    var canvas = t.GetComponent<Canvas>();
                    if (canvas) root = canvas;
                }
                return root;
            }
        }

        public static Material GetDefaultCanvasMaterial() =>
            defaultMaterial ? defaultMaterial : defaultMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
    }
}
