// Stand-in for RoR2 (absent here): HUD, a player's heads-up display: a tree of named parts (clusters, health bar, buffs, skill icons, items, scoreboard) kept pointed at the viewed body.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RoR2.HudOverlay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI
{
    public partial class HUD : MonoBehaviour
    {
        public delegate void ShouldHudDisplayDelegate(HUD hud, ref bool shouldDisplay);

        public static event ShouldHudDisplayDelegate shouldHudDisplay;

        private static readonly List<HUD> instancesList = new List<HUD>();
        public static readonly ReadOnlyCollection<HUD> readOnlyInstanceList = instancesList.AsReadOnly();

        public GameObject mainContainer;
        public RectTransform mainUIPanel;
        public RectTransform gameModeUiRoot;
        public GameObject scoreboardPanel;
        public HealthBar healthBar;
        public BuffDisplay buffDisplay;
        public LevelText levelText;
        public SkillIcon[] skillIcons = new SkillIcon[0];
        public ItemInventoryDisplay itemInventoryDisplay;
        public CameraRigController cameraRigController;
        public LocalUser localUserViewer;
        private CharacterMaster _targetMaster;
        private readonly Dictionary<string, Transform> entries = new Dictionary<string, Transform>();

        public GameObject targetBodyObject { get; private set; }

        public CharacterMaster targetMaster
        {
            get => _targetMaster;
            set
            {
                if (_targetMaster == value) return;
                _targetMaster = value;
                if (itemInventoryDisplay) itemInventoryDisplay.SetSubscribedInventory(value ? value.inventory : null);
            }
        }

        private void OnEnable() => instancesList.Add(this);

        private void OnDisable() => instancesList.Remove(this);

        // Follows the viewed body (the rig's target, else the master's body), hands it to every HudElement and skill icon, and places the overlays.
        private void Update()
        {
            GameObject body = null;
            if (cameraRigController && cameraRigController.target) body = cameraRigController.target;
            else if (_targetMaster) body = _targetMaster.GetBodyObject();
            if (body && !_targetMaster)
            {
                CharacterBody characterBody = body.GetComponent<CharacterBody>();
                if (characterBody && characterBody.master) targetMaster = characterBody.master;
            }
            SetTargetBody(body);
            bool shouldDisplay = !cameraRigController || cameraRigController.isHudAllowed;
            shouldHudDisplay?.Invoke(this, ref shouldDisplay);
            if (mainContainer && mainContainer.activeSelf != shouldDisplay) mainContainer.SetActive(shouldDisplay);
        }

        private void SetTargetBody(GameObject body)
        {
            bool changed = targetBodyObject != body;
            targetBodyObject = body;
            CharacterBody characterBody = body ? body.GetComponent<CharacterBody>() : null;
            foreach (HudElement element in GetComponentsInChildren<HudElement>(true))
            {
                element.hud = this;
                element.targetBodyObject = body;
            }
            if (changed)
            {
                if (healthBar) { healthBar.source = characterBody ? characterBody.healthComponent : null; healthBar.viewerBody = characterBody; healthBar.InitializeHealthBar(); }
                if (buffDisplay) { buffDisplay.SetSource(characterBody); buffDisplay.SetViewer(characterBody); }
                if (levelText) levelText.source = characterBody;
                SkillLocator locator = body ? body.GetComponent<SkillLocator>() : null;
                foreach (SkillIcon icon in skillIcons)
                    if (icon) icon.targetSkill = locator ? locator.GetSkill(icon.targetSkillSlot) : null;
            }
            HudOverlayManager.StandInSync(this);
        }

        public Transform FindEntry(string entryName) =>
            entryName != null && entries.TryGetValue(entryName, out Transform found) ? found : null;

        internal static GameObject StandInChild(Transform parent, string name)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        private GameObject Part(Transform parent, string name)
        {
            GameObject go = StandInChild(parent, name);
            entries[name] = go.transform;
            return go;
        }

        private static TextMeshProUGUI Text(Transform parent, string name) => StandInChild(parent, name).AddComponent<TextMeshProUGUI>();

        // Builds a live HUD with the game's part names: MainContainer/MainUIArea/SpringCanvas/{BottomLeftCluster, BottomRightCluster/Scaler/SkillDisplayRoot, TopCenterCluster}, ScoreboardPanel.
        public static HUD StandInCreate(CameraRigController rig)
        {
            GameObject root = new GameObject("HUDSimple(Clone)", typeof(RectTransform));
            root.AddComponent<Canvas>();
            HUD hud = root.AddComponent<HUD>();
            hud.cameraRigController = rig;
            hud.entries["HUD"] = root.transform;
            GameObject main = hud.Part(root.transform, "MainContainer");
            hud.mainContainer = main;
            GameObject area = hud.Part(main.transform, "MainUIArea");
            hud.mainUIPanel = (RectTransform)area.transform;
            GameObject spring = hud.Part(area.transform, "SpringCanvas");

            GameObject bottomLeft = hud.Part(spring.transform, "BottomLeftCluster");
            GameObject bars = hud.Part(bottomLeft.transform, "BarRoots");
            GameObject level = hud.Part(bars.transform, "LevelDisplayRoot");
            hud.levelText = level.AddComponent<LevelText>();
            hud.levelText.targetText = Text(level.transform, "ValueText");
            GameObject healthRoot = hud.Part(bars.transform, "HealthbarRoot");
            healthRoot.AddComponent<Image>();
            HealthBar bar = healthRoot.AddComponent<HealthBar>();
            bar.barContainer = (RectTransform)StandInChild(healthRoot.transform, "BarContainer").transform;
            GameObject slash = StandInChild(healthRoot.transform, "Slash");
            bar.currentHealthText = Text(slash.transform, "CurrentHealthText");
            bar.fullHealthText = Text(slash.transform, "FullHealthText");
            hud.healthBar = bar;
            hud.buffDisplay = hud.Part(bars.transform, "BuffDisplayRoot").AddComponent<BuffDisplay>();
            hud.Part(bottomLeft.transform, "ChatBoxRoot");

            GameObject bottomRight = hud.Part(spring.transform, "BottomRightCluster");
            GameObject scaler = hud.Part(bottomRight.transform, "Scaler");
            GameObject skillRoot = hud.Part(scaler.transform, "SkillDisplayRoot");
            hud.skillIcons = new SkillIcon[4];
            for (int i = 0; i < 4; i++)
            {
                GameObject slot = StandInChild(skillRoot.transform, "Skill" + (i + 1) + "Root");
                slot.AddComponent<Image>();
                SkillIcon icon = slot.AddComponent<SkillIcon>();
                icon.targetSkillSlot = (SkillSlot)i;
                icon.iconImage = StandInChild(slot.transform, "IconImage").AddComponent<Image>();
                icon.cooldownRemapPanel = StandInChild(slot.transform, "CooldownRemapPanel").AddComponent<RawImage>();
                icon.isReadyPanelObject = StandInChild(slot.transform, "IsReadyPanel");
                icon.flashPanelObject = StandInChild(slot.transform, "FlashPanel");
                icon.flashPanelObject.SetActive(false);
                icon.cooldownText = Text(slot.transform, "CooldownText");
                icon.stockText = Text(slot.transform, "StockText");
                hud.skillIcons[i] = icon;
            }

            GameObject topCenter = hud.Part(spring.transform, "TopCenterCluster");
            hud.itemInventoryDisplay = hud.Part(topCenter.transform, "ItemInventoryDisplayRoot").AddComponent<ItemInventoryDisplay>();
            hud.gameModeUiRoot = (RectTransform)hud.Part(spring.transform, "GameModeUIRoot").transform;

            GameObject scoreboard = hud.Part(area.transform, "ScoreboardPanel");
            GameObject container = StandInChild(scoreboard.transform, "Container");
            GameObject strips = hud.Part(container.transform, "StripContainer");
            GameObject inspect = StandInChild(container.transform, "InspectPanel");
            StandInChild(inspect.transform, "InspectPanelArea").SetActive(false); // the item inspector opens on a click only
            ScoreboardController scoreboardController = scoreboard.AddComponent<ScoreboardController>();
            scoreboardController.container = (RectTransform)strips.transform;
            scoreboard.SetActive(false);
            hud.scoreboardPanel = scoreboard;
            return hud;
        }
    }
}
