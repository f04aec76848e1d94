/*
 * Builds Phainon's item display rule set from Merc's by seating one anchor per Merc ChildLocator
 * entry on Phainon's skeleton, and renaming the matching parented rules onto those anchors. Build
 * runs BuildInternal, which reads poses from Merc's body prefab and from Phainon's rig relative to
 * the given model base. For each entry it adds a socket under a rig bone, plus an optional second
 * socket on the Khaslana rig. It then adds an anchor under the united children that a
 * ParentConstraint pins to those sockets. Once a set exists, a single load-time check counts the
 * catalog groups it resolves and regenerates them if none do. Entries, RuleSet, SizeRatio and
 * Summary keep the last build's results for diagnostics.
 */
using RoR2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;

namespace PhainonMod.Survivors
{
    // Item displays on Phainon's own bones: Merc's ruleset is copied, and every parented rule
    // that names one of Merc's ChildLocator entries is renamed to an Item* entry seated on
    // Phainon's skeleton at the pose that entry has on Merc, scaled by the head ratio.
    internal static class PhainonItemDisplays
    {
        /// <summary>
        /// Addressable key for Merc's rule set; BuildInternal loads it with no legacy path.
        /// </summary>
        internal const string MercRuleSetKey = "RoR2/Base/Merc/idrsMerc.asset";
        /// <summary>
        /// Merc's body prefab supplies the ChildLocator and model base that all Merc poses are
        /// measured against.
        /// </summary>
        internal const string MercBodyKey = "RoR2/Base/Merc/MercBody.prefab";
        internal const string MercBodyLegacyPath = "Prefabs/CharacterBodies/MercBody";
        internal const string RuleSetName = "idrsPhainon";
        /// <summary>
        /// Prefix that turns a Merc entry name such as "Head" into the locator entry "ItemHead";
        /// rule remapping relies on the same prefix.
        /// </summary>
        internal const string EntryPrefix = "Item";
        internal const string SocketPrefix = "ItemSocket";
        internal const string UnitedChildrenName = "UnitedChildren";
        private const string SwordBaseEntry = "SwordBase";
        private const string SwordTipEntry = "SwordTip";
        /// <summary>
        /// Marker bone names in Specs that Bone resolves to the weapon grip and tip transforms
        /// instead of skeleton bones.
        /// </summary>
        private const string GripToken = "<grip>";
        private const string TipToken = "<tip>";
        private const string PhainonGripBone = "weapon_JNT";
        private const string KhaslanaGripBone = "WeaponA_01_JNT";
        // Always falls back to 1 outside a sane range, before anything moves.
        private const float MinRatio = 0.5f, MaxRatio = 2f;
        /// <summary>
        /// A Merc "Base" child below this fraction of Merc's head height counts as a ground root
        /// and is seated on "Main" instead of the hips.
        /// </summary>
        private const float GroundRootFraction = 0.25f;

        /// <summary>
        /// Keeps CheckRuntimeValues to one registration across repeated successful builds.
        /// </summary>
        private static bool onLoadHooked;

        /// <summary>
        /// The last built set, or null after a failed or skipped build; config-off returns null
        /// without changing it.
        /// </summary>
        internal static ItemDisplayRuleSet RuleSet { get; private set; }
        // The ratio a successful build fitted (1 when it could not be built, or came out of range).
        internal static float SizeRatio { get; private set; } = 1f;
        /// <summary>
        /// One-line outcome of the last Build call: why it was skipped or failed, or the counts of
        /// a successful build.
        /// </summary>
        internal static string Summary { get; private set; } = "not built";

        /// <summary>
        /// Per-anchor diagnostics, cleared at the start of each BuildInternal and filled only for
        /// entries that got an anchor.
        /// </summary>
        internal static readonly List<Entry> Entries = new List<Entry>();

        /// <summary>
        /// One seating rule: merc names the Merc locator entry, bone the Phainon bone to seat on,
        /// and axisChild a bone whose direction from bone fixes the Khaslana axis correction. The
        /// four optional names give a Merc segment and the matching Phainon segment used for the
        /// swing.
        /// </summary>
        private sealed class Spec
        {
            internal readonly string merc, bone, axisChild;
            internal readonly string mercFrom, mercTo, ourFrom, ourTo;
            /// <summary>
            /// A swing needs all four segment names, but only mercFrom is tested, so every Spec
            /// that has a swing passes all four.
            /// </summary>
            internal bool HasSwing { get { return mercFrom != null; } }
            internal Spec(string merc, string bone, string axisChild,
                          string mercFrom = null, string mercTo = null, string ourFrom = null, string ourTo = null)
            {
                this.merc = merc;
                this.bone = bone;
                this.axisChild = axisChild;
                this.mercFrom = mercFrom;
                this.mercTo = mercTo;
                this.ourFrom = ourFrom;
                this.ourTo = ourTo;
            }
        }

