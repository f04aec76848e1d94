using System;
using System.Collections.Generic;
using System.Text;
using RoR2.UI;
using UnityEngine;

namespace PhainonMod.Components
{
    /// <summary>
    /// One device per skill row: shifts the OTHER icons sideways, outward from the gauge's icon and in the
    /// row's own units, so the ring drawn around that icon does not overlap its neighbours.
    ///
    /// The shift is per SIDE. Only siblings that overlap the icon vertically are considered; a sibling whose
    /// span crosses the icon's centre is moved with its side but does not count as that side's wall.
    ///
    /// The move is computed against each sibling's original position and written as original + shift, so a
    /// later pass recomputes from the original, a release puts each sibling back where it was, and a sibling
    /// that something else has moved in the meantime is left where it is and no longer spaced.
    /// </summary>
    internal sealed class PhainonSkillRowSpacing : MonoBehaviour
    {
        private readonly List<Entry> entries = new List<Entry>();
        private readonly List<Candidate> candidates = new List<Candidate>();
        private readonly List<PhainonHudGauge> users = new List<PhainonHudGauge>();
        /// <summary>
        /// Siblings found moved by something else. Once added, a sibling is skipped by every later
        /// pass.
        /// </summary>
        private readonly HashSet<RectTransform> handsOff = new HashSet<RectTransform>();
        private readonly List<string> handsOffNames = new List<string>();
        private bool applied;
        private float padLeft;
        private float padRight;
        private float reachLeft, reachRight;
        private float marginIcon;
        private int leftCount, rightCount;
        private float gapLeft = float.NaN, gapRight = float.NaN;
        private float iconToRow = 1f;

        /// <summary>
        /// Shared corner buffer, refilled on each RowBounds call.
        /// </summary>
        private static readonly Vector3[] corners = new Vector3[4];

        private sealed class Entry
        {
            internal RectTransform rect;
            internal string name;
            internal Vector2 original;
            internal float shift;
            internal bool seen;
        }

        private struct Candidate
        {
            internal RectTransform rect;
            internal int side;       //< 0 left of the gauge's icon, > 0 right of it.
            internal bool spans;     //Its span crosses the icon centre.
            internal float edge;     //The inner edge of its span on that side: where the row's wall stands.
        }

        /// <summary>
        /// One spacing device per row, created on the first request.
        /// </summary>
        internal static PhainonSkillRowSpacing For(RectTransform row)
        {
            PhainonSkillRowSpacing s = row.GetComponent<PhainonSkillRowSpacing>();
            if (!s) s = row.gameObject.AddComponent<PhainonSkillRowSpacing>();
            return s;
        }

