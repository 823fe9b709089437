/*
 * Declares the mod's settings as MelonPreferences entries in the "RealisticRagdolls" category,
 * each with an id, a default and a description. Every entry field stays null until Init runs, so
 * Init has to come before anything reads a setting. Mod calls it ahead of MenuBuilder.Build, which
 * reads each entry's value when it creates the controls. The values are read from code elsewhere;
 * for example, BoneMap.Frame reads FlipFacing on every call.
 */
using MelonLoader;
using UnityEngine;

namespace RagdollMod
{
    internal static class Cfg
    {
        /// <summary>
        /// Set at the start of Init; E attaches entries to it, so E cannot be used before then.
        /// </summary>
        private static MelonPreferences_Category c;

        /// <summary>
        /// On/off toggles for each feature.
        /// </summary>
        public static MelonPreferences_Entry<bool> Enabled, HeadPrecision, BrainZone, BrainstemZone,
            NeckSpineZone, KneeLock, ArmCurl, LimpEnabled,
            HeadSling, WoundGrab, StomachGrab, ArmGrab,
            HitReaction, RealMass, Stability, FleshMaterial, FlipFacing, DebugLog;

        /// <summary>
        /// Numeric tunables; the chance settings are percentages, and the other units follow their
        /// descriptions.
        /// </summary>
        public static MelonPreferences_Entry<float> GrazeCap, LethalDamage, KneeLockChance, ArmCurlChance,
            LimpTime, LimpFade, SlingForce, SlingTime, ToppleForce,
            GrabStrength, GrabTime, HunchForce, WoundMinDamage, Impulse, BodyMass, Damping;

        /// <summary>
        /// T is inferred from the default, so the float defaults need the f suffix. A bare 15 would
        /// create an int entry that cannot be assigned to a float field.
        /// </summary>
        private static MelonPreferences_Entry<T> E<T>(string id, T def, string desc)
            => c.CreateEntry(id, def, desc);

        public static void Init()
        {
            c = MelonPreferences.CreateCategory("RealisticRagdolls");
            Enabled         = E("Enabled", true, "Master switch");
            HeadPrecision   = E("HeadPrecision", true, "Only vital head hits kill instantly");
            BrainZone       = E("BrainZone", true, "Brain hits are lethal");
            BrainstemZone   = E("BrainstemZone", true, "Brainstem / base of skull hits are lethal");
            NeckSpineZone   = E("NeckSpineZone", true, "Rear upper neck (spinal cord) is lethal");
            // Caps the damage of head hits that fall outside the vital zones.
            GrazeCap        = E("GrazeCap", 15f, "Max damage from non-vital head hits");
            LethalDamage    = E("LethalDamage", 9999f, "Damage applied on a vital hit");
            KneeLock        = E("KneeLock", true, "Allow knee-lock falls");
            KneeLockChance  = E("KneeLockChance", 50f, "% chance of knee lock (else legs just drop)");
            ArmCurl         = E("ArmCurl", true, "Allow arm curl to chest");
            ArmCurlChance   = E("ArmCurlChance", 50f, "% chance of arm curl");
            LimpEnabled     = E("LimpEnabled", true, "Go limp after delay (off = hold posture up to 60s)");
            LimpTime        = E("LimpTime", 4.0f, "Seconds until fully limp");
            LimpFade        = E("LimpFade", 0.6f, "Seconds over which muscle tone fades out");
            HeadSling       = E("HeadSling", true, "Knee-lock headshot: sling forward then topple back");
            SlingForce      = E("SlingForce", 12f, "Forward lurch acceleration (m/s^2)");
            SlingTime       = E("SlingTime", 0.30f, "Duration of the forward lurch (s)");
            ToppleForce     = E("ToppleForce", 5f, "Backward topple acceleration (m/s^2)");
            WoundGrab       = E("WoundGrab", true, "Clutch wounds");
            StomachGrab     = E("StomachGrab", true, "Stomach hit: both hands grab it");
            ArmGrab         = E("ArmGrab", true, "Arm hit: the other hand grabs the wounded arm");
            // Scales grip force; the description suggests raising it if living NPCs resist the
            // grab.
            GrabStrength    = E("GrabStrength", 1.0f, "Grab strength multiplier (raise if living NPCs resist)");
            GrabTime        = E("GrabTime", 4f, "Seconds to hold the wound before releasing");
            HunchForce      = E("HunchForce", 4f, "How hard the body doubles over on a stomach hit");
            WoundMinDamage  = E("WoundMinDamage", 1f, "Minimum damage that causes a flinch/grab");
            HitReaction     = E("HitReaction", true, "Apply bullet momentum to the head");
            Impulse         = E("Impulse", 2.5f, "Bullet momentum in N*s (9mm is roughly 3)");
            RealMass        = E("RealMass", true, "Use human body-segment mass distribution");
            BodyMass        = E("BodyMass", 80f, "Total body mass in kg");
            Stability       = E("Stability", true, "Solver iterations, CCD, depenetration cap");
            FleshMaterial   = E("FleshMaterial", true, "Non-bouncy flesh friction material");
            Damping         = E("Damping", 3f, "Passive joint damping (muscle viscosity)");
            // Read on every BoneMap.Frame call, where it turns the body frame front to back.
            FlipFacing      = E("FlipFacing", false, "Debug: flip front/back if brainstem zone is on the wrong side");
            DebugLog        = E("DebugLog", false, "Log hit regions");
        }
    }
}
