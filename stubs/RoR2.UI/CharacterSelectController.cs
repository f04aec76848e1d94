// Stand-in for RoR2 (absent here): CharacterSelectController, the lobby's survivor screen: the chosen survivor and one skill strip per shown skill row.
using RoR2.UI.SkinControllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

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
            // Each row shows its skill's name and description: the passive first, then the shown slots' default skills.
            var tokens = new System.Collections.Generic.List<(string name, string description)>();
            if (locator && locator.passiveSkill.enabled) tokens.Add((locator.passiveSkill.skillNameToken, locator.passiveSkill.skillDescriptionToken));
            if (locator)
                foreach (GenericSkill skill in bodyPrefab.GetComponents<GenericSkill>())
                {
                    if (skill.hideInCharacterSelect) continue;
                    Skills.SkillDef def = skill.skillFamily && skill.skillFamily.variants.Length > 0 ? skill.skillFamily.variants[0].skillDef : null;
                    tokens.Add(def ? (def.skillNameToken, def.skillDescriptionToken) : (skill.skillName, null));
                }
            for (int i = 0; i < skillStripAllocator.elements.Count && i < tokens.Count; i++)
            {
                Transform panel = skillStripAllocator.elements[i].Find("Inner/SkillDescriptionPanel");
                if (!panel) continue;
                panel.Find("SkillName").GetComponent<TextMeshProUGUI>().text = Language.GetString(tokens[i].name ?? "");
                panel.Find("SkillDescription").GetComponent<TextMeshProUGUI>().text = Language.GetString(tokens[i].description ?? "");
            }
        }

        // Builds a live character select screen as the game lays it out: the loadout panel's tab bar (a header button per
        // tab, the Skills tab showing the skill strip container) and the strip container (a vertical layout) whose rows are
        // copies of a row prefab (a button with Inner/Icon and Inner/SkillDescriptionPanel/{SkillName, SkillDescription});
        // the container is 500 x 800, room for six of the prefab's 100-unit rows, whose descriptions are 400 wide.
        public static CharacterSelectController StandInCreate()
        {
            GameObject root = new GameObject("CharacterSelectUI", typeof(RectTransform));
            CharacterSelectController controller = root.AddComponent<CharacterSelectController>();
            GameObject panel = HUD.StandInChild(root.transform, "LoadoutPanel");
            HGHeaderNavigationController header = panel.AddComponent<HGHeaderNavigationController>();
            GameObject buttons = HUD.StandInChild(panel.transform, "HeaderButtons");
            controller.skillStripContainer = (RectTransform)HUD.StandInChild(panel.transform, "SkillStripContainer").transform;
            controller.skillStripContainer.sizeDelta = new Vector2(500f, 800f);
            controller.skillStripContainer.gameObject.AddComponent<VerticalLayoutGroup>();
            GameObject loadout = HUD.StandInChild(panel.transform, "LoadoutContainer");
            loadout.SetActive(false);
            foreach ((string token, GameObject shows) in new[] { ("TITLE_SKILLS", controller.skillStripContainer.gameObject), ("TITLE_LOADOUT", loadout) })
            {
                GameObject buttonObject = HUD.StandInChild(buttons.transform, "GenericHeaderButton (" + token + ")");
                buttonObject.AddComponent<Image>();
                MPButton button = buttonObject.AddComponent<MPButton>();
                buttonObject.AddComponent<ButtonSkinController>();
                TextMeshProUGUI text = HUD.StandInChild(buttonObject.transform, "ButtonText").AddComponent<TextMeshProUGUI>();
                LanguageTextMeshController label = buttonObject.AddComponent<LanguageTextMeshController>();
                label.textMeshPro = text;
                label.token = token;
                HUD.StandInChild(buttonObject.transform, "ButtonSelectionHighlight");
                header.headers.Add(new HGHeaderNavigationController.Header { headerButton = button, tmpHeaderText = text, headerRoot = shows });
            }
            header.headerHighlightObject = HUD.StandInChild(buttons.transform, "HeaderHighlight");

            GameObject row = new GameObject("LoadoutSkillRow", typeof(RectTransform));
            UnityEngine.StandIn.MarkAsset(row);
            row.AddComponent<Image>();
            row.AddComponent<MPButton>();
            row.AddComponent<LayoutElement>();
            GameObject inner = HUD.StandInChild(row.transform, "Inner");
            inner.AddComponent<HorizontalLayoutGroup>();
            HUD.StandInChild(inner.transform, "Icon").AddComponent<Image>();
            GameObject descriptionPanel = HUD.StandInChild(inner.transform, "SkillDescriptionPanel");
            HUD.StandInChild(descriptionPanel.transform, "SkillName").AddComponent<TextMeshProUGUI>();
            HUD.StandInChild(descriptionPanel.transform, "SkillDescription").AddComponent<TextMeshProUGUI>().rectTransform.sizeDelta = new Vector2(400f, 100f);
            controller.skillStripPrefab = row;
            controller.skillStripAllocator = new UIElementAllocator<RectTransform>(controller.skillStripContainer, row);
            return controller;
        }
    }
}
