// Stand-in for the HUD tweaks companion plugin: its colour and bar settings, bound from its cfg file.
using BepInEx;
using BepInEx.Configuration;

namespace RepoHUDTweaks
{
    [BepInPlugin("Swaggies.PlayerTweaks", "PlayerTweaks", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public static ConfigEntry<string> HealthPlusSignColor, HealthColor, HealthMaxColor;
        public static ConfigEntry<bool> HealthMaxMatchSlash, HealthPlusSignAsHealthBar;
        public static ConfigEntry<string> StaminaZapSignColor, StaminaColor, StaminaMaxColor;
        public static ConfigEntry<bool> StaminaMaxMatchSlash, StaminaZapSignAsStaminaBar;

        private void Awake()
        {
            // Binding here only reads the cfg file. BepInEx's own Bind also saves the file, new
            // entry included, whenever SaveOnConfigSet is on, which it is by default.
            HealthPlusSignColor = Config.Bind("Health", "Plus Sign Color", "#ffffff");
            HealthColor = Config.Bind("Health", "Health Color", "#ffffff");
            HealthMaxColor = Config.Bind("Health", "Max Health Color", "#ffffff");
            HealthMaxMatchSlash = Config.Bind("Health", "Use Same Color for Max and Current HP", true);
            HealthPlusSignAsHealthBar = Config.Bind("Health", "Use Plus Sign as Health Bar", false);
            StaminaZapSignColor = Config.Bind("Stamina", "Zap Sign Color", "#ffff00");
            StaminaColor = Config.Bind("Stamina", "Stamina Color", "#ffff00");
            StaminaMaxColor = Config.Bind("Stamina", "Max Stamina Color", "#ffff00");
            StaminaMaxMatchSlash = Config.Bind("Stamina", "Use Same Color for Max and Current Stamina", true);
            StaminaZapSignAsStaminaBar = Config.Bind("Stamina", "Use Zap Sign as Stamina Bar", false);
        }
    }
}
