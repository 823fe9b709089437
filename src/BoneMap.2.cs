using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace RagdollMod
{
    // Finds body parts by their names and works out the facing direction.
    internal sealed class BoneMap
    {
        public Transform Root;
        public Rigidbody Head, Neck, Hips, Spine, Chest;
        public Rigidbody[] UpperArm = new Rigidbody[2];
        public Rigidbody[] Forearm = new Rigidbody[2];
        public Rigidbody[] Hand = new Rigidbody[2];
        public Rigidbody[] Thigh = new Rigidbody[2];
        public Rigidbody[] Calf = new Rigidbody[2];
        public Rigidbody[] Foot = new Rigidbody[2];
        public List<Rigidbody> All = new List<Rigidbody>();

        public List<(ConfigurableJoint j, Role r)> Joints = new List<(ConfigurableJoint, Role)>();

        /// <summary>
        /// Rough head height, depth and width in world units. Classify divides offsets by these, so
        /// its thresholds are fractions of head size.
        /// </summary>
        const float HeadH = 0.23f;
        const float HeadD = 0.2f;
        const float HeadW = 0.16f;

        static readonly string[] kHead = { "head" };
        static readonly string[] kHeadX = { "headset", "headphone", "headband" };
        static readonly string[] kNeck = { "neck" };
        static readonly string[] kHips = { "hips", "pelvis" };
        static readonly string[] kChest = { "chest", "spine2", "spine_02", "spine_03", "upperchest" };
        static readonly string[] kSpine = { "spine1", "spine_01", "lumbar", "abdomen", "spine" };
        /// <summary>
        /// Broad keys such as "arm" and "leg" also match forearm and upleg names. The exclusion
        /// lists beside them filter those out.
        /// </summary>
        static readonly string[] kUpperArm = { "upperarm", "upper_arm", "uparm", "arm", "shoulder" };
        static readonly string[] kUpperArmX = { "fore", "lower", "hand", "low" };
        static readonly string[] kForearm = { "forearm", "lowerarm", "lower_arm", "elbow" };
        static readonly string[] kHand = { "hand", "wrist" };
        static readonly string[] kThigh = { "thigh", "upleg", "upperleg", "upper_leg", "hip" };
        /// <summary>
        /// Keeps "hip" from matching the "hips" pelvis body.
        /// </summary>
        static readonly string[] kThighX = { "hips" };
        static readonly string[] kCalf = { "calf", "shin", "lowerleg", "lower_leg", "knee", "leg" };
        static readonly string[] kCalfX = { "upper", "up", "thigh" };
        static readonly string[] kFoot = { "foot", "ankle" };

        /// <summary>
        /// Expects a lowercased name. Full words are checked first, then a lone l or r token
        /// bounded by separators or the ends, as in "arm_l" or "thigh.r1". Returns -1 when no side
        /// is found.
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
        /// Keys are the outer loop, so an earlier key beats list order. Within a key, the first
        /// matching body in rbs wins. not skips one body. Returns null when nothing matches.
        /// </summary>
        static Rigidbody Pick(List<Rigidbody> rbs, string[] keys, string[] excl, int side, Rigidbody not = null)
        {
            foreach (var k in keys)
            {
                foreach (var rb in rbs)
                {
                    if (rb == null) continue;
                    if (not != null && rb == not) continue;
                    var n = rb.name.ToLowerInvariant();
                    if (!n.Contains(k)) continue;
                    bool bad = false;
                    if (excl != null) foreach (var x in excl) if (n.Contains(x)) { bad = true; break; }
                    if (bad) continue;
                    if (side >= 0 && SideOf(n) != side) continue;
                    return rb;
                }
            }
            return null;
        }

        public static BoneMap Build(Transform root)
        {
            var m = new BoneMap { Root = root };
            foreach (var rb in root.GetComponentsInChildren<Rigidbody>(true)) m.All.Add(rb);
            // If the given root has no rigidbodies, search again from the top of its hierarchy.
            if (m.All.Count == 0 && root.root != root)
            {
                m.Root = root.root;
                foreach (var rb in m.Root.GetComponentsInChildren<Rigidbody>(true)) m.All.Add(rb);
            }

            m.Head = Pick(m.All, kHead, kHeadX, -1);
            m.Neck = Pick(m.All, kNeck, null, -1);
            m.Hips = Pick(m.All, kHips, null, -1);
            m.Chest = Pick(m.All, kChest, null, -1);
            // Chest is picked first and excluded here, because the "spine" key also matches
            // "spine2" and "spine_02" names.
            m.Spine = Pick(m.All, kSpine, null, -1, m.Chest);
            for (int s = 0; s < 2; s++)
            {
                m.UpperArm[s] = Pick(m.All, kUpperArm, kUpperArmX, s);
                m.Forearm[s] = Pick(m.All, kForearm, null, s);
                m.Hand[s] = Pick(m.All, kHand, new[] { "fore" }, s);
                m.Thigh[s] = Pick(m.All, kThigh, kThighX, s);
                m.Calf[s] = Pick(m.All, kCalf, kCalfX, s);
                m.Foot[s] = Pick(m.All, kFoot, null, s);
            }

            // Only bodies carrying a ConfigurableJoint are recorded. Thigh joints are tagged Hip,
            // calf joints Knee, and all others Other.
            foreach (var rb in m.All)
            {
                var j = rb.GetComponent<ConfigurableJoint>();
                if (j == null) continue;
                var role = Role.Other;
                for (int s = 0; s < 2; s++)
                {
                    if (m.Thigh[s] != null && rb == m.Thigh[s]) role = Role.Hip;
                    if (m.Calf[s] != null && rb == m.Calf[s]) role = Role.Knee;
                }
                m.Joints.Add((j, role));
            }

            return m;
        }

        /// <summary>
        /// up points from neck (else chest, else hips) to head. right is the left-to-right arm axis
        /// (else thigh axis) flattened perpendicular to up. Returns false when a part is missing.
        /// </summary>
        public bool Frame(out Vector3 up, out Vector3 right, out Vector3 fwd)
        {
            up = right = fwd = Vector3.zero;
            var low = Neck ?? Chest ?? Hips;
            if (Head == null || low == null) return false;

            up = (Head.position - low.position).normalized;

            Vector3 axis;
            if (UpperArm[0] != null && UpperArm[1] != null)
                axis = UpperArm[1].position - UpperArm[0].position;
            else if (Thigh[0] != null && Thigh[1] != null)
                axis = Thigh[1].position - Thigh[0].position;
            else
                return false;

            right = Vector3.ProjectOnPlane(axis, up).normalized;
            // A normalized vector is either about unit length or zero. Below 0.5 means the side
            // axis ran parallel to up.
            if (right.sqrMagnitude < 0.5f) return false;

            // In Unity's left-handed axes, right (1,0,0) with up (0,1,0) gives fwd (0,0,1).
            fwd = Vector3.Cross(right, up);
            // Negating both keeps fwd equal to Cross(right, up).
            if (Cfg.FlipFacing.Value) { fwd = -fwd; right = -right; }
            return true;
        }

        /// <summary>
        /// Union of the non-trigger colliders attached to this very body. Colliders of child bodies
        /// are skipped. With none, it is a zero-size box at rb.position.
        /// </summary>
        Bounds BoundsOf(Rigidbody rb)
        {
            bool first = true;
            Bounds b = new Bounds(rb.position, Vector3.zero);
            foreach (var c in rb.GetComponentsInChildren<Collider>())
            {
                if (c.attachedRigidbody != rb || c.isTrigger) continue;
                if (first) { b = c.bounds; first = false; }
                else b.Encapsulate(c.bounds);
            }
            return b;
        }

        public enum Region { None, Brain, Brainstem, Spine, Graze }

        // Which head region did this hit land in?
        public Region Classify(Collider col, Vector3 point)
        {
            // Only the head and neck bodies are classified. Any other body, or a failed frame,
            // gives None and leaves damage alone.
            var rb = col.attachedRigidbody;
            if (rb == null || !Frame(out var up, out var right, out var fwd)) return Region.None;

            if (Head != null && rb == Head)
            {
                var rel = point - BoundsOf(Head).center;
                float u = Vector3.Dot(rel, up) / HeadH;
                float f = Vector3.Dot(rel, fwd) / HeadD;
                float r = Vector3.Dot(rel, right) / HeadW;

                // Checked before the brain ellipsoid, so overlapping points count as brainstem.
                // Example: below centre by over 0.05 × 0.23 ≈ 0.012, behind centre, and within
                // 0.35 × 0.16 ≈ 0.056 of the midline.
                if (u < -0.05f && f < 0f && Mathf.Abs(r) < 0.35f) return Region.Brainstem;

                // Ellipsoid centred 0.15 head heights up. At the head centre, (−0.15/0.30)² =
                // 0.25, which is Brain. At u = 0.5, (0.35/0.30)² ≈ 1.36, which is Graze.
                float brain = Sq(r / 0.55f) + Sq((u - 0.15f) / 0.30f) + Sq(f / 0.56f);
                return brain <= 1f ? Region.Brain : Region.Graze;
            }

            if (Neck != null && rb == Neck)
            {
                var rel = point - BoundsOf(Neck).center;
                // Only hits behind the neck centre count. Front neck hits return None and keep
                // their damage.
                if (Vector3.Dot(rel, fwd) < 0f) return Region.Spine;
            }
            return Region.None;
        }

        static float Sq(float x) => x * x;

        public string Describe()
        {
            var sb = new StringBuilder();
            void L(string n, Rigidbody rb) => sb.AppendLine($"  {n,-12} -> {(rb != null ? rb.name : "NOT FOUND")}");

            L("Head", Head); L("Neck", Neck); L("Hips", Hips); L("Spine", Spine); L("Chest", Chest);
            for (int s = 0; s < 2; s++)
            {
                string sd = s == 0 ? "L" : "R";
                L("UpperArm." + sd, UpperArm[s]);
                L("Forearm." + sd, Forearm[s]);
                L("Hand." + sd, Hand[s]);
                L("Thigh." + sd, Thigh[s]);
                L("Calf." + sd, Calf[s]);
                L("Foot." + sd, Foot[s]);
            }
            sb.AppendLine("  All rigidbodies:");
            foreach (var rb in All) sb.AppendLine("    " + rb.name);
            return sb.ToString();
        }
    }
}
