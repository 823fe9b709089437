using MelonLoader;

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
            // Cached bone maps hold rigidbodies from the previous scene, so every load drops them.
            Brains.Clear();
        }
    }
}
