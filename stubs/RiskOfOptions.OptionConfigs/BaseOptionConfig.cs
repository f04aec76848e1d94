// Stand-in for RiskOfOptions (absent here): settings shared by every option of the mod settings menu.
namespace RiskOfOptions.OptionConfigs
{
    public partial class BaseOptionConfig
    {
        public string name = "";
        public string description = "";
        public string category = "";
        public bool restartRequired;
    }
}
