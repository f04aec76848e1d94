/*
 * Splits the lobby's skill strip into two pages while Phainon is the selected survivor, and sizes
 * the visible rows' text to fit. A hook on RebuildLocal calls Apply after every rebuild; Apply
 * finds or attaches one LobbySkillPages on the strip container and then either refreshes the split
 * or undoes it. Refresh maps each shown row to a page through ComputeRows, builds the two-button
 * bar once, hides the other page's rows and marks the layout dirty. LateUpdate then runs one
 * AdaptivePass per dirty frame, which picks the largest description size at which the page's rows
 * fit and applies it through each row's LobbySkillRowOriginals snapshot. Failures fall back to one
 * page or to the game's own row layout, and each kind of failure is logged once per component.
 */
using System;
using System.Collections.Generic;
using PhainonMod.Content;
using PhainonMod.Survivors;
using RoR2;
using RoR2.UI;
using RoR2.UI.SkinControllers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PhainonMod.Components
{
    /// <summary>
    /// Lobby skill pages: while Phainon is selected, a bar with two buttons above the skill strip
    /// switches between his own rows ("Phainon") and the Khaslana rows ("Khaslana").  Other
    /// survivors show every row.  The buttons are clones of the loadout's header button and take
    /// their settings from a skill row's button; if the bar cannot be built, all rows stay on one
    /// page.  Every lobby re-layout (the game's RebuildLocal) reapplies the state.
    /// </summary>
    internal sealed class LobbySkillPages : MonoBehaviour
    {
        /// <summary>
        /// The two pages; their numeric values 0 and 1 also index loggedT and fallbackLogged in
        /// AdaptivePass.
        /// </summary>
        internal enum Page
        {
            Phainon,
            Khaslana
        }

        /// <summary>
        /// BarTop and BarHeight place the bar from 8 to 38 units below the container's top edge,
        /// and BarSide insets it by 16 on each side.
        /// </summary>
        private const float BarTop = 8f;
        private const float BarHeight = 30f;
        private const float BarSide = 16f;
        private const float BarSpacing = 8f;
        private const float LabelSize = 20f;
        /// <summary>
        /// Added to the strip's original top padding while the strip is split, so the laid-out rows
        /// start lower and leave room for the bar.
        /// </summary>
        private const int PaddingExtra = 30;

        /// <summary>
        /// The controller, the container and its layout group are set once by For, when the
        /// component is attached.
        /// </summary>
        private RoR2.UI.CharacterSelectController controller;
        private RectTransform container;
        private VerticalLayoutGroup group;
        /// <summary>
        /// Top padding captured at attach time, before any split changes it, so Unsplit can put it
        /// back.
        /// </summary>
        private int originalTop;
        private string templateName = "?";
        /// <summary>
        /// One flag per shown row, in strip order: true for a row on the Khaslana page, false for
        /// one on the Phainon page.
        /// </summary>
        private readonly List<bool> khaslanaRow = new List<bool>();

        private GameObject bar;
        private RoR2.UI.MPButton phainonButton;
        private RoR2.UI.MPButton khaslanaButton;
        private GameObject highlight;
        /// <summary>
        /// Whether the button settings were copied from a skill row rather than left as the header
        /// button's; only reported in the log.
        /// </summary>
        private bool settingsFromRow;
        /// <summary>
        /// Set when the header's own text colours are used for the labels instead of the button
        /// skin's colours.
        /// </summary>
        private bool headerColors;
        private Color selectedColor;
        private Color unselectedColor;
        /// <summary>
        /// The page currently shown; it is reset to Phainon whenever Phainon becomes the selected
        /// survivor again.
        /// </summary>
        private Page page;
        /// <summary>
        /// Remembers whether the previous Apply saw Phainon, so that only a fresh selection resets
        /// the page.
        /// </summary>
        private bool lastWasPhainon;
        /// <summary>
        /// True only while the bar is shown and rows are filtered; it gates SelectPage and every
        /// adaptive pass.
        /// </summary>
        private bool split;
        /// <summary>
        /// Set after one failed BuildBar; nothing here clears it, so from then on this component
        /// keeps all rows on one page.
        /// </summary>
        private bool barFailed;
        /// <summary>
        /// One-shot guards, so that a row-count mismatch and an Apply failure are each logged once
        /// per component.
        /// </summary>
        private bool warnedMismatch;
        private bool errorLogged;

        // Adaptive rows: the title's maximum size, the range and step of description sizes tried,
        // the gap below the title and the slack taken off the icon's height.
        private const float NameMax = 20f;
        private const float DescMax = 16.5f;
        private const float DescMin = 12f;
        private const float DescStep = 0.5f;
        private const float TitleGap = 2f;
        private const float IconSlack = 3f;

        // Off switch: false leaves the rows to the game's own layout.
        internal static bool adaptiveSwitch = true;

        /// <summary>
        /// Asks the next LateUpdate for one adaptive pass.
        /// </summary>
        private bool layoutDirty;
        /// <summary>
        /// Last outcome of the adaptive logic: "off", "on" or "fallback".
        /// </summary>
        private string adaptiveState = "off";
        private float adaptiveT;
        /// <summary>
        /// Single-line title height at NameMax; measured by the first pass that needs it and reused
        /// afterwards.
        /// </summary>
        private float titleBand;
        /// <summary>
        /// Container size and scroll mode at the last pass, used by ContainerMoved to notice a real
        /// resize.
        /// </summary>
        private Vector2 passSize;
        private bool passScroll;
        /// <summary>
        /// Set when a pass throws; LateUpdate then stops trying and leaves the game's layout in
        /// place.
        /// </summary>
        private bool adaptiveFailed;
        private bool adaptiveErrorLogged;
        /// <summary>
        /// Last description size logged per page, or -1 when none, so a repeated result is not
        /// logged again.
        /// </summary>
        private readonly float[] loggedT = new float[2] { -1f, -1f };
        /// <summary>
        /// One flag per page, so the message that a page does not fit is logged only once.
        /// </summary>
        private readonly bool[] fallbackLogged = new bool[2];
        /// <summary>
        /// Snapshots of the rows shown on the current page, rebuilt by each pass; rowNeeds holds
        /// their heights at the size being tried, in the same order.
        /// </summary>
        private readonly List<LobbySkillRowOriginals> pageRows = new List<LobbySkillRowOriginals>();
        private readonly List<float> rowNeeds = new List<float>();

        internal static void Init()
        {
            // Running Apply from this hook means the page state is reapplied after every lobby
            // re-layout.
            On.RoR2.UI.CharacterSelectController.RebuildLocal += OnRebuildLocal;
        }

        private static void OnRebuildLocal(On.RoR2.UI.CharacterSelectController.orig_RebuildLocal orig,
                                           RoR2.UI.CharacterSelectController self, bool deselectButtons)
        {
            // The original runs first so that the strip's rows exist and are current before Apply
            // reads them.
            orig(self, deselectButtons);
            Apply(self);
        }

        /// <summary>
        /// One component lives on each skill strip container; with create false, a container that
        /// has none yields null.
        /// </summary>
        internal static LobbySkillPages For(RoR2.UI.CharacterSelectController controller, bool create)
        {
            if (!controller || !controller.skillStripContainer)
            {
                return null;
            }
            RectTransform container = controller.skillStripContainer;
            LobbySkillPages pages = container.GetComponent<LobbySkillPages>();
            if (!pages && create)
            {
                pages = container.gameObject.AddComponent<LobbySkillPages>();
                pages.controller = controller;
                pages.container = container;
                pages.group = container.GetComponent<VerticalLayoutGroup>();
                // With no VerticalLayoutGroup the recorded top is 0 and SetPaddingTop changes
                // nothing.
                pages.originalTop = pages.group ? pages.group.padding.top : 0;
            }
            return pages;
        }

        internal static void Apply(RoR2.UI.CharacterSelectController controller)
        {
            LobbySkillPages pages = null;
            try
            {
                pages = For(controller, true);
                if (!pages)
                {
                    return;
                }
                // Testing survivorDef first stops a null definition from matching a controller
                // that has no survivor selected.
                bool phainon = PhainonContent.survivorDef
                               && controller.currentSurvivorDef == PhainonContent.survivorDef;
                if (!phainon)
                {
                    pages.lastWasPhainon = false;
                    pages.Unsplit();
                    return;
                }
                // Only a change from another survivor to Phainon resets the page; rebuilds while
                // Phainon stays selected keep the page chosen by the buttons.
                if (!pages.lastWasPhainon)
                {
                    // (Re)selecting Phainon opens his own page.
                    pages.page = Page.Phainon;
                }
                pages.lastWasPhainon = true;
                pages.Refresh();
            }
            catch (Exception e)
            {
                // When For returned null or threw, pages is null and every such error is logged;
                // otherwise only the first error for this component is.
                if (pages == null || !pages.errorLogged)
                {
                    if (pages != null)
                    {
                        pages.errorLogged = true;
                    }
                    Log.Error("Lobby skill pages: apply failed; all rows stay on one page: " + e);
                }
                SafeUnsplit(pages);
            }
        }

        /// <summary>
        /// Does nothing and returns false unless Phainon is selected and the strip is split; it
        /// returns true even when the refresh fails and the rows fall back to one page.
        /// </summary>
        internal bool SelectPage(Page target)
        {
            if (!lastWasPhainon || !split)
            {
                return false;
            }
            page = target;
            try
            {
                Refresh();
            }
            catch (Exception e)
            {
                Log.Error("Lobby skill pages: page change failed; all rows stay on one page: " + e);
                SafeUnsplit(this);
            }
            return true;
        }

        private void Refresh()
        {
            // The allocator's elements are the row transforms in strip order; ComputeRows builds
            // the matching list of page flags.
            IReadOnlyList<RectTransform> rows = controller.skillStripAllocator?.elements;
            if (rows == null)
            {
                Unsplit();
                return;
            }
            ComputeRows(controller.currentSurvivorDef);
            // A count mismatch means the flags cannot be paired with rows, so the strip stays
            // whole; the warning appears once, but every later mismatch still unsplits.
            if (khaslanaRow.Count != rows.Count)
            {
                if (!warnedMismatch)
                {
                    warnedMismatch = true;
                    Log.Warning($"Lobby skill pages: {khaslanaRow.Count} rows expected, {rows.Count} shown; all rows stay on one page.");
                }
                Unsplit();
                return;
            }

            bool justBuilt = false;
            if (!bar)
            {
                if (barFailed)
                {
                    Unsplit();
                    return;
                }
                // BuildBar runs only while no bar exists; its result is either null or the reason
                // it failed.
                string failure = BuildBar();
                if (failure != null)
                {
                    barFailed = true;
                    Log.Warning("Lobby skill pages: header buttons not found (" + failure + "); all rows stay on one page.");
                    Unsplit();
                    return;
                }
                justBuilt = true;
            }

            bar.SetActive(true);
            // The extra padding clears room for the bar, which sits outside the layout and is
            // positioned by its own anchors.
            SetPaddingTop(originalTop + PaddingExtra);

            bool showKhaslana = page == Page.Khaslana;
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i])
                {
                    // A row shows when its flag equals the page: with flags false, false, true,
                    // true, the Khaslana page shows rows 2 and 3 and the Phainon page rows 0 and
                    // 1.
                    rows[i].gameObject.SetActive(khaslanaRow[i] == showKhaslana);
                }
            }
            split = true;
            UpdateButtons();
            LayoutRebuilder.MarkLayoutForRebuild(container);
            // The newly shown rows get their own adaptive pass in the next LateUpdate.
            layoutDirty = true;
            if (justBuilt)
            {
                // Counts the Khaslana rows for the one log line written when the bar is first
                // built.
                int kRows = 0;
                foreach (bool isKhaslana in khaslanaRow)
                {
                    if (isKhaslana)
                    {
                        kRows++;
                    }
                }
                Log.Info($"Lobby skill pages: tab bar built (template {templateName}, highlight {(highlight ? "yes" : "no")}); " +
                         $"Phainon {khaslanaRow.Count - kRows} rows, Khaslana {kRows} rows, " +
                         $"button settings from {(settingsFromRow ? "a skill row" : "the header button")}.");
            }
        }

        /// <summary>
        /// Rebuilds the flags in the order the strip shows its rows: a passive row first when the
        /// passive is enabled, then each skill slot that is not hidden in character select. A
        /// missing body prefab, body component or SkillLocator leaves the list empty, which fails
        /// Refresh's count check unless the strip is empty too.
        /// </summary>
        private void ComputeRows(SurvivorDef survivor)
        {
            khaslanaRow.Clear();
            BodyIndex body = SurvivorCatalog.GetBodyIndexFromSurvivorIndex(survivor ? survivor.survivorIndex : SurvivorIndex.None);
            GameObject bodyPrefab = BodyCatalog.GetBodyPrefab(body);
            SkillLocator skills = bodyPrefab ? bodyPrefab.GetComponent<SkillLocator>() : null;
            if (!bodyPrefab || !BodyCatalog.GetBodyPrefabBodyComponent(body) || !skills)
            {
                return;
            }
            if (skills.passiveSkill.enabled)
            {
                khaslanaRow.Add(false);
            }
            GenericSkill[] slots = BodyCatalog.GetBodyPrefabSkillSlots(body);
            if (slots == null)
            {
                return;
            }
            foreach (GenericSkill slot in slots)
            {
                if (!slot.hideInCharacterSelect)
                {
                    // A slot goes on the Khaslana page when that same slot instance is listed in
                    // PhainonSurvivor.khaslanaPageRows.
                    khaslanaRow.Add(PhainonSurvivor.khaslanaPageRows.Contains(slot));
                }
            }
        }

        /// <summary>
        /// Undoes everything Refresh sets: the adaptive row sizes, the bar, the extra padding and
        /// the hidden rows.
        /// </summary>
        private void Unsplit()
        {
            split = false;
            RestoreAdaptive();
            if (bar)
            {
                bar.SetActive(false);
            }
            SetPaddingTop(originalTop);
            // The controller is checked here because Unsplit also runs from error handling, after
            // other steps may have failed.
            IReadOnlyList<RectTransform> rows = controller ? controller.skillStripAllocator?.elements : null;
            if (rows != null)
            {
                foreach (RectTransform row in rows)
                {
                    if (row && !row.gameObject.activeSelf)
                    {
                        row.gameObject.SetActive(true);
                    }
                }
            }
            if (container)
            {
                LayoutRebuilder.MarkLayoutForRebuild(container);
            }
        }

        /// <summary>
        /// Called from catch blocks, so a second failure while restoring is logged and not thrown
        /// out of the hook or the button click.
        /// </summary>
        private static void SafeUnsplit(LobbySkillPages pages)
        {
            try
            {
                if (pages)
                {
                    pages.Unsplit();
                }
            }
            catch (Exception restoreError)
            {
                Log.Error("Lobby skill pages: restoring one page failed: " + restoreError);
            }
        }

        private void SetPaddingTop(int top)
        {
            // The padding is written only when it changes; without a group nothing is written.
            if (group && group.padding.top != top)
            {
                group.padding.top = top;
            }
        }

        // Builds the bar from clones of the loadout's own header button, plus the header's
        // highlight object for the current page.  Returns null on success, else the reason.
        private string BuildBar()
        {
            HGHeaderNavigationController header = null;
            // Prefers the header controller whose header list has this skill strip container as a
            // header root; passing true also searches inactive objects.
            foreach (HGHeaderNavigationController candidate in controller.GetComponentsInChildren<HGHeaderNavigationController>(true))
            {
                if (candidate.headers == null)
                {
                    continue;
                }
                foreach (HGHeaderNavigationController.Header entry in candidate.headers)
                {
                    if (entry.headerRoot == container.gameObject)
                    {
                        header = candidate;
                        break;
                    }
                }
                if (header)
                {
                    break;
                }
            }
            if (!header)
            {
                // Otherwise the first header controller found under the character select
                // controller is used.
                HGHeaderNavigationController[] all = controller.GetComponentsInChildren<HGHeaderNavigationController>(true);
                if (all.Length > 0)
                {
                    header = all[0];
                }
            }
            if (!header)
            {
                return "no HGHeaderNavigationController under " + controller.name;
            }
            // The template is the first header's button, whichever header owns the skill strip.
            MPButton template = header.headers != null && header.headers.Count > 0
                                ? header.headers[0].headerButton
                                : null;
            if (!template)
            {
                return "no header button on " + header.name;
            }
            templateName = template.name;
            // Header colours are taken only when the first header has TMP text; without them
            // SetLabelColor uses the button skin's colours.
            if (header.headers[0].tmpHeaderText)
            {
                headerColors = true;
                selectedColor = header.selectedTextColor;
                unselectedColor = header.unselectedTextColor;
            }

            GameObject barObject = new GameObject("PhainonSkillPages", typeof(RectTransform));
            barObject.layer = container.gameObject.layer;
            RectTransform rect = (RectTransform)barObject.transform;
            rect.SetParent(container, false);
            // As the first sibling, the bar comes before the rows in the hierarchy and is drawn
            // before them.
            rect.SetAsFirstSibling();
            // ignoreLayout keeps the vertical group from placing or sizing the bar, and
            // IgnoresLayout leaves it out of the height budget in AdaptivePass.
            barObject.AddComponent<LayoutElement>().ignoreLayout = true;
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(0.5f, 1f);
            // With top anchors and a top pivot, these offsets give a bar of full width less 16 on
            // each side, running from 8 to 38 units below the top.
            rect.offsetMin = new Vector2(BarSide, -(BarTop + BarHeight));
            rect.offsetMax = new Vector2(-BarSide, -BarTop);
            rect.localScale = Vector3.one;
            // The two buttons are stretched to fill the bar's width and height, with 8 units
            // between them.
            HorizontalLayoutGroup barGroup = barObject.AddComponent<HorizontalLayoutGroup>();
            barGroup.spacing = BarSpacing;
            barGroup.childControlWidth = true;
            barGroup.childControlHeight = true;
            barGroup.childForceExpandWidth = true;
            barGroup.childForceExpandHeight = true;
            bar = barObject;

            phainonButton = MakeButton(template, rect, "PhainonPageButton", "PHAINON_BODY_NAME", Page.Phainon);
            khaslanaButton = MakeButton(template, rect, "KhaslanaPageButton", "PHAINON_KHASLANA_BODY_NAME", Page.Khaslana);

            if (header.headerHighlightObject)
            {
                // The highlight starts under the Phainon button; UpdateButtons moves it to
                // whichever page is chosen.
                highlight = UnityEngine.Object.Instantiate(header.headerHighlightObject, phainonButton.transform, false);
                highlight.name = "PhainonPageHighlight";
            }
            return null;
        }

        private MPButton MakeButton(MPButton template, RectTransform parent, string name,
                                    string token, Page target)
        {
            MPButton button = UnityEngine.Object.Instantiate(template, parent, false);
            GameObject buttonObject = button.gameObject;
            buttonObject.name = name;
            // Drop the clone's own selection highlight and its viewable tags.
            for (int i = buttonObject.transform.childCount - 1; i >= 0; i--)
            {
                Transform child = buttonObject.transform.GetChild(i);
                if (child.name == "ButtonSelectionHighlight")
                {
                    // Deactivating hides the highlight at once, since Destroy only takes effect at
                    // the end of the frame.
                    child.gameObject.SetActive(false);
                    UnityEngine.Object.Destroy(child.gameObject);
                }
            }
            foreach (ViewableTag viewable in buttonObject.GetComponentsInChildren<ViewableTag>(true))
            {
                UnityEngine.Object.Destroy(viewable);
            }
            // A fresh event drops every listener cloned from the header button, so a click only
            // calls SelectPage; its return value is ignored.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(() => SelectPage(target));
            // Button behaviour settings come from the first skill row button, when one exists, so
            // the page buttons react to input the same way as the rows.
            RoR2.UI.MPButton loadoutButton = RowButton();
            settingsFromRow = loadoutButton;
            if (loadoutButton)
            {
                button.requiredTopLayer = loadoutButton.requiredTopLayer;
                button.allowAllEventSystems = loadoutButton.allowAllEventSystems;
                button.submitOnPointerUp = loadoutButton.submitOnPointerUp;
                button.useBaseGamepadClick = loadoutButton.useBaseGamepadClick;
                button.selectOnPointerEnter = loadoutButton.selectOnPointerEnter;
            }
            // These flags are set explicitly, whatever the template had, so both pointer and
            // gamepad clicks work and the button is never a default fallback.
            button.disableGamepadClick = false;
            button.disablePointerClick = false;
            button.defaultFallbackButton = false;
            // Automatic navigation lets a gamepad move onto the page buttons from nearby
            // selectables.
            button.navigation = new Navigation { mode = Navigation.Mode.Automatic };
            LanguageTextMeshController label = buttonObject.GetComponent<LanguageTextMeshController>();
            if (label)
            {
                // The label takes its text from this language token, one token for each page name.
                label.token = token;
            }
            // Keep the token's text instead of the skin's recommended label.
            ButtonSkinController skin = buttonObject.GetComponent<ButtonSkinController>();
            if (skin)
            {
                skin.useRecommendedLabel = false;
            }
            Transform textChild = buttonObject.transform.Find("ButtonText");
            TextMeshProUGUI labelText = textChild ? textChild.GetComponent<TextMeshProUGUI>() : null;
            if (labelText)
            {
                // With auto-sizing on only the upper bound is capped at 20; otherwise the size is
                // fixed at 20.
                if (labelText.enableAutoSizing)
                {
                    labelText.fontSizeMax = LabelSize;
                }
                else
                {
                    labelText.fontSize = LabelSize;
                }
            }
            return button;
        }

        /// <summary>
        /// Returns the MPButton of the first row that has one, or null when there are no rows or no
        /// row has a button.
        /// </summary>
        private RoR2.UI.MPButton RowButton()
        {
            IReadOnlyList<RectTransform> rows = controller.skillStripAllocator?.elements;
            if (rows == null)
            {
                return null;
            }
            foreach (RectTransform row in rows)
            {
                RoR2.UI.MPButton rowButton = row ? row.GetComponent<RoR2.UI.MPButton>() : null;
                if (rowButton)
                {
                    return rowButton;
                }
            }
            return null;
        }

        private void UpdateButtons()
        {
            // The chosen button is the current page's; the other one switches page when clicked.
            RoR2.UI.MPButton chosen = page == Page.Khaslana ? khaslanaButton : phainonButton;
            RoR2.UI.MPButton other = page == Page.Khaslana ? phainonButton : khaslanaButton;
            // Both buttons exist only after BuildBar, so before then nothing changes.
            if (!chosen || !other)
            {
                return;
            }
            // The chosen page's button is not interactable and carries the highlight.
            chosen.interactable = false;
            other.interactable = true;
            SetLabelColor(chosen, false);
            SetLabelColor(other, true);
            if (highlight)
            {
                highlight.transform.SetParent(chosen.transform, false);
                // Toggling the highlight off and on after reparenting makes its components run
                // their disable and enable logic again under the new button.
                highlight.SetActive(false);
                highlight.SetActive(true);
                RectTransform rect = highlight.GetComponent<RectTransform>();
                if (rect)
                {
                    // Zero offsets fit the highlight to its anchors inside the chosen button, and
                    // the scale is reset after the move.
                    rect.offsetMin = Vector2.zero;
                    rect.offsetMax = Vector2.zero;
                    rect.localScale = Vector3.one;
                }
            }
        }

        // The header's selected / unselected text colours when it has them; otherwise the skin's
        // disabled text colour for the chosen button and its interactable one for the other.
        private void SetLabelColor(RoR2.UI.MPButton button, bool interactable)
        {
            // The interactable argument is true for the button of the page not shown.
            ButtonSkinController skin = button.GetComponent<ButtonSkinController>();
            Transform textChild = button.transform.Find("ButtonText");
            TextMeshProUGUI label = textChild ? textChild.GetComponent<TextMeshProUGUI>() : null;
            if (!label)
            {
                return;
            }
            if (headerColors)
            {
                label.color = interactable ? unselectedColor : selectedColor;
                return;
            }
            if (!skin || !skin.skinData)
            {
                return;
            }
            label.color = interactable
                          ? skin.skinData.buttonStyle.interactableTextStyle.color
                          : skin.skinData.buttonStyle.disabledTextStyle.color;
        }

        // One adaptive pass per layout change, run from LateUpdate.
        private void OnEnable()
        {
            // A newly attached or re-enabled component has not fitted its rows yet.
            layoutDirty = true;
        }

        /// <summary>
        /// Unity calls this when the container's rectangle changes; only a split strip whose size
        /// really differs from the last pass is marked dirty.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            if (split && container && ContainerMoved())
            {
                layoutDirty = true;
            }
        }

        /// <summary>
        /// Compares the current size with the last pass's: for example, a pass at 400 by 600 and a
        /// size now of 400 by 620 counts as moved when constrained, but not when scrolling. In
        /// scroll mode the height follows the content, so a height change alone would make every
        /// pass start another.
        /// </summary>
        private bool ContainerMoved()
        {
            Vector2 size = container.rect.size;
            return Mathf.Abs(size.x - passSize.x) > 0.5f
                   || (!passScroll && Mathf.Abs(size.y - passSize.y) > 0.5f);
        }

        /// <summary>
        /// Runs one pass at most per frame, after the frame's updates, and also catches size
        /// changes the dimension callback did not report.
        /// </summary>
        private void LateUpdate()
        {
            if (!split || adaptiveFailed || !container)
            {
                return;
            }
            if (!layoutDirty && ContainerMoved())
            {
                layoutDirty = true;
            }
            if (!layoutDirty)
            {
                return;
            }
            // The flag is cleared before the pass so that the pass can set it again to retry on
            // the next frame.
            layoutDirty = false;
            try
            {
                AdaptivePass();
            }
            catch (Exception e)
            {
                // The failure flag is set only here and stays set, so no further pass runs for
                // this component.
                adaptiveFailed = true;
                AdaptiveError(e);
                try
                {
                    // A failure while restoring is ignored here; the first error has already been
                    // logged.
                    RestoreAdaptiveRows();
                }
                catch (Exception)
                {
                }
                adaptiveState = "fallback";
            }
        }

        private void AdaptiveError(Exception e)
        {
            if (!adaptiveErrorLogged)
            {
                adaptiveErrorLogged = true;
                Log.Error("Lobby skill pages: adaptive rows failed; the game's layout shows: " + e);
            }
        }

        /// <summary>
        /// Called from Unsplit; after an earlier failure the state stays "fallback" rather than
        /// "off".
        /// </summary>
        private void RestoreAdaptive()
        {
            layoutDirty = false;
            adaptiveState = adaptiveFailed ? "fallback" : "off";
            try
            {
                RestoreAdaptiveRows();
            }
            catch (Exception e)
            {
                AdaptiveError(e);
            }
        }

        // Puts every row back to the game's own values.
        private void RestoreAdaptiveRows()
        {
            // Rows with no snapshot component are left untouched.
            adaptiveT = 0f;
            IReadOnlyList<RectTransform> rows = controller ? controller.skillStripAllocator?.elements : null;
            if (rows == null)
            {
                return;
            }
            foreach (RectTransform row in rows)
            {
                LobbySkillRowOriginals snapshot = row ? row.GetComponent<LobbySkillRowOriginals>() : null;
                if (snapshot)
                {
                    snapshot.Restore();
                }
            }
            if (container)
            {
                LayoutRebuilder.MarkLayoutForRebuild(container);
            }
        }

        // The strip scrolls when an enabled ContentSizeFitter sizes it vertically.
        private bool ScrollMode()
        {
            foreach (ContentSizeFitter fitter in container.GetComponents<ContentSizeFitter>())
            {
                if (fitter.enabled && fitter.verticalFit != ContentSizeFitter.FitMode.Unconstrained)
                {
                    return true;
                }
            }
            return false;
        }

        // Rebuilds the strip, then finds the largest description size at which the page's rows
        // fit: on a constrained panel within its height, on a scrolling panel at once.  If none
        // fits, the game's layout is restored.
        private void AdaptivePass()
        {
            // Without rows or a layout group there is nothing to measure, so the rows keep the
            // game's values and passSize is recorded so that no new pass starts until the size
            // changes.
            IReadOnlyList<RectTransform> rows = controller ? controller.skillStripAllocator?.elements : null;
            if (rows == null || !group)
            {
                RestoreAdaptiveRows();
                adaptiveState = "off";
                passSize = container.rect.size;
                return;
            }
            // The switch is read on each pass, so a change takes effect at the next dirty pass.
            if (!adaptiveSwitch)
            {
                RestoreAdaptiveRows();
                adaptiveState = "off";
                passSize = container.rect.size;
                passScroll = ScrollMode();
                return;
            }
            // The immediate rebuild makes the rectangles measured below match the rows of the
            // current page.
            LayoutRebuilder.ForceRebuildLayoutImmediate(container);
            pageRows.Clear();
            foreach (RectTransform row in rows)
            {
                // Rows of the other page are put back to the game's values while hidden, so they
                // reappear unchanged on the other page until their own pass runs.
                if (row && !row.gameObject.activeSelf)
                {
                    // The other page's rows.
                    LobbySkillRowOriginals hidden = row.GetComponent<LobbySkillRowOriginals>();
                    if (hidden)
                    {
                        hidden.Restore();
                    }
                }
                else if (row)
                {
                    LobbySkillRowOriginals snapshot = LobbySkillRowOriginals.For(row);
                    // A row without the expected parts gets no snapshot; the exception lands in
                    // LateUpdate's handler, which ends adaptive sizing for this component.
                    if (!snapshot)
                    {
                        throw new InvalidOperationException(
                            "row " + row.name + " lacks Inner, SkillName, SkillDescription or a LayoutElement");
                    }
                    pageRows.Add(snapshot);
                }
            }
            if (pageRows.Count == 0)
            {
                adaptiveState = "off";
                passSize = container.rect.size;
                return;
            }
            LobbySkillRowOriginals first = pageRows[0];
            float width = first.description.rectTransform.rect.width;
            // A zero width means the rows are not laid out yet; the pass is retried next frame and
            // passSize is left as it was.
            if (width <= 0f)
            {
                layoutDirty = true;
                return;
            }
            RectTransform firstRow = (RectTransform)first.transform;
            // Height of the row outside Inner; a row 80 high whose Inner is 76 high gives 4.
            float dividerHeight = firstRow.rect.height - first.inner.rect.height;
            RectTransform iconRect = firstRow.Find("Inner/Icon") as RectTransform;
            // Without an Icon child the icon height is 0.
            float iconHeight = iconRect ? iconRect.rect.height : 0f;
            bool scrolling = ScrollMode();
            passSize = container.rect.size;
            passScroll = scrolling;
            // The title band is measured once from the first page that reaches this point and
            // reused on both pages.
            if (titleBand <= 0f)
            {
                titleBand = MeasureTitleBand();
                if (titleBand <= 0f)
                {
                    throw new InvalidOperationException("the title line height measured 0");
                }
            }
            float fixedBudget = float.MaxValue;
            if (!scrolling)
            {
                int childCount = 0;
                float fixedHeight = 0f;
                for (int child = 0; child < container.childCount; child++)
                {
                    RectTransform rect = container.GetChild(child) as RectTransform;
                    if (!rect || !rect.gameObject.activeInHierarchy || IgnoresLayout(rect))
                    {
                        continue;
                    }
                    childCount++;
                    LobbySkillRowOriginals childRow = rect.GetComponent<LobbySkillRowOriginals>();
                    if (!childRow || !pageRows.Contains(childRow))
                    {
                        fixedHeight += LayoutUtility.GetMinHeight(rect);
                    }
                }
                // Height left for the page's rows: for example a 600-high container with padding
                // 40 and 10, spacing 4 and five laid-out children, one of them a 50-high non-page
                // child, gives 600 - 50 - 16 - 50 = 484.
                fixedBudget = container.rect.height - group.padding.top - group.padding.bottom
                              - group.spacing * Mathf.Max(0, childCount - 1) - fixedHeight;
            }
            float chosen = -1f;
            // (16.5 - 12) / 0.5 gives 9 steps, so ten sizes are tried, 16.5, 16, and so on down to
            // 12, largest first.
            int steps = Mathf.RoundToInt((DescMax - DescMin) / DescStep);
            for (int step = 0; step <= steps; step++)
            {
                float size = DescMax - step * DescStep;
                float total = 0f;
                rowNeeds.Clear();
                foreach (LobbySkillRowOriginals row in pageRows)
                {
                    float need = row.Need(size, width, dividerHeight, titleBand, TitleGap,
                                          iconHeight - IconSlack);
                    rowNeeds.Add(need);
                    total += need;
                }
                // The 0.01 margin absorbs float rounding; a scrolling strip takes the first size,
                // 16.5, without checking the budget.
                if (scrolling || total <= fixedBudget + 0.01f)
                {
                    chosen = size;
                    break;
                }
            }
            // Phainon is 0 and Khaslana 1, matching the two entries of loggedT and fallbackLogged.
            int side = (int)page;
            if (chosen < 0f)
            {
                RestoreAdaptiveRows();
                adaptiveState = "fallback";
                if (!fallbackLogged[side])
                {
                    fallbackLogged[side] = true;
                    Log.Info($"Lobby skill pages: adaptive rows do not fit the {page} page at {width:0} wide; the game's layout shows.");
                }
                // The logged size for this page is cleared, so the next successful fit is logged
                // again.
                loggedT[side] = -1f;
                return;
            }
            for (int i = 0; i < pageRows.Count; i++)
            {
                // Each row receives the height it needed at the chosen size, as measured in the
                // loop above.
                pageRows[i].Apply(rowNeeds[i], chosen, titleBand, TitleGap, NameMax);
            }
            LayoutRebuilder.MarkLayoutForRebuild(container);
            adaptiveState = "on";
            adaptiveT = chosen;
            // Sizes are 0.5 apart, so a change of 0.25 or more means a different step, and only
            // that is logged for this page.
            if (Mathf.Abs(loggedT[side] - chosen) >= 0.25f)
            {
                loggedT[side] = chosen;
                Log.Info($"Lobby skill pages: {page} page adaptive, description size {chosen:0.#}, title max {NameMax:0.#}, " +
                         $"{pageRows.Count} rows, width {width:0}, {(scrolling ? "scrolling" : "constrained")}.");
            }
        }

        // The smallest single-line height among the page's titles at NameMax.
        private float MeasureTitleBand()
        {
            // Titles with no text are skipped, and a result of 0, when no title gave a height,
            // makes AdaptivePass throw.
            float band = 0f;
            foreach (LobbySkillRowOriginals row in pageRows)
            {
                TMP_Text title = row.title;
                if (string.IsNullOrEmpty(title.text))
                {
                    continue;
                }
                // The row's modified flag is set before its title's size settings are changed.
                row.modified = true;
                bool wasAuto = title.enableAutoSizing;
                float wasSize = title.fontSize;
                title.enableAutoSizing = false;
                title.fontSize = NameMax;
                // A width of 100000 keeps the title on one line, so the height returned is that of
                // one line at NameMax.
                float perLine = title.GetPreferredValues(title.text, 100000f, 0f).y;
                // The title's own size and auto-sizing are put back before the next title is
                // measured.
                title.fontSize = wasSize;
                title.enableAutoSizing = wasAuto;
                if (perLine > 0f && (band <= 0f || perLine < band))
                {
                    band = perLine;
                }
            }
            return band;
        }

        /// <summary>
        /// A child counts as ignored when an active, enabled ILayoutIgnorer on it has ignoreLayout
        /// set, the test layout groups use to skip children; the page bar is left out of the budget
        /// this way.
        /// </summary>
        private static bool IgnoresLayout(RectTransform child)
        {
            foreach (Component component in child.GetComponents<Component>())
            {
                if (component is ILayoutIgnorer ignorer && component is Behaviour behaviour
                    && behaviour.isActiveAndEnabled && ignorer.ignoreLayout)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
