/*
 * Runs the plugin end to end outside the game and prints, for each stage, what a player would see.
 * It copies the built plugin files into a game folder, points the loader's config path there, and
 * loads the companions and then the plugin through Chainloader. It then builds the main-menu
 * objects the plugin looks for and steps the engine loop through the main menu, the lobby and an
 * ordinary level. The static fields keep the objects built in BuildMainMenu so that Show can read
 * their colours, texts and music after the plugin has acted on them. BuildMainMenu must therefore
 * run before the first ChangeLevel and before Show.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VioletSpace21Deluxe.Example
{
    /// <summary>
    /// The start: plays the loader's part and the game's around the plugin, with the stand-ins in
    /// stubs/, and prints what a player would see in the main menu, the lobby and a level.
    /// </summary>
    public static class Program
    {
        private static RunManager run;
        /// <summary>
        /// Printed in this order by Show. The Swatch sits under the colour page rather than the
        /// main page, and the Tip carries a rich-text colour tag inside its text, so both cases
        /// appear in the output.
        /// </summary>
        private static TextMeshProUGUI[] texts;
        private static MenuSelectionBox selectionBox;
        private static MenuButton button;
        private static HealthUI health;
        private static EnergyUI energy;
        private static Light propLight, laserSpot, truckLight, playerLamp;
        private static Renderer road;

        public static void Main(string[] args)
        {
            // The first argument names the game folder; without one it is a folder named game
            // beside the build output folder, so /x/bin gives /x/game. GetFullPath makes the
            // printed path absolute.
            string gameFolder = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "..", "game"));
            string pluginFolder = Path.Combine(gameFolder, "BepInEx", "plugins", "VioletSpace21Deluxe");
            // Files must be in place before Chainloader.Load reads the plugin folder.
            Install(pluginFolder);
            // Every plugin binds its cfg under this path, so this must be set before
            // Chainloader.Load, or the configs would be written elsewhere.
            Paths.ConfigPath = Path.Combine(gameFolder, "BepInEx", "config");
            Console.WriteLine($"Game folder: {gameFolder}");

            // The loader: soft dependencies first, then the plugin.
            Chainloader.Load(pluginFolder, typeof(loaforcsSoundAPI.SoundAPI), typeof(RepoHUDTweaks.Plugin),
                typeof(ShaderEdit.Plugin), typeof(Omniscye.SnowEverywhere.SnowEverywhere), typeof(VioletSpace21DeluxePlugin));

            // The objects must exist before the first ChangeLevel, so that the plugin finds them
            // when the menu is entered.
            BuildMainMenu();
            run.ChangeLevel(run.levelMainMenu);
            // The first stage runs six seconds of frames, against one second later, which leaves
            // time for work that loading spreads over frames to finish before the first printout.
            EngineLoop.Run(6f);
            Show("Main menu");

            run.ChangeLevel(run.levelLobbyMenu);
            EngineLoop.Run(1f);
            Show("Lobby");

            // An ordinary level with its own music shows which menu changes stay out of levels.
            run.ChangeLevel(Level("Level - Manor", "manor-theme"));
            EngineLoop.Run(1f);
            Show("Level - Manor");
        }

        /// <summary>Copies the built plugin folder into the game, file by file where a file is missing.</summary>
        private static void Install(string pluginFolder)
        {
            // Sources come from the build output folder. Its configs subfolder must exist, or
            // Directory.GetFiles throws DirectoryNotFoundException.
            string built = AppContext.BaseDirectory;
            var files = new[] { "VioletSpace21Deluxe.dll", "logo.png", "main-menu.ogg", "lobby-menu.ogg" }
                .Concat(Directory.GetFiles(Path.Combine(built, "configs")).Select(f => Path.Combine("configs", Path.GetFileName(f))));
            foreach (string file in files)
            {
                string target = Path.Combine(pluginFolder, file);
                // A file already in the game folder is never overwritten, so a file there, the dll
                // included, stays as it is on later runs.
                if (File.Exists(target)) continue;
                // Creates the configs subfolder on first use and does nothing when the folder is
                // already there.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(Path.Combine(built, file), target);
            }
        }

        /// <summary>
        /// Each level gets a silent stereo clip of 44100 * 60 = 2,646,000 samples at 44100 Hz, so
        /// its length is 60 s. It plays at volume 0.6 and is named so that the printout shows which
        /// music is playing.
        /// </summary>
        private static Level Level(string name, string musicName) => new Level
        {
            name = name,
            ConstantMusicPreset = new ConstantMusicAsset { clip = AudioClip.Create(musicName, 44100 * 60, 2, 44100, false), volume = 0.6f },
        };

        /// <summary>
        /// Creates a named GameObject, parents it under the given component's object, and returns
        /// the new component so that callers can chain builds. A null parent gives SetParent(null)
        /// and leaves the object at the root.
        /// </summary>
        private static T Add<T>(string name, Component parent = null) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent?.transform);
            return go.AddComponent<T>();
        }

        /// <summary>Sets a private field, as the game's scene file would.</summary>
        private static void Set(object target, string field, object value) => Traverse.Create(target).Field(field).SetValue(value);

        /// <summary>
        /// These starting colours are the baseline against which Show's printout reveals the
        /// plugin's recolouring.
        /// </summary>
        private static TextMeshProUGUI Text(string name, Component parent, string text, Color color)
        {
            var tmp = Add<TextMeshProUGUI>(name, parent);
            tmp.text = text;
            tmp.color = color;
            return tmp;
        }

        /// <summary>The objects of the game's main menu that the plugin looks for.</summary>
        private static void BuildMainMenu()
        {
            // RunManager holds the two menu levels that Main later passes to ChangeLevel.
            run = Add<RunManager>("Run Manager");
            run.levelMainMenu = Level("Main Menu", "game-menu-theme");
            run.levelLobbyMenu = Level("Lobby Menu", "game-lobby-theme");
            // ConstantMusic shares its object with the AudioSource, which Show reaches through
            // ConstantMusic.instance.
            Add<AudioSource>("Constant Music").gameObject.AddComponent<ConstantMusic>();

            var page = Add<MenuPageMain>("Menu Page Main");
            var logo = Add<RawImage>("Logo", page);
            // Show prints the logo texture's name and size, so a replacement texture shows up as a
            // different name and size.
            logo.texture = new Texture2D(1024, 512, TextureFormat.RGBA32, false) { name = "game-logo" };
            // The overlay must be a child named Halloween Overlay, because Show finds it by that
            // name under Logo.
            Add<MenuLogoHalloweenOverlay>("Halloween Overlay", logo);

            var colorPage = Add<MenuPageColor>("Menu Page Color");
            texts = new[]
            {
                Text("Play", page, "Play", new Color(1f, 0.5f, 0f)),
                Text("Quit", page, "Quit", new Color(1f, 0f, 0f)),
                Text("Join", page, "Join", new Color(0f, 0.8f, 0f)),
                Text("Settings", page, "Settings", Color.white),
                Text("Tip", page, "<color=orange>Tip:</color> hold to sprint", Color.white),
                Text("Swatch", colorPage, "Orange", new Color(1f, 0.5f, 0f)),
            };

            // The RawImage is a child of the selection box, and Show finds it through
            // GetComponentInChildren. Its material has a _Color property, so a colour set on it is
            // kept.
            var boxObject = new GameObject("Selection Box");
            Add<RawImage>("Box", boxObject.transform).material = new Material("_Color") { name = "selection" };
            selectionBox = boxObject.AddComponent<MenuSelectionBox>();

            button = Add<MenuButton>("Button Color");
            var buttonColor = button.gameObject.AddComponent<MenuButtonColor>();
            // The button's colour is a private field, set by name as a scene file would set it.
            // The button's normal, hover and click colours are derived from it.
            Set(buttonColor, "color", new SemiColor { color = new Color(0.6f, 0.2f, 0.8f) });
            Text("Label", button, "Color", Color.white);

            health = Add<HealthUI>("Health");
            // The current-value texts go into private fields. Health's max text and the Plus and
            // Zap icons are reached only by their child names, while energy's max text also sits
            // in a field.
            Set(health, "Text", Text("Current", health, "100", Color.white));
            Text("HealthMax", health, "/100", Color.white);
            Add<Image>("Plus", health);
            energy = Add<EnergyUI>("Energy");
            Set(energy, "Text", Text("Current", energy, "40", Color.white));
            Set(energy, "textEnergyMax", Text("Max", energy, "/40", Color.white));
            Add<Image>("Zap", energy);

            Add<LightManager>("Light Manager");
            // The ceiling light, the emissive shade with only an _EmissionColor property and the
            // laser with its spot light and beam cover the kinds of light the plugin recolours.
            propLight = Add<Light>("Ceiling Fixture");
            propLight.gameObject.AddComponent<PropLight>();
            var emissive = Add<Renderer>("Lamp Shade");
            emissive.sharedMaterial = new Material("_EmissionColor");
            emissive.gameObject.AddComponent<PropLightEmission>();
            var laser = Add<SemiLaser>("Laser");
            laser.laserSpotLight = laserSpot = Add<Light>("Spot", laser);
            Set(laser, "lineRenderers", new System.Collections.Generic.List<LineRenderer> { Add<LineRenderer>("Beam", laser) });

            var truck = Add<TruckMenuAnimated>("Truck");
            var halloween = truck.gameObject.AddComponent<TruckHalloweenLighting>();
            // The headlight starts orange and is also listed in the truck's lightColors, so both
            // the light and that list entry can be checked.
            truckLight = Add<Light>("Headlight", truck);
            truckLight.color = new Color(1f, 0.5f, 0f);
            halloween.lightColors.Add(new TruckHalloweenLighting.LightColor { color = truckLight.color, light = truckLight });
            road = Add<Renderer>("Road");
            // The grey is set on the shared material before anything reads road.material. The copy
            // that Show later reads therefore starts from this grey.
            road.sharedMaterial = new Material("_Color");
            road.sharedMaterial.SetColor("_Color", new Color(0.3f, 0.3f, 0.3f));
            // A lamp under a PlayerAvatar, printed to show whether a player's light is left alone.
            playerLamp = Add<Light>("Lamp", Add<PlayerAvatar>("Player"));
            playerLamp.color = new Color(1f, 0.9f, 0.7f);

            var director = Add<EnvironmentDirector>("Environment Director");
            // The director's ambient and fog colours are what an ordinary level is expected to
            // keep.
            director.ambientLight = new Color(0.4f, 0.4f, 0.45f);
            director.fogColor = new Color(0.5f, 0.55f, 0.6f);
        }

        private static void Show(string stage)
        {
            AudioSource music = ConstantMusic.instance.GetComponent<AudioSource>();
            // GameObject.Find relies on BuildMainMenu having made exactly one object named Logo.
            var logo = GameObject.Find("Logo").GetComponent<RawImage>();
            var overlay = logo.transform.Find("Halloween Overlay").gameObject;
            Console.WriteLine($"== {stage} ==");
            Console.WriteLine($"Music: {music.clip.name} ({music.clip.length:0.#} s), playing: {music.isPlaying}");
            Console.WriteLine($"Logo: {logo.texture.name} {logo.texture.width}x{logo.texture.height}, Halloween overlay shown: {overlay.activeSelf}");
            foreach (TextMeshProUGUI text in texts)
            {
                Console.WriteLine($"Text {text.name}: {text.color} \"{text.text}\"");
            }
            var box = selectionBox.GetComponentInChildren<RawImage>();
            Console.WriteLine($"Selection box: {box.color}, material {box.material.name} {box.material.GetColor("_Color")}");
            Console.WriteLine($"Button: normal {button.colorNormal}, hover {button.colorHover}, click {button.colorClick}");
            Console.WriteLine($"Health: {Field<TextMeshProUGUI>(health, "Text").color}, max {health.transform.Find("HealthMax").GetComponent<TextMeshProUGUI>().color}, plus {health.transform.Find("Plus").GetComponent<Image>().color}");
            Console.WriteLine($"Energy: {Field<TextMeshProUGUI>(energy, "Text").color}, max {Field<TextMeshProUGUI>(energy, "textEnergyMax").color}, zap {energy.transform.Find("Zap").GetComponent<Image>().color}");
            // road.material gives the renderer its own copy of the shared material on first read,
            // so this shows the colour set on that copy.
            Console.WriteLine($"Lights: fixture {propLight.color}, laser {laserSpot.color}, truck {truckLight.color}, player's lamp {playerLamp.color}, road {road.material.GetColor("_Color")}");
            Console.WriteLine($"Ambient {RenderSettings.ambientLight}, fog {RenderSettings.fog} {RenderSettings.fogColor} {RenderSettings.fogMode} {RenderSettings.fogDensity}");
            // The companions keep their settings in private members, so they are read by name
            // through Traverse: the static instance field of ShaderEdit.Plugin, then its settings.
            Traverse shader = Traverse.Create(typeof(ShaderEdit.Plugin)).Field("instance").Field("settings");
            Traverse snow = Traverse.Create(Omniscye.SnowEverywhere.SnowEverywhere.Instance);
            Console.WriteLine($"PlayerTweaks: health {RepoHUDTweaks.Plugin.HealthColor.Value}, stamina {RepoHUDTweaks.Plugin.StaminaColor.Value}, plus as bar {RepoHUDTweaks.Plugin.HealthPlusSignAsHealthBar.Value}");
            Console.WriteLine($"PlayerViewEffects: brightness {shader.Property("Brightness").Property("Value").GetValue()}, fog {shader.Property("Fog").Property("Value").GetValue()}");
            Console.WriteLine($"SnowEverywhere: {snow.Field("_flakesPerSecond").Property("Value").GetValue()} flakes/s, max {snow.Field("_maxParticles").Property("Value").GetValue()}, emission {snow.Field("_controller").Property("EmissionRate").GetValue()}");
        }

        /// <summary>
        /// Reads a private field as type T. It is used for HUD texts that the game holds in fields
        /// rather than as children.
        /// </summary>
        private static T Field<T>(object target, string field) => Traverse.Create(target).Field<T>(field).Value;
    }
}
