// Stand-in for Unity (absent here): LayerMask, a bit mask of the 32 layers with their names.
namespace UnityEngine
{
    public partial struct LayerMask
    {
        static readonly string[] s_LayerNames = new string[32];
        int m_Mask;

        static LayerMask()
        {
            s_LayerNames[0] = "Default"; s_LayerNames[1] = "TransparentFX"; s_LayerNames[2] = "Ignore Raycast";
            // Only built-in layer names are set here; Unity also knows the layers a project names.
            s_LayerNames[4] = "Water"; s_LayerNames[5] = "UI";
        }

        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_LayerNames[layer] ?? "" : "";
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++) if (s_LayerNames[i] == layerName) return i;
            return -1;
        }
    }
}
