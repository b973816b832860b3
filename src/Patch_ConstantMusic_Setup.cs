/*
 * Replaces the clip and volume of a ConstantMusic component after its Setup has run, using the
 * plugin's main-menu clip in the main menu and its lobby clip in the lobby menu. In other levels,
 * or when the matching clip is null, Setup's values stay.
 */
using HarmonyLib;

namespace VioletSpace21Deluxe
{
    /// <summary>
    /// Prevents the vanilla background music system from overriding the custom clips on component setup.
    /// </summary>
    [HarmonyPatch(typeof(ConstantMusic), "Setup")]
    public static class Patch_ConstantMusic_Setup
    {
        public static void Postfix(ConstantMusic __instance)
        {
            // The main menu is tested first, so the lobby branch runs only outside it; both
            // branches force a volume of 1.
            if (SemiFunc.IsMainMenu() && VioletSpace21DeluxePlugin.MainMenuClip != null)
            {
                Traverse.Create(__instance).Field<UnityEngine.AudioClip>("clip").Value = VioletSpace21DeluxePlugin.MainMenuClip;
                Traverse.Create(__instance).Field<float>("volume").Value = 1f;
            }
            else if (SemiFunc.RunIsLobbyMenu() && VioletSpace21DeluxePlugin.LobbyMenuClip != null)
            {
                Traverse.Create(__instance).Field<UnityEngine.AudioClip>("clip").Value = VioletSpace21DeluxePlugin.LobbyMenuClip;
                Traverse.Create(__instance).Field<float>("volume").Value = 1f;
            }
        }
    }
}
