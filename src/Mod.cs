/*
 * Sets up the settings and then the menu that reads them, clears the caches on each scene load,
 * and advances wound and death effects every physics step.
 */
using BoneLib.BoneMenu;
using MelonLoader;
using UnityEngine;

namespace RagdollMod
{
    public class Mod : MelonMod
    {
        public override void OnInitializeMelon()
        {
            Cfg.Init();
            MenuBuilder.Build();
            MelonLogger.Msg("Realistic Ragdolls loaded.");
        }

        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            Brains.Clear();
            Death.ClearAll();
            Wounds.ClearAll();
        }

        public override void OnFixedUpdate()
        {
            // Wounds are advanced before Death each fixed step.
            Wounds.TickAll(Time.fixedDeltaTime);
            Death.TickAll(Time.fixedDeltaTime);
        }
    }
}
