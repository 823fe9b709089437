using BoneLib.BoneMenu;
using MelonLoader;
using UnityEngine;

namespace RagdollMod
{
    internal static class MenuBuilder
    {
        /// <summary>
        /// Each change writes the entry and saves all preferences at once, so menu edits persist
        /// without a separate save step.
        /// </summary>
        static void B(Page p, string n, MelonPreferences_Entry<bool> e)
        {
            p.CreateBool(n, Color.white, e.Value, v => { e.Value = v; MelonPreferences.Save(); });
        }

        /// <summary>
        /// min and max only bound the menu control. A value edited in the saved file is not clamped
        /// here.
        /// </summary>
        static void F(Page p, string n, MelonPreferences_Entry<float> e, float inc, float min, float max)
        {
            p.CreateFloat(n, Color.white, e.Value, inc, min, max, v => { e.Value = v; MelonPreferences.Save(); });
        }

        public static void Build()
        {
            var root = Page.Root.CreatePage("Realistic Ragdolls", new Color(0.9f, 0.2f, 0.2f));

            B(root, "Mod Enabled", Cfg.Enabled);

            var p1 = root.CreatePage("Head Damage", Color.yellow);
            B(p1, "Vital-only Headshots", Cfg.HeadPrecision);
            B(p1, "Brain Kills", Cfg.BrainZone);
            B(p1, "Brainstem Kills", Cfg.BrainstemZone);
            B(p1, "Rear Neck/Spine Kills", Cfg.NeckSpineZone);
            // Zero turns every non-vital head hit into a no-damage hit.
            F(p1, "Graze Damage Cap", Cfg.GrazeCap, 5, 0, 200);

            var p2 = root.CreatePage("Death Motion", Color.cyan);
            B(p2, "Knee Lock Enabled", Cfg.KneeLock);
            F(p2, "Knee Lock Chance %", Cfg.KneeLockChance, 5, 0, 100);
            B(p2, "Arm Curl Enabled", Cfg.ArmCurl);
            F(p2, "Arm Curl Chance %", Cfg.ArmCurlChance, 5, 0, 100);
            B(p2, "Go Limp Enabled", Cfg.LimpEnabled);
            // The lower bound of 0.5 keeps the menu from setting a zero limp delay.
            F(p2, "Limp After (s)", Cfg.LimpTime, 0.5f, 0.5f, 20);
            F(p2, "Limp Fade (s)", Cfg.LimpFade, 0.1f, 0, 3);

            var p3 = root.CreatePage("Physics", Color.green);
            B(p3, "Bullet Momentum", Cfg.HitReaction);
            F(p3, "Bullet Impulse (N*s)", Cfg.Impulse, 0.5f, 0, 20);
            B(p3, "Real Body Mass Split", Cfg.RealMass);
            F(p3, "Body Mass (kg)", Cfg.BodyMass, 5, 30, 200);
            F(p3, "Joint Damping", Cfg.Damping, 0.5f, 0, 30);
            B(p3, "Stable Solver + CCD", Cfg.Stability);
            B(p3, "Flesh Material", Cfg.FleshMaterial);

            var p4 = root.CreatePage("Debug", Color.gray);
            B(p4, "Log Hit Regions", Cfg.DebugLog);
            B(p4, "Flip Facing", Cfg.FlipFacing);
            // Logs only the map of the NPC most recently passed to Brains.Get, or a notice if none
            // has been.
            p4.CreateFunction("Dump Last NPC Bones", Color.white, () => Brains.DumpLast());
        }
    }
}
