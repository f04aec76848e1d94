// Stand-in for TextMeshPro (absent here): a reader for a TrueType/OpenType file's face names ('name' table) and character map ('cmap' formats 4 and 12); nothing is rasterised.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TMPro
{
    internal sealed class FontFile
    {
        internal string familyName = "", styleName = "";
        internal readonly Dictionary<uint, uint> glyphs = new Dictionary<uint, uint>();

        private readonly byte[] data;
        private int U16(int at) => (data[at] << 8) | data[at + 1];
        private uint U32(int at) => (uint)((data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3]);

        private FontFile(byte[] data) { this.data = data; }

        // Null for a missing file or one that is not a TrueType/OpenType font.
        internal static FontFile Read(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            var file = new FontFile(File.ReadAllBytes(path));
            try { return file.Parse() ? file : null; }
            catch (System.IndexOutOfRangeException) { return null; }
        }

        private bool Parse()
        {
            if (data.Length < 12) return false;
            uint version = U32(0);
            if (version != 0x00010000u && version != 0x4F54544Fu && version != 0x74727565u) return false;
            int tables = U16(4);
            int name = -1, cmap = -1;
            for (int i = 0; i < tables; i++)
            {
                int record = 12 + i * 16;
                string tag = Encoding.ASCII.GetString(data, record, 4);
                if (tag == "name") name = (int)U32(record + 8);
                if (tag == "cmap") cmap = (int)U32(record + 8);
            }
            if (name < 0 || cmap < 0) return false;
            ReadNames(name);
            ReadCharacterMap(cmap);
            return true;
        }

        private void ReadNames(int table)
        {
            int count = U16(table + 2), strings = table + U16(table + 4);
            for (int i = 0; i < count; i++)
            {
                int record = table + 6 + i * 12;
                int platform = U16(record), id = U16(record + 6), length = U16(record + 8), offset = U16(record + 10);
                if (id != 1 && id != 2) continue;
                string text = platform == 1 ? Encoding.ASCII.GetString(data, strings + offset, length)
                    : Encoding.BigEndianUnicode.GetString(data, strings + offset, length);
                if (id == 1 && (familyName == "" || platform == 3)) familyName = text;
                if (id == 2 && (styleName == "" || platform == 3)) styleName = text;
            }
        }

        private void ReadCharacterMap(int table)
        {
            int count = U16(table + 2);
            for (int i = 0; i < count; i++)
            {
                int record = table + 4 + i * 8;
                int platform = U16(record), encoding = U16(record + 2);
                if (!(platform == 0 || (platform == 3 && (encoding == 1 || encoding == 10)))) continue;
                int sub = table + (int)U32(record + 4);
                int format = U16(sub);
                if (format == 4) ReadFormat4(sub);
                else if (format == 12) ReadFormat12(sub);
            }
        }

        private void ReadFormat4(int sub)
        {
            int segments = U16(sub + 6) / 2;
            int ends = sub + 14, starts = ends + segments * 2 + 2, deltas = starts + segments * 2, ranges = deltas + segments * 2;
            for (int s = 0; s < segments; s++)
            {
                int end = U16(ends + s * 2), start = U16(starts + s * 2), delta = U16(deltas + s * 2), rangeAt = ranges + s * 2, range = U16(rangeAt);
                for (int c = start; c <= end && c != 0xFFFF; c++)
                {
                    int glyph = range == 0 ? (c + delta) & 0xFFFF : U16(rangeAt + range + (c - start) * 2);
                    if (range != 0 && glyph != 0) glyph = (glyph + delta) & 0xFFFF;
                    if (glyph != 0) glyphs[(uint)c] = (uint)glyph;
                }
            }
        }

        private void ReadFormat12(int sub)
        {
            uint groups = U32(sub + 12);
            for (uint g = 0; g < groups; g++)
            {
                int group = sub + 16 + (int)g * 12;
                uint start = U32(group), end = U32(group + 4), glyph = U32(group + 8);
                for (uint c = start; c <= end && c - start < 0x10000; c++) glyphs[c] = glyph + (c - start);
            }
        }
    }
}
