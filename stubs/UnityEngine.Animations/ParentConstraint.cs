// Stand-in for Unity (absent here): ParentConstraint holding its sources, per-source offsets and settings (it does not move its transform).
using System.Collections.Generic;

namespace UnityEngine.Animations
{
    public sealed partial class ParentConstraint : Behaviour
    {
        private readonly List<ConstraintSource> sources = new List<ConstraintSource>();
        /// <summary>
        /// The offsets are only written here, since no getter reads them back; Unity also has
        /// GetTranslationOffset and GetRotationOffset.
        /// </summary>
        private readonly List<Vector3> translationOffsets = new List<Vector3>();
        private readonly List<Vector3> rotationOffsets = new List<Vector3>();

        public float weight { get; set; } = 1f;
        public bool constraintActive { get; set; }
        public bool locked { get; set; }
        public Vector3 translationAtRest { get; set; }
        public Vector3 rotationAtRest { get; set; }
        public Axis translationAxis { get; set; } = Axis.X | Axis.Y | Axis.Z;
        public Axis rotationAxis { get; set; } = Axis.X | Axis.Y | Axis.Z;
        public int sourceCount => sources.Count;

        public int AddSource(ConstraintSource source)
        {
            sources.Add(source);
            translationOffsets.Add(Vector3.zero);
            rotationOffsets.Add(Vector3.zero);
            return sources.Count - 1;
        }

        public ConstraintSource GetSource(int index) => sources[index];
        public void SetSource(int index, ConstraintSource source) => sources[index] = source;
        public void SetTranslationOffset(int index, Vector3 value) => translationOffsets[index] = value;
        public void SetRotationOffset(int index, Vector3 value) => rotationOffsets[index] = value;
    }
}
