/*
 * Checks how the plugin handles its companions' cfg files and their live settings, with the plugin
 * already loaded by the shared GameTest setup. The tests compare seeded cfg files with the bundled
 * ones and run the seeding step against a plugin folder that keeps its cfg files beside the dll.
 * They also check that an existing file has only its listed keys rewritten, that the companions
 * get their enforced values back on a scene load, and that the sound companion loads the menu
 * clip.
 */
using System.IO;
using BepInEx;
using HarmonyLib;
using UnityEngine.SceneManagement;
using Xunit;
using static VioletSpace21Deluxe.VioletSpace21DeluxePlugin;

namespace VioletSpace21Deluxe.Tests
{
    /// <summary>The companions' cfg files on disk and their values in the running companions.</summary>
    public class CompanionTests : GameTest
    {
        [Fact]
        public void MissingCfgFilesAreSeededFromTheBundledConfigs()
        {
            // Each of these files must be seeded verbatim, so the copy in the config folder equals
            // the bundled one.
            foreach (string name in new[] { "Swaggies.PlayerTweaks.cfg", "local.repo.playervieweffects.cfg", "me.loaforc.soundapi.cfg" })
            {
                Assert.Equal(File.ReadAllText(Path.Combine(PluginFolder, "configs", name)), File.ReadAllText(Path.Combine(ConfigFolder, name)));
            }
        }

        [Fact]
        public void CfgFilesInThePluginFolderSeedTheConfigsAndRestoreTheConfigsFolder()
        {
            // Builds a layout with the cfg file beside the dll rather than in a configs folder,
            // then points the plugin's Location and the config path at it.
            string plugin = Path.Combine(Root, "flat"), config = Path.Combine(Root, "flat-config");
            Directory.CreateDirectory(plugin);
            File.Copy(Path.Combine(PluginFolder, "configs", "nickklmao.repoconfig.cfg"), Path.Combine(plugin, "nickklmao.repoconfig.cfg"));
            PluginInfo info = Instance.Info;
            string location = info.Location;
            // The plugin instance and Paths are shared with the other tests, so finally puts
            // Location and ConfigPath back even when the call throws.
            try
            {
                info.Location = Path.Combine(plugin, "VioletSpace21Deluxe.dll");
                Paths.ConfigPath = config;
                Call("EnsureAndSyncBundledConfigs");
            }
            finally
            {
                info.Location = location;
                Paths.ConfigPath = ConfigFolder;
            }
            Assert.True(File.Exists(Path.Combine(config, "nickklmao.repoconfig.cfg")));
            // The cfg file ends up both in the new config folder and in a configs folder created
            // under the plugin folder.
            Assert.True(File.Exists(Path.Combine(plugin, "configs", "nickklmao.repoconfig.cfg")));
        }

        [Fact]
        public void ExistingCfgFilesGetJustTheirListedKeysRewritten()
        {
            // Only two values change: Enabled on the line before ModEnabled turns true, and WindX
            // goes from 1.5 to 12.53. The absent MaxParticles key is appended on a new line, and
            // the rest keeps SnowBefore's text.
            string expected = SnowBefore.Replace("Enabled = false\nModEnabled", "Enabled = true\nModEnabled").Replace("WindX = 1.5", "WindX = 12.53")
                + System.Environment.NewLine + "MaxParticles = 169349";
            Assert.Equal(expected, File.ReadAllText(Path.Combine(ConfigFolder, "Omniscye.SnowEverywhere.cfg")));

            string repoConfig = Path.Combine(ConfigFolder, "nickklmao.repoconfig.cfg");
            Assert.Equal(RepoConfigBefore, File.ReadAllText(repoConfig));
            // A file with no listed keys keeps both its text and its write time, which shows it
            // was not written at all.
            Assert.Equal(LongAgo, File.GetLastWriteTime(repoConfig));
        }

        [Fact]
        public void CompanionsHoldTheEnforcedValuesAndGetThemBackOnASceneEvent()
        {
            Traverse snow = Traverse.Create(Omniscye.SnowEverywhere.SnowEverywhere.Instance);
            Traverse settings = Traverse.Create(typeof(ShaderEdit.Plugin)).Field("instance").Field("settings");
            // The values are moved off their enforced ones first, so the assertions prove that the
            // scene load wrote them back.
            RepoHUDTweaks.Plugin.HealthColor.Value = "#ffffff";
            snow.Field("_windX").Property("Value").SetValue(0f);
            settings.Property("Brightness").Property("Value").SetValue(1f);

            SceneManager.LoadScene("Main Menu");

            Assert.Equal("#9f73ff", RepoHUDTweaks.Plugin.HealthColor.Value);
            Assert.False(RepoHUDTweaks.Plugin.HealthMaxMatchSlash.Value);
            Assert.Equal(3.02f, settings.Property("Brightness").Property("Value").GetValue());
            Assert.Equal("Default", settings.Property("Fog").Property("Value").GetValue());
            Assert.True(settings.Field("effects").Property("Item", new object[] { "Bloom" }).Property("Value").GetValue<bool>());
            Assert.Equal(12.53f, snow.Field("_windX").Property("Value").GetValue());
            Assert.Equal(169349, snow.Field("_maxParticles").Property("Value").GetValue());
            // The running controller's rate is checked as well as the cfg entries, so the enforced
            // flake rate must reach the controller and not only the config.
            Assert.Equal(907f, snow.Field("_controller").Property("EmissionRate").GetValue());
        }

        [Fact]
        public void TheSoundCompanionLoadsTheMenuClipAndAMissingFileStartsNoLoad()
        {
            string missing = Path.Combine(Root, "missing.ogg");
            // A missing file returns false and starts no load.
            Assert.False((bool)Call("TryLoadViaSoundAPI", missing, missing));

            var before = MainMenuClip;
            Assert.True((bool)Call("TryLoadViaSoundAPI", Path.Combine(PluginFolder, "main-menu.ogg"), missing));
            // The clip is replaced asynchronously, so the test waits until MainMenuClip is a
            // different object. The bundled file lasts 1 s.
            WaitFor(() => MainMenuClip != before);
            Assert.NotSame(before, MainMenuClip);
            Assert.Equal(("main-menu", 1f), (MainMenuClip.name, MainMenuClip.length));
        }
    }
}
