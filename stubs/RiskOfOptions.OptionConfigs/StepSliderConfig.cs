// Stand-in for RiskOfOptions (absent here): settings of a slider that moves in steps.
namespace RiskOfOptions.OptionConfigs
{
    public partial class StepSliderConfig : SliderConfig
    {
        public float increment = 1f;
    }
}
