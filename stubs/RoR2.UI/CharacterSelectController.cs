// Stand-in for RoR2 (absent here): CharacterSelectController, the lobby's survivor screen: the chosen survivor and one skill strip per shown skill row.
using UnityEngine;

namespace RoR2.UI
{
    public partial class CharacterSelectController : MonoBehaviour
    {
        public SurvivorDef currentSurvivorDef;
        public RectTransform skillStripContainer;
        public GameObject skillStripPrefab;
        public UIElementAllocator<RectTransform> skillStripAllocator;

        private void Awake()
        {
            if (skillStripContainer && skillStripPrefab)
                skillStripAllocator = new UIElementAllocator<RectTransform>(skillStripContainer, skillStripPrefab);
        }

        public void SetSurvivor(SurvivorDef survivorDef)
        {
            currentSurvivorDef = survivorDef;
            RebuildLocal(false);
        }

        public void RebuildLocal(bool deselectButtons) =>
            On.RoR2.UI.CharacterSelectController.Chain_RebuildLocal((s, d) => s.RebuildLocalBody(d))(this, deselectButtons);

        // One strip for the passive (when enabled) and one per skill slot not hidden in character select, in slot order.
        private void RebuildLocalBody(bool deselectButtons)
        {
            if (skillStripAllocator == null) return;
            GameObject bodyPrefab = currentSurvivorDef ? currentSurvivorDef.bodyPrefab : null;
            SkillLocator locator = bodyPrefab ? bodyPrefab.GetComponent<SkillLocator>() : null;
            int rows = 0;
            if (locator)
            {
                if (locator.passiveSkill.enabled) rows++;
                foreach (GenericSkill skill in bodyPrefab.GetComponents<GenericSkill>())
                    if (!skill.hideInCharacterSelect) rows++;
            }
            skillStripAllocator.AllocateElements(rows);
        }
    }
}