        /// <summary>
        /// Diagnostics for one seated entry, plus the anchor Transform that the item displays
        /// follow.
        /// </summary>
        internal sealed class Entry
        {
            internal string mercName;
            internal string locatorName;
            internal string phainonBone;
            internal string khaslanaBone;
            internal Vector3 socketEuler;
            internal Vector3 khaslanaSocketEuler;
            internal float swingDegrees;
            internal Vector3 mercScale;
            internal Vector3 anchorScale;
            /// <summary>
            /// Merc child height scaled by the size ratio minus Phainon's bone height, both in
            /// metres along the model base's up axis.
            /// </summary>
            internal float heightMismatch;
            internal int rules;
            internal Transform anchor;
            /// <summary>
            /// Stays at -1 when no Khaslana axis correction was measured; otherwise it holds the
            /// angle between the two rigs' child directions.
            /// </summary>
            internal float khaslanaDegrees = -1f;
        }

        /// <summary>
        /// Name lookup over a rig filled breadth-first, so when names repeat, the shallowest match
        /// is kept and the first sibling wins at equal depth.
        /// </summary>
        private sealed class BoneIndex
        {
            private readonly Dictionary<string, Transform> byName = new Dictionary<string, Transform>();

            internal BoneIndex(Transform rig)
            {
                Queue<Transform> queue = new Queue<Transform>();
                queue.Enqueue(rig);
                while (queue.Count > 0)
                {
                    Transform current = queue.Dequeue();
                    if (!byName.ContainsKey(current.name))
                    {
                        byName[current.name] = current;
                    }
                    for (int i = 0; i < current.childCount; i++)
                    {
                        queue.Enqueue(current.GetChild(i));
                    }
                }
            }

            /// <summary>
            /// Returns null for a null name as well as an unknown one, so optional names such as a
            /// missing axisChild can be passed straight in.
            /// </summary>
            internal Transform Find(string name)
            {
                Transform found;
                if (name == null || !byName.TryGetValue(name, out found))
                {
                    return null;
                }
                return found;
            }
        }

        /// <summary>
        /// Seating table in a fixed order; each Spec that resolves adds one anchor. The hand specs
        /// use the forearm segment for their swing, and the finger specs measure from hand to
        /// finger.
        /// </summary>
        private static readonly Spec[] Specs = new Spec[]
        {
            new Spec("Base", "Root_M", "Spine1_M"),
            new Spec("Pelvis", "Root_M", "Spine1_M"),
            new Spec("Stomach", "Spine1_M", "Spine2_M"),
            new Spec("Chest", "Chest_M", "Neck_M"),
            new Spec("Neck", "Neck_M", "Head_M"),
            new Spec("Head", "Head_M", null),
            new Spec("ClavicleL", "Scapula_L", "Shoulder_L", "ClavicleL", "UpperArmL", "Scapula_L", "Shoulder_L"),
            new Spec("ClavicleR", "Scapula_R", "Shoulder_R", "ClavicleR", "UpperArmR", "Scapula_R", "Shoulder_R"),
            new Spec("UpperArmL", "Shoulder_L", "Elbow_L", "UpperArmL", "LowerArmL", "Shoulder_L", "Elbow_L"),
            new Spec("UpperArmR", "Shoulder_R", "Elbow_R", "UpperArmR", "LowerArmR", "Shoulder_R", "Elbow_R"),
            new Spec("LowerArmL", "Elbow_L", "Wrist_L", "LowerArmL", "HandL", "Elbow_L", "Wrist_L"),
            new Spec("LowerArmR", "Elbow_R", "Wrist_R", "LowerArmR", "HandR", "Elbow_R", "Wrist_R"),
            new Spec("HandL", "Wrist_L", "MiddleFinger1_L", "LowerArmL", "HandL", "Elbow_L", "Wrist_L"),
            new Spec("HandR", "Wrist_R", "MiddleFinger1_R", "LowerArmR", "HandR", "Elbow_R", "Wrist_R"),
            new Spec("Finger22R", "IndexFinger2_R", "IndexFinger3_R", "HandR", "Finger22R", "Wrist_R", "IndexFinger2_R"),
            new Spec("Finger42R", "RingFinger2_R", "RingFinger3_R", "HandR", "Finger42R", "Wrist_R", "RingFinger2_R"),
            new Spec("ThighL", "Hip_L", "Knee_L", "ThighL", "CalfL", "Hip_L", "Knee_L"),
            new Spec("ThighR", "Hip_R", "Knee_R", "ThighR", "CalfR", "Hip_R", "Knee_R"),
            new Spec("CalfL", "Knee_L", "Ankle_L", "CalfL", "FootL", "Knee_L", "Ankle_L"),
            new Spec("CalfR", "Knee_R", "Ankle_R", "CalfR", "FootR", "Knee_R", "Ankle_R"),
            new Spec("FootL", "Ankle_L", "Toes_L"),
            new Spec("FootR", "Ankle_R", "Toes_R"),
            new Spec("SwordBase", GripToken, TipToken, "SwordBase", "SwordEnd", GripToken, TipToken)
        };

        // Per-entry socket offsets, in the anchor's scaled socket space.
        private static readonly Dictionary<string, Vector3> EntryOffsets = new Dictionary<string, Vector3>();

        // Keyed by key asset name and rule index; a null child name or channel keeps the catalog rule's own value.
        private static readonly Dictionary<(string keyAsset, int rule), (string childName, Vector3? pos, Vector3? angles, Vector3? scale)> RuleOverrides =
            new Dictionary<(string keyAsset, int rule), (string childName, Vector3? pos, Vector3? angles, Vector3? scale)>();

