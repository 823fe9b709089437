/*
 * Checks that a wounded NPC's hands move to its wounds, which hand takes which wound, and when
 * each hand lets go. Toward gives the cosine of the angle between a hand's velocity and the
 * direction to a target, so a value above 0.99 means the hand is heading almost straight at it.
 */
using RagdollMod;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class WoundTests
    {
        /// <summary>
        /// A hand at rest has zero velocity, and normalized turns that into zero, so Toward then
        /// gives 0.
        /// </summary>
        static float Toward(Rigidbody hand, Vector3 target)
            => Vector3.Dot(hand.velocity.normalized, (target - hand.position).normalized);

        [Fact]
        public void WoundedNpcClutchesItsWoundsThenLetsGo()
        {
            var h = new Host();
            Rigidbody left = h.Body("Hand_L"), right = h.Body("Hand_R"), chest = h.Body("Chest");
            h.Shoot("Spine", 30f);
            h.Run(0.5f);
            Vector3 stomach = new Vector3(0f, 1.15f, 0.09f);
            Assert.True(Toward(left, stomach) > 0.99f);
            Assert.True(Toward(right, stomach) > 0.99f);
            // Both hands go for the stomach wound, and the chest leans forward and down.
            Assert.True(chest.velocity.z > 0f && chest.velocity.y < 0f);

            // The left forearm wound takes the right hand, aimed at (-0.22, 1.02, 0.035), while
            // the left hand stays on the stomach.
            h.Shoot("Forearm_L", 20f);
            h.Run(0.5f);
            Assert.True(Toward(right, new Vector3(-0.22f, 1.02f, 0.035f)) > 0.99f);
            Assert.True(Toward(left, stomach) > 0.99f);
            Assert.Equal(new[] { true, true }, h.Map.HoldingHand);

            // The left hand lets go between 1 s and 4.4 s after the first wound, and the right
            // hand by 5.1 s. After that its velocity no longer changes.
            h.Run(3.4f);
            Assert.Equal(new[] { false, true }, h.Map.HoldingHand);
            h.Run(0.7f);
            Assert.Equal(new[] { false, false }, h.Map.HoldingHand);
            Vector3 let = right.velocity;
            h.Run(0.5f);
            Assert.Equal(let, right.velocity);
        }

        [Theory]
        [InlineData("WoundGrab", "Spine", 30f)]
        [InlineData("StomachGrab", "Spine", 30f)]
        [InlineData("ArmGrab", "Forearm_R", 30f)]
        [InlineData("", "Spine", 0.5f)]
        [InlineData("", "Spine", 200f)]
        public void HitsThatGrabNothing(string off, string body, float damage)
        {
            // No hand moves when a grab option is off, or when the hit does 0.5 or 200 damage.
            var h = new Host();
            if (off != "") Host.Set(off, false);
            h.Shoot(body, damage);
            h.Run(0.5f);
            Assert.Equal(new[] { false, false }, h.Map.HoldingHand);
            Assert.Equal(Vector3.zero, h.Body("Hand_L").velocity);
            Assert.Equal(Vector3.zero, h.Body("Hand_R").velocity);
        }
    }
}
