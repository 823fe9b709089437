using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using Il2CppSLZ.Marrow.AI;

namespace RagdollMod
{
    internal static class Brains
    {
        /// <summary>
        /// Keyed by the NPC GameObject's instance id. Mod clears it on each scene load.
        /// </summary>
        static readonly Dictionary<int, BoneMap> cache = new Dictionary<int, BoneMap>();
        static BoneMap last;

        public static void Clear()
        {
            cache.Clear();
            last = null;
        }

        public static BoneMap Get(AIBrain b)
        {
            int id = b.gameObject.GetInstanceID();
            // A cached map without a head is rebuilt on every lookup, so a failed mapping gets
            // retried.
            if (cache.TryGetValue(id, out var m) && m.Head != null)
            {
                last = m;
                return m;
            }
            m = BoneMap.Build(b.transform);
            cache[id] = m;
            last = m;
            return m;
        }

        public static void DumpLast()
        {
            if (last == null) { MelonLogger.Msg("[Ragdolls] No NPC seen yet. Shoot one first."); return; }
            MelonLogger.Msg("[Ragdolls] Bone mapping:\n" + last.Describe());
        }
    }
}