        /// <summary>
        /// Entry point; a failure never throws out of here, and it leaves RuleSet null and Summary
        /// set to "failed (ExceptionType)".
        /// </summary>
        internal static ItemDisplayRuleSet Build(GameObject union, ChildLocator locator, Transform modelBase, ParentConstraintSwitcher switcher)
        {
            if (!Modules.Config.itemDisplays.Value)
            {
                Summary = "off ('Item Displays' config)";
                Log.Info("ItemDisplays: 'Item Displays' is off; no item displays on Phainon");
                return null;
            }
            try
            {
                RuleSet = BuildInternal(union, locator, modelBase, switcher);
            }
            catch (Exception e)
            {
                RuleSet = null;
                Summary = "failed (" + e.GetType().Name + ")";
                Log.Error(string.Format("ItemDisplays: building {0} threw; no item displays: {1}", RuleSetName, e));
            }
            // The runtime check is deferred to RoR2Application.onLoad when the catalogs are not
            // loaded yet, because CountResolved reads the item, equipment and key item catalogs.
            if (RuleSet && !onLoadHooked)
            {
                onLoadHooked = true;
                if (RoR2Application.loadFinished)
                {
                    CheckRuntimeValues();
                }
                else
                {
                    RoR2Application.onLoad += CheckRuntimeValues;
                }
            }
            return RuleSet;
        }

