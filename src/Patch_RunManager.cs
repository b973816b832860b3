using HarmonyLib;

namespace VioletSpace21Deluxe
{
    /// <summary>
    /// Runs when the game is booting up. Assigns the custom music clips to the Menu/Lobby levels.
    /// </summary>
    [HarmonyPatch(typeof(RunManager), "Awake")]
    public static class Patch_RunManager_Awake
    {
        /// <summary>
        /// Each menu level is handled on its own. When its preset or the plugin clip is null, that
        /// level keeps its original music.
        /// </summary>
        public static void Postfix(RunManager __instance)
        {
            if (__instance.levelMainMenu != null && __instance.levelMainMenu.ConstantMusicPreset != null && VioletSpace21DeluxePlugin.MainMenuClip != null)
            {
                __instance.levelMainMenu.ConstantMusicPreset.clip = VioletSpace21DeluxePlugin.MainMenuClip;
                // Volume is forced to full so the custom clip is never quieter than intended.
                __instance.levelMainMenu.ConstantMusicPreset.volume = 1f;
            }
            if (__instance.levelLobbyMenu != null && __instance.levelLobbyMenu.ConstantMusicPreset != null && VioletSpace21DeluxePlugin.LobbyMenuClip != null)
            {
                __instance.levelLobbyMenu.ConstantMusicPreset.clip = VioletSpace21DeluxePlugin.LobbyMenuClip;
                __instance.levelLobbyMenu.ConstantMusicPreset.volume = 1f;
            }
        }
    }

    /// <summary>
    /// Re-applies the menu music after every level change.
    /// </summary>
    [HarmonyPatch(typeof(RunManager), "ChangeLevel")]
    public static class Patch_RunManager_ChangeLevel
    {
        public static void Postfix(RunManager __instance)
        {
            // Runs after every ChangeLevel call, whatever level is being entered.
            VioletSpace21DeluxePlugin.EnforceMenuMusic();
        }
    }
}
