// Stand-in for Unity (absent here): Renderer holding its materials, property block and settings; bounds come from the transform.
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private Material[] instances;
        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; instances = null; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set { shared = (Material[])(value ?? new Material[0]).Clone(); instances = null; }
        }

        // Like Unity: the first read makes this renderer's own copies ("<name> (Instance)") and uses them from then on.
        public Material material
        {
            get { var all = materials; return all.Length > 0 ? all[0] : null; }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                if (instances == null)
                {
                    shared = shared.Select(m => m ? new Material(m) { name = m.name + " (Instance)" } : m).ToArray();
                    instances = shared;
                }
                return (Material[])shared.Clone();
            }
            set => sharedMaterials = value;
        }

        /// <summary>
        /// Always an empty box at the local origin in this stub, so bounds shrinks to the
        /// transform's position. Unity's renderers report the extent of what they draw.
        /// </summary>
        public virtual Bounds localBounds => new Bounds(Vector3.zero, Vector3.zero);

        public Bounds bounds
        {
            get
            {
                Bounds local = localBounds;
                Vector3 min = local.min, max = local.max;
                var world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
                return world;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.store.CopyFrom(block.store);
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) block.Clear();
            else block.store.CopyFrom(properties.store);
        }
    }
}