        /// <summary>
        /// Expects the union to hold a "PhainonRig" child; "KhaslanaRig" and "UnitedChildren" are
        /// optional, and anchors fall back to the union itself when the latter is absent.
        /// </summary>
        private static ItemDisplayRuleSet BuildInternal(GameObject union, ChildLocator locator, Transform modelBase, ParentConstraintSwitcher switcher)
        {
            // Cleared before the early returns, so a skipped build leaves no stale diagnostics.
            Entries.Clear();
            ItemDisplayRuleSet mercRuleSet = Modules.Asset.Load<ItemDisplayRuleSet>(MercRuleSetKey, null);
            GameObject mercBody = Modules.Asset.Load<GameObject>(MercBodyKey, MercBodyLegacyPath);
            ModelLocator mercModelLocator = mercBody ? mercBody.GetComponent<ModelLocator>() : null;
            Transform mercModel = mercModelLocator ? mercModelLocator.modelTransform : null;
            // Prefers the model locator's base transform and falls back to the model's parent,
            // matching the modelBase frame used for Phainon.
            Transform mercBase = mercModelLocator && mercModelLocator.modelBaseTransform
                ? mercModelLocator.modelBaseTransform
                : (mercModel ? mercModel.parent : null);
            ChildLocator mercLocator = mercModel ? mercModel.GetComponent<ChildLocator>() : null;
            Transform phainonRig = union.transform.Find("PhainonRig");
            Transform khaslanaRig = PhainonModel.HasKhaslanaRig ? union.transform.Find("KhaslanaRig") : null;
            Transform united = union.transform.Find(UnitedChildrenName);

            List<string> missing = new List<string>();
            if (!mercRuleSet)
            {
                missing.Add("no RoR2/Base/Merc/idrsMerc.asset");
            }
            if (!mercLocator || !mercBase)
            {
                missing.Add("no ChildLocator/ModelBase on RoR2/Base/Merc/MercBody.prefab's model");
            }
            if (!phainonRig)
            {
                missing.Add("no 'PhainonRig' child");
            }
            if (!locator)
            {
                missing.Add("no ChildLocator on the union");
            }
            // All missing prerequisites are gathered first so the summary names every one, not
            // just the first.
            if (missing.Count > 0)
            {
                Summary = "not built (" + string.Join("; ", missing) + ")";
                Log.Warning("ItemDisplays: " + Summary + "; no item displays");
                return null;
            }
            if (!united)
            {
                united = union.transform;
            }

            BoneIndex phainonBones = new BoneIndex(phainonRig);
            BoneIndex khaslanaBones = khaslanaRig ? new BoneIndex(khaslanaRig) : null;

            Transform mercHeadChild = mercLocator.FindChild("Head");
            Transform ourHeadBone = phainonBones.Find("Head_M");
            float mercHead = mercHeadChild ? Pos(mercBase, mercHeadChild).y : 0f;
            float ourHead = ourHeadBone ? Pos(modelBase, ourHeadBone).y : 0f;
            // The head height ratio scales each anchor; for example Phainon's head at 1.8 m over
            // Merc's at 1.5 m gives 1.2. If either height is 0.1 m or less, the ratio is 0, which
            // falls outside the range and becomes 1.
            float ratio = mercHead > 0.1f && ourHead > 0.1f ? ourHead / mercHead : 0f;
            string ratioNote = string.Format("Head {0:0.000} / Merc {1:0.000} m", ourHead, mercHead);
            if (ratio < MinRatio || ratio > MaxRatio)
            {
                Log.Warning(string.Format("ItemDisplays: size ratio {0:0.###} ({1}) out of [{2}, {3}]; using 1", ratio, ratioNote, MinRatio, MaxRatio));
                ratio = 1f;
                ratioNote += ", fallback 1";
            }
            SizeRatio = ratio;

            // Merc entries whose seat depends on where Merc's own child sits.
            Dictionary<string, (string bone, string axis, string note)> remaps = new Dictionary<string, (string bone, string axis, string note)>();
            // With Merc's base child at 0.1 m and head at 1.5 m, baseHeight is about 0.067, below
            // 0.25, so "Base" moves to "Main" and gets no axis child.
            Transform mercBaseChild = mercLocator.FindChild("Base");
            if (mercBaseChild && mercHead > 0.1f)
            {
                float baseHeight = Pos(mercBase, mercBaseChild).y / mercHead;
                if (baseHeight < GroundRootFraction)
                {
                    remaps["Base"] = ("Main", null, string.Format("Merc base at {0:0.00} of its head height (ground root)", baseHeight));
                }
                else
                {
                    remaps["Base"] = ("Root_M", "Spine1_M", string.Format("Merc base at {0:0.00} of its head height (hips)", baseHeight));
                }
            }
            Transform mercStomach = mercLocator.FindChild("Stomach");
            Transform spine1 = phainonBones.Find("Spine1_M");
            Transform spine2 = phainonBones.Find("Spine2_M");
            if (mercStomach && spine1 && spine2 && mercHead > 0.1f && ourHead > 0.1f)
            {
                float stomachHeight = Pos(mercBase, mercStomach).y / mercHead;
                float spine1Height = Pos(modelBase, spine1).y / ourHead;
                float spine2Height = Pos(modelBase, spine2).y / ourHead;
                // Picks the Phainon spine bone nearest Merc's stomach in head-relative height; for
                // example stomach 0.60, Spine1_M 0.55 and Spine2_M 0.68 give differences 0.05 and
                // 0.08, so it stays on Spine1_M.
                bool upper = Mathf.Abs(spine2Height - stomachHeight) < Mathf.Abs(spine1Height - stomachHeight);
                string note = string.Format("Merc stomach {0:0.00}, Spine1_M {1:0.00}, Spine2_M {2:0.00} of head height", stomachHeight, spine1Height, spine2Height);
                remaps["Stomach"] = upper ? ("Spine2_M", "Chest_M", note) : ("Spine1_M", "Spine2_M", note);
            }

            // Grip and tip come first from the sources of the union's sword ParentConstraints,
            // index 0 for Phainon and 1 for Khaslana, then from fixed bone names. Khaslana's tip
            // has no fallback, so a missing source leaves it null.
            Transform[] grip = new Transform[]
            {
                SourceOf(locator, SwordBaseEntry, 0) ?? phainonBones.Find(PhainonGripBone),
                SourceOf(locator, SwordBaseEntry, 1) ?? khaslanaBones?.Find(KhaslanaGripBone)
            };
            Transform[] tip = new Transform[]
            {
                SourceOf(locator, SwordTipEntry, 0) ?? locator.FindChild(SwordTipEntry),
                SourceOf(locator, SwordTipEntry, 1)
            };

            // rig 0 is Phainon's, rig 1 Khaslana's; the sword tokens resolve to the weapon transforms.
            Transform Bone(int rig, string name)
            {
                if (name == GripToken)
                {
                    return grip[rig];
                }
                if (name == TipToken)
                {
                    return tip[rig];
                }
                if (rig != 0)
                {
                    return khaslanaBones?.Find(name);
                }
                return phainonBones.Find(name);
            }

            // Counts Merc's parented rules per child name for Entry.rules; null child names are
            // not counted.
            Dictionary<string, int> parentedByChild = new Dictionary<string, int>();
            KeyAssetRuleGroupsOf(mercRuleSet, out ItemDisplayRuleSet.KeyAssetRuleGroup[] sourceGroups);
            foreach (ItemDisplayRuleSet.KeyAssetRuleGroup group in sourceGroups)
            {
                foreach (ItemDisplayRule rule in group.displayRuleGroup.rules ?? new ItemDisplayRule[0])
                {
                    if (rule.ruleType == ItemDisplayRuleType.ParentedPrefab && rule.childName != null)
                    {
                        int count;
                        parentedByChild.TryGetValue(rule.childName, out count);
                        parentedByChild[rule.childName] = count + 1;
                    }
                }
            }

            List<ParentConstraint> constraints = new List<ParentConstraint>();
            List<string> skipped = new List<string>();
            int khaslanaSockets = 0;
            // United's scale relative to the model base, so anchor scales can be set as scales
            // relative to the model base.
            Vector3 unitedScale = Div(united.lossyScale, modelBase.lossyScale);
            foreach (Spec spec in Specs)
            {
                string boneName = spec.bone;
                string axisName = spec.axisChild;
                (string bone, string axis, string note) remap;
                // A remap replaces both the bone and the axis child, so the Khaslana correction
                // follows the new seat.
                if (remaps.TryGetValue(spec.merc, out remap))
                {
                    boneName = remap.bone;
                    axisName = remap.axis;
                }
                Transform mercChild = mercLocator.FindChild(spec.merc);
                Transform bone = Bone(0, boneName);
                // The skip reason tells a missing Merc entry apart from a missing Phainon bone,
                // and the summary reports it.
                if (!mercChild || !bone)
                {
                    skipped.Add(spec.merc + " (" + (mercChild ? "no Phainon bone '" + boneName + "'" : "no Merc entry") + ")");
                    continue;
                }

                // Both poses are taken relative to their own model bases, which cancels any world
                // placement difference between the two prefabs.
                Quaternion mercRotation = Rot(mercBase, mercChild);
                Quaternion boneRotation = Rot(modelBase, bone);
                Quaternion swing = Quaternion.identity;
                float swingDegrees = 0f;
                if (spec.HasSwing)
                {
                    Transform mercFrom = mercLocator.FindChild(spec.mercFrom);
                    Transform mercTo = mercLocator.FindChild(spec.mercTo);
                    Transform ourFrom = Bone(0, spec.ourFrom);
                    Transform ourTo = Bone(0, spec.ourTo);
                    if (mercFrom && mercTo && ourFrom && ourTo)
                    {
                        Vector3 mercDirection = Pos(mercBase, mercTo) - Pos(mercBase, mercFrom);
                        Vector3 ourDirection = Pos(modelBase, ourTo) - Pos(modelBase, ourFrom);
                        // Zero-length segments leave the swing at identity, because FromToRotation
                        // has no defined result for them.
                        if (mercDirection.sqrMagnitude > 1e-08f && ourDirection.sqrMagnitude > 1e-08f)
                        {
                            swing = Quaternion.FromToRotation(mercDirection, ourDirection);
                            swingDegrees = Vector3.Angle(mercDirection, ourDirection);
                        }
                    }
                }
                // The socket's world rotation becomes modelBase.rotation * swing * mercRotation.
                // That is Merc's child orientation, swung so Merc's limb direction lines up with
                // Phainon's, and written local to the bone so it follows the bone when animated.
                Quaternion socketRotation = Quaternion.Inverse(boneRotation) * swing * mercRotation;
                Transform socket = CreateSocket(bone, spec.merc, socketRotation);
                int ruleCount;
                Entry entry = new Entry
                {
                    mercName = spec.merc,
                    locatorName = EntryPrefix + spec.merc,
                    phainonBone = bone.name,
                    socketEuler = socketRotation.eulerAngles,
                    swingDegrees = swingDegrees,
                    mercScale = Div(mercChild.lossyScale, mercBase.lossyScale),
                    heightMismatch = Pos(mercBase, mercChild).y * ratio - Pos(modelBase, bone).y,
                    rules = parentedByChild.TryGetValue(spec.merc, out ruleCount) ? ruleCount : 0
                };

                Transform khaslanaSocket = null;
                // The Khaslana socket is seated on the bone of the same name, so it only exists
                // when Khaslana's rig has that name.
                Transform khaslanaBone = khaslanaBones != null ? Bone(1, boneName) : null;
                if (khaslanaBone)
                {
                    // Corrects for the two rigs using different local axes on the same bone. The
                    // offset to the axis child is measured in each bone's own space, and the
                    // rotation between them is applied in bone-local space before the socket
                    // rotation. Roll about that direction is not recovered.
                    Quaternion convention = Quaternion.identity;
                    Transform ourAxis = axisName != null ? Bone(0, axisName) : null;
                    Transform khaslanaAxis = axisName != null ? Bone(1, axisName) : null;
                    if (ourAxis && khaslanaAxis)
                    {
                        Vector3 ourLocal = bone.InverseTransformDirection(ourAxis.position - bone.position);
                        Vector3 khaslanaLocal = khaslanaBone.InverseTransformDirection(khaslanaAxis.position - khaslanaBone.position);
                        if (ourLocal.sqrMagnitude > 1e-10f && khaslanaLocal.sqrMagnitude > 1e-10f)
                        {
                            convention = Quaternion.FromToRotation(ourLocal, khaslanaLocal);
                            entry.khaslanaDegrees = Vector3.Angle(ourLocal, khaslanaLocal);
                        }
                    }
                    Quaternion khaslanaRotation = convention * socketRotation;
                    khaslanaSocket = CreateSocket(khaslanaBone, spec.merc, khaslanaRotation);
                    entry.khaslanaBone = khaslanaBone.name;
                    entry.khaslanaSocketEuler = khaslanaRotation.eulerAngles;
                    khaslanaSockets++;
                }

                // Anchors sit under the united children, not under a rig, so one anchor can follow
                // either form through its constraint sources.
                GameObject anchorObject = new GameObject(entry.locatorName);
                Transform anchor = anchorObject.transform;
                anchor.SetParent(united, false);
                anchor.SetPositionAndRotation(socket.position, socket.rotation);
                // Merc's child scale relative to its base, with near-zero axes replaced by 1 and
                // times the ratio. For example, unit Merc scale, ratio 1.2 and unitedScale 0.01
                // give a local scale of 120.
                Vector3 anchorLossy = SafeScale(entry.mercScale) * ratio;
                anchor.localScale = Div(anchorLossy, unitedScale);
                entry.anchorScale = anchor.localScale;
                entry.anchor = anchor;
                Vector3 offset;
                // An offset is measured in socket axes scaled by the anchor's lossy scale, and
                // both sockets move so the two forms stay in agreement.
                if (EntryOffsets.TryGetValue(spec.merc, out offset) && offset != Vector3.zero)
                {
                    ShiftSocket(socket, offset, anchor.lossyScale);
                    if (khaslanaSocket)
                    {
                        ShiftSocket(khaslanaSocket, offset, anchor.lossyScale);
                    }
                    anchor.position = socket.position;
                }

                // Source 0 is Phainon's socket at full weight and source 1 is Khaslana's at zero
                // weight, so the weights decide which form the anchor follows.
                ParentConstraint constraint = anchorObject.AddComponent<ParentConstraint>();
                constraint.AddSource(new ConstraintSource { sourceTransform = socket, weight = 1f });
                if (khaslanaSocket)
                {
                    constraint.AddSource(new ConstraintSource { sourceTransform = khaslanaSocket, weight = 0f });
                }
                // Zeroing the offsets makes the anchor match its socket exactly rather than keep
                // the distance it had when the constraint was added.
                for (int i = 0; i < constraint.sourceCount; i++)
                {
                    constraint.SetTranslationOffset(i, Vector3.zero);
                    constraint.SetRotationOffset(i, Vector3.zero);
                }
                // The rest pose is the anchor's current local pose, which already coincides with
                // the Phainon socket.
                constraint.translationAtRest = anchor.localPosition;
                constraint.rotationAtRest = anchor.localEulerAngles;
                constraint.translationAxis = Axis.X | Axis.Y | Axis.Z;
                constraint.rotationAxis = Axis.X | Axis.Y | Axis.Z;
                constraint.weight = 1f;
                constraint.locked = true;
                constraint.constraintActive = true;
                constraints.Add(constraint);
                // Registers the anchor under its Item* name, which is where remapped rules look up
                // their parent.
                locator.AddChild(entry.locatorName, anchor);
                Entries.Add(entry);
            }

            // With no anchors, no rule could be remapped, so no set is returned.
            if (Entries.Count == 0)
            {
                Summary = "not built (no anchor: " + string.Join(", ", skipped) + ")";
                Log.Warning("ItemDisplays: " + Summary);
                return null;
            }

            int switcherCount = 0;
            if (switcher)
            {
                // Appends instead of replacing, so constraints already held by the switcher are
                // kept.
                switcher.constraintArray = (switcher.constraintArray ?? new ParentConstraint[0]).Concat(constraints).ToArray();
                switcherCount = switcher.constraintArray.Length;
            }

            // Only entries that were actually anchored count; rules for skipped entries keep
            // Merc's child name and are counted as unmapped.
            HashSet<string> seated = new HashSet<string>(Entries.Select(e => e.mercName));
            ItemDisplayRuleSet.KeyAssetRuleGroup[] groups = new ItemDisplayRuleSet.KeyAssetRuleGroup[sourceGroups.Length];
            int parented = 0, remapped = 0, limbMasks = 0, overridden = 0;
            Dictionary<string, int> unmapped = new Dictionary<string, int>();
            for (int g = 0; g < sourceGroups.Length; g++)
            {
                ItemDisplayRuleSet.KeyAssetRuleGroup source = sourceGroups[g];
                ItemDisplayRule[] rules = source.displayRuleGroup.rules ?? new ItemDisplayRule[0];
                List<ItemDisplayRule> kept = new List<ItemDisplayRule>(rules.Length);
                string keyName = source.keyAsset ? source.keyAsset.name : null;
                for (int r = 0; r < rules.Length; r++)
                {
                    ItemDisplayRule rule = rules[r];
                    // LimbMask rules are left out of the new set and only counted.
                    if (rule.ruleType == ItemDisplayRuleType.LimbMask)
                    {
                        limbMasks++;
                        continue;
                    }
                    if (rule.ruleType == ItemDisplayRuleType.ParentedPrefab)
                    {
                        parented++;
                        string child = rule.childName ?? "";
                        // A null child name is treated as empty, so it can key the unmapped tally.
                        if (seated.Contains(child))
                        {
                            rule.childName = EntryPrefix + child;
                            remapped++;
                        }
                        else
                        {
                            int count;
                            unmapped.TryGetValue(child, out count);
                            unmapped[child] = count + 1;
                        }
                    }
                    (string childName, Vector3? pos, Vector3? angles, Vector3? scale) ruleOverride;
                    // Overrides are looked up by key asset name and rule index within Merc's
                    // group, counting LimbMask rules. They apply after the Item* rename, so an
                    // override's child name wins over it.
                    if (keyName != null && RuleOverrides.TryGetValue((keyName, r), out ruleOverride))
                    {
                        if (ruleOverride.childName != null)
                        {
                            rule.childName = ruleOverride.childName;
                        }
                        if (ruleOverride.pos.HasValue)
                        {
                            rule.localPos = ruleOverride.pos.Value;
                        }
                        if (ruleOverride.angles.HasValue)
                        {
                            rule.localAngles = ruleOverride.angles.Value;
                        }
                        if (ruleOverride.scale.HasValue)
                        {
                            rule.localScale = ruleOverride.scale.Value;
                        }
                        overridden++;
                    }
                    // ItemDisplayRule is a struct, so every change above is made on a copy, and
                    // this copy is what goes into the new group.
                    kept.Add(rule);
                }
                // Each key asset and address is carried over unchanged, so the new set covers the
                // same keys as Merc's in the same order.
                groups[g] = new ItemDisplayRuleSet.KeyAssetRuleGroup
                {
                    keyAsset = source.keyAsset,
                    keyAssetAddress = source.keyAssetAddress,
                    displayRuleGroup = new DisplayRuleGroup { rules = kept.ToArray() }
                };
            }

            // The set is created in code and its hide flags keep unused-asset unloading from
            // freeing it.
            ItemDisplayRuleSet ruleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            ruleSet.name = RuleSetName;
            ruleSet.hideFlags = HideFlags.DontUnloadUnusedAsset;
            ruleSet.keyAssetRuleGroups = groups;

            Transform mercHand = mercLocator.FindChild("HandR");
            string handChildren = (object)mercHand != null && mercHand.childCount > 0
                ? string.Join(", ", Enumerable.Range(0, mercHand.childCount).Select(i => mercHand.GetChild(i).name))
                : "<none>";
            Summary = string.Format("{0} from {1}: {2} groups, {3} rules kept ({4} parented, ", RuleSetName, mercRuleSet.name, groups.Length, parented, parented)
                + string.Format("{0} remapped to {1} Item* entries, {2} LimbMask dropped, ", remapped, Entries.Count, limbMasks)
                + (unmapped.Count > 0 ? "unmapped [" + string.Join(", ", unmapped.Select(p => string.Format("{0} x{1}", p.Key, p.Value))) + "]" : "0 unmapped")
                + string.Format("{0}); size ratio {1:0.###} ({2}); anchors {3} ", overridden > 0 ? string.Format(", {0} overridden", overridden) : "", ratio, ratioNote, Entries.Count)
                + string.Format("({0} with a Khaslana socket){1}", khaslanaSockets, switcher ? string.Format(", switcher now {0} constraints", switcherCount) : ", no switcher")
                + (skipped.Count > 0 ? "; skipped [" + string.Join(", ", skipped) + "]" : "");
            Log.Info("ItemDisplays: " + Summary);
            // Bone map entries read merc=phainon. A different Khaslana bone is added after "|", a
            // swing over 0.05° is shown, and "K" gives the measured Khaslana correction angle.
            Log.Info("ItemDisplays: bone map " + string.Join(", ", Entries.Select(e =>
                    e.mercName + "=" + e.phainonBone
                    + (e.khaslanaBone != null && e.khaslanaBone != e.phainonBone ? "|" + e.khaslanaBone : "")
                    + (e.swingDegrees > 0.05f ? string.Format(" swing {0:0}°", e.swingDegrees) : "")
                    + (e.khaslanaDegrees >= 0f ? string.Format(" K {0:0}°", e.khaslanaDegrees) : "")))
                + "; " + string.Join("; ", remaps.Select(p => p.Key + ": " + p.Value.note + " -> " + p.Value.bone))
                + "; mdlMerc local rot " + Fx(mercModel.localEulerAngles) + " scale " + Fx(mercModel.localScale)
                + "; Merc hand.r children [" + handChildren + "]");

            // A correction over 30° on a body bone is worth a warning because the unrecovered roll
            // can visibly twist the items; the sword is excluded.
            List<Entry> differing = Entries.Where(e => e.khaslanaDegrees > 30f && e.mercName != SwordBaseEntry).ToList();
            if (differing.Count > 0)
            {
                Log.Warning("ItemDisplays: Khaslana bone conventions differ from Phainon's on "
                    + string.Join(", ", differing.Select(e => string.Format("{0} ({1} {2:0}°)", e.mercName, e.khaslanaBone, e.khaslanaDegrees)))
                    + "; corrected by the child-direction swing (roll unknown), so items there may sit rotated in his form");
            }
            return ruleSet;
        }

