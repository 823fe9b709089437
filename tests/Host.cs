using System;
using System.IO;
using System.Linq;
using BoneLib.BoneMenu;
using HarmonyLib;
using Il2CppSLZ.Marrow.Combat;
using MelonLoader;
using RagdollMod;
using StandIn;
using UnityEngine;

// The mod keeps its state in statics, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Plays the host's part as the example does: the Harmony-patched mod, started fresh, a stand-in
    /// NPC, shots through ReceiveAttack and fixed updates.
    /// </summary>
    internal sealed class Host
    {
        static Host() => new Harmony("RagdollMod.Tests").PatchAll(typeof(Mod).Assembly);

        public readonly Mod Mod = new Mod();
        public readonly StringWriter Log = new StringWriter();
        public readonly StandInNpc Npc;

        /// <summary>A fresh start drops the saved preferences first.</summary>
        public Host(bool fresh = true)
        {
            Console.SetOut(Log);
            if (fresh && File.Exists(MelonPreferences.FilePath)) File.Delete(MelonPreferences.FilePath);
            Mod.OnInitializeMelon();
            Mod.OnSceneWasLoaded(0, "Test");
            Npc = StandInNpc.Spawn();
        }

        public static void Set<T>(string entry, T value)
            => ((MelonPreferences_Entry<T>)typeof(Cfg).GetField(entry).GetValue(null)).Value = value;

        public Rigidbody Body(string name) => Npc.Body(name);

        public BoneMap Map => Brains.Get(Npc.Brain);

        /// <summary>A shot from origin; with no origin, from 1 m in front of the body.</summary>
        public Attack Shoot(string body, float damage, Vector3? origin = null)
            => Npc.Shoot(body, origin ?? Body(body).position + new Vector3(0f, 0f, 1f), damage);

        public void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / Time.fixedDeltaTime); i++)
            {
                Mod.OnFixedUpdate();
                MelonCoroutines.Step();
            }
        }

        /// <summary>The page of that name under the mod's latest root page.</summary>
        public static Page MenuPage(string name)
        {
            Page root = Page.Root.Elements.OfType<Page>().Last(p => p.ElementName == "Realistic Ragdolls");
            return name == null ? root : root.Elements.OfType<Page>().Single(p => p.ElementName == name);
        }

        public static T Element<T>(string page, string name) where T : Element
            => MenuPage(page).Elements.OfType<T>().Single(e => e.ElementName == name);

        public float Spring(string body) => Body(body).GetComponent<ConfigurableJoint>().slerpDrive.positionSpring;
    }
}
