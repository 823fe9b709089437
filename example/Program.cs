// The host's part, played as the loader and the game would: patch the mod and start it, spawn a
// stand-in NPC, shoot it, run fixed updates, press a menu button and print what happened.
using System;
using System.Linq;
using BoneLib.BoneMenu;
using HarmonyLib;
using Il2CppSLZ.Marrow.Combat;
using MelonLoader;
using RagdollMod;
using StandIn;
using UnityEngine;

// Harmony patches are applied before the mod starts, so every shot through ReceiveAttack also runs
// the wound postfix. Shots then alternate with runs of fixed updates, and each run prints the hand
// and head velocities and the leg joints' drive settings.
new Harmony("RagdollMod").PatchAll(typeof(Mod).Assembly);
var mod = new Mod();
mod.OnInitializeMelon();
mod.OnSceneWasLoaded(1, "Example");

StandInNpc npc = StandInNpc.Spawn();
// The shot comes from 1 m in front at spine height, since the NPC faces +z. It takes health from
// 100 to 70, so the NPC stays alive.
Shoot("stomach", "Spine", new Vector3(0f, 1.15f, 1f), 30f);
Run(0.5f);
Shoot("top of the head", "Head", new Vector3(0f, 2.5f, 0.1f), 50f);
// Health falls from 20 by 40 and is clamped to 0, so this second head shot kills the NPC.
Shoot("back of the head", "Head", new Vector3(0f, 1.68f, -1f), 40f);
Run(0.1f);
Run(0.5f);
Run(4.5f);

// First throws if the menu has no such page or button.
Page debug = (Page)((Page)Page.Root.Elements.First(e => e.ElementName == "Realistic Ragdolls"))
    .Elements.First(e => e.ElementName == "Debug");
((FunctionElement)debug.Elements.First(e => e.ElementName == "Dump Last NPC Bones")).Press();

void Shoot(string where, string bodyName, Vector3 origin, float damage)
{
    Attack attack = npc.Shoot(bodyName, origin, damage);
    Console.WriteLine($"Shot to the {where}: damage {damage} -> {attack.damage}, health {npc.Brain.health}, " +
        (npc.Brain.isDead ? "dead" : "alive"));
}

void Run(float seconds)
{
    for (float t = 0f; t < seconds; t += Time.fixedDeltaTime)
    {
        mod.OnFixedUpdate();
        // Each fixed update also advances every started coroutine by one frame.
        MelonCoroutines.Step();
    }
    Console.WriteLine($"After {seconds} s more: hands {npc.Body("Hand_L").velocity} {npc.Body("Hand_R").velocity}, " +
        $"head {npc.Body("Head").velocity}");
    foreach (string leg in new[] { "Thigh_L", "Calf_L", "Thigh_R", "Calf_R" })
    {
        JointDrive d = npc.Body(leg).GetComponent<ConfigurableJoint>().slerpDrive;
        Console.WriteLine($"  {leg} drive: spring {d.positionSpring}, damper {d.positionDamper}");
    }
}