        /// <summary>
        /// ringLeft, ringRight and margin are in the icon's units and are turned into row units
        /// here. Each call recomputes the whole row from the original positions.
        /// </summary>
        internal void Apply(PhainonHudGauge user, RectTransform icon, float ringLeft, float ringRight, float margin)
        {
            if (!icon) return;
            PruneUsers();
            if (!users.Contains(user)) users.Add(user);

            RectTransform row = (RectTransform)transform;
            //Everything is measured against the ROW, so the ring and the neighbours share one unit.
            Vector2 center = icon.rect.center;
            Vector3 iconCenter = row.InverseTransformPoint(icon.TransformPoint(center));
            Vector3 unitRight = row.InverseTransformPoint(icon.TransformPoint(center + Vector2.right));
            // Row units per icon unit, taken from where a one-unit step right of the icon centre
            // lands. An icon scaled 0.8 inside the row gives 0.8. A near-zero result falls back to
            // 1.
            iconToRow = Mathf.Abs(unitRight.x - iconCenter.x);
            if (iconToRow < 1e-5f) iconToRow = 1f;

            float ringTop, ringBottom;
            // The ring's vertical band is taken as the icon's own bounds in the row.
            RowBounds(row, icon, out _, out _, out ringTop, out ringBottom);
            reachLeft = ringLeft * iconToRow;
            reachRight = ringRight * iconToRow;
            marginIcon = margin;
            float margin_row = margin * iconToRow;

            // Entries not marked seen by the end of this pass are restored.
            for (int i = 0; i < entries.Count; i++) entries[i].seen = false;
            candidates.Clear();
            for (int i = 0; i < row.childCount; i++)
            {
                RectTransform rect = row.GetChild(i) as RectTransform;
                if (!rect || rect == icon || !rect.gameObject.activeSelf || handsOff.Contains(rect)) continue;
                // Gauges on the row are never moved.
                if (rect.GetComponent<PhainonHudGauge>()) continue;
                Entry moved = Find(rect);
                float already = 0f;
                if (moved != null)
                {
                    // A sibling that is not where its last shift put it is left alone for good,
                    // and its entry is dropped without restoring.
                    if (!AtShift(moved)) { HandsOff(moved); entries.Remove(moved); continue; }
                    already = moved.shift;                //re-measure as if unmoved; the total is recomputed below
                }
                float xMin, xMax, yMin, yMax;
                RowBounds(row, rect, out xMin, out xMax, out yMin, out yMax);
                // Measured at the original position, so the pad does not compound pass after pass.
                xMin -= already;
                xMax -= already;
                //Neighbours that do not overlap the icon vertically are none of its business.
                bool vertical = Mathf.Min(yMax, ringBottom) - Mathf.Max(yMin, ringTop) > BandEpsilon;
                if (!vertical) continue;

                float mid = 0.5f * (xMin + xMax);
                int side = mid < iconCenter.x ? -1 : (mid > iconCenter.x ? 1 : 0);
                // A sibling centred exactly on the icon has no side and stays put.
                if (side == 0) continue;
                candidates.Add(new Candidate
                {
                    rect = rect, side = side, spans = xMin < iconCenter.x && xMax > iconCenter.x,
                    edge = side < 0 ? xMax : xMin
                });
            }

            //The nearest wall on each side, from siblings that do not span the icon.
            float wallLeft = float.NegativeInfinity;
            float wallRight = float.PositiveInfinity;
            foreach (Candidate c in candidates)
            {
                if (c.spans) continue;
                // The nearest wall is the largest right edge on the left and the smallest left
                // edge on the right.
                if (c.side < 0) wallLeft = Mathf.Max(wallLeft, c.edge);
                else wallRight = Mathf.Min(wallRight, c.edge);
            }
            // NaN marks a side with no wall, and that side gets no padding.
            gapLeft = float.IsNegativeInfinity(wallLeft) ? float.NaN : iconCenter.x - wallLeft;
            gapRight = float.IsPositiveInfinity(wallRight) ? float.NaN : wallRight - iconCenter.x;
            //Just enough padding per side for the ring plus the margin.
            padLeft = float.IsNaN(gapLeft) ? 0f : Mathf.Max(0f, reachLeft + margin_row - gapLeft);
            padRight = float.IsNaN(gapRight) ? 0f : Mathf.Max(0f, reachRight + margin_row - gapRight);
            leftCount = 0;
            rightCount = 0;
            StringBuilder movedLeft = new StringBuilder();
            StringBuilder movedRight = new StringBuilder();
            foreach (Candidate c in candidates)
            {
                RectTransform rect = c.rect;
                Entry entry = Find(rect);
                // Every sibling on a side, spanning or not, moves by that side's pad.
                float shift = c.side < 0 ? -padLeft : padRight;
                if (Mathf.Abs(shift) < 1e-4f)
                {
                    //Nothing asked of this side: the sibling goes back to its original place.
                    if (entry != null) { rect.anchoredPosition = entry.original; entries.Remove(entry); }
                    continue;
                }
                if (entry == null)
                {
                    // The original is recorded only on the first shift, so later passes keep
                    // measuring from the true place.
                    entry = new Entry { rect = rect, name = rect.name, original = rect.anchoredPosition };
                    entries.Add(entry);
                }
                entry.shift = shift;
                entry.seen = true;
                rect.anchoredPosition = entry.original + new Vector2(shift, 0f);
                StringBuilder bucket = c.side < 0 ? movedLeft : movedRight;
                bucket.Append(bucket.Length > 0 ? ", " : "").Append(rect.name).Append(c.spans ? " (spans the icon)" : "");
                if (c.side < 0) leftCount++; else rightCount++;
            }

            //Siblings spaced before but not this pass are put back.
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                Entry entry = entries[i];
                if (entry.seen) continue;
                RestoreEntry(entry);
                entries.RemoveAt(i);
            }
            applied = true;
            Log.Info("HUD gauge: spaced the skill row: left " + leftCount.ToString() + " sibling(s) by " +
                padLeft.ToString("0.#") + ", right " + rightCount.ToString() + " by " + padRight.ToString("0.#") +
                " (margin " + margin.ToString("0.##") + ") [row units; ring reaches " +
                reachLeft.ToString("0.#") + " / " + reachRight.ToString("0.#") + " from the R centre, nearest neighbour edges at " +
                Gap(gapLeft) + " / " + Gap(gapRight) + "; left: " + (movedLeft.Length > 0 ? movedLeft.ToString() : "-") +
                "; right: " + (movedRight.Length > 0 ? movedRight.ToString() : "-") +
                (handsOff.Count > 0 ? "; hands-off: " + string.Join(", ", handsOffNames.ToArray()) : "") + "].");
        }

        /// <summary>
        /// The row is put back only when no live gauge still uses it.
        /// </summary>
        internal void Release(PhainonHudGauge user, string why)
        {
            users.Remove(user);
            PruneUsers();
            if (users.Count == 0) RestoreAll(why);
        }

