// Stand-in for TextMeshPro (absent here): TMP_Text holding its text and settings; preferred sizes are computed plainly (0.5 x fontSize per character, 1.2 x fontSize per line, greedy word wrap).
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Text : MaskableGraphic, ILayoutElement
    {
        private Material sharedMaterial;
        private TMP_FontAsset fontAsset;

        public virtual string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;
        public Vector4 margin { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;
        public bool richText { get; set; } = true;
        public float characterSpacing { get; set; }

        public TMP_FontAsset font
        {
            get => fontAsset;
            set { fontAsset = value; sharedMaterial = value ? value.material : null; }
        }

        public Material fontSharedMaterial { get => sharedMaterial ? sharedMaterial : (font ? font.material : null); set => sharedMaterial = value; }
        public override Material material { get => fontSharedMaterial; set => fontSharedMaterial = value; }

        public void SetText(string sourceText) => text = sourceText;

        public float preferredWidth => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity).x;
        public float preferredHeight => GetPreferredValues(text, WrapWidth, float.PositiveInfinity).y;
        public virtual float minWidth => 0f;
        public virtual float minHeight => 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;

        private float WrapWidth => rectTransform ? rectTransform.rect.width : float.PositiveInfinity;

        public Vector2 GetPreferredValues() => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity);
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(text, width, height);
        public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity);

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            // fontStyle and alignment play no part in these sizes, unlike TextMeshPro, where bold
            // and upper-case styles change glyph widths.
            float charWidth = 0.5f * fontSize + characterSpacing * fontSize / 100f;
            float available = width - margin.x - margin.z;
            var lines = Lines(text ?? "", enableWordWrapping && available > 0f && !float.IsInfinity(available) ? Mathf.Max(1, Mathf.FloorToInt(available / charWidth)) : int.MaxValue);
            int longest = 0;
            foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
            return new Vector2(longest * charWidth + margin.x + margin.z, lines.Count * 1.2f * fontSize + margin.y + margin.w);
        }

        // The visible lines: tags removed when rich text is on, split at line breaks, then wrapped at word boundaries to at most perLine characters.
        private List<string> Lines(string source, int perLine)
        {
            if (richText)
            {
                var plain = new StringBuilder();
                bool inTag = false;
                foreach (char c in source)
                {
                    // Anything between < and > is dropped here, whether or not it is a tag
                    // TextMeshPro knows. TextMeshPro shows unknown tags as plain text.
                    if (c == '<') inTag = true;
                    else if (c == '>' && inTag) inTag = false;
                    else if (!inTag) plain.Append(c);
                }
                source = plain.ToString();
            }
            var lines = new List<string>();
            foreach (string paragraph in source.Replace("\r", "").Split('\n'))
            {
                string rest = paragraph;
                while (rest.Length > perLine)
                {
                    int cut = rest.LastIndexOf(' ', perLine);
                    if (cut <= 0) cut = perLine;
                    lines.Add(rest.Substring(0, cut));
                    rest = rest.Substring(cut).TrimStart(' ');
                }
                lines.Add(rest);
            }
            return lines;
        }
    }
}
