/*
 * Runs the death motion on Host's rig and checks what it sets up, the timing of each phase, and
 * the options that change it. Killed sets the knee-lock and arm-curl chances to 100 or 0, so the
 * test does not depend on a random roll. Shoot with BackOfHead gives the killing hit. Run moves
 * time forward before the asserts read velocities and joint springs.
 */
using System.Linq;
using RagdollMod;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DeathTests
    {
        /// <summary>
        /// This point is at head height and one unit behind the head; the debug-log test in
        /// ModTests shows it is classified as Brain.
        /// </summary>
        static readonly Vector3 BackOfHead = new Vector3(0f, 1.68f, -1f);

        static Host Killed(bool kneeLock = true, bool armCurl = true)
        {
            var h = new Host();
            Cfg.KneeLockChance.Value = kneeLock ? 100f : 0f;
            Cfg.ArmCurlChance.Value = armCurl ? 100f : 0f;
            return h;
        }

        [Fact]
        public void AShotToTheBackOfTheHeadPlaysTheDeathMotion()
        {
            Host h = Killed();
            h.Shoot("Head", 40f, BackOfHead);
            Rigidbody head = h.Body("Head");
            // Before any Run, the shot alone has not yet pushed the head.
            Assert.Equal(Vector3.zero, head.velocity);
            h.Run(0.02f);

            // The neck is left out: the other 16 of the 17 bodies must share exactly 80 in mass.
            var segments = h.Map.All.Where(rb => rb.name != "Neck").ToList();
            Assert.Equal(17 - 1, segments.Count);
            Assert.Equal(80f, segments.Sum(rb => rb.mass), 3);
            // After one 0.02 s step, every body must have more solver iterations than the default
            // 6, every body must share one material with bounciness 0, and every joint damper must
            // be 3.
            Assert.All(h.Map.All, rb => Assert.True(rb.solverIterations > 6));
            PhysicMaterial flesh = h.Body("Hips").GetComponent<Collider>().sharedMaterial;
            Assert.Equal(0f, flesh.bounciness);
            Assert.All(h.Map.All, rb => Assert.Same(flesh, rb.GetComponent<Collider>().sharedMaterial));
            Assert.All(h.Map.Joints, j => Assert.Equal(3f, j.Item1.slerpDrive.positionDamper));
            // The head's speed is 2.5 / mass, which is what an Impulse of 2.5 gives in the stub's
            // AddForce.
            Assert.Equal(2.5f / head.mass, head.velocity.magnitude, 4);
            Assert.Equal(3000f, h.Spring("Thigh_L"));
            Assert.True(h.Spring("UpperArm_R") > 0f);

            // By 0.32 s the head has been flung forward along z by more than 3 beyond its first
            // push, and by 0.62 s it is slowing.
            h.Run(0.3f);
            float slung = head.velocity.z;
            Assert.True(slung > 2.5f / head.mass + 3f);
            h.Run(0.3f);
            Assert.True(head.velocity.z < slung);
            // At 3.72 s the calf spring is fading, between 1 and 2999. By 4.12 s the calf and
            // forearm springs are 0, while the damper stays at 3.
            h.Run(3.1f);
            Assert.InRange(h.Spring("Calf_R"), 1f, 2999f);
            h.Run(0.4f);
            Assert.Equal(0f, h.Spring("Calf_R"));
            Assert.Equal(0f, h.Spring("Forearm_L"));
            Assert.Equal(3f, h.Body("Calf_R").GetComponent<ConfigurableJoint>().slerpDrive.positionDamper);
        }

        [Fact]
        public void TheMassSplitCoversOnlyTheSegmentsFound()
        {
            new Host();
            BoneMap m = BoneMapTests.Map("Head", "Chest", "Hips");
            var run = Death.Run(m, new Shot());
            while (run.MoveNext()) { }
            Assert.Equal(80f, m.Head.mass + m.Chest.mass + m.Hips.mass, 3);
            Assert.Equal(80f * 0.081f / 0.439f, m.Head.mass, 3);
        }

        [Fact]
        public void WithLimpOffThePostureHoldsUntilSixtySeconds()
        {
            // With limp off, the posture springs are still 3000 at 59.9 s after the shot and are 0
            // by 60.1 s.
            Host h = Killed();
            Cfg.LimpEnabled.Value = false;
            h.Shoot("Head", 40f, BackOfHead);
            h.Run(59.9f);
            Assert.Equal(3000f, h.Spring("Calf_L"));
            h.Run(0.2f);
            Assert.Equal(0f, h.Spring("Calf_L"));
        }

        [Fact]
        public void WithoutKneeLockTheLegsDropAndTheHeadIsNotSlung()
        {
            // With both chances at 0, after one second the thighs and arms have no spring, and the
            // head is moving only at the speed of its first push.
            Host h = Killed(kneeLock: false, armCurl: false);
            h.Shoot("Head", 40f, BackOfHead);
            h.Run(1f);
            Assert.Equal(0f, h.Spring("Thigh_L"));
            Assert.Equal(0f, h.Spring("UpperArm_L"));
            Assert.Equal(2.5f / h.Body("Head").mass, h.Body("Head").velocity.magnitude, 4);
        }

        [Fact]
        public void AnArmWhoseHandHoldsAWoundDoesNotCurl()
        {
            // The right hand grips the left forearm wound, as WoundTests shows. So the right arm
            // gets no curl spring on either joint, while the left arm still curls.
            Host h = Killed();
            h.Shoot("Forearm_L", 20f);
            h.Shoot("Head", 40f, BackOfHead);
            h.Run(0.1f);
            Assert.True(h.Spring("UpperArm_L") > 0f);
            Assert.Equal(0f, h.Spring("UpperArm_R"));
            Assert.Equal(0f, h.Spring("Forearm_R"));
        }
    }
}
