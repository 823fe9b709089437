using MelonLoader;

namespace RagdollMod
{
    internal static class Cfg
    {
        static MelonPreferences_Category c;

        public static MelonPreferences_Entry<bool> Enabled, HeadPrecision, BrainZone, BrainstemZone, NeckSpineZone;
        public static MelonPreferences_Entry<float> GrazeCap, LethalDamage;

        public static MelonPreferences_Entry<bool> KneeLock, ArmCurl;
        public static MelonPreferences_Entry<float> KneeLockChance, ArmCurlChance;

        public static MelonPreferences_Entry<bool> LimpEnabled;
        public static MelonPreferences_Entry<float> LimpTime, LimpFade;

        public static MelonPreferences_Entry<bool> HitReaction, RealMass, Stability, FleshMaterial;
        public static MelonPreferences_Entry<float> Impulse, BodyMass, Damping;

        public static MelonPreferences_Entry<bool> FlipFacing, DebugLog;

        /// <summary>
        /// Every entry goes into category c, so Init must create it before the first call.
        /// </summary>
        static MelonPreferences_Entry<T> E<T>(string id, T def, string desc)
        {
            return c.CreateEntry(id, def, desc);
        }

        /// <summary>
        /// Must run before MenuBuilder.Build, which reads each entry's Value. The ids are the saved
        /// keys, so renaming one orphans its stored setting.
        /// </summary>
        public static void Init()
        {
            c = MelonPreferences.CreateCategory("RealisticRagdolls");

            Enabled = E("Enabled", true, "Master switch");
            HeadPrecision = E("HeadPrecision", true, "Only vital head hits kill instantly");
            BrainZone = E("BrainZone", true, "Brain hits are lethal");
            BrainstemZone = E("BrainstemZone", true, "Brainstem / base of skull hits are lethal");
            NeckSpineZone = E("NeckSpineZone", true, "Rear upper neck (spinal cord) is lethal");
            // AttackPatch lowers non-vital head damage to at most this. Weaker hits pass unchanged
            // because it uses Mathf.Min.
            GrazeCap = E("GrazeCap", 15f, "Max damage from non-vital head hits");
            // Written over the attack's damage when a hit counts as vital.
            LethalDamage = E("LethalDamage", 9999f, "Damage applied on a vital hit");

            KneeLock = E("KneeLock", true, "Allow knee-lock falls");
            KneeLockChance = E("KneeLockChance", 50f, "% chance of knee lock (else legs just drop)");
            ArmCurl = E("ArmCurl", true, "Allow arm curl to chest");
            ArmCurlChance = E("ArmCurlChance", 50f, "% chance of arm curl");

            LimpEnabled = E("LimpEnabled", true, "Go limp after delay (off = hold posture up to 60s)");
            LimpTime = E("LimpTime", 4f, "Seconds until fully limp");
            LimpFade = E("LimpFade", 0.6f, "Seconds over which muscle tone fades out");

            HitReaction = E("HitReaction", true, "Apply bullet momentum to the head");
            Impulse = E("Impulse", 2.5f, "Bullet momentum in N*s (9mm is roughly 3)");
            RealMass = E("RealMass", true, "Use human body-segment mass distribution");
            BodyMass = E("BodyMass", 80f, "Total body mass in kg");
            Stability = E("Stability", true, "Solver iterations, CCD, depenetration cap");
            FleshMaterial = E("FleshMaterial", true, "Non-bouncy flesh friction material");
            Damping = E("Damping", 3f, "Passive joint damping (muscle viscosity)");

            // Negates both forward and right in BoneMap.Frame, which swaps which side of the head
            // counts as rear.
            FlipFacing = E("FlipFacing", false, "Debug: flip front/back if brainstem zone is on the wrong side");
            DebugLog = E("DebugLog", false, "Log hit regions");
        }
    }
}
