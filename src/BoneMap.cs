/*
 * Maps a character's rigidbodies to named body parts and answers geometric questions about where a
 * hit landed. Build collects every rigidbody under the root and assigns each part by matching
 * lowercase name substrings, with exclusion lists and a left/right test. It then tags thigh and
 * calf ConfigurableJoints with the Hip and Knee roles. Frame derives an up/right/forward body
 * frame from the mapped head, torso and paired limbs. Classify and ClassifyWound use that frame to
 * sort a hit point into a head region, or into a stomach or arm wound.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace RagdollMod
{
    /// <summary>
    /// The part a joint plays in the death posture: thigh joints are Hip, calf joints Knee.
    /// </summary>
    internal enum Role { Other, Hip, Knee }

    internal sealed class BoneMap
    {
        /// <summary>
        /// The transform whose children were searched; Build replaces it with the hierarchy root
        /// when the given transform has no rigidbodies.
        /// </summary>
        public Transform Root;
        public Rigidbody Head, Neck, Hips, Spine, Chest;
        /// <summary>
        /// Index 0 is left and 1 is right, matching SideOf; a slot stays null when no name matches.
        /// </summary>
        public Rigidbody[] UpperArm = new Rigidbody[2];
        public Rigidbody[] Forearm  = new Rigidbody[2];
        public Rigidbody[] Hand     = new Rigidbody[2];
        public Rigidbody[] Thigh    = new Rigidbody[2];
        public Rigidbody[] Calf     = new Rigidbody[2];
        public Rigidbody[] Foot     = new Rigidbody[2];
        /// <summary>
        /// Holds every rigidbody found, inactive ones included; its order decides which body wins
        /// when several names match the same key.
        /// </summary>
        public List<Rigidbody> All = new List<Rigidbody>();
        /// <summary>
        /// One entry per rigidbody in All that carries a ConfigurableJoint, paired with its posture
        /// role.
        /// </summary>
        public List<(ConfigurableJoint, Role)> Joints = new List<(ConfigurableJoint, Role)>();
        public bool[] HoldingHand = new bool[2];

        /// <summary>
        /// Each part has match keys, tried in order, and an optional exclusion list; "headset"
        /// contains "head", so kHeadX keeps it from becoming Head.
        /// </summary>
        static readonly string[] kHead={"head"}; static readonly string[] kHeadX={"headset","headphone","headband"};
        static readonly string[] kNeck={"neck"}, kHips={"hips","pelvis"}, kChest={"chest","spine2","spine_02","spine_03","upperchest"};
        static readonly string[] kSpine={"spine1","spine_01","lumbar","abdomen","spine"};
        /// <summary>
        /// The exclusions stop names such as "forearm" or "lowerarm" being taken as upper arms just
        /// because they contain "arm".
        /// </summary>
        static readonly string[] kUpperArm={"upperarm","upper_arm","uparm","arm","shoulder"}, kUpperArmX={"fore","lower","hand","low"};
        static readonly string[] kForearm={"forearm","lowerarm","lower_arm","elbow"}, kHand={"hand","wrist"};
        /// <summary>
        /// "hip" also matches "hips", so kThighX keeps the pelvis out of the thigh slots.
        /// </summary>
        static readonly string[] kThigh={"thigh","upleg","upperleg","upper_leg","hip"}, kThighX={"hips"};
        /// <summary>
        /// The broad key "leg" comes last, and kCalfX rejects "upleg" and "upperleg" names that it
        /// would otherwise catch.
        /// </summary>
        static readonly string[] kCalf={"calf","shin","lowerleg","lower_leg","knee","leg"}, kCalfX={"upper","up","thigh"};
        static readonly string[] kFoot={"foot","ankle"};

        /// <summary>
        /// Divisors that put head-hit offsets along up, fwd and right into head-relative units for
        /// Classify.
        /// </summary>
        const float HeadH = 0.23f, HeadD = 0.20f, HeadW = 0.16f;

        /// <summary>
        /// Expects a lowercased name and returns 0 for left, 1 for right and -1 for unknown. The
        /// full words are tested first, then a lone l or r token between separators or string ends,
        /// with optional digits. For example, "arm.l" and "hand_r1" match, but the l in "elbow"
        /// does not.
        /// </summary>
        static int SideOf(string n)
        {
            if (n.Contains("left")) return 0;
            if (n.Contains("right")) return 1;
            if (Regex.IsMatch(n, @"(^|[._\- ])l\d*($|[._\- ])")) return 0;
            if (Regex.IsMatch(n, @"(^|[._\- ])r\d*($|[._\- ])")) return 1;
            return -1;
        }

        /// <summary>
        /// Keys form the outer loop, so an earlier key beats every later one whatever the body
        /// order. A negative side skips the side test, `not` excludes one body, and the result is
        /// null when nothing matches.
        /// </summary>
        static Rigidbody Pick(List<Rigidbody> rbs, string[] keys, string[] excl, int side, Rigidbody not = null)
        {
            foreach (string k in keys) foreach (Rigidbody r in rbs)
            {
                if (r == null || r == not) continue;
                string n = r.name.ToLowerInvariant();
                if (!n.Contains(k)) continue;
                bool bad = false;
                if (excl != null) foreach (string e in excl) if (n.Contains(e)) { bad = true; break; }
                if (bad) continue;
                if (side >= 0 && SideOf(n) != side) continue;
                return r;
            }
            return null;
        }

        public static BoneMap Build(Transform root)
        {
            BoneMap m = new BoneMap { Root = root };
            foreach (var rb in root.GetComponentsInChildren<Rigidbody>(true)) m.All.Add(rb);
            // Falls back only when the given root found nothing and is not already the hierarchy
            // root.
            if (m.All.Count == 0 && root.root != root)
            {
                m.Root = root.root;
                foreach (var rb in m.Root.GetComponentsInChildren<Rigidbody>(true)) m.All.Add(rb);
            }

            m.Head  = Pick(m.All, kHead,  kHeadX, -1);
            m.Neck  = Pick(m.All, kNeck,  null, -1);
            m.Hips  = Pick(m.All, kHips,  null, -1);
            m.Chest = Pick(m.All, kChest, null, -1);
            // Chest is picked first so it can be excluded here; otherwise the last key, "spine",
            // would select a chest bone named like "spine2".
            m.Spine = Pick(m.All, kSpine, null, -1, m.Chest);
            for (int side = 0; side < 2; side++)
            {
                m.UpperArm[side] = Pick(m.All, kUpperArm, kUpperArmX, side);
                m.Forearm[side]  = Pick(m.All, kForearm, null, side);
                m.Hand[side]     = Pick(m.All, kHand, new[] { "fore" }, side);
                m.Thigh[side]    = Pick(m.All, kThigh, kThighX, side);
                m.Calf[side]     = Pick(m.All, kCalf, kCalfX, side);
                m.Foot[side]     = Pick(m.All, kFoot, null, side);
            }

            // Only bodies with a ConfigurableJoint get an entry. A body mapped as both thigh and
            // calf ends up Knee, because the calf test runs later.
            foreach (Rigidbody rb in m.All)
            {
                ConfigurableJoint cj = rb.GetComponent<ConfigurableJoint>();
                if (cj == null) continue;
                Role r = Role.Other;
                for (int side = 0; side < 2; side++)
                {
                    if (m.Thigh[side] != null && rb == m.Thigh[side]) r = Role.Hip;
                    if (m.Calf[side]  != null && rb == m.Calf[side])  r = Role.Knee;
                }
                m.Joints.Add((cj, r));
            }
            return m;
        }

        /// <summary>
        /// Up runs from Neck, else Chest, else Hips, to Head. Right is the left-to-right upper-arm
        /// vector, or the thigh vector, made perpendicular to up. When that vector is nearly
        /// parallel to up, its projection normalizes to zero and the method returns false. In
        /// Unity's convention, Cross(right, up) points forward.
        /// </summary>
        public bool Frame(out Vector3 up, out Vector3 right, out Vector3 fwd)
        {
            // The out parameters must be assigned before any early return.
            fwd = right = up = Vector3.zero;
            Rigidbody tip = Neck ?? Chest ?? Hips;
            if (Head == null || tip == null) return false;
            up = (Head.position - tip.position).normalized;
            Vector3 across;
            if (UpperArm[0] != null && UpperArm[1] != null) across = UpperArm[1].position - UpperArm[0].position;
            else if (Thigh[0] != null && Thigh[1] != null) across = Thigh[1].position - Thigh[0].position;
            else return false;
            right = Vector3.ProjectOnPlane(across, up).normalized;
            if (right.sqrMagnitude < 0.5f) return false;
            fwd = Vector3.Cross(right, up);
            // Negating both fwd and right keeps the frame consistent while turning front and back
            // around.
            if (Cfg.FlipFacing.Value) { fwd = -fwd; right = -right; }
            return true;
        }

        /// <summary>
        /// Takes the world bounds of the non-trigger colliders owned by rb; with none, the result
        /// is a zero-size box at rb.position.
        /// </summary>
        Bounds BoundsOf(Rigidbody rb)
        {
            bool first = true; Bounds b = new Bounds(rb.position, Vector3.zero);
            foreach (Collider c in rb.GetComponentsInChildren<Collider>())
            {
                if (c.attachedRigidbody != rb || c.isTrigger) continue;
                if (first) { b = c.bounds; first = false; } else b.Encapsulate(c.bounds);
            }
            return b;
        }

        public enum Region { None, Brain, Brainstem, Spine, Graze }

        /// <summary>
        /// Returns None for non-head and non-neck bodies, or when no frame exists. For head hits,
        /// brainstem is tested first: slightly below centre, behind it, and near the midline.
        /// Otherwise an ellipsoid centred 0.15 up decides between Brain and Graze. At the exact
        /// centre, brain = (0.15/0.30)² = 0.25, giving Brain; at u = 0.5, (0.35/0.30)² ≈ 1.36,
        /// giving Graze. For neck hits, only the back half counts as Spine.
        /// </summary>
        public Region Classify(Collider col, Vector3 point)
        {
            Rigidbody rb = col.attachedRigidbody;
            if (rb == null || !Frame(out Vector3 up, out Vector3 right, out Vector3 fwd)) return Region.None;
            if (Head != null && rb == Head)
            {
                Vector3 d = point - BoundsOf(Head).center;
                float u = Vector3.Dot(d, up) / HeadH, f = Vector3.Dot(d, fwd) / HeadD, s = Vector3.Dot(d, right) / HeadW;
                if (u < -0.05f && f < 0f && Mathf.Abs(s) < 0.35f) return Region.Brainstem;
                float brain = Sq(s / 0.55f) + Sq((u - 0.15f) / 0.30f) + Sq(f / 0.56f);
                return brain <= 1f ? Region.Brain : Region.Graze;
            }
            if (Neck != null && rb == Neck)
            {
                float towardBack = Vector3.Dot(point - BoundsOf(Neck).center, fwd);
                return towardBack < 0 ? Region.Spine : Region.None;
            }
            return Region.None;
        }

        /// <summary>
        /// A hit on either arm segment sets armIdx, and the right side overrides when one body
        /// fills both. A Spine body always counts as stomach. A Hips or Chest hit needs both bones
        /// and a frame: t is the hit's height above the hips as a fraction of the hips-to-chest
        /// height, floored at 0.05. With len 0.4, a hit 0.2 up gives t = 0.5 and counts as stomach.
        /// </summary>
        public bool ClassifyWound(Collider col, Vector3 point, out bool stomach, out int armIdx)
        {
            stomach = false; armIdx = -1;
            Rigidbody rb = col.attachedRigidbody;
            if (rb == null) return false;

            for (int i = 0; i < 2; i++)
                if ((UpperArm[i] != null && rb == UpperArm[i]) || (Forearm[i] != null && rb == Forearm[i]))
                    armIdx = i;

            if (Spine != null && rb == Spine) stomach = true;
            else if (Hips != null && Chest != null && (rb == Hips || rb == Chest))
            {
                if (Frame(out Vector3 u, out _, out _))
                {
                    float len = Mathf.Max(0.05f, Vector3.Dot(Chest.position - Hips.position, u));
                    float t = Vector3.Dot(point - Hips.position, u) / len;
                    stomach = t > 0.15f && t < 0.85f;
                }
            }
            return stomach || armIdx >= 0;
        }

        static float Sq(float x) => x * x;

        /// <summary>
        /// Writes one padded line per slot, with "NOT FOUND" for nulls and index 0 labelled L, then
        /// the name of every collected rigidbody.
        /// </summary>
        public string Describe()
        {
            var sb = new System.Text.StringBuilder();
            void L(string n, Rigidbody rb) => sb.AppendLine($"  {n,-12} -> {(rb != null ? rb.name : "NOT FOUND")}");
            L("Head", Head); L("Neck", Neck); L("Hips", Hips); L("Spine", Spine); L("Chest", Chest);
            for (int i = 0; i < 2; i++)
            {
                string s = i == 0 ? "L" : "R";
                L("UpperArm." + s, UpperArm[i]); L("Forearm." + s, Forearm[i]); L("Hand." + s, Hand[i]);
                L("Thigh." + s, Thigh[i]); L("Calf." + s, Calf[i]); L("Foot." + s, Foot[i]);
            }
            sb.AppendLine("  All rigidbodies:");
            foreach (var rb in All) sb.AppendLine("    " + rb.name);
            return sb.ToString();
        }
    }
}
