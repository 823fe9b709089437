using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RagdollMod
{
    /// <summary>
    /// Makes a killed NPC fall: sets up its bodies and joints once, then fades its posture to limp
    /// over the following fixed updates.
    /// </summary>
    internal static class Death
    {
        sealed class Dying
        {
            public BoneMap Map;
            public float T;
            public bool Sling;
            public Vector3 Fwd;
            /// <summary>
            /// Joints that hold a posture, with the spring they hold it with before fading.
            /// </summary>
            public List<(ConfigurableJoint, float)> Posed = new List<(ConfigurableJoint, float)>();
        }

        static readonly List<Dying> dying = new List<Dying>();
        static PhysicMaterial flesh;

        /// <summary>
        /// Posture springs. Legs lock stiffly, arms curl with less force.
        /// </summary>
        const float LegSpring = 3000f, ArmSpring = 400f;
        /// <summary>
        /// With LimpEnabled off, the posture is held up to this many seconds.
        /// </summary>
        const float HoldMax = 60f;

        public static void ClearAll() { dying.Clear(); }

        public static IEnumerator Run(BoneMap map, Shot shot)
        {
            // Waits one frame so the game's own death handling is done first.
            yield return null;

            if (Cfg.RealMass.Value) SplitMass(map);
            if (Cfg.FleshMaterial.Value && flesh == null)
                flesh = new PhysicMaterial
                {
                    bounciness = 0f, dynamicFriction = 0.9f, staticFriction = 1f,
                    bounceCombine = PhysicMaterialCombine.Minimum, frictionCombine = PhysicMaterialCombine.Maximum
                };
            foreach (Rigidbody rb in map.All)
            {
                if (rb == null) continue;
                if (Cfg.Stability.Value)
                {
                    rb.solverIterations = 12;
                    rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
                    rb.maxDepenetrationVelocity = 3f;
                }
                if (Cfg.FleshMaterial.Value)
                    foreach (Collider c in rb.GetComponentsInChildren<Collider>())
                        if (c.attachedRigidbody == rb && !c.isTrigger) c.sharedMaterial = flesh;
            }

            // Every joint goes slack with damping only. The posture below springs some of them.
            foreach (var (j, _) in map.Joints)
            {
                j.rotationDriveMode = RotationDriveMode.Slerp;
                j.slerpDrive = Drive(0f);
            }

            var d = new Dying { Map = map };
            if (Cfg.KneeLock.Value && Roll(Cfg.KneeLockChance.Value))
            {
                foreach (var (j, role) in map.Joints)
                    if (role != Role.Other) Pose(d, j, Quaternion.identity, LegSpring);
                d.Sling = Cfg.HeadSling.Value && map.Frame(out _, out _, out d.Fwd);
            }
            if (Cfg.ArmCurl.Value && Roll(Cfg.ArmCurlChance.Value))
                for (int s = 0; s < 2; s++)
                {
                    // A hand that holds a wound keeps holding it.
                    if (map.HoldingHand[s]) continue;
                    Pose(d, JointOf(map.UpperArm[s]), Quaternion.Euler(-60f, 0f, s == 0 ? 30f : -30f), ArmSpring);
                    Pose(d, JointOf(map.Forearm[s]), Quaternion.Euler(-110f, 0f, 0f), ArmSpring);
                }

            // Applied after the mass split, so the head's velocity changes by Impulse over its new
            // mass.
            if (Cfg.HitReaction.Value && map.Head != null)
                map.Head.AddForceAtPosition(shot.Dir * Cfg.Impulse.Value, shot.Point, ForceMode.Impulse);

            dying.Add(d);
        }

        public static void TickAll(float dt)
        {
            for (int i = dying.Count - 1; i >= 0; i--)
            {
                Dying d = dying[i];
                BoneMap m = d.Map;
                if (m.Head == null) { dying.RemoveAt(i); continue; }
                d.T += dt;

                float limpAt = Cfg.LimpEnabled.Value ? Cfg.LimpTime.Value : HoldMax;
                float fadeFrom = Cfg.LimpEnabled.Value ? limpAt - Cfg.LimpFade.Value : limpAt;

                if (d.Sling && d.T < fadeFrom)
                {
                    // Forward lurch for SlingTime, then the topple back until the fade begins.
                    Vector3 a = d.T <= Cfg.SlingTime.Value ? d.Fwd * Cfg.SlingForce.Value : -d.Fwd * Cfg.ToppleForce.Value;
                    m.Head.AddForce(a, ForceMode.Acceleration);
                    if (m.Chest != null) m.Chest.AddForce(a, ForceMode.Acceleration);
                }

                float tone = d.T >= limpAt ? 0f : d.T <= fadeFrom ? 1f : (limpAt - d.T) / (limpAt - fadeFrom);
                foreach (var (j, spring) in d.Posed)
                    if (j != null) j.slerpDrive = Drive(spring * tone);

                if (d.T >= limpAt) dying.RemoveAt(i);
            }
        }

        /// <summary>
        /// Shares of total body mass per segment. They are scaled over the segments the map found,
        /// so those weigh BodyMass together.
        /// </summary>
        static void SplitMass(BoneMap m)
        {
            var parts = new List<(Rigidbody, float)> { (m.Head, 0.081f), (m.Chest, 0.216f), (m.Spine, 0.139f), (m.Hips, 0.142f) };
            for (int s = 0; s < 2; s++)
            {
                parts.Add((m.UpperArm[s], 0.028f)); parts.Add((m.Forearm[s], 0.016f)); parts.Add((m.Hand[s], 0.006f));
                parts.Add((m.Thigh[s], 0.10f)); parts.Add((m.Calf[s], 0.0465f)); parts.Add((m.Foot[s], 0.0145f));
            }
            float found = 0f;
            foreach (var (rb, share) in parts) if (rb != null) found += share;
            foreach (var (rb, share) in parts) if (rb != null) rb.mass = Cfg.BodyMass.Value * share / found;
        }

        /// <summary>
        /// A chance of 0 never passes and one of 100 always does.
        /// </summary>
        static bool Roll(float percent) => percent > 0f && Random.value * 100f <= percent;

        static ConfigurableJoint JointOf(Rigidbody rb) => rb != null ? rb.GetComponent<ConfigurableJoint>() : null;

        static void Pose(Dying d, ConfigurableJoint j, Quaternion target, float spring)
        {
            if (j == null) return;
            j.targetRotation = target;
            j.slerpDrive = Drive(spring);
            d.Posed.Add((j, spring));
        }

        /// <summary>
        /// Damping stays on every drive, also once the spring has faded to zero.
        /// </summary>
        static JointDrive Drive(float spring)
            => new JointDrive { positionSpring = spring, positionDamper = Cfg.Damping.Value, maximumForce = float.MaxValue };
    }
}
