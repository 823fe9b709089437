using System;
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using Il2CppSLZ.Marrow.AI;
using Il2CppSLZ.Marrow.Combat;
using Il2CppSLZ.Marrow.PuppetMasta;

namespace RagdollMod
{
    internal sealed partial class Shot
    {
        public AIBrain Brain;
    }

    [HarmonyPatch(typeof(MuscleCollisionBroadcaster), nameof(MuscleCollisionBroadcaster.ReceiveAttack))]
    internal static class AttackPatch
    {
        /// <summary>
        /// Runs before ReceiveAttack, so editing attack.damage changes what the game applies.
        /// __state carries a lethal shot to Postfix, and null means nothing to do.
        /// </summary>
        static void Prefix(MuscleCollisionBroadcaster __instance, Attack attack, out Shot __state)
        {
            __state = null;
            try
            {
                if (!Cfg.Enabled.Value || !Cfg.HeadPrecision.Value) return;
                if (attack == null || attack.collider == null || attack.damage <= 0) return;

                var brain = Brains.Of(__instance);
                if (brain == null) return;
                if (brain.isDead) return;

                var map = Brains.Get(brain);
                if (map.Head == null) return;

                // The point on the hit collider nearest the attack origin stands in for the impact
                // point.
                Vector3 p = attack.collider.ClosestPoint(attack.origin);
                var region = map.Classify(attack.collider, p);
                if (region == BoneMap.Region.None) return;

                if (Cfg.DebugLog.Value)
                    MelonLogger.Msg($"[Ragdolls] hit region: {region}, dmg {attack.damage}");

                bool vital =
                    (region == BoneMap.Region.Brain && Cfg.BrainZone.Value) ||
                    (region == BoneMap.Region.Brainstem && Cfg.BrainstemZone.Value) ||
                    (region == BoneMap.Region.Spine && Cfg.NeckSpineZone.Value);

                if (vital)
                {
                    attack.damage = Cfg.LethalDamage.Value;
                    // Falls back to the origin-to-point direction when the attack direction is
                    // shorter than 0.1.
                    Vector3 d = attack.direction.sqrMagnitude > 0.01f
                        ? attack.direction.normalized
                        : (p - attack.origin).normalized;
                    __state = new Shot { Lethal = true, Brain = brain, Point = p, Dir = d };
                }
                else if (region == BoneMap.Region.Graze || region == BoneMap.Region.Brain || region == BoneMap.Region.Brainstem)
                {
                    attack.damage = Mathf.Min(attack.damage, Cfg.GrazeCap.Value);
                }
            }
            catch (Exception e) { MelonLogger.Error("[Ragdolls] Prefix: " + e); }
        }

        /// <summary>
        /// Starts the death sequence only after ReceiveAttack has applied the lethal damage.
        /// </summary>
        static void Postfix(Shot __state)
        {
            if (__state == null || !__state.Lethal) return;
            try
            {
                MelonCoroutines.Start(Death.Run(Brains.Get(__state.Brain), __state));
            }
            catch (Exception e) { MelonLogger.Error("[Ragdolls] Postfix: " + e); }
        }
    }
}
