// Stand-in for Risk of Ruina (absent here): the mod's plug-in and its Lock, which puts a body's main machine into LockState and chains its model for the time.
using BepInEx;
using EntityStates;
using RiskOfRuinaMod.Modules.Misc;
using RoR2;
using UnityEngine;

namespace RiskOfRuinaMod
{
    [BepInPlugin("com.Almetro.UnofficialRiskOfRuina", "UnofficialRiskOfRuina", "1.0.0")]
    public partial class RiskOfRuinaPlugin : BaseUnityPlugin
    {
        public static Material chainsMaterial;

        private void Awake() => chainsMaterial = new Material((Shader)null) { name = "matChains" };

        public static void Lock(CharacterBody body, float duration)
        {
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            if (machine) machine.SetInterruptState(new LockState { duration = duration }, InterruptPriority.Frozen);
            CharacterModel model = body.modelLocator && body.modelLocator.modelTransform ? body.modelLocator.modelTransform.GetComponent<CharacterModel>() : null;
            if (!model) return;
            TemporaryOverlayInstance overlay = TemporaryOverlayManager.AddOverlay(model.gameObject);
            overlay.duration = duration;
            overlay.originalMaterial = chainsMaterial;
            overlay.destroyComponentOnEnd = true;
            overlay.AddToCharacterModel(model);
        }
    }
}