        private void RestoreAll(string why)
        {
            int restored = 0, gone = 0, leftAlone = 0;
            foreach (Entry entry in entries)
            {
                // Destroyed siblings are counted as gone and dropped.
                if (!entry.rect) { gone++; continue; }
                if (RestoreEntry(entry)) restored++; else leftAlone++;
            }
            bool hadEntries = entries.Count > 0;
            entries.Clear();
            applied = false;
            padLeft = padRight = 0f;
            leftCount = rightCount = 0;
            if (hadEntries) Log.Info("HUD gauge: restored the skill row: " + restored.ToString() + " sibling(s) back (" + why + ")" +
                (gone > 0 ? ", " + gone.ToString() + " already gone" : "") +
                (leftAlone > 0 ? ", " + leftAlone.ToString() + " left alone (moved by something else)" : "") + ".");
        }

        private bool RestoreEntry(Entry entry)
        {
            if (!entry.rect) return false;
            // A sibling moved elsewhere stays where it is and joins the hands-off set.
            if (!AtShift(entry)) { HandsOff(entry); return false; }
            entry.rect.anchoredPosition = entry.original;
            return true;
        }

        private void HandsOff(Entry entry)
        {
            if (!entry.rect) return;
            Vector2 found = entry.rect.anchoredPosition;
            Vector2 expected = entry.original + new Vector2(entry.shift, 0f);
            Log.Warning("HUD gauge: " + entry.name + " was moved by something else while spaced (now (" +
                found.x.ToString("0.##") + ", " + found.y.ToString("0.##") + "), expected (" + expected.x.ToString("0.##") +
                ", " + expected.y.ToString("0.##") + ")); left where it is and no longer spaced on this HUD.");
            handsOff.Add(entry.rect);
            handsOffNames.Add(entry.name);
        }

        private static bool AtShift(Entry entry)
        {
            Vector2 now = entry.rect.anchoredPosition;
            Vector2 expected = entry.original + new Vector2(entry.shift, 0f);
            // Both axes must be within 0.01 of the expected position.
            return Mathf.Abs(now.x - expected.x) < PositionTolerance && Mathf.Abs(now.y - expected.y) < PositionTolerance;
        }

        private const float PositionTolerance = 0.01f;
        //Least vertical overlap, in row units, for a sibling to count as a neighbour of the icon.
        private const float BandEpsilon = 0.5f;

        private Entry Find(RectTransform rect)
        {
            foreach (Entry entry in entries) if (entry.rect == rect) return entry;
            return null;
        }

        private void PruneUsers()
        {
            for (int i = users.Count - 1; i >= 0; i--) if (!users[i]) users.RemoveAt(i);
        }

        private static void RowBounds(RectTransform row, RectTransform rect, out float xMin, out float xMax, out float yMin, out float yMax)
        {
            rect.GetWorldCorners(corners);
            xMin = yMin = float.PositiveInfinity;
            xMax = yMax = float.NegativeInfinity;
            for (int i = 0; i < 4; i++)
            {
                Vector3 local = row.InverseTransformPoint(corners[i]);
                xMin = Mathf.Min(xMin, local.x);
                xMax = Mathf.Max(xMax, local.x);
                yMin = Mathf.Min(yMin, local.y);
                yMax = Mathf.Max(yMax, local.y);
            }
        }

        private static string Gap(float gap) { return float.IsNaN(gap) ? "none" : gap.ToString("0.#"); }

        internal float ShiftOf(Transform child)
        {
            // Returns zero for a sibling that is not currently spaced.
            foreach (Entry entry in entries) if ((Transform)entry.rect == child) return entry.shift;
            return 0f;
        }

        internal string Describe()
        {
            string pending = handsOff.Count > 0 ? ", hands-off: " + string.Join(", ", handsOffNames.ToArray()) : "";
            if (!applied) return "not applied" + pending + ", " + users.Count.ToString() + " gauge(s)";
            return "left " + leftCount.ToString() + " by " + padLeft.ToString("0.#") + ", right " + rightCount.ToString() +
                " by " + padRight.ToString("0.#") + " (margin " + marginIcon.ToString("0.##") + "; row units, icon " +
                "x" + iconToRow.ToString("0.###") + "; ring reaches " + reachLeft.ToString("0.#") + " / " + reachRight.ToString("0.#") + ", neighbours at " +
                Gap(gapLeft) + " / " + Gap(gapRight) + ")" + pending + ", " + users.Count.ToString() + " gauge(s)";
        }

        internal void Dump(List<string> lines)
        {
            foreach (Entry entry in entries)
            {
                if (!entry.rect) { lines.Add("spaced " + entry.name + ": gone"); continue; }
                Vector2 now = entry.rect.anchoredPosition;
                lines.Add("spaced " + entry.name + ": original (" + entry.original.x.ToString("0.##") + ", " + entry.original.y.ToString("0.##") + "), shift " +
                    entry.shift.ToString("0.##") + ", now (" + now.x.ToString("0.##") + ", " + now.y.ToString("0.##") + ")" +
                    (AtShift(entry) ? "" : " MOVED BY SOMETHING ELSE"));
            }
        }
    }
}
