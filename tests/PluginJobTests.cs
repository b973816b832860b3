/*
 * Checks each job of the plugin against the game classes it patches, with the plugin loaded by the
 * shared GameTest setup. Each test builds the objects a scene would hold, then runs the engine
 * loop or enters a level so the patches and the per-frame work can act. It then compares colours,
 * textures, materials and music with the plugin's public constants and its loaded clips. Objects
 * are found by names, parents and private fields, so the tests also pin which names and fields the
 * plugin relies on.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static VioletSpace21Deluxe.VioletSpace21DeluxePlugin;

namespace VioletSpace21Deluxe.Tests
{
    /// <summary>One test for each job of the plugin, through the game as the plugin meets it.</summary>
    public class PluginJobTests : GameTest
    {
        /// <summary>
        /// The game's orange: the colour that ordinary texts lose, and that swatches and logo texts
        /// keep.
        /// </summary>
        private static readonly Color Orange = new Color(1f, 0.5f, 0f);

        [Fact]
        public void AllEighteenPatchesApply()
        {
            // Counts patch classes rather than methods. Every prefix and postfix owned by the
            // plugin's GUID is reduced to its declaring type, and 18 distinct classes must result.
            var patchClasses = Harmony.GetAllPatchedMethods()
                .Select(Harmony.GetPatchInfo)
                .SelectMany(info => info.Prefixes.Concat(info.Postfixes))
                .Where(patch => patch.owner == PLUGIN_GUID)
                .Select(patch => patch.PatchMethod.DeclaringType)
                .Distinct();
            Assert.Equal(18, patchClasses.Count());
        }

        [Fact]
        public void TextsTurnVioletButSwatchesAndTheLogoKeepTheirColours()
        {
            // These texts sit at the root. Only the swatch is under MenuPageColor, and that parent
            // is what lets it keep orange.
            var play = Text("Play", null, "Play", Orange);
            var swatch = Text("Swatch", Add<MenuPageColor>("Menu Page Color"), "Orange", Orange);
            // A SubLogo text and the space-padded title are expected to keep orange like the
            // swatch.
            var logoText = Text("SubLogo", null, "Deluxe", Orange);
            var title = Text("Title", null, " R.E.P.O. ", Orange);
            var tip = Text("Tip", null, "", Color.white);
            EngineLoop.Run(0.2f);
            // The tip's text changes after the frames have run, so the tag must be rewritten
            // whenever the text changes, not only on the first pass. The orange tag becomes
            // #4a03a6 while the text's own colour stays white.
            tip.text = "<color=orange>Tip:</color> hold to sprint";

            Assert.Equal(ColorOrangeViolet, play.color);
            Assert.Equal(Orange, swatch.color);
            Assert.Equal(Orange, logoText.color);
            Assert.Equal(Orange, title.color);
            Assert.Equal("<color=#4a03a6>Tip:</color> hold to sprint", tip.text);
            Assert.Equal(Color.white, tip.color);
        }

        [Fact]
        public void SelectionBoxAndColourButtonTakeTheMenuViolets()
        {
            var boxObject = new GameObject("Selection Box");
            var shared = new Material("_Color");
            var image = Add<RawImage>("Box", boxObject.transform);
            image.material = shared;
            var box = boxObject.AddComponent<MenuSelectionBox>();
            var button = Add<MenuButton>("Button");
            var label = Text("Label", button, "Color", Color.white);
            Set(button.gameObject.AddComponent<MenuButtonColor>(), "color", new SemiColor { color = new Color(0.6f, 0.2f, 0.8f) });
            EngineLoop.Run(EngineLoop.FrameTime);

            // The idle and moving defaults are static fields of MenuSelectionBox, so the change
            // holds for every box.
            Assert.Equal(ColorButtonIdle, Traverse.Create(typeof(MenuSelectionBox)).Field<Color>("colorIdleDefault").Value);
            Assert.Equal(ColorButtonHover, Traverse.Create(typeof(MenuSelectionBox)).Field<Color>("colorMovingDefault").Value);
            Assert.Equal(ColorButtonFlash, Get<Color>(box, "flashColor"));
            Assert.Equal(ColorButtonIdle, image.color);
            // The image gets a renamed copy of its material with the hover colour. The shared
            // material keeps no colour, which the default below checks.
            Assert.Equal("VioletSpace_SelectionBox_Isolated", image.material.name);
            Assert.Equal(ColorButtonHover, image.material.GetColor("_Color"));
            Assert.Equal(default, shared.GetColor("_Color"));

            // Normal is halfway to black, darker than hover; click adds 0.95 to every channel.
            AssertColor(new Color(0.3f, 0.1f, 0.4f, 1f), button.colorNormal);
            AssertColor(new Color(0.6f, 0.2f, 0.8f, 1f), button.colorHover);
            // Click is hover plus 0.95 on every channel, alpha included: 0.6 + 0.95 = 1.55, 0.2 +
            // 0.95 = 1.15, 0.8 + 0.95 = 1.75, 1 + 0.95 = 1.95.
            AssertColor(new Color(1.55f, 1.15f, 1.75f, 1.95f), button.colorClick);
            // The button's label follows the darker normal colour.
            Assert.Equal(button.colorNormal, label.color);
        }

        [Fact]
        public void HudNumbersAndIconsTurnVioletThroughFieldsAndChildNames()
        {
            var health = Add<HealthUI>("Health");
            var healthText = Text("Current", health, "100", Color.white);
            Set(health, "Text", healthText);
            var healthMax = Text("HealthMax", health, "/100", Color.white);
            var plus = Add<Image>("Plus", health);
            var energy = Add<EnergyUI>("Energy");
            // Energy's current text is put in no field; it is only a TextMeshProUGUI on the Energy
            // object itself, and it must still turn violet.
            var energyText = energy.gameObject.AddComponent<TextMeshProUGUI>();
            var energyMax = Text("Max", energy, "/40", Color.white);
            Set(energy, "textEnergyMax", energyMax);
            var zap = Add<Image>("Zap", energy);
            EngineLoop.Run(EngineLoop.FrameTime);

            Assert.Equal(ColorHealthNumber, healthText.color);
            Assert.Equal(ColorHealthNumber, healthMax.color);
            Assert.Equal(ColorHealthPlus, plus.color);
            Assert.Equal(ColorStaminaNumber, energyText.color);
            Assert.Equal(ColorStaminaNumber, energyMax.color);
            // The Plus and Zap icons are reached only by their child names.
            Assert.Equal(ColorStaminaZap, zap.color);
        }

        [Fact]
        public void LightsTurnVioletButAPlayersLamp()
        {
            var propLight = Add<Light>("Fixture");
            propLight.gameObject.AddComponent<PropLight>();
            var shade = Add<Renderer>("Shade");
            shade.sharedMaterial = new Material("_EmissionColor");
            var emission = shade.gameObject.AddComponent<PropLightEmission>();
            var laser = Add<SemiLaser>("Laser");
            laser.laserSpotLight = Add<Light>("Spot", laser);
            var hit = Add<Light>("Hit", laser);
            var beam = Add<LineRenderer>("Beam", laser);
            // The beam's material has both properties, so the colour can be checked on the
            // renderer's own copy.
            beam.sharedMaterial = new Material("_Color", "_EmissionColor");
            Set(laser, "hitLight", hit);
            Set(laser, "lineRenderers", new List<LineRenderer> { beam });
            var lamp = Add<Light>("Ceiling Lamp");
            // A Light named Lamp under a PlayerAvatar must stay white, while a plain light such as
            // Ceiling Lamp turns violet.
            var playersLamp = Add<Light>("Lamp", Add<PlayerAvatar>("Visitor"));
            EngineLoop.Run(0.6f);

            Assert.Equal(ColorPurpleLight, propLight.color);
            // The emission component holds its own material in a private field. That material
            // needs the _EMISSION keyword enabled and the glow colour times 2.5.
            Material material = Get<Material>(emission, "material");
            Assert.True(material.IsKeywordEnabled("_EMISSION"));
            Assert.Equal(ColorPurpleGlow * 2.5f, material.GetColor("_EmissionColor"));
            Assert.Equal(ColorPurpleLight, laser.laserSpotLight.color);
            Assert.Equal(ColorPurpleLight, hit.color);
            Assert.Equal(ColorPurpleGlow, beam.startColor);
            Assert.Equal(ColorPurpleGlow, beam.material.GetColor("_Color"));
            // The beam's shared material keeps no colour, because the colour goes to the
            // renderer's own copy.
            Assert.Equal(default, beam.sharedMaterial.GetColor("_Color"));
            Assert.Equal(ColorPurpleLight, lamp.color);
            Assert.Equal(Color.white, playersLamp.color);
        }

        [Fact]
        public void MenusGetTheVioletAtmosphereAndLevelsKeepTheirOwn()
        {
            var truck = Add<TruckMenuAnimated>("Truck");
            var headlight = Add<Light>("Headlight", truck);
            var parked = Add<Light>("Parked", truck);
            // An inactive light under the truck must be recoloured too.
            parked.gameObject.SetActive(false);
            var halloween = truck.gameObject.AddComponent<TruckHalloweenLighting>();
            halloween.lightColors.Add(new TruckHalloweenLighting.LightColor { color = Orange, light = headlight });
            var road = Add<Renderer>("Road");
            road.sharedMaterial = new Material("_Color");
            road.sharedMaterial.SetColor("_Color", Color.black);
            var director = Add<EnvironmentDirector>("Environment Director");
            director.ambientLight = new Color(0.4f, 0.4f, 0.45f);
            director.fogColor = new Color(0.5f, 0.55f, 0.6f);

            // Both menus, lobby first, must get the same night atmosphere: exponential fog of
            // density 0.025 with the night ambient and fog colours.
            foreach (Level menu in new[] { Lobby, MainMenu })
            {
                Enter(menu);
                Assert.Equal(ColorAmbientNight, RenderSettings.ambientLight);
                Assert.Equal(ColorFogNight, RenderSettings.fogColor);
                Assert.True(RenderSettings.fog);
                Assert.Equal(FogMode.Exponential, RenderSettings.fogMode);
                Assert.Equal(0.025f, RenderSettings.fogDensity);
            }
            Assert.Equal(ColorPurpleLight, headlight.color);
            Assert.Equal(ColorPurpleLight, parked.color);
            Assert.Equal(ColorPurpleLight, halloween.lightColors[0].color);
            Assert.Equal(ColorPurpleGlow, halloween.emissionColor);
            Assert.Equal(ColorFogNight, halloween.fogColor);
            Assert.Equal(ColorAmbientNight, halloween.ambientColor);
            Color roadColor = road.material.GetColor("_Color");
            // Checked as a range: the road's blue must land above 0.1 and below the purple light's
            // blue, a tint rather than the light colour itself.
            Assert.InRange(roadColor.b, 0.1f, ColorPurpleLight.b - 0.01f);

            // An ordinary level brings back the director's own ambient and fog, and leaves the
            // road colour as the menu left it.
            Enter(Ordinary);
            Assert.Equal(director.ambientLight, RenderSettings.ambientLight);
            Assert.Equal(director.fogColor, RenderSettings.fogColor);
            Assert.Equal(roadColor, road.material.GetColor("_Color"));
        }

        [Fact]
        public void LogoPngReplacesTheMenuLogoAndHidesItsOverlay()
        {
            // The menu is entered before the logo exists, so the swap must happen once the logo
            // appears, within 0.2 s of frames.
            Enter(MainMenu);
            var logo = Add<RawImage>("Logo", Add<MenuPageMain>("Menu Page Main"));
            logo.texture = new Texture2D(1024, 512, TextureFormat.RGBA32, false);
            logo.color = Orange;
            var overlay = Add<MenuLogoHalloweenOverlay>("Halloween Overlay", logo);
            EngineLoop.Run(0.2f);

            Assert.Same(CustomLogoTexture, logo.texture);
            // 512x256 is the size read from the bundled logo PNG's header, not the 1024x512 game
            // texture.
            Assert.Equal((512, 256), (logo.texture.width, logo.texture.height));
            Assert.Equal(Color.white, logo.color);
            Assert.False(overlay.gameObject.activeSelf);
        }

        [Fact]
        public void MenuMusicPlaysInTheMenusAndNotInALevel()
        {
            Assert.True(File.Exists(Path.Combine(PluginFolder, "music", "main-menu.ogg")));
            Assert.True(File.Exists(Path.Combine(PluginFolder, "music", "lobby-menu.ogg")));
            // The decoded main-menu clip has 2 channels at 44100 Hz and lasts 1 s, so it holds
            // 44100 frames. The lobby clip lasts 2 s.
            Assert.Equal(("main-menu", 2, 44100, 1f), (MainMenuClip.name, MainMenuClip.channels, MainMenuClip.frequency, MainMenuClip.length));
            Assert.Equal(("lobby-menu", 2f), (LobbyMenuClip.name, LobbyMenuClip.length));
            AudioSource source = ConstantMusic.instance.GetComponent<AudioSource>();

            Enter(MainMenu);
            Assert.Same(MainMenuClip, source.clip);
            Assert.True(source.isPlaying);
            // Menu music plays at full volume, while the ordinary level below keeps its preset's
            // 0.5.
            Assert.Equal(1f, source.volume);
            Assert.Same(MainMenuClip, Get<AudioClip>(ConstantMusic.instance, "clip"));
            Enter(Lobby);
            Assert.Same(LobbyMenuClip, source.clip);
            // The lobby's preset itself now holds the plugin's clip, not only the playing source.
            Assert.Same(LobbyMenuClip, Lobby.ConstantMusicPreset.clip);
            Enter(Ordinary);
            // In a level, the source plays that level's own preset clip.
            Assert.Same(Ordinary.ConstantMusicPreset.clip, source.clip);
            Assert.Equal(0.5f, source.volume);
        }
    }
}
