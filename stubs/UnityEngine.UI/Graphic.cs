// Stand-in for Unity (absent here): Graphic holding colour, material and raycast flag; its CanvasRenderer holds the drawn alpha.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public partial class Graphic : UIBehaviour
    {
        private Material ownMaterial;

        /// <summary>
        /// Setting color here only stores it; Unity's Graphic also marks its vertices dirty to
        /// redraw.
        /// </summary>
        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public virtual Material defaultMaterial => Canvas.GetDefaultCanvasMaterial();
        public virtual Material material { get => ownMaterial ? ownMaterial : defaultMaterial; set => ownMaterial = value; }
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var renderer = GetComponent<CanvasRenderer>();
                return renderer ? renderer : gameObject.AddComponent<CanvasRenderer>();
            }
        }
    }
}
