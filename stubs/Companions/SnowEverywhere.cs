// Stand-in for the snow companion plugin: its settings, bound from its cfg file, and the controller
// whose emission rate it sets. No snow is drawn.
#pragma warning disable CS0414
using BepInEx;
using BepInEx.Configuration;

namespace Omniscye.SnowEverywhere
{
    [BepInPlugin("Omniscye.SnowEverywhere", "SnowEverywhere", "1.0.0")]
    public class SnowEverywhere : BaseUnityPlugin
    {
        private ConfigEntry<float> _flakesPerSecond, _fallSpeed, _flakeSize, _windX, _windZ, _spawnBoxHalfExtent;
        private ConfigEntry<int> _maxParticles;
        private ConfigEntry<bool> _onlyInMenuLobby, _useCustomTexture;
        private ConfigEntry<string> _customTextureName;
        private SnowController _controller;

        public static SnowEverywhere Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            _flakesPerSecond = Config.Bind("Snow", "FlakesPerSecond", 100f);
            _fallSpeed = Config.Bind("Snow", "FallSpeed", 2f);
            _flakeSize = Config.Bind("Snow", "FlakeSize", 0.05f);
            _windX = Config.Bind("Snow", "WindX", 0f);
            _windZ = Config.Bind("Snow", "WindZ", 0f);
            _maxParticles = Config.Bind("Snow", "MaxParticles", 5000);
            _spawnBoxHalfExtent = Config.Bind("Snow", "SpawnBoxHalfExtent", 10f);
            _onlyInMenuLobby = Config.Bind("General", "OnlyInMenuLobby", true);
            _useCustomTexture = Config.Bind("Texture", "UseCustomTexture", false);
            _customTextureName = Config.Bind("Texture", "CustomTextureName", "");
            _controller = new SnowController();
            _controller.SetEmissionRate(_flakesPerSecond.Value);
        }
    }

    public class SnowController
    {
        public float EmissionRate { get; private set; }

        public void SetEmissionRate(float flakesPerSecond) => EmissionRate = flakesPerSecond;
    }
}
