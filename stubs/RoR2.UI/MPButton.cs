// Stand-in for RoR2 (absent here): MPButton, a button that knows which player's event system may press it (holds its options).
namespace RoR2.UI
{
    public partial class MPButton : HGButton
    {
        public UILayerKey requiredTopLayer;
        public bool allowAllEventSystems;
        public bool submitOnPointerUp;
        public bool useBaseGamepadClick;
        public bool selectOnPointerEnter;
        public bool disableGamepadClick;
        public bool disablePointerClick;
        public bool defaultFallbackButton;
    }
}
