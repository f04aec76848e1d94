// Stand-in for RiskOfOptions (absent here): settings of a checkbox option.
namespace RiskOfOptions.OptionConfigs
{
    public partial class CheckBoxConfig : BaseOptionConfig { }
}
