// Host side, for the example and the tests: a stand-in for one of the game's NPCs. A standing
// human 1.8 m tall, facing +z with +x on its right, under a root that holds its AIBrain.
using System.Linq;
using Il2CppSLZ.Marrow.AI;
using Il2CppSLZ.Marrow.Combat;
using Il2CppSLZ.Marrow.PuppetMasta;
using UnityEngine;

namespace StandIn
{
    public sealed class StandInNpc
    {
        public AIBrain Brain { get; private set; }

        /// <summary>The body of that name, such as "Head" or "Hand_L".</summary>
        public Rigidbody Body(string name)
            => Brain.GetComponentsInChildren<Rigidbody>().First(rb => rb.name == name);

        /// <summary>A shot from origin at the body of that name, as the game deals it.</summary>
        public Attack Shoot(string body, Vector3 origin, float damage)
        {
            Rigidbody rb = Body(body);
            var attack = new Attack
            {
                damage = damage, collider = rb.GetComponent<Collider>(), origin = origin,
                direction = (rb.position - origin).normalized,
            };
            rb.GetComponent<MuscleCollisionBroadcaster>().ReceiveAttack(attack);
            return attack;
        }

        public static StandInNpc Spawn()
        {
            var root = new GameObject("NPC");
            var npc = new StandInNpc { Brain = root.AddComponent<AIBrain>() };
            Transform hips = Part(root.transform, "Hips", 0f, 1.0f, 0f, 0.30f, 0.15f, 0.20f, false);
            Transform chest = Part(Part(hips, "Spine", 0f, 1.15f, 0f, 0.28f, 0.15f, 0.18f),
                "Chest", 0f, 1.35f, 0f, 0.34f, 0.25f, 0.22f);
            Part(Part(chest, "Neck", 0f, 1.52f, 0f, 0.10f, 0.10f, 0.10f), "Head", 0f, 1.65f, 0f, 0.16f, 0.23f, 0.20f);
            for (int s = 0; s < 2; s++)
            {
                float x = s == 0 ? -1f : 1f;
                string side = s == 0 ? "_L" : "_R";
                Part(Part(Part(chest, "UpperArm" + side, 0.22f * x, 1.30f, 0f, 0.08f, 0.28f, 0.08f),
                    "Forearm" + side, 0.22f * x, 1.02f, 0f, 0.07f, 0.26f, 0.07f),
                    "Hand" + side, 0.22f * x, 0.83f, 0f, 0.05f, 0.12f, 0.08f);
                Part(Part(Part(hips, "Thigh" + side, 0.10f * x, 0.72f, 0f, 0.14f, 0.42f, 0.14f),
                    "Calf" + side, 0.10f * x, 0.30f, 0f, 0.10f, 0.40f, 0.10f),
                    "Foot" + side, 0.10f * x, 0.05f, 0.05f, 0.10f, 0.08f, 0.24f);
            }
            return npc;
        }

        static Transform Part(Transform parent, string name, float x, float y, float z,
            float width, float height, float depth, bool jointed = true)
        {
            var go = new GameObject(name);
            go.transform.parent = parent;
            go.transform.position = new Vector3(x, y, z);
            go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>().size = new Vector3(width, height, depth);
            go.AddComponent<MuscleCollisionBroadcaster>();
            if (jointed) go.AddComponent<ConfigurableJoint>();
            return go.transform;
        }
    }
}
