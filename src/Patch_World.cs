/*
 * Recolors lights, lamp emission materials, lasers and the truck's lighting set with the plugin's
 * colors by patching the Start, Awake, Update or LightColorsSet methods of each component. Lights
 * and emission props on objects for which IsPlayerOrEnemy returns true are skipped. Lasers are
 * processed at Start and again after every Update. The truck patch replaces the colors
 * LightColorsSet produced, while the environment patch overrides the render settings' ambient
 * light and fog every frame, but only in the main or lobby menu.
 */
using HarmonyLib;
using UnityEngine;

namespace VioletSpace21Deluxe
{
    [HarmonyPatch(typeof(PropLight), "Start")]
    public static class Patch_PropLight_Start
    {
        public static void Postfix(PropLight __instance)
        {
            if (VioletSpace21DeluxePlugin.IsPlayerOrEnemy(__instance.gameObject)) return;
            // The Light is taken from this object first, then from the private lightComponent
            // field; if neither is found, nothing changes.
            Light l = __instance.GetComponent<Light>() ?? Traverse.Create(__instance).Field<Light>("lightComponent").Value;
            if (l != null)
            {
                l.color = VioletSpace21DeluxePlugin.ColorPurpleLight;
            }
        }
    }

    [HarmonyPatch(typeof(PropLightEmission), "Awake")]
    public static class Patch_PropLightEmission_Awake
    {
        public static void Postfix(PropLightEmission __instance)
        {
            if (VioletSpace21DeluxePlugin.IsPlayerOrEnemy(__instance.gameObject)) return;
            // The material comes from the private material field; when it is null, nothing is
            // changed.
            Material mat = Traverse.Create(__instance).Field<Material>("material").Value;
            if (mat != null)
            {
                VioletSpace21DeluxePlugin.ApplyLampEmissionMaterial(mat);
            }
        }
    }

    [HarmonyPatch(typeof(SemiLaser), "Start")]
    public static class Patch_SemiLaser_Start
    {
        public static void Postfix(SemiLaser __instance)
        {
            VioletSpace21DeluxePlugin.ProcessSemiLaser(__instance);
        }
    }

    [HarmonyPatch(typeof(SemiLaser), "Update")]
    public static class Patch_SemiLaser_Update
    {
        /// <summary>
        /// Because this runs after every Update as well as at Start, each frame's laser state
        /// passes through ProcessSemiLaser.
        /// </summary>
        public static void Postfix(SemiLaser __instance)
        {
            VioletSpace21DeluxePlugin.ProcessSemiLaser(__instance);
        }
    }

    [HarmonyPatch(typeof(TruckHalloweenLighting), "LightColorsSet")]
    public static class Patch_TruckHalloweenLighting_LightColorsSet
    {
        public static void Postfix(TruckHalloweenLighting __instance)
        {
            // A null list and null entries are skipped; each entry gets the light color both as
            // its stored color and on its Light, if one is set.
            if (__instance.lightColors != null)
            {
                foreach (TruckHalloweenLighting.LightColor lc in __instance.lightColors)
                {
                    if (lc != null)
                    {
                        lc.color = VioletSpace21DeluxePlugin.ColorPurpleLight;
                        if (lc.light != null)
                        {
                            lc.light.color = VioletSpace21DeluxePlugin.ColorPurpleLight;
                        }
                    }
                }
            }

            __instance.emissionColor = VioletSpace21DeluxePlugin.ColorPurpleGlow;
            // The wet color is a fixed literal here, not one of the plugin's shared colors.
            __instance.wetColor = new Color(0.35f, 0.05f, 0.65f, 1f);
            __instance.fogColor = VioletSpace21DeluxePlugin.ColorFogNight;
            __instance.ambientColor = VioletSpace21DeluxePlugin.ColorAmbientNight;
        }
    }

    [HarmonyPatch(typeof(EnvironmentDirector), "Update")]
    public static class Patch_EnvironmentDirector_Update
    {
        public static void Postfix(EnvironmentDirector __instance)
        {
            // Only the main and lobby menus are affected; in other levels this patch changes
            // nothing.
            if (SemiFunc.IsMainMenu() || SemiFunc.RunIsLobbyMenu())
            {
                RenderSettings.ambientLight = VioletSpace21DeluxePlugin.ColorAmbientNight;
                RenderSettings.fogColor = VioletSpace21DeluxePlugin.ColorFogNight;
            }
        }
    }
}