        /// <summary>
        /// Treats a null group array as empty, so the loops above can run without null checks.
        /// </summary>
        private static void KeyAssetRuleGroupsOf(ItemDisplayRuleSet ruleSet, out ItemDisplayRuleSet.KeyAssetRuleGroup[] groups)
        {
            groups = ruleSet.keyAssetRuleGroups ?? new ItemDisplayRuleSet.KeyAssetRuleGroup[0];
        }

        /// <summary>
        /// Wrapped so a failure in the load callback is logged instead of escaping into the load
        /// sequence.
        /// </summary>
        private static void CheckRuntimeValues()
        {
            try
            {
                CheckRuntimeValuesInternal();
            }
            catch (Exception e)
            {
                Log.Error(string.Format("ItemDisplays: runtime-value check threw: {0}", e));
            }
        }

        private static void CheckRuntimeValuesInternal()
        {
            ItemDisplayRuleSet ruleSet = RuleSet;
            if (!ruleSet)
            {
                return;
            }
            (int items, int equipment, int keyItems) = CountResolved(ruleSet);
            // Zero resolved groups on a set that is not empty means its runtime values were never
            // generated, so they are generated now on a coroutine.
            if (items + equipment + keyItems == 0 && !ruleSet.isEmpty)
            {
                Log.Warning(string.Format("ItemDisplays: {0} has no runtime values after load ({1} groups); generating them now", ruleSet.name, ruleSet.keyAssetRuleGroups.Length));
                RoR2Application.instance.StartCoroutine(Regenerate(ruleSet));
                return;
            }
            Log.Info(string.Format("ItemDisplays: {0} runtime values: {1} item, {2} equipment, {3} key item rule groups ", ruleSet.name, items, equipment, keyItems)
                + string.Format("resolved of {0}", ruleSet.keyAssetRuleGroups.Length));
        }

