/*
 * Hooks Harmony patches onto TextMeshPro, menu and HUD components so the plugin's colors are
 * applied when they start and applied again on later calls. Text is recolored after Awake and
 * again before each mesh build, and strings that contain color tags are rewritten before they are
 * assigned. In all three text patches, components that IsCustomizationColorElement flags are left
 * alone. The logo overlay's Awake is replaced outright, the selection box is restyled at Awake and
 * after every Update, and button tints are derived once at Start. The health and energy HUD
 * patches run after every Update and push the plugin's colors onto their numbers and icons, so any
 * color set during that Update is overwritten.
 */
using HarmonyLib;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace VioletSpace21Deluxe
{
    /// <summary>
    /// Recolors text components when they wake up and before they build their mesh.
    /// </summary>
    [HarmonyPatch(typeof(TextMeshProUGUI), "Awake")]
    public static class Patch_TextMeshProUGUI_Awake
    {
        /// <summary>
        /// As a postfix, RecolorTMPText acts on whatever color Awake left on the component.
        /// </summary>
        public static void Postfix(TextMeshProUGUI __instance)
        {
            if (!VioletSpace21DeluxePlugin.IsCustomizationColorElement(__instance))
            {
                VioletSpace21DeluxePlugin.RecolorTMPText(__instance);
            }
        }
    }

    [HarmonyPatch(typeof(TextMeshProUGUI), "GenerateTextMesh")]
    public static class Patch_TextMeshProUGUI_GenerateTextMesh
    {
        /// <summary>
        /// As a prefix, it runs before every mesh build, so any color set on the text since Awake
        /// is replaced again before the mesh is generated.
        /// </summary>
        public static void Prefix(TextMeshProUGUI __instance)
        {
            if (!VioletSpace21DeluxePlugin.IsCustomizationColorElement(__instance))
            {
                VioletSpace21DeluxePlugin.RecolorTMPText(__instance);
            }
        }
    }

    [HarmonyPatch(typeof(TMP_Text), "set_text")]
    public static class Patch_TMP_Text_SetText
    {
        /// <summary>
        /// Patches the text property setter; because value is passed by ref, the string written
        /// here is the one the setter receives.
        /// </summary>
        public static void Prefix(TMP_Text __instance, ref string value)
        {
            if (VioletSpace21DeluxePlugin.IsCustomizationColorElement(__instance))
            {
                return;
            }

            // Only strings that hold a color tag go through TransformRichTextTags; null, empty and
            // tag-free strings pass through unchanged.
            if (!string.IsNullOrEmpty(value) && value.Contains("<color"))
            {
                value = VioletSpace21DeluxePlugin.TransformRichTextTags(value);
            }
        }
    }

    /// <summary>
    /// Replaces the Halloween logo overlay with the custom logo.
    /// </summary>
    [HarmonyPatch(typeof(MenuLogoHalloweenOverlay), "Awake")]
    public static class Patch_MenuLogoHalloweenOverlay_Awake
    {
        /// <summary>
        /// The instance is not passed on; ApplyCustomLogo is called with no arguments each time an
        /// overlay wakes.
        /// </summary>
        public static bool Prefix(MenuLogoHalloweenOverlay __instance)
        {
            VioletSpace21DeluxePlugin.ApplyCustomLogo();
            return false; // Skips the original Awake
        }
    }

    /// <summary>
    /// Applies customized styling to the hover selection highlighter bar.
    /// </summary>
    [HarmonyPatch(typeof(MenuSelectionBox), "Awake")]
    public static class Patch_MenuSelectionBox_Awake
    {
        public static void Postfix(MenuSelectionBox __instance)
        {
            VioletSpace21DeluxePlugin.ApplySelectionBoxStyle(__instance);
        }
    }

    [HarmonyPatch(typeof(MenuSelectionBox), "Update")]
    public static class Patch_MenuSelectionBox_Update
    {
        /// <summary>
        /// Styling is applied after every Update as well as at Awake, so it is restored each frame
        /// even if something changes it after Awake.
        /// </summary>
        public static void Postfix(MenuSelectionBox __instance)
        {
            VioletSpace21DeluxePlugin.ApplySelectionBoxStyle(__instance);
        }
    }

    /// <summary>
    /// Derives the menu button tints from the configured button color.
    /// </summary>
    [HarmonyPatch(typeof(MenuButtonColor), "Start")]
    public static class Patch_MenuButtonColor_Start
    {
        /// <summary>
        /// Derives three tints from one configured color and writes them onto the MenuButton;
        /// nothing changes if either the button or the color cannot be found.
        /// </summary>
        public static void Postfix(MenuButtonColor __instance)
        {
            // Looks for a MenuButton on the same object first, then falls back to the private
            // menuButton field read by reflection.
            MenuButton mb = __instance.GetComponent<MenuButton>() ?? Traverse.Create(__instance).Field<MenuButton>("menuButton").Value;
            // The source color comes from the private color field; a null SemiColor skips all
            // changes.
            SemiColor c = Traverse.Create(__instance).Field<SemiColor>("color").Value;

            if (mb != null && c != null)
            {
                // Halfway to black, so the idle button is darker than the hover tint. For example,
                // (0.6,0.2,0.8,1) becomes (0.3,0.1,0.4,1).
                Color normalColor = Color.Lerp(c.color, Color.black, 0.5f);
                mb.colorNormal = normalColor;
                mb.colorHover = c.color;
                // Unity's Color addition does not clamp, so (0.6,0.2,0.8,1) gives a click tint of
                // (1.55,1.15,1.75,1.95); every channel, alpha included, can exceed 1.
                mb.colorClick = c.color + Color.white * 0.95f;

                // Uses child text first, then the private buttonText field.
                TextMeshProUGUI btnText = mb.GetComponentInChildren<TextMeshProUGUI>() ?? Traverse.Create(mb).Field<TextMeshProUGUI>("buttonText").Value;
                if (btnText != null)
                {
                    // The label starts at the idle tint, matching colorNormal.
                    btnText.color = normalColor;
                }
            }
        }
    }

    [HarmonyPatch(typeof(HealthUI), "Update")]
    public static class Patch_HealthUI_EnforcePurple
    {
        public static void Postfix(HealthUI __instance)
        {
            if (__instance == null) return;

            // Every element is looked up again on each call; the current number comes from a
            // component on this object or the private Text field.
            TextMeshProUGUI currentHealthText = __instance.GetComponent<TextMeshProUGUI>() ?? Traverse.Create(__instance).Field<TextMeshProUGUI>("Text").Value;
            // Assigns only when the color differs, so a frame where it already matches writes
            // nothing.
            if (currentHealthText != null && currentHealthText.color != VioletSpace21DeluxePlugin.ColorHealthNumber)
            {
                currentHealthText.color = VioletSpace21DeluxePlugin.ColorHealthNumber;
            }

            // For the maximum number, the private textMaxHealth field is tried first, then a child
            // named HealthMax.
            TextMeshProUGUI maxHealthText = Traverse.Create(__instance).Field<TextMeshProUGUI>("textMaxHealth").Value;
            if (maxHealthText == null)
            {
                Transform maxTrans = __instance.transform.Find("HealthMax");
                if (maxTrans != null)
                    maxHealthText = maxTrans.GetComponent<TextMeshProUGUI>();
            }
            if (maxHealthText != null && maxHealthText.color != VioletSpace21DeluxePlugin.ColorHealthNumber)
            {
                maxHealthText.color = VioletSpace21DeluxePlugin.ColorHealthNumber;
            }

            // Enforce plus symbol color if it is found
            Transform plusTrans = __instance.transform.Find("Plus");
            // A missing Plus child or a missing Image on it is skipped without error.
            if (plusTrans != null)
            {
                Image plusImg = plusTrans.GetComponent<Image>();
                if (plusImg != null && plusImg.color != VioletSpace21DeluxePlugin.ColorHealthPlus)
                {
                    plusImg.color = VioletSpace21DeluxePlugin.ColorHealthPlus;
                }
            }
        }
    }

    [HarmonyPatch(typeof(EnergyUI), "Update")]
    public static class Patch_EnergyUI_EnforcePurple
    {
        /// <summary>
        /// Follows the same pattern as the health patch with the stamina colors: current number,
        /// maximum number, then icon, each written only when it differs.
        /// </summary>
        public static void Postfix(EnergyUI __instance)
        {
            if (__instance == null) return;

            TextMeshProUGUI currentStaminaText = __instance.GetComponent<TextMeshProUGUI>() ?? Traverse.Create(__instance).Field<TextMeshProUGUI>("Text").Value;
            if (currentStaminaText != null && currentStaminaText.color != VioletSpace21DeluxePlugin.ColorStaminaNumber)
            {
                currentStaminaText.color = VioletSpace21DeluxePlugin.ColorStaminaNumber;
            }

            TextMeshProUGUI maxStaminaText = Traverse.Create(__instance).Field<TextMeshProUGUI>("textEnergyMax").Value;
            if (maxStaminaText == null)
            {
                // Two child names are tried for the maximum text, TextEnergyMax before EnergyMax.
                Transform stmMax = __instance.transform.Find("TextEnergyMax") ?? __instance.transform.Find("EnergyMax");
                if (stmMax != null)
                    maxStaminaText = stmMax.GetComponent<TextMeshProUGUI>();
            }
            if (maxStaminaText != null && maxStaminaText.color != VioletSpace21DeluxePlugin.ColorStaminaNumber)
            {
                maxStaminaText.color = VioletSpace21DeluxePlugin.ColorStaminaNumber;
            }

            // Tries EnergySign, then Zap, then a child named Image; the first one found is used
            // even if it has no Image component, in which case nothing is recolored.
            Transform zapTrans = __instance.transform.Find("EnergySign") ?? __instance.transform.Find("Zap") ?? __instance.transform.Find("Image");
            if (zapTrans != null)
            {
                Image zapImg = zapTrans.GetComponent<Image>();
                if (zapImg != null && zapImg.color != VioletSpace21DeluxePlugin.ColorStaminaZap)
                {
                    zapImg.color = VioletSpace21DeluxePlugin.ColorStaminaZap;
                }
            }
        }
    }
}
