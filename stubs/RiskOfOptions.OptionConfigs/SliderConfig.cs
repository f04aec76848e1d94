// Stand-in for RiskOfOptions (absent here): settings of a slider option (range and text format).
namespace RiskOfOptions.OptionConfigs
{
    public partial class SliderConfig : BaseOptionConfig
    {
        public float min;
        public float max = 100f;
        public string FormatString = "{0:0}%";
    }
}
