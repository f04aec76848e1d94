// Stand-in for Unity post-processing (absent here): PostProcessEffectSettings, the base of an effect's settings: its parameters are its ParameterOverride fields.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Rendering.PostProcessing
{
    public partial class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter { value = false };

        internal IEnumerable<FieldInfo> ParameterFields() =>
            GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => typeof(ParameterOverride).IsAssignableFrom(f.FieldType)).OrderBy(f => f.MetadataToken);

        public List<ParameterOverride> parameters => ParameterFields().Select(f => (ParameterOverride)f.GetValue(this)).ToList();
    }
}
