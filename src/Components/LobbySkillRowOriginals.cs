using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PhainonMod.Components
{
    // Remembers one RoR2.UI.SkillRow title and description as Risk of Rain 2 first created
    // them, so their responsive state can be returned to that state without
    // reconstructing either component. Captures absolute anchors and offsets, and the
    // row's LayoutElement heights.
    internal sealed class LobbySkillRowOriginals : MonoBehaviour
    {
        /// <summary>
        /// Filled by For and never reassigned; any of them may later be destroyed, so Restore
        /// checks each before use.
        /// </summary>
        internal TMP_Text title;
        internal TMP_Text description;
        internal RectTransform inner;

        LayoutElement element;
        TextState titleState;
        TextState descriptionState;
        bool elementEnabled;
        float elementMin;
        float elementPreferred;
        float elementFlexible;
        bool written;
        float writtenHeight;

        // True while this row is measured, resized or moved by the mod's own hands.
        internal bool modified;

        /// <summary>
        /// The row's baseline, captured on first use rather than at load, so it is the row
        /// as vanilla built it.
        /// </summary>
        internal static LobbySkillRowOriginals For(RectTransform row)
        {
            // A row that already carries this component keeps its first baseline, so a later call
            // never captures the mod's own changes as the original.
            var info = row.GetComponent<LobbySkillRowOriginals>();
            if (info)
            {
                return info;
            }
            var inner = row.Find("Inner") as RectTransform;
            Transform titleTransform = row.Find("Inner/SkillDescriptionPanel/SkillName");
            Transform descriptionTransform = row.Find("Inner/SkillDescriptionPanel/SkillDescription");
            var title = titleTransform ? titleTransform.GetComponent<TMP_Text>() : null;
            var description = descriptionTransform ? descriptionTransform.GetComponent<TMP_Text>() : null;
            var element = row.GetComponent<LayoutElement>();
            // If any part is missing, nothing is attached, so a later call on the same row tries
            // again.
            if (!inner || !title || !description || !element)
            {
                return null;
            }
            info = row.gameObject.AddComponent<LobbySkillRowOriginals>();
            info.inner = inner;
            info.title = title;
            info.description = description;
            info.element = element;
            info.titleState = TextState.Capture(title);
            info.descriptionState = TextState.Capture(description);
            info.elementEnabled = element.enabled;
            info.elementMin = element.minHeight;
            info.elementPreferred = element.preferredHeight;
            info.elementFlexible = element.flexibleHeight;
            return info;
        }

        /// <summary>
        /// Writes only the values that differ, so a rect already in place is left untouched.
        /// </summary>
        static void SetRect(RectTransform r, Vector2 anchorMin, Vector2 anchorMax,
            Vector2 offsetMin, Vector2 offsetMax)
        {
            if (r.anchorMin != anchorMin) r.anchorMin = anchorMin;
            if (r.anchorMax != anchorMax) r.anchorMax = anchorMax;
            if (r.offsetMin != offsetMin) r.offsetMin = offsetMin;
            if (r.offsetMax != offsetMax) r.offsetMax = offsetMax;
        }

        struct TextState
        {
            Vector2 anchorMin, anchorMax, offsetMin, offsetMax;
            bool auto;
            float size, min, max;
            TextAlignmentOptions alignment;

            /// <summary>
            /// An offsetMax.y of -8 gives a top inset of 8; an offsetMin.y of 6 gives a bottom
            /// inset of 6.
            /// </summary>
            internal float TopInset => -offsetMax.y;
            internal float BottomInset => offsetMin.y;

            internal static TextState Capture(TMP_Text t)
            {
                var r = t.rectTransform;
                return new TextState
                {
                    anchorMin = r.anchorMin, anchorMax = r.anchorMax,
                    offsetMin = r.offsetMin, offsetMax = r.offsetMax,
                    auto = t.enableAutoSizing, size = t.fontSize, min = t.fontSizeMin, max = t.fontSizeMax,
                    alignment = t.alignment,
                };
            }

            internal void Restore(TMP_Text t)
            {
                PhainonMod.Components.LobbySkillRowOriginals.SetRect(t.rectTransform, anchorMin, anchorMax, offsetMin, offsetMax);
                // Auto-sizing is off while the sizes are written and is set back last, once the
                // captured bounds are in place.
                t.enableAutoSizing = false; t.fontSize = size;
                t.fontSizeMin = min; t.fontSizeMax = max; t.enableAutoSizing = auto;
                t.alignment = alignment;
            }

            /// <summary>
            /// Only the Y values change; the captured X anchors and offsets are kept.
            /// </summary>
            internal void SetY(RectTransform r, float anchorMinY, float anchorMaxY,
                float offsetMinY, float offsetMaxY)
            {
                PhainonMod.Components.LobbySkillRowOriginals.SetRect(r,
                    new Vector2(anchorMin.x, anchorMinY), new Vector2(anchorMax.x, anchorMaxY),
                    new Vector2(offsetMin.x, offsetMinY), new Vector2(offsetMax.x, offsetMaxY));
            }
        }

        /// <summary>
        /// How tall the whole row must be so the description's wrapped text fits, from the
        /// text's own preferred height at the width it gets beside the icon.
        /// </summary>
        internal float Need(float t, float width, float margin, float band, float gap, float floor)
        {
            // Set before the font is touched, because changing the description's size already
            // needs undoing.
            modified = true;
            if (description.enableAutoSizing)
            {
                // Auto-sizing is off so the text is measured at size t, not at a size shrunk to
                // fit.
                description.enableAutoSizing = false;
            }
            if (description.fontSize != t)
            {
                description.fontSize = t;
            }
            float textHeight = description.GetPreferredValues(description.text ?? "", width, 0f).y;
            // With margin 4, top inset 8, band 20, gap 2, text 40 and bottom inset 6, the need is
            // 80; a floor of 100 would win instead.
            return Mathf.Max(margin + titleState.TopInset + band + gap + textHeight + descriptionState.BottomInset, floor);
        }

        internal void Apply(float need, float t, float band, float gap, float nameMax)
        {
            modified = true;
            if (!element.enabled) element.enabled = true;
            // Min and preferred are both set to need, so the layout gives the row exactly that
            // height.
            element.minHeight = need;
            element.preferredHeight = need;
            written = true;
            // Recorded so Restore can tell whether the height is still the mod's own.
            writtenHeight = need;

            float titleTopInset = titleState.TopInset;
            // Pins the name to the top: with a top inset of 8 and a band of 20 it spans from -28
            // to -8.
            titleState.SetY(title.rectTransform, 1f, 1f,
                -titleTopInset - band, -titleTopInset);
            if (title.fontSizeMax != nameMax) title.fontSizeMax = nameMax;

            // Spans the space under the name, down to the panel bottom. Auto-sizing is off
            // with its size written out, so the text does not shrink to fit.
            descriptionState.SetY(description.rectTransform, 0f, 1f,
                descriptionState.BottomInset, -(titleTopInset + band + gap));
            if (description.enableAutoSizing) description.enableAutoSizing = false;
            if (description.fontSize != t) description.fontSize = t;
            if (description.alignment != TextAlignmentOptions.TopLeft)
            {
                description.alignment = TextAlignmentOptions.TopLeft;
            }
        }

        internal void Restore()
        {
            if (!modified)
            {
                return;
            }
            // Cleared first, so a second call does nothing until the row is modified again.
            modified = false;
            if (title)
            {
                titleState.Restore(title);
            }
            if (description)
            {
                descriptionState.Restore(description);
            }
            if (element && written)
            {
                // Only a still-present mod value is the mod's own to undo.
                if (element.enabled
                    && Mathf.Approximately(element.minHeight, writtenHeight)
                    && Mathf.Approximately(element.preferredHeight, writtenHeight))
                {
                    element.enabled = elementEnabled;
                    element.minHeight = elementMin;
                    element.preferredHeight = elementPreferred;
                    element.flexibleHeight = elementFlexible;
                }
                // Cleared even when another writer's height was left in place, so a later Restore
                // never overwrites it.
                written = false;
            }
        }
    }
}
