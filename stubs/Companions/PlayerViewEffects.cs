// Stand-in for the player view effects companion plugin: its settings, bound from its cfg file, and
// the step that applies them. There is no camera here, so applying them only reports them.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;

namespace ShaderEdit
{
    [BepInPlugin("local.repo.playervieweffects", "PlayerViewEffects", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        private static Plugin instance;

        private Settings settings;
        private string applied;

        private void Awake()
        {
            instance = this;
            settings = new Settings(Config);
            OnSettingChanged();
        }

        /// <summary>Applies what the settings hold, when that differs from what was last applied.</summary>
        private void OnSettingChanged()
        {
            var effects = settings.effects.Where(e => e.Value.Value).Select(e => e.Key);
            string state = settings.Enabled.Value
                ? $"brightness x{settings.Brightness.Value}, fog {settings.Fog.Value}, effects: {string.Join(", ", effects)}"
                : "off";
            if (state == applied) return;
            applied = state;
            Logger.LogInfo("View effects " + state);
        }
    }

    public class Settings
    {
        public Dictionary<string, ConfigEntry<bool>> effects = new Dictionary<string, ConfigEntry<bool>>();

        public Settings(ConfigFile config)
        {
            Enabled = config.Bind("General", "ModEnabled", false);
            EnableHotkey = config.Bind("General", "EnableHotkey", true);
            Brightness = config.Bind("Brightness", "Multiplier", 1f);
            Fog = config.Bind("Fog", "Distance", "Near");
            foreach (string effect in new[] { "Bloom", "Vignette", "ColorGrading", "LensDistortion", "ChromaticAberration" })
            {
                effects[effect] = config.Bind("Effects", effect, false);
            }
        }

        public ConfigEntry<float> Brightness { get; }

        public ConfigEntry<string> Fog { get; }

        public ConfigEntry<bool> EnableHotkey { get; }

        public ConfigEntry<bool> Enabled { get; }
    }
}
