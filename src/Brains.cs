using MelonLoader;
using UnityEngine;
using Il2CppSLZ.Marrow.AI;
using System.Collections.Generic;

namespace RagdollMod
{
    internal static class Brains
    {
        /// <summary>
        /// Keyed by the brain GameObject's instance id and emptied on scene load.
        /// </summary>
        static readonly Dictionary<int, BoneMap> cache = new Dictionary<int, BoneMap>();
        static BoneMap last;

        public static void Clear() { cache.Clear(); last = null; }

        /// <summary>
        /// The AIBrain above a hit part. Falls back to a search from the hierarchy root when the
        /// part is not beneath its AIBrain.
        /// </summary>
        public static AIBrain Of(Component part)
        {
            var brain = part.GetComponentInParent<AIBrain>();
            if (brain == null) brain = part.transform.root.GetComponentInChildren<AIBrain>(true);
            return brain;
        }

        public static BoneMap Get(AIBrain b)
        {
            int id = b.gameObject.GetInstanceID();
            // A cached map is reused only if it found a head. Otherwise the mapping is rebuilt on
            // every call.
            if (cache.TryGetValue(id, out BoneMap m) && m.Head != null) { last = m; return m; }
            m = BoneMap.Build(b.transform);
            cache[id] = m; last = m;
            return m;
        }

        public static void DumpLast()
        {
            if (last == null) { MelonLogger.Msg("[Ragdolls] No NPC seen yet. Shoot one first."); return; }
            MelonLogger.Msg("[Ragdolls] Bone mapping:\n" + last.Describe());
        }
    }
}
