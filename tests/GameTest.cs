/*
 * Sets up one shared game for every test: a temporary root with the plugin's assets and existing
 * companion cfg files, the plugins loaded in order, a run manager and music on the main menu. The
 * rest are helpers that play frames, change level, build objects and texts, reach private members
 * and compare colours. Because all of this is static, it is built once per process, and tests see
 * each other's changes.
 */
using System;
using System.IO;
using System.Threading;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VioletSpace21Deluxe.Tests
{
    /// <summary>
    /// The game that every test shares, since Harmony's patches are process-wide: the plugin is
    /// installed in a fresh folder, loaded after its companions as the loader does, and the game's
    /// run is built once the menu music has loaded.
    /// </summary>
    public abstract class GameTest
    {
        /// <summary>
        /// A new GUID per process, so files from earlier runs never reach this load.
        /// </summary>
        protected static readonly string Root = Path.Combine(Path.GetTempPath(), "violet-tests-" + Guid.NewGuid().ToString("N"));
        protected static readonly string PluginFolder = Path.Combine(Root, "plugins", "VioletSpace21Deluxe");
        protected static readonly string ConfigFolder = Path.Combine(Root, "config");
        /// <summary>
        /// The menu checks compare levels by reference with Run's fields, so Ordinary counts as
        /// neither menu.
        /// </summary>
        protected static readonly Level MainMenu = Level("Main Menu"), Lobby = Level("Lobby Menu"), Ordinary = Level("Level - Manor");
        protected static readonly RunManager Run;

        // Cfg files already in the config folder before the load, for the sync tests.
        protected const string SnowBefore = "[General]\n\nEnabled = false\nModEnabled = false\nOnlyInMenuLobby = false\n\n[Snow]\n\n# FallSpeed = 1\n"
            + "FlakesPerSecond = 907\nFallSpeed = 12.04\nFlakeSize = 0.12\nWindX = 1.5\nWindZ = 0.39\nSpawnBoxHalfExtent = 31.1\n"
            + "StickToCamera = true\nUseUnscaledTime = true\n\n[Texture]\n\nUseCustomTexture = true\nCustomTextureName = snow.png\n";
        /// <summary>
        /// Read trims each line, so these CRLF endings parse the same as the LF lines above.
        /// </summary>
        protected const string RepoConfigBefore = "[General]\r\n\r\nShow In Game = true\r\n";
        protected static readonly DateTime LongAgo = new DateTime(2020, 1, 1);

        static GameTest()
        {
            Directory.CreateDirectory(Path.Combine(PluginFolder, "configs"));
            foreach (string file in new[] { "logo.png", "main-menu.ogg", "lobby-menu.ogg" })
            {
                // A missing asset makes File.Copy throw, which fails the type initializer and with
                // it every test of this class.
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(PluginFolder, file));
            }
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "configs")))
            {
                File.Copy(file, Path.Combine(PluginFolder, "configs", Path.GetFileName(file)));
            }
            Directory.CreateDirectory(ConfigFolder);
            File.WriteAllText(Path.Combine(ConfigFolder, "Omniscye.SnowEverywhere.cfg"), SnowBefore);
            File.WriteAllText(Path.Combine(ConfigFolder, "nickklmao.repoconfig.cfg"), RepoConfigBefore);
            File.SetLastWriteTime(Path.Combine(ConfigFolder, "nickklmao.repoconfig.cfg"), LongAgo);
            // This has to be set before Load, because each plugin's constructor builds its cfg
            // path from it.
            Paths.ConfigPath = ConfigFolder;

            // The manager object is active, so each plugin's Awake runs inside AddComponent in
            // this order, and the companions have bound their settings before this plugin wakes.
            Chainloader.Load(PluginFolder, typeof(loaforcsSoundAPI.SoundAPI), typeof(RepoHUDTweaks.Plugin),
                typeof(ShaderEdit.Plugin), typeof(Omniscye.SnowEverywhere.SnowEverywhere), typeof(VioletSpace21DeluxePlugin));
            WaitFor(() => VioletSpace21DeluxePlugin.MainMenuClip != null && VioletSpace21DeluxePlugin.LobbyMenuClip != null);
            // Both loaders assign the clips; the sound companion's may land a moment later, in a frame.
            Thread.Sleep(300);
            // Runs the main-thread work posted during the sleep.
            EngineLoop.Run(EngineLoop.FrameTime);

            // Serialized fields are in place before Awake, so the run is set up on an inactive object.
            var runObject = new GameObject("Run Manager");
            // Deactivating first holds back Awake until SetActive(true), by which point both menu
            // levels are assigned.
            runObject.SetActive(false);
            Run = runObject.AddComponent<RunManager>();
            Run.levelMainMenu = MainMenu;
            Run.levelLobbyMenu = Lobby;
            runObject.SetActive(true);
            // The AudioSource comes first so that ConstantMusic.Setup finds it, and Awake sets
            // ConstantMusic.instance before ChangeLevel calls Setup.
            Add<AudioSource>("Constant Music").gameObject.AddComponent<ConstantMusic>();
            Run.ChangeLevel(MainMenu);
        }

        /// <summary>
        /// Each theme is 44100 stereo frames at 44100 Hz, which is one second.
        /// </summary>
        private static Level Level(string name) => new Level
        {
            name = name,
            ConstantMusicPreset = new ConstantMusicAsset { clip = AudioClip.Create(name + " theme", 44100, 2, 44100, false), volume = 0.5f },
        };

        /// <summary>Plays frames until the condition holds, for ten seconds at most.</summary>
        protected static void WaitFor(Func<bool> condition)
        {
            // Up to 1000 frames of 0.02 s each, with a 10 ms sleep per frame so that background
            // loads can finish; the Assert then fails the test if the condition still does not
            // hold.
            for (int i = 0; i < 1000 && !condition(); i++)
            {
                EngineLoop.Run(EngineLoop.FrameTime);
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }

        /// <summary>Changes level and lets one light and atmosphere pass run.</summary>
        protected static void Enter(Level level)
        {
            Run.ChangeLevel(level);
            // Run rounds 0.6 s to exactly 30 frames.
            EngineLoop.Run(0.6f);
        }

        protected static T Add<T>(string name, Component parent = null) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent?.transform);
            // The new object is active, so Awake runs now and Start waits for the next frame.
            return go.AddComponent<T>();
        }

        protected static TextMeshProUGUI Text(string name, Component parent, string text, Color color)
        {
            var tmp = Add<TextMeshProUGUI>(name, parent);
            tmp.text = text;
            tmp.color = color;
            return tmp;
        }

        protected static void Set(object target, string field, object value) => Traverse.Create(target).Field(field).SetValue(value);

        protected static T Get<T>(object target, string field) => Traverse.Create(target).Field<T>(field).Value;

        protected static object Call(string method, params object[] args) =>
            AccessTools.Method(typeof(VioletSpace21DeluxePlugin), method).Invoke(VioletSpace21DeluxePlugin.Instance, args);

        protected static void AssertColor(Color expected, Color actual)
        {
            // Sums the absolute differences of the four channels; for example, an r off by 0.00003
            // and a g off by 0.00003 total 0.00006 and pass.
            Assert.True(Math.Abs(expected.r - actual.r) + Math.Abs(expected.g - actual.g) + Math.Abs(expected.b - actual.b) + Math.Abs(expected.a - actual.a) < 1e-4f,
                $"expected {expected.r} {expected.g} {expected.b} {expected.a}, got {actual.r} {actual.g} {actual.b} {actual.a}");
        }
    }
}
