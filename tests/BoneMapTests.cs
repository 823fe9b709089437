/*
 * Checks how BoneMap picks bones out of a hierarchy by their names, sorts hit points on the head
 * and neck into regions, flags stomach and arm wounds, and builds a body frame. Map gives a bare
 * rig: one root with a child per name, each child with a Rigidbody. The Classify and frame tests
 * use the full rig that Host makes, and read its bodies through Host.Body. Index 0 of every paired
 * array is the left side and index 1 the right.
 */
using RagdollMod;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BoneMapTests
    {
        /// <summary>
        /// Every child gets a Rigidbody but no Collider, and all of them stay at the zero position
        /// until a test moves them.
        /// </summary>
        internal static BoneMap Map(params string[] names)
        {
            var root = new GameObject("Root");
            foreach (string n in names)
            {
                var go = new GameObject(n);
                go.transform.parent = root.transform;
                go.AddComponent<Rigidbody>();
            }
            return BoneMap.Build(root.transform);
        }

        [Fact]
        public void BuildMatchesNames()
        {
            // The names mix case, separators and word order. HeadsetMount must not be taken as the
            // head. Thigh[0] must be hip_l and not Hips_L, and no right thigh is found. Spine2
            // must be the chest, and forearm.l must count as a forearm, not an upper arm.
            BoneMap m = Map("HeadsetMount", "Head", "Hips", "Hips_L", "hip_l", "Spine2", "Spine",
                "forearm.l", "Arm_L", "RightUpperArm", "hand_r2");
            Assert.Equal("Head", m.Head.name);
            Assert.Equal("Hips", m.Hips.name);
            Assert.Equal("hip_l", m.Thigh[0].name);
            Assert.Null(m.Thigh[1]);
            Assert.Equal("Spine2", m.Chest.name);
            Assert.Equal("Spine", m.Spine.name);
            Assert.Equal("Arm_L", m.UpperArm[0].name);
            Assert.Equal("forearm.l", m.Forearm[0].name);
            Assert.Equal("RightUpperArm", m.UpperArm[1].name);
            Assert.Equal("hand_r2", m.Hand[1].name);
        }

        /// <summary>
        /// Every point has x 0; a negative z is behind the body and a positive z in front. At the
        /// back of the head, height alone picks Brain (1.68) or Brainstem (1.6). The same height in
        /// front is only a Graze. Just behind the neck is Spine and just in front is None. A point
        /// behind the chest gives None.
        /// </summary>
        [Theory]
        [InlineData("Head", 1.68f, -0.1f, "Brain")]
        [InlineData("Head", 1.6f, -0.1f, "Brainstem")]
        [InlineData("Head", 1.6f, 0.1f, "Graze")]
        [InlineData("Neck", 1.52f, -0.05f, "Spine")]
        [InlineData("Neck", 1.52f, 0.05f, "None")]
        [InlineData("Chest", 1.35f, -0.11f, "None")]
        public void ClassifyFindsTheRegion(string body, float y, float z, string region)
        {
            var h = new Host();
            Assert.Equal(region, h.Map.Classify(h.Body(body).GetComponent<Collider>(), new Vector3(0f, y, z)).ToString());
        }

        /// <summary>
        /// Each point keeps the body's own x and takes z 0.1, so the height decides the result.
        /// 1.15 on the spine and 1.25 on the chest count as stomach, and 1.4 on the chest does not.
        /// A forearm hit gives arm 1. The return value must be true when either a stomach or an arm
        /// is found.
        /// </summary>
        [Theory]
        [InlineData("Spine", 1.15f, true, -1)]
        [InlineData("Chest", 1.25f, true, -1)]
        [InlineData("Chest", 1.4f, false, -1)]
        [InlineData("Forearm_R", 1.02f, false, 1)]
        public void ClassifyWoundFindsStomachAndArms(string body, float y, bool stomach, int arm)
        {
            var h = new Host();
            Rigidbody rb = h.Body(body);
            bool hit = h.Map.ClassifyWound(rb.GetComponent<Collider>(), new Vector3(rb.position.x, y, 0.1f), out bool s, out int a);
            Assert.Equal(stomach || arm >= 0, hit);
            Assert.Equal(stomach, s);
            Assert.Equal(arm, a);
        }

        /// <summary>
        /// With only head, neck and thighs, Frame has to work from the thighs. With the left thigh
        /// at x -0.1 and the right at 0.1, forward comes out as +z. FlipFacing turns it to -z, and
        /// with no thighs Frame returns false.
        /// </summary>
        [Fact]
        public void FrameFallsBackToThighsAndFailsWithoutThem()
        {
            new Host();
            BoneMap m = Map("Head", "Neck", "Thigh_L", "Thigh_R");
            m.Head.position = new Vector3(0f, 1.6f, 0f);
            m.Neck.position = new Vector3(0f, 1.5f, 0f);
            m.Thigh[0].position = new Vector3(-0.1f, 0.8f, 0f);
            m.Thigh[1].position = new Vector3(0.1f, 0.8f, 0f);
            Assert.True(m.Frame(out _, out _, out Vector3 fwd));
            Assert.Equal(1f, fwd.z, 4);
            Cfg.FlipFacing.Value = true;
            Assert.True(m.Frame(out _, out _, out fwd));
            Assert.Equal(-1f, fwd.z, 4);
            Assert.False(Map("Head", "Neck").Frame(out _, out _, out _));
        }
    }
}
