/*
 * Carries one hit: whether it is lethal, its point and direction, and the target's bone map.
 */
using UnityEngine;

namespace RagdollMod
{
    internal sealed partial class Shot
    {
        public bool Lethal;
        public Vector3 Point, Dir;
        public BoneMap Map;
    }
}
