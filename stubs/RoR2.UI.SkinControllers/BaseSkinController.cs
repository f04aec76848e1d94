// Stand-in for RoR2 (absent here): BaseSkinController, a component that applies a UISkinDef to its element when enabled.
using UnityEngine;

namespace RoR2.UI.SkinControllers
{
    public abstract partial class BaseSkinController : MonoBehaviour
    {
        public UISkinDef skinData;

        protected abstract void OnSkinUI();

        protected void Awake()
        {
            if (skinData) OnSkinUI();
        }
    }
}
