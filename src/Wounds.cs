using System;
using System.Collections.Generic;
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using Il2CppSLZ.Marrow.Combat;
using Il2CppSLZ.Marrow.PuppetMasta;

namespace RagdollMod
{
    [HarmonyPatch(typeof(MuscleCollisionBroadcaster), nameof(MuscleCollisionBroadcaster.ReceiveAttack))]
    internal static class WoundPatch
    {
        /// <summary>
        /// Runs after the game has applied the attack, so a hit that killed the NPC grabs nothing.
        /// </summary>
        static void Postfix(MuscleCollisionBroadcaster __instance, Attack attack)
        {
            try
            {
                if (!Cfg.Enabled.Value || !Cfg.WoundGrab.Value) return;
                if (attack == null || attack.collider == null || attack.damage < Cfg.WoundMinDamage.Value) return;

                var brain = Brains.Of(__instance);
                if (brain == null || brain.isDead) return;

                var map = Brains.Get(brain);
                Vector3 p = attack.collider.ClosestPoint(attack.origin);
                if (map.ClassifyWound(attack.collider, p, out bool stomach, out int armIdx))
                    Wounds.Grab(map, attack.collider.attachedRigidbody, p, stomach, armIdx);
            }
            catch (Exception e) { MelonLogger.Error("[Ragdolls] WoundPatch: " + e); }
        }
    }

    /// <summary>
    /// Hands that clutch a wound: each is pulled to the wound point until GrabTime runs out.
    /// </summary>
    internal static class Wounds
    {
        sealed class Wound
        {
            public BoneMap Map;
            public Rigidbody Body;
            /// <summary>
            /// The wound point relative to the wounded body, so the hands follow the body.
            /// </summary>
            public Vector3 Local;
            public bool Stomach;
            public float T;
            public bool[] Hands = new bool[2];
        }

        static readonly List<Wound> wounds = new List<Wound>();

        /// <summary>
        /// The pull on a hand is a spring toward the wound with critical damping, per unit of
        /// GrabStrength.
        /// </summary>
        const float Pull = 100f, PullDamping = 20f;

        public static void ClearAll() { wounds.Clear(); }

        public static void Grab(BoneMap map, Rigidbody body, Vector3 point, bool stomach, int armIdx)
        {
            var w = new Wound { Map = map, Body = body, Local = body.transform.InverseTransformPoint(point), Stomach = stomach };
            if (stomach && Cfg.StomachGrab.Value) { Take(w, 0); Take(w, 1); }
            // The other hand grabs the wounded arm.
            if (armIdx >= 0 && Cfg.ArmGrab.Value) Take(w, 1 - armIdx);
            if (w.Hands[0] || w.Hands[1]) wounds.Add(w);
        }

        /// <summary>
        /// A new wound takes the hand from any older wound of the same NPC.
        /// </summary>
        static void Take(Wound w, int side)
        {
            if (w.Map.Hand[side] == null) return;
            foreach (Wound old in wounds)
                if (old.Map == w.Map) old.Hands[side] = false;
            w.Hands[side] = true;
            w.Map.HoldingHand[side] = true;
        }

        public static void TickAll(float dt)
        {
            for (int i = wounds.Count - 1; i >= 0; i--)
            {
                Wound w = wounds[i];
                BoneMap m = w.Map;
                w.T += dt;
                if (w.Body == null || w.T >= Cfg.GrabTime.Value || !(w.Hands[0] || w.Hands[1]))
                {
                    for (int s = 0; s < 2; s++) if (w.Hands[s]) m.HoldingHand[s] = false;
                    wounds.RemoveAt(i);
                    continue;
                }

                Vector3 target = w.Body.transform.TransformPoint(w.Local);
                for (int s = 0; s < 2; s++)
                {
                    Rigidbody hand = m.Hand[s];
                    if (!w.Hands[s] || hand == null) continue;
                    Vector3 a = (target - hand.position) * Pull - hand.velocity * PullDamping;
                    hand.AddForce(a * Cfg.GrabStrength.Value, ForceMode.Acceleration);
                }

                // A stomach wound doubles the body over: the chest is pulled forward and down.
                if (w.Stomach && m.Chest != null && m.Frame(out Vector3 up, out _, out Vector3 fwd))
                    m.Chest.AddForce((fwd - up).normalized * Cfg.HunchForce.Value, ForceMode.Acceleration);
            }
        }
    }
}
