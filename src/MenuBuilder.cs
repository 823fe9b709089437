/*
 * Builds the BoneMenu pages that mirror Cfg, grouped into head damage, death motion, wounds,
 * physics and debug. Each control starts from its entry's current value, and its callback writes
 * the new value back and saves all preferences at once. Because it reads entry values, it must run
 * after Cfg.Init.
 */
using BoneLib.BoneMenu;
using MelonLoader;
using UnityEngine;

namespace RagdollMod
{
    internal static class MenuBuilder
    {
        /// <summary>
        /// Adds a toggle bound to a bool entry.
        /// </summary>
        private static void B(Page p, string n, MelonPreferences_Entry<bool> e)
            => p.CreateBool(n, Color.white, e.Value, v => { e.Value = v; MelonPreferences.Save(); });

        /// <summary>
        /// Adds a stepped float control; min and max bound only the menu control, and this code
        /// does not clamp values loaded from the saved preferences.
        /// </summary>
        private static void F(Page p, string n, MelonPreferences_Entry<float> e, float inc, float min, float max)
            => p.CreateFloat(n, Color.white, e.Value, inc, min, max, v => { e.Value = v; MelonPreferences.Save(); });

        public static void Build()
        {
            Page root = Page.Root.CreatePage("Realistic Ragdolls", new Color(0.9f, 0.2f, 0.2f));
            B(root, "Mod Enabled", Cfg.Enabled);

            Page hp = root.CreatePage("Head Damage", Color.yellow);
            B(hp, "Vital-only Headshots", Cfg.HeadPrecision);
            B(hp, "Brain Kills", Cfg.BrainZone);
            B(hp, "Brainstem Kills", Cfg.BrainstemZone);
            B(hp, "Rear Neck/Spine Kills", Cfg.NeckSpineZone);
            // The graze cap can be set between 0 and 200 in steps of 5.
            F(hp, "Graze Damage Cap", Cfg.GrazeCap, 5, 0, 200);

            Page dp = root.CreatePage("Death Motion", Color.cyan);
            B(dp, "Knee Lock Enabled", Cfg.KneeLock);
            F(dp, "Knee Lock Chance %", Cfg.KneeLockChance, 5, 0, 100);
            B(dp, "Arm Curl Enabled", Cfg.ArmCurl);
            F(dp, "Arm Curl Chance %", Cfg.ArmCurlChance, 5, 0, 100);
            B(dp, "Go Limp Enabled", Cfg.LimpEnabled);
            // The menu does not allow limping sooner than half a second.
            F(dp, "Limp After (s)", Cfg.LimpTime, 0.5f, 0.5f, 20f);
            F(dp, "Limp Fade (s)", Cfg.LimpFade, 0.1f, 0f, 3f);
            B(dp, "Headshot Sling Forward", Cfg.HeadSling);
            F(dp, "Sling Force", Cfg.SlingForce, 2f, 0, 40);
            // The lurch lasts between 0.1 and 0.8 seconds, in 0.05 steps.
            F(dp, "Sling Time (s)", Cfg.SlingTime, 0.05f, 0.1f, 0.8f);
            F(dp, "Topple Back Force", Cfg.ToppleForce, 1f, 0, 20);

            Page wp = root.CreatePage("Wounds", new Color(1f, 0.5f, 0.2f));
            B(wp, "Wound Grabbing", Cfg.WoundGrab);
            B(wp, "Stomach: Both Hands", Cfg.StomachGrab);
            B(wp, "Arm: Other Hand Grabs", Cfg.ArmGrab);
            F(wp, "Grab Strength", Cfg.GrabStrength, 0.5f, 0.1f, 10f);
            F(wp, "Hold Time (s)", Cfg.GrabTime, 0.5f, 0.5f, 30f);
            F(wp, "Double-over Force", Cfg.HunchForce, 1f, 0, 20);
            F(wp, "Min Damage", Cfg.WoundMinDamage, 1f, 0, 100);

            Page ph = root.CreatePage("Physics", Color.green);
            B(ph, "Bullet Momentum", Cfg.HitReaction);
            F(ph, "Bullet Impulse (N*s)", Cfg.Impulse, 0.5f, 0, 20);
            B(ph, "Real Body Mass Split", Cfg.RealMass);
            // Body mass is limited to 30–200 kg in steps of 5.
            F(ph, "Body Mass (kg)", Cfg.BodyMass, 5, 30, 200);
            F(ph, "Joint Damping", Cfg.Damping, 0.5f, 0, 30);
            B(ph, "Stable Solver + CCD", Cfg.Stability);
            B(ph, "Flesh Material", Cfg.FleshMaterial);

            Page dg = root.CreatePage("Debug", Color.gray);
            B(dg, "Log Hit Regions", Cfg.DebugLog);
            B(dg, "Flip Facing", Cfg.FlipFacing);
            // Logs the bone mapping of the last NPC that Brains mapped, or a hint to shoot one
            // first.
            dg.CreateFunction("Dump Last NPC Bones", Color.white, () => Brains.DumpLast());
        }
    }
}