        /// <summary>
        /// Advances the generator once per frame and ignores what it yields, then logs the counts
        /// once it finishes.
        /// </summary>
        private static IEnumerator Regenerate(ItemDisplayRuleSet ruleSet)
        {
            IEnumerator generate = ruleSet.GenerateRuntimeValuesAsync();
            while (generate.MoveNext())
            {
                yield return null;
            }
            (int items, int equipment, int keyItems) = CountResolved(ruleSet);
            Log.Info(string.Format("ItemDisplays: {0} regenerated: {1} item, {2} equipment, {3} key item rule groups resolved", ruleSet.name, items, equipment, keyItems));
        }

        /// <summary>
        /// Returns how many catalog items, equipment and key items have a non-empty rule group in
        /// the set, in that order.
        /// </summary>
        internal static (int, int, int) CountResolved(ItemDisplayRuleSet ruleSet)
        {
            int items = 0, equipment = 0, keyItems = 0;
            for (int i = 0; i < ItemCatalog.itemCount; i++)
            {
                if (!ruleSet.GetItemDisplayRuleGroup((ItemIndex)i).isEmpty)
                {
                    items++;
                }
            }
            for (int i = 0; i < EquipmentCatalog.equipmentCount; i++)
            {
                if (!ruleSet.GetEquipmentDisplayRuleGroup((EquipmentIndex)i).isEmpty)
                {
                    equipment++;
                }
            }
            for (int i = 0; i < KeyItemCatalog.keyItemCount; i++)
            {
                if (!ruleSet.GetKeyItemDisplayRuleGroup((KeyItemIndex)i).isEmpty)
                {
                    keyItems++;
                }
            }
            return (items, equipment, keyItems);
        }

