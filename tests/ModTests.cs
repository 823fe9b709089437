/*
 * Drives the mod through Host. The tests toggle and press BoneMenu elements, which Host finds by
 * page and element name. They shoot bodies at chosen points and read the returned damage,
 * Brain.isDead, the log text and the joint springs. Host(fresh: false) starts again while keeping
 * the settings already changed, which is how saving is checked.
 */
using System.Linq;
using BoneLib.BoneMenu;
using RagdollMod;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Loading, the menu's settings, the bone dump, vital head hits and scene loads.</summary>
    public class ModTests
    {
        /// <summary>
        /// TopOfHead is above and in front of the head, so hits there are never vital; BackOfHead
        /// lands in the Brain region.
        /// </summary>
        static readonly Vector3 BackOfHead = new Vector3(0f, 1.68f, -1f), TopOfHead = new Vector3(0f, 2.5f, 0.1f);

        [Fact]
        public void LoadRegistersDefaultsAndBuildsTheMenu()
        {
            var h = new Host();
            Assert.Contains("Realistic Ragdolls loaded.", h.Log.ToString());
            // After loading, the lethal damage must be 9999, head precision must be on, and the
            // root page must hold these five pages in this order.
            Assert.Equal(9999f, Cfg.LethalDamage.Value);
            Assert.True(Cfg.HeadPrecision.Value);
            Assert.Equal(new[] { "Head Damage", "Death Motion", "Wounds", "Physics", "Debug" },
                Host.MenuPage(null).Elements.OfType<Page>().Select(p => p.ElementName));
        }

        [Fact]
        public void MenuSettingsAreSavedAndReadAtTheNextStart()
        {
            new Host();
            Host.Element<BoolElement>("Death Motion", "Knee Lock Enabled").Toggle();
            var chance = Host.Element<FloatElement>("Death Motion", "Knee Lock Chance %");
            // After twenty Increase presses the chance must be exactly 100, and the one Toggle
            // must have turned knee lock off.
            for (int i = 0; i < 20; i++) chance.Increase();
            Assert.False(Cfg.KneeLock.Value);
            Assert.Equal(100f, Cfg.KneeLockChance.Value);

            new Host(fresh: false);
            Assert.False(Cfg.KneeLock.Value);
            Assert.Equal(100f, Cfg.KneeLockChance.Value);
        }

        [Fact]
        public void DumpLogsTheHintThenTheLastNpcsBones()
        {
            var h = new Host();
            var dump = Host.Element<FunctionElement>("Debug", "Dump Last NPC Bones");
            // Before any NPC is hit, the dump only logs a hint. After a harmless hit on the top of
            // the head, it logs one line per bone, pairing a bone label with the name of the body
            // found for it.
            dump.Press();
            Assert.Contains("No NPC seen yet", h.Log.ToString());
            h.Shoot("Head", 5f, TopOfHead);
            dump.Press();
            Assert.Contains("UpperArm.L   -> UpperArm_L", h.Log.ToString());
        }

        [Fact]
        public void VitalHeadHitsKillAndOtherHeadHitsAreCapped()
        {
            var h = new Host();
            // A non-vital head hit of 50 comes back capped at 15. A neck hit with no chosen point
            // keeps its 40 and kills no one. The Brain hit is raised to LethalDamage 9999 and
            // kills.
            Assert.Equal(15f, h.Shoot("Head", 50f, TopOfHead).damage);
            Assert.Equal(40f, h.Shoot("Neck", 40f).damage);
            Assert.False(h.Npc.Brain.isDead);
            Assert.Equal(9999f, h.Shoot("Head", 40f, BackOfHead).damage);
            Assert.True(h.Npc.Brain.isDead);
            h.Run(0.04f);
            // Two steps after the kill, the death motion has set the joint dampers from the
            // Damping setting.
            Assert.Equal(Cfg.Damping.Value, h.Body("Calf_L").GetComponent<ConfigurableJoint>().slerpDrive.positionDamper);
        }

        [Theory]
        [InlineData("BrainZone", "Head", 1.68f, 15f)]
        [InlineData("BrainstemZone", "Head", 1.6f, 15f)]
        [InlineData("NeckSpineZone", "Neck", 1.52f, 40f)]
        [InlineData("HeadPrecision", "Head", 1.68f, 40f)]
        [InlineData("Enabled", "Head", 1.68f, 40f)]
        public void TurnedOffPartsDoNotKill(string entry, string body, float y, float damage)
        {
            // With a zone turned off, the head hits come back capped at 15 and the neck hit keeps
            // its 40. With HeadPrecision or the whole mod turned off, the head hit keeps its full
            // 40. In no case does the NPC die.
            var h = new Host();
            Host.Set(entry, false);
            Assert.Equal(damage, h.Shoot(body, 40f, new Vector3(0f, y, -1f)).damage);
            Assert.False(h.Npc.Brain.isDead);
        }

        [Fact]
        public void DebugLogLogsTheRegion()
        {
            var h = new Host();
            Cfg.DebugLog.Value = true;
            h.Shoot("Head", 40f, BackOfHead);
            // The log shows the incoming 40, not the 9999 it is raised to.
            Assert.Contains("hit region: Brain, dmg 40", h.Log.ToString());
        }

        [Fact]
        public void SceneLoadStopsDeathMotionsAndWoundGrips()
        {
            // A stomach wound and a kill are both under way when the scene loads. Over the next 5
            // s, the hand and head velocities must not change and the calf must keep 3000. The
            // last NPC must also be forgotten.
            var h = new Host();
            Cfg.KneeLockChance.Value = 100f;
            h.Shoot("Spine", 30f);
            h.Shoot("Head", 40f, BackOfHead);
            h.Run(0.1f);
            h.Mod.OnSceneWasLoaded(1, "Next");
            Vector3 hand = h.Body("Hand_L").velocity, head = h.Body("Head").velocity;
            h.Run(5f);
            Assert.Equal(hand, h.Body("Hand_L").velocity);
            Assert.Equal(head, h.Body("Head").velocity);
            Assert.Equal(3000f, h.Spring("Calf_L"));
            Host.Element<FunctionElement>("Debug", "Dump Last NPC Bones").Press();
            Assert.Contains("No NPC seen yet", h.Log.ToString());
        }
    }
}
