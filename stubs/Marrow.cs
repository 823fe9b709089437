// Stand-in for the game's Il2CppSLZ.Marrow assemblies, which no registry serves: the NPC brain,
// the attack a shot delivers, and the broadcaster that hands the attack to its NPC.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Il2CppSLZ.Marrow.AI
{
    public class AIBrain : MonoBehaviour
    {
        public bool isDead;

        /// <summary>Host side: the NPC's health, which ReceiveAttack lowers.</summary>
        public float health = 100f;
    }
}

namespace Il2CppSLZ.Marrow.Combat
{
    public class Attack
    {
        public float damage;
        public Collider collider;
        public Vector3 origin, direction;
    }
}

namespace Il2CppSLZ.Marrow.PuppetMasta
{
    using Il2CppSLZ.Marrow.AI;
    using Il2CppSLZ.Marrow.Combat;

    public class MuscleCollisionBroadcaster : MonoBehaviour
    {
        /// <summary>
        /// The game's part: takes the damage off the NPC's health and marks its brain dead at zero.
        /// Never inlined, so that Harmony can patch it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReceiveAttack(Attack attack)
        {
            AIBrain brain = GetComponentInParent<AIBrain>();
            if (brain == null || brain.isDead) return;
            brain.health -= attack.damage;
            if (brain.health <= 0f) { brain.health = 0f; brain.isDead = true; }
        }
    }
}