        /// <summary>
        /// The socket sits at the bone's origin with unit local scale, so only its rotation differs
        /// from the bone.
        /// </summary>
        private static Transform CreateSocket(Transform bone, string mercName, Quaternion localRotation)
        {
            Transform socket = new GameObject(SocketPrefix + mercName).transform;
            socket.SetParent(bone, false);
            socket.localPosition = Vector3.zero;
            socket.localRotation = localRotation;
            socket.localScale = Vector3.one;
            return socket;
        }

        /// <summary>
        /// For example offset (0, 0.1, 0) with anchor lossy scale 1.2 moves the socket 0.12 along
        /// its own up axis.
        /// </summary>
        private static void ShiftSocket(Transform socket, Vector3 offset, Vector3 anchorLossy)
        {
            socket.position += socket.rotation * Vector3.Scale(offset, anchorLossy);
        }

        /// <summary>
        /// Returns the constraint source at index on the ParentConstraint of the locator entry, or
        /// null if the entry, constraint, index or source is missing.
        /// </summary>
        private static Transform SourceOf(ChildLocator locator, string entry, int index)
        {
            Transform child = locator ? locator.FindChild(entry) : null;
            ParentConstraint constraint = child ? child.GetComponent<ParentConstraint>() : null;
            if (!constraint || constraint.sourceCount <= index)
            {
                return null;
            }
            Transform source = constraint.GetSource(index).sourceTransform;
            if (!source)
            {
                return null;
            }
            return source;
        }

        /// <summary>
        /// Offset of t in frame's axes without undoing frame's scale, so the results stay in
        /// world-unit distances.
        /// </summary>
        private static Vector3 Pos(Transform frame, Transform t)
        {
            return Quaternion.Inverse(frame.rotation) * (t.position - frame.position);
        }

        /// <summary>
        /// Rotation of t relative to frame's rotation.
        /// </summary>
        private static Quaternion Rot(Transform frame, Transform t)
        {
            return Quaternion.Inverse(frame.rotation) * t.rotation;
        }

        private static Vector3 Div(Vector3 a, Vector3 b)
        {
            return new Vector3(SafeDiv(a.x, b.x), SafeDiv(a.y, b.y), SafeDiv(a.z, b.z));
        }

        /// <summary>
        /// A divisor with magnitude 1e-6 or less returns the numerator unchanged; for example
        /// SafeDiv(3, 0) gives 3.
        /// </summary>
        private static float SafeDiv(float a, float b)
        {
            if (!(Mathf.Abs(b) > 1e-06f))
            {
                return a;
            }
            return a / b;
        }

        /// <summary>
        /// Axes with magnitude 0.0001 or less become 1, so an anchor scale never collapses to zero.
        /// </summary>
        private static Vector3 SafeScale(Vector3 s)
        {
            return new Vector3(
                Mathf.Abs(s.x) > 0.0001f ? s.x : 1f,
                Mathf.Abs(s.y) > 0.0001f ? s.y : 1f,
                Mathf.Abs(s.z) > 0.0001f ? s.z : 1f);
        }

        /// <summary>
        /// Culture-independent, up to three decimals; for example (1.23456, 0, -2) becomes "(1.235,
        /// 0, -2)".
        /// </summary>
        internal static string Fx(Vector3 v)
        {
            return "(" + v.x.ToString("0.###", CultureInfo.InvariantCulture)
                + ", " + v.y.ToString("0.###", CultureInfo.InvariantCulture)
                + ", " + v.z.ToString("0.###", CultureInfo.InvariantCulture) + ")";
        }
    }
}
