/*
 * Themes the game in violet and pushes fixed settings into several other plugins. At startup it
 * seeds or edits their config files on disk, reloads each loaded plugin's config into memory, then
 * writes values straight into their live ConfigEntry objects through reflection. That in-memory
 * pass repeats five times at one-second intervals and on every scene change. It also loads a
 * replacement title logo and two menu music tracks from files beside the plugin, and applies a
 * list of Harmony patch classes one at a time. Update then re-runs text recoloring and logo
 * swapping every 0.2 s, light and menu atmosphere recoloring every 0.6 s, and menu music
 * enforcement every frame, all sharing the static palette and the ProcessedLights set.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace VioletSpace21Deluxe
{
    [BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
    [BepInDependency("me.loaforc.soundapi", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("Swaggies.PlayerTweaks", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("local.repo.playervieweffects", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("Omniscye.SnowEverywhere", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("nickklmao.repoconfig", BepInDependency.DependencyFlags.SoftDependency)]
    public partial class VioletSpace21DeluxePlugin : BaseUnityPlugin
    {
        /// <summary>
        /// The GUID is both the BepInPlugin id and the Harmony instance id in
        /// ApplyHarmonyPatchesSafely, so patches applied here are grouped under this string.
        /// </summary>
        public const string PLUGIN_GUID = "VioletSpace21Deluxe";
        public const string PLUGIN_NAME = "VioletSpace21Deluxe";
        public const string PLUGIN_VERSION = "1.0.1";

        /// <summary>
        /// Instance and Log are set at the top of Awake. Until then Log is null, which is why the
        /// static config enforcement paths write through Log?. rather than Log.
        /// </summary>
        public static VioletSpace21DeluxePlugin Instance { get; private set; }
        public static ManualLogSource Log { get; private set; }

        // State tracking
        public static AudioClip MainMenuClip { get; private set; }
        /// <summary>
        /// Both clips stay null until a loader finishes, and EnforceMenuMusic does nothing for a
        /// menu whose clip is still null. Each property can be assigned by either the sound API
        /// continuation or the UnityWebRequest callback, so whichever load finishes later decides
        /// the clip.
        /// </summary>
        public static AudioClip LobbyMenuClip { get; private set; }

        // Custom Logo assets
        public static Texture2D CustomLogoTexture { get; private set; }
        /// <summary>
        /// The sprite wraps CustomLogoTexture and is built only when the PNG decodes.
        /// ApplyCustomLogo checks only the texture, so the two are always set together in
        /// LoadCustomLogo.
        /// </summary>
        public static Sprite CustomLogoSprite { get; private set; }

        // Prevention of redundant light traversal
        private float _uiScanTimer = 0f;
        /// <summary>
        /// Each timer adds Time.deltaTime in Update and is reset to zero when it reaches its period
        /// rather than reduced by it, so leftover time is dropped and real intervals run slightly
        /// longer than 0.2 s and 0.6 s.
        /// </summary>
        private float _lightScanTimer = 0f;

        // Early Initial Enforcement passes (to clean residual caches from other plugins like SnowEverywhere)
        private float _initialEnforceTimer = 0f;
        /// <summary>
        /// Counts finished in-memory enforcement passes from Update; once it reaches five, that
        /// timer stops accumulating for the rest of the session.
        /// </summary>
        private int _initialEnforceCount = 0;

        // Purple Theme Color Palette
        public static readonly Color ColorOrangeViolet = new Color(0.29f, 0.012f, 0.651f, 1f); // #4a03a6
        /// <summary>
        /// The same three hex values appear as string literals in TransformRichTextTags for orange,
        /// red and green tags, so changing a field here does not change those replacements.
        /// </summary>
        public static readonly Color ColorRedViolet = new Color(0.263f, 0.055f, 0.541f, 1f);    // #430e8a
        public static readonly Color ColorGreenViolet = new Color(0.373f, 0.082f, 0.749f, 1f);  // #5f15bf

        // UI Button Colors
        public static readonly Color ColorButtonIdle = new Color(0.29f, 0.012f, 0.651f, 1f);    // #4a03a6
        /// <summary>
        /// ApplySelectionBoxStyle writes idle and hover into static default fields of
        /// MenuSelectionBox, which affects every selection box, while the flash color goes onto
        /// each box instance.
        /// </summary>
        public static readonly Color ColorButtonHover = new Color(0.373f, 0.082f, 0.749f, 1f); // #5f15bf
        public static readonly Color ColorButtonFlash = new Color(0.55f, 0.15f, 0.95f, 1f);    // Brighter violet flash

        // Health & Stamina HUD Colors
        public static readonly Color ColorHealthPlus = new Color(0.769f, 0.302f, 1f, 1f);      // #c44dff
        /// <summary>
        /// The same hex strings are written as literals into the HUD config file and into the live
        /// HUD entries, so editing these fields alone does not change what that plugin shows.
        /// </summary>
        public static readonly Color ColorHealthNumber = new Color(0.624f, 0.451f, 1f, 1f);    // #9f73ff
        public static readonly Color ColorStaminaZap = new Color(0.769f, 0.302f, 1f, 1f);      // #c44dff
        public static readonly Color ColorStaminaNumber = new Color(0.596f, 0.259f, 0.961f, 1f); // #9842f5

        // Isolated material instance for the selection cursor
        private static Material _selectionBoxMaterialInstance = null;

        // Light Colors
        public static readonly Color ColorPurpleLight = new Color(0.58f, 0.12f, 0.98f, 1f);   // Vibrant violet
        /// <summary>
        /// The glow color is multiplied by 2.5 or 3.0 when written as an emission color, pushing it
        /// above 1.0 so emissive surfaces read brighter than the plain light color.
        /// </summary>
        public static readonly Color ColorPurpleGlow = new Color(0.7f, 0.18f, 1f, 1f);        // Bright neon purple
        public static readonly Color ColorAmbientNight = new Color(0.12f, 0.035f, 0.22f, 1f);  // Dark purple-black
        /// <summary>
        /// Ambient and fog colors are applied only while the main menu or lobby menu is active, in
        /// ConfigureMenuAtmosphere.
        /// </summary>
        public static readonly Color ColorFogNight = new Color(0.08f, 0.02f, 0.16f, 1f);       // Midnight purple fog

        // Assets HashSet tracking processed lights to prevent redundant scene traversals
        private static readonly HashSet<int> ProcessedLights = new HashSet<int>();

        /// <summary>
        /// The order matters: files on disk are synced before the in-memory pass because that pass
        /// first reloads each plugin's config from disk, so reloading unsynced files would bring
        /// back the old values. Music, logo and patches follow and do not depend on each other.
        /// </summary>
        private void Awake()
        {
            // Set before anything else so later calls that go through Instance or Log find them.
            Instance = this;
            Log = Logger;

            Log.LogInfo($"{PLUGIN_NAME} v{PLUGIN_VERSION} initializing...");

            // Sync custom configurations first to natively overwrite default settings at startup
            EnsureAndSyncBundledConfigs();
            // At this point other plugins may not have created their instances yet, in which case
            // the lookups return null and the step is skipped. The five staggered passes in Update
            // retry it.
            EnforceInMemoryPluginConfigurations();

            // Register scene loaded listeners for deferred post-processing
            SceneManager.sceneLoaded += OnSceneLoaded;
            // Both handlers run the same recolor and enforcement passes, so one scene switch that
            // raises both events runs them twice.
            SceneManager.activeSceneChanged += OnActiveSceneChanged;

            // Initialize loaded music dynamically (waiting for references initialization)
            LoadCustomMusic();

            // Initialize the custom title logo texture from logo.png
            LoadCustomLogo();

            // Apply Harmony Patches safely
            ApplyHarmonyPatchesSafely();

            Log.LogInfo($"{PLUGIN_NAME} successfully initialized!");
        }

        /// <summary>
        /// Finds bundled .cfg templates, copies any the config folder lacks, and edits known keys
        /// inside ones already there. Everything sits in one try, so an exception on one file stops
        /// processing of the remaining files.
        /// </summary>
        private void EnsureAndSyncBundledConfigs()
        {
            try
            {
                // Info.Location is the path of this plugin's assembly, so bundled files are looked
                // up beside the DLL.
                string pluginDir = Path.GetDirectoryName(Info.Location);
                string bundledConfigsDir = Path.Combine(pluginDir, "configs");
                // Paths.ConfigPath is the BepInEx config folder the other plugins read their .cfg
                // files from.
                string targetConfigsDir = Paths.ConfigPath;

                if (!Directory.Exists(targetConfigsDir))
                {
                    Directory.CreateDirectory(targetConfigsDir);
                }

                // Search for configs inside plugin/configs first
                string[] configFiles = null;
                // The configs subfolder wins whenever it exists, even if empty; in that case no
                // files are seeded and the plugin root is never searched.
                if (Directory.Exists(bundledConfigsDir))
                {
                    configFiles = Directory.GetFiles(bundledConfigsDir, "*.cfg");
                }
                else
                {
                    // Fallback: check plugin root directory
                    configFiles = Directory.GetFiles(pluginDir, "*.cfg");
                    // Root-level .cfg files are copied into a new configs folder so the next
                    // startup takes the first branch. Existing copies there are not overwritten,
                    // and configFiles keeps pointing at the root paths for the sync below.
                    if (configFiles != null && configFiles.Length > 0)
                    {
                        // Proactively create configs folder and copy files inside for user presentation
                        try
                        {
                            // Failures in this copy are only logged; seeding and syncing from the
                            // root files still go ahead.
                            Directory.CreateDirectory(bundledConfigsDir);
                            foreach (string cfgFile in configFiles)
                            {
                                string dest = Path.Combine(bundledConfigsDir, Path.GetFileName(cfgFile));
                                if (!File.Exists(dest))
                                {
                                    File.Copy(cfgFile, dest);
                                }
                            }
                            Log.LogInfo($"[ConfigSync] Restored {configFiles.Length} config(s) from plugin root into '{bundledConfigsDir}'");
                        }
                        catch (Exception restoreEx)
                        {
                            Log.LogWarning($"[ConfigSync] Folder restore warning: {restoreEx.Message}");
                        }
                    }
                }

                // A missing target gets the whole template; an existing one is edited key by key,
                // so any keys the user set that are not listed in SyncConfigValues are kept.
                if (configFiles != null && configFiles.Length > 0)
                {
                    foreach (string srcPath in configFiles)
                    {
                        string fileName = Path.GetFileName(srcPath);
                        string destPath = Path.Combine(targetConfigsDir, fileName);

                        // The overwrite flag on the copy below has no effect because the target
                        // was just found missing.
                        if (!File.Exists(destPath))
                        {
                            // Copy missing config template
                            File.Copy(srcPath, destPath, true);
                            Log.LogInfo($"[ConfigSync] Seeded missing config: {fileName} -> {destPath}");
                        }
                        else
                        {
                            // Parse target config text and synchronize custom values natively on startup
                            SyncConfigValues(destPath, fileName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError($"[ConfigSync] Exception during configuration sync: {ex.Message}");
            }
        }

        /// <summary>
        /// Picks a fixed set of key/value pairs by file name, compared case-insensitively; any
        /// other file name is read but left as it is. The file is written back only when at least
        /// one key changed, and read or write errors are logged as warnings.
        /// </summary>
        private void SyncConfigValues(string configPath, string fileName)
        {
            try
            {
                // The whole file is edited as one string, and all keys are matched against it
                // regardless of which section they sit in.
                string content = File.ReadAllText(configPath);
                bool modified = false;

                // Non-short-circuiting |= makes every EnsureConfigLine call run, and modified ends
                // up true if any one of them changed the text.
                if (fileName.Equals("Swaggies.PlayerTweaks.cfg", StringComparison.OrdinalIgnoreCase))
                {
                    modified |= EnsureConfigLine(ref content, "Plus Sign Color", "#c44dff");
                    modified |= EnsureConfigLine(ref content, "Health Color", "#9f73ff");
                    modified |= EnsureConfigLine(ref content, "Max Health Color", "#9f73ff");
                    modified |= EnsureConfigLine(ref content, "Use Same Color for Max and Current HP", "false");
                    modified |= EnsureConfigLine(ref content, "Use Plus Sign as Health Bar", "true");
                    modified |= EnsureConfigLine(ref content, "Zap Sign Color", "#c44dff");
                    modified |= EnsureConfigLine(ref content, "Stamina Color", "#9842f5");
                    modified |= EnsureConfigLine(ref content, "Max Stamina Color", "#9842f5");
                    modified |= EnsureConfigLine(ref content, "Use Same Color for Max and Current Stamina", "false");
                    modified |= EnsureConfigLine(ref content, "Use Zap Sign as Stamina Bar", "true");
                }
                else if (fileName.Equals("local.repo.playervieweffects.cfg", StringComparison.OrdinalIgnoreCase))
                {
                    // These values mirror those written into the live entries in
                    // EnforceShaderEditMemory, for example 3.02 here and the Brightness entry's
                    // 3.02f there, so disk and memory agree after a reload.
                    modified |= EnsureConfigLine(ref content, "Multiplier", "3.02");
                    modified |= EnsureConfigLine(ref content, "Bloom", "true");
                    modified |= EnsureConfigLine(ref content, "Vignette", "true");
                    modified |= EnsureConfigLine(ref content, "ColorGrading", "false");
                    modified |= EnsureConfigLine(ref content, "LensDistortion", "true");
                    modified |= EnsureConfigLine(ref content, "ChromaticAberration", "false");
                    modified |= EnsureConfigLine(ref content, "Distance", "Default");
                    modified |= EnsureConfigLine(ref content, "EnableHotkey", "false");
                    modified |= EnsureConfigLine(ref content, "ModEnabled", "true");
                }
                else if (fileName.Equals("Omniscye.SnowEverywhere.cfg", StringComparison.OrdinalIgnoreCase))
                {
                    modified |= EnsureConfigLine(ref content, "Enabled", "true");
                    modified |= EnsureConfigLine(ref content, "StickToCamera", "true");
                    modified |= EnsureConfigLine(ref content, "UseUnscaledTime", "true");
                    // These values match the ones EnforceSnowEverywhereMemory writes into the
                    // running instance, including 907 flakes per second, which is also sent to
                    // SetEmissionRate.
                    modified |= EnsureConfigLine(ref content, "FlakesPerSecond", "907");
                    modified |= EnsureConfigLine(ref content, "FallSpeed", "12.04");
                    modified |= EnsureConfigLine(ref content, "FlakeSize", "0.12");
                    modified |= EnsureConfigLine(ref content, "WindX", "12.53");
                    modified |= EnsureConfigLine(ref content, "WindZ", "0.39");
                    modified |= EnsureConfigLine(ref content, "MaxParticles", "169349");
                    modified |= EnsureConfigLine(ref content, "SpawnBoxHalfExtent", "31.1");
                    modified |= EnsureConfigLine(ref content, "OnlyInMenuLobby", "false");
                    modified |= EnsureConfigLine(ref content, "UseCustomTexture", "true");
                    modified |= EnsureConfigLine(ref content, "CustomTextureName", "snow.png");
                }
                else if (fileName.Equals("nickklmao.repoconfig.cfg", StringComparison.OrdinalIgnoreCase))
                {
                    modified |= EnsureConfigLine(ref content, "Show In Game", "true");
                }
                else if (fileName.Equals("me.loaforc.soundapi.cfg", StringComparison.OrdinalIgnoreCase))
                {
                    modified |= EnsureConfigLine(ref content, "AudioClipSpoofing", "true");
                    modified |= EnsureConfigLine(ref content, "PreferredBackend", "NativeBackend");
                    modified |= EnsureConfigLine(ref content, "GenerateReports", "true");
                    modified |= EnsureConfigLine(ref content, "SoundReplacementLoader", "true");
                    modified |= EnsureConfigLine(ref content, "SoundReplacementHandler", "true");
                    modified |= EnsureConfigLine(ref content, "MatchStrings", "true");
                }

                // Skipping the write when nothing changed leaves an already-matching file
                // untouched on disk.
                if (modified)
                {
                    File.WriteAllText(configPath, content);
                    Log.LogInfo($"[ConfigSync] Successfully synchronized custom values into {fileName}");
                }
            }
            catch (Exception ex)
            {
                Log.LogWarning($"[ConfigSync] Failed to sync config values for {fileName}: {ex.Message}");
            }
        }

        /// <summary>
        /// Returns true when the text changed. An existing first line for the key is replaced with
        /// the exact form "key = value"; a missing key is appended to the end of the text, which
        /// places it in whatever section comes last in the file.
        /// </summary>
        private static bool EnsureConfigLine(ref string text, string key, string expectedValue)
        {
            // The pattern is anchored at line start (Multiline), so a commented-out '# key = ...'
            // line does not match, and the key 'Enabled' does not match a 'ModEnabled' line. If
            // the key occurs in more than one section, only the first occurrence is ever seen.
            // Only spaces and tabs may lead, so a match never starts on a blank line above the key.
            string pattern = @"^[ \t]*" + Regex.Escape(key) + @"\s*=.*$";
            // A new Regex is built on each call; with one call per key per file this runs only a
            // few dozen times per startup.
            Regex regex = new Regex(pattern, RegexOptions.Multiline);
            string targetLine = $"{key} = {expectedValue}";

            if (regex.IsMatch(text))
            {
                var match = regex.Match(text);
                // Lines are compared after trimming, so only spacing inside the line triggers a
                // rewrite. For example, "Bloom=true" differs from "Bloom = true" and is rewritten,
                // while "  Bloom = true" matches and is kept; a rewritten line also loses its
                // leading whitespace.
                if (match.Value.Trim() != targetLine.Trim())
                {
                    text = regex.Replace(text, targetLine, 1);
                    return true;
                }
                return false;
            }
            else
            {
                // When the text already ends in a newline this adds an empty line before the new
                // key, which the config format tolerates.
                text += Environment.NewLine + targetLine;
                return true;
            }
        }

        /// <summary>
        /// Runs from Awake, from the first five one-second ticks of Update, and from both scene
        /// events. Each of the four steps has its own try, so a failure in one never skips the
        /// others.
        /// </summary>
        public static void EnforceInMemoryPluginConfigurations()
        {
            try
            {
                // 1. Reload Chainloader config files in memory natively to prevent config overwriting on game close
                foreach (var pluginInfo in Chainloader.PluginInfos.Values)
                {
                    // A per-plugin try with an empty catch lets one plugin's reload failure pass
                    // silently while the loop continues with the rest, this plugin's own config
                    // included.
                    try
                    {
                        var instance = pluginInfo?.Instance;
                        if (instance != null && instance.Config != null)
                        {
                            // Reload reads the file from disk back into the entries, so after
                            // EnsureAndSyncBundledConfigs the entries hold the synced values
                            // rather than whatever was in memory.
                            instance.Config.Reload();
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                Log?.LogWarning($"[ConfigEnforce] Chainloader plugin config reload: {ex.Message}");
            }

            // 2. PlayerTweaks
            try
            {
                // Steps 2 to 4 write the same values straight into live entries, covering plugins
                // whose entries were bound in ways a reload does not refresh.
                EnforcePlayerTweaksMemory();
            }
            catch (Exception ex)
            {
                Log?.LogWarning($"[ConfigEnforce] PlayerTweaks memory enforcement: {ex.Message}");
            }

            // 3. ShaderEdit
            try
            {
                EnforceShaderEditMemory();
            }
            catch (Exception ex)
            {
                Log?.LogWarning($"[ConfigEnforce] ShaderEdit memory enforcement: {ex.Message}");
            }

            // 4. SnowEverywhere
            try
            {
                EnforceSnowEverywhereMemory();
            }
            catch (Exception ex)
            {
                Log?.LogWarning($"[ConfigEnforce] SnowEverywhere memory enforcement: {ex.Message}");
            }
        }

        /// <summary>
        /// Resolves the HUD plugin's type by full name and writes into its static ConfigEntry
        /// fields. Each setter swallows its own errors, so a renamed or missing field skips only
        /// that entry; if the type is not loaded nothing happens.
        /// </summary>
        private static void EnforcePlayerTweaksMemory()
        {
            Type tweaksType = FindType("RepoHUDTweaks.Plugin");
            if (tweaksType != null)
            {
                SetStaticConfigEntryValue(tweaksType, "HealthPlusSignColor", "#c44dff");
                SetStaticConfigEntryValue(tweaksType, "HealthColor", "#9f73ff");
                SetStaticConfigEntryValue(tweaksType, "HealthMaxColor", "#9f73ff");
                // The boxed bool must match the entry's value type; a mismatch makes the property
                // set throw, and SetConfigEntryBoxed swallows it.
                SetStaticConfigEntryValue(tweaksType, "HealthMaxMatchSlash", false);
                SetStaticConfigEntryValue(tweaksType, "HealthPlusSignAsHealthBar", true);

                SetStaticConfigEntryValue(tweaksType, "StaminaZapSignColor", "#c44dff");
                SetStaticConfigEntryValue(tweaksType, "StaminaColor", "#9842f5");
                SetStaticConfigEntryValue(tweaksType, "StaminaMaxColor", "#9842f5");
                SetStaticConfigEntryValue(tweaksType, "StaminaMaxMatchSlash", false);
                SetStaticConfigEntryValue(tweaksType, "StaminaZapSignAsStaminaBar", true);
            }
        }

        /// <summary>
        /// Walks a chain of private members: the static instance field, then its settings object,
        /// then the ConfigEntry properties and the effects dictionary. Any null link ends the walk
        /// for everything below it.
        /// </summary>
        private static void EnforceShaderEditMemory()
        {
            Type shaderType = FindType("ShaderEdit.Plugin");
            if (shaderType != null)
            {
                // Traverse reads the private static field, so this works without a compile-time
                // reference to that plugin.
                var inst = Traverse.Create(shaderType).Field("instance").GetValue();
                if (inst != null)
                {
                    var settings = Traverse.Create(inst).Field("settings").GetValue();
                    if (settings != null)
                    {
                        var settingsTr = Traverse.Create(settings);
                        // The boxed value's runtime type has to equal the entry's type, which is
                        // why these are written as 3.02f, a string and bools rather than as other
                        // numeric types.
                        SetConfigEntryBoxed(settingsTr.Property("Brightness").GetValue(), 3.02f);
                        SetConfigEntryBoxed(settingsTr.Property("Fog").GetValue(), "Default");
                        SetConfigEntryBoxed(settingsTr.Property("EnableHotkey").GetValue(), false);
                        SetConfigEntryBoxed(settingsTr.Property("Enabled").GetValue(), true);

                        var effectsDict = settingsTr.Field<Dictionary<string, ConfigEntry<bool>>>("effects").Value;
                        if (effectsDict != null)
                        {
                            // ContainsKey guards let effect names the dictionary lacks be skipped
                            // instead of throwing KeyNotFoundException.
                            if (effectsDict.ContainsKey("Bloom")) effectsDict["Bloom"].Value = true;
                            if (effectsDict.ContainsKey("Vignette")) effectsDict["Vignette"].Value = true;
                            if (effectsDict.ContainsKey("ColorGrading")) effectsDict["ColorGrading"].Value = false;
                            if (effectsDict.ContainsKey("LensDistortion")) effectsDict["LensDistortion"].Value = true;
                            if (effectsDict.ContainsKey("ChromaticAberration")) effectsDict["ChromaticAberration"].Value = false;
                        }
                    }
                    // Invoked whenever the instance exists, even if settings was null, so that
                    // plugin re-applies its current values after the writes above.
                    Traverse.Create(inst).Method("OnSettingChanged").GetValue();
                }
            }
        }

        /// <summary>
        /// Reads the singleton through its static Instance property and overwrites its private
        /// ConfigEntry fields. Fields that do not exist or hold a different type are skipped
        /// without error.
        /// </summary>
        private static void EnforceSnowEverywhereMemory()
        {
            Type snowType = FindType("Omniscye.SnowEverywhere.SnowEverywhere");
            if (snowType != null)
            {
                var inst = Traverse.Create(snowType).Property("Instance").GetValue();
                if (inst != null)
                {
                    var instTr = Traverse.Create(inst);
                    SetConfigEntryBoxed(instTr.Field("_flakesPerSecond").GetValue(), 907f);
                    SetConfigEntryBoxed(instTr.Field("_fallSpeed").GetValue(), 12.04f);
                    SetConfigEntryBoxed(instTr.Field("_flakeSize").GetValue(), 0.12f);
                    SetConfigEntryBoxed(instTr.Field("_windX").GetValue(), 12.53f);
                    SetConfigEntryBoxed(instTr.Field("_windZ").GetValue(), 0.39f);
                    // Boxed as int while the other numbers are float; the boxed type must match
                    // the entry's type or the write is silently dropped.
                    SetConfigEntryBoxed(instTr.Field("_maxParticles").GetValue(), 169349);
                    SetConfigEntryBoxed(instTr.Field("_spawnBoxHalfExtent").GetValue(), 31.1f);
                    SetConfigEntryBoxed(instTr.Field("_onlyInMenuLobby").GetValue(), false);
                    SetConfigEntryBoxed(instTr.Field("_useCustomTexture").GetValue(), true);
                    SetConfigEntryBoxed(instTr.Field("_customTextureName").GetValue(), "snow.png");

                    var ctrl = instTr.Field("_controller").GetValue();
                    if (ctrl != null)
                    {
                        // Pushes the same 907 rate into the running controller so the change takes
                        // effect without waiting for that plugin to reapply its settings.
                        Traverse.Create(ctrl).Method("SetEmissionRate", 907f).GetValue();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first type with this full name found in load order, or null. It is used to
        /// reach other plugins by name without referencing their assemblies.
        /// </summary>
        private static Type FindType(string fullName)
        {
            // Without an assembly name, Type.GetType searches only the calling assembly and the
            // core library, so the other plugins' types are normally found in the loop below.
            Type type = Type.GetType(fullName);
            if (type != null) return type;
            // The empty catch skips any assembly that throws while being probed, so the search
            // goes on through the rest.
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    type = asm.GetType(fullName);
                    if (type != null) return type;
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Traverse over a Type reads static members, so this handles static ConfigEntry fields;
        /// any lookup or set error is swallowed.
        /// </summary>
        private static void SetStaticConfigEntryValue(Type type, string fieldName, object value)
        {
            try
            {
                SetConfigEntryBoxed(Traverse.Create(type).Field(fieldName).GetValue(), value);
            }
            catch { }
        }

        /// <summary>
        /// Sets the Value property of any ConfigEntry&lt;T&gt; without knowing T at compile time.
        /// Null entries, from a field or property that was not found, return at once.
        /// </summary>
        private static void SetConfigEntryBoxed(object configEntry, object value)
        {
            if (configEntry == null) return;
            try
            {
                Traverse.Create(configEntry).Property("Value").SetValue(value);
            }
            catch { }
        }

        /// <summary>
        /// Each patch class is processed on its own, so one whose target method cannot be found
        /// logs an error while the rest of the patches are still applied.
        /// </summary>
        private void ApplyHarmonyPatchesSafely()
        {
            Harmony harmony = new Harmony(PLUGIN_GUID);

            Type[] patchTypes = new Type[]
            {
                typeof(Patch_RunManager_Awake),
                typeof(Patch_RunManager_ChangeLevel),
                typeof(Patch_ConstantMusic_Setup),
                typeof(Patch_TextMeshProUGUI_Awake),
                typeof(Patch_TextMeshProUGUI_GenerateTextMesh),
                typeof(Patch_TMP_Text_SetText),
                typeof(Patch_MenuSelectionBox_Awake),
                typeof(Patch_MenuSelectionBox_Update),
                typeof(Patch_MenuButtonColor_Start),
                typeof(Patch_MenuLogoHalloweenOverlay_Awake),
                typeof(Patch_PropLight_Start),
                typeof(Patch_PropLightEmission_Awake),
                typeof(Patch_SemiLaser_Start),
                typeof(Patch_SemiLaser_Update),
                typeof(Patch_TruckHalloweenLighting_LightColorsSet),
                typeof(Patch_EnvironmentDirector_Update),
                typeof(Patch_HealthUI_EnforcePurple),
                typeof(Patch_EnergyUI_EnforcePurple)
            };

            // Patch order follows this array, and an earlier failure never prevents a later patch.
            foreach (var type in patchTypes)
            {
                try
                {
                    harmony.CreateClassProcessor(type).Patch();
                    Log.LogDebug($"Applied patch: {type.Name}");
                }
                catch (Exception ex)
                {
                    Log.LogError($"Error applying patch {type.Name}: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Three independent cadences run here, all on the main thread: a 0.2 s UI pass, a 0.6 s
        /// lighting pass, and the five one-second enforcement passes.
        /// </summary>
        private void Update()
        {
            // Periodic UI and TextMeshPro discovery (scans scene text for default colors and applies violet theme)
            _uiScanTimer += Time.deltaTime;
            // At 0.2 s this runs about five times per second, and each pass searches the scene for
            // every TextMeshProUGUI, which is the main recurring cost.
            if (_uiScanTimer >= 0.2f)
            {
                _uiScanTimer = 0f;
                ProcessAllUI();
                ApplyCustomLogo();
            }

            // Periodic 3D scene lights discovery & atmosphere override (light & emission recoloring)
            _lightScanTimer += Time.deltaTime;
            // Light recoloring sets colors again on every pass, so any color the game writes to
            // those lights in between is overwritten within about 0.6 s.
            if (_lightScanTimer >= 0.6f)
            {
                _lightScanTimer = 0f;
                ProcessSceneLightsAndEmissions();
                ConfigureMenuAtmosphere();
            }

            // Initial staggered enforcement passes (Runs at t = 1s, 2s, 3s, 4s, and 5s after game load)
            if (_initialEnforceCount < 5)
            {
                // Counting starts at the first Update, so the passes fall about one, two, three,
                // four and five seconds after this object starts updating.
                _initialEnforceTimer += Time.deltaTime;
                if (_initialEnforceTimer >= 1.0f)
                {
                    _initialEnforceTimer = 0f;
                    _initialEnforceCount++;
                    EnforceInMemoryPluginConfigurations();
                }
            }

            // Menu music enforcement
            EnforceMenuMusic();
        }

        /// <summary>
        /// Unsubscribes from the static SceneManager events, which would otherwise keep calling
        /// handlers on a destroyed plugin.
        /// </summary>
        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        }

        /// <summary>
        /// Runs every pass straight away instead of waiting for the next timer tick, so a new scene
        /// shows the theme from its first frames.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Log.LogInfo($"Scene loaded: {scene.name}. Running visual update pass...");
            // Clearing lets lights in the new scene be recolored; IDs from the old scene would
            // never match again and only grow the set.
            ProcessedLights.Clear();
            
            // Re-read existing plugin config files natively without modifying contents on disk
            EnforceInMemoryPluginConfigurations();

            ProcessAllUI();
            ApplyCustomLogo();
            ProcessSceneLightsAndEmissions();
            ConfigureMenuAtmosphere();
        }

        /// <summary>
        /// Same passes as OnSceneLoaded, without the log line.
        /// </summary>
        private void OnActiveSceneChanged(Scene oldScene, Scene newScene)
        {
            ProcessedLights.Clear();

            // Re-read existing plugin config files natively without modifying contents on disk
            EnforceInMemoryPluginConfigurations();

            ProcessAllUI();
            ApplyCustomLogo();
            ProcessSceneLightsAndEmissions();
            ConfigureMenuAtmosphere();
        }

        /// <summary>
        /// Reads logo.png beside the plugin DLL. The 2x2 texture is only a placeholder that
        /// LoadImage resizes to the PNG's size; if decoding fails, LoadImage returns false, nothing
        /// is logged and both logo properties stay null, which turns ApplyCustomLogo into a no-op.
        /// </summary>
        private void LoadCustomLogo()
        {
            string pluginDir = Path.GetDirectoryName(Info.Location);
            string logoPath = Path.Combine(pluginDir, "logo.png");

            if (!File.Exists(logoPath))
            {
                Log.LogWarning($"Custom logo file not found at: {logoPath}");
                return;
            }

            try
            {
                byte[] fileData = File.ReadAllBytes(logoPath);
                // Mipmaps are off, so the logo is sampled only at full resolution.
                Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (tex.LoadImage(fileData))
                {
                    tex.name = "VioletSpace21Deluxe_Logo";
                    tex.wrapMode = TextureWrapMode.Clamp;
                    tex.filterMode = FilterMode.Bilinear;
                    CustomLogoTexture = tex;

                    // The sprite covers the whole texture, with its pivot at the center and 100
                    // pixels per unit.
                    CustomLogoSprite = Sprite.Create(
                        tex,
                        new Rect(0f, 0f, tex.width, tex.height),
                        new Vector2(0.5f, 0.5f),
                        100f
                    );
                    CustomLogoSprite.name = "VioletSpace21Deluxe_LogoSprite";

                    Log.LogInfo($"Successfully loaded custom logo ({tex.width}x{tex.height})!");
                }
            }
            catch (Exception ex)
            {
                Log.LogError($"Error loading logo from {logoPath}: {ex.Message}");
            }
        }

        /// <summary>
        /// Called every 0.2 s and on scene events, but acts only in the main menu. The comparisons
        /// against the current texture and sprite keep repeated calls from reassigning the same
        /// asset every pass.
        /// </summary>
        public static void ApplyCustomLogo()
        {
            if (CustomLogoTexture == null) return;
            if (!SemiFunc.IsMainMenu()) return;

            // GameObject.Find returns only active objects, so an inactive Logo falls through to
            // the lookup under MenuPageMain.
            GameObject logoGo = GameObject.Find("Logo");
            if (logoGo == null)
            {
                MenuPageMain mainPage = UnityEngine.Object.FindAnyObjectByType<MenuPageMain>();
                if (mainPage != null)
                {
                    // Transform.Find returns null when a path is missing, so the three child paths
                    // are tried in this order until one exists.
                    Transform t = mainPage.transform.Find("Logo") ??
                                  mainPage.transform.Find("Left/Logo") ??
                                  mainPage.transform.Find("Menu/Logo");
                    if (t != null)
                    {
                        logoGo = t.gameObject;
                    }
                }
            }

            if (logoGo != null)
            {
                RawImage rawImage = logoGo.GetComponent<RawImage>();
                // Both a RawImage and an Image are handled because the logo object may carry
                // either. White color removes any tint the menu had applied to the original art.
                if (rawImage != null && rawImage.texture != CustomLogoTexture)
                {
                    rawImage.texture = CustomLogoTexture;
                    rawImage.color = Color.white;
                }

                Image img = logoGo.GetComponent<Image>();
                if (img != null && img.sprite != CustomLogoSprite)
                {
                    img.sprite = CustomLogoSprite;
                    img.color = Color.white;
                }

                // The overlay child is switched off on every pass it is found active, so it stays
                // hidden even if the game turns it back on.
                Transform overlayTr = logoGo.transform.Find("Halloween Overlay");
                if (overlayTr != null && overlayTr.gameObject.activeSelf)
                {
                    overlayTr.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Copies flat files next to the DLL into music/ and replacers/ when those copies are
        /// missing, then picks paths for the two tracks. Both loaders are started: the sound API
        /// one if that plugin is present, and always the UnityWebRequest one for each file that
        /// exists.
        /// </summary>
        private void LoadCustomMusic()
        {
            string pluginDir = Path.GetDirectoryName(Info.Location);
            
            string musicDir = Path.Combine(pluginDir, "music");
            string replacersDir = Path.Combine(pluginDir, "replacers");

            string mainFlatPath = Path.Combine(pluginDir, "main-menu.ogg");
            string lobbyFlatPath = Path.Combine(pluginDir, "lobby-menu.ogg");
            string jsonFlatPath = Path.Combine(pluginDir, "menu_music.json");

            string musicMainPath = Path.Combine(musicDir, "main-menu.ogg");
            string musicLobbyPath = Path.Combine(musicDir, "lobby-menu.ogg");
            string replacerJsonPath = Path.Combine(replacersDir, "menu_music.json");

            // Proactively ensure folder structures exist and are filled
            try
            {
                // Folder creation and copies share one try; a failure is logged as a warning and
                // loading goes on with whatever paths exist.
                if (!Directory.Exists(musicDir)) Directory.CreateDirectory(musicDir);
                if (!Directory.Exists(replacersDir)) Directory.CreateDirectory(replacersDir);

                // Files are copied only when the music/ copy is missing, so a file already placed
                // there is never replaced by the flat one.
                if (File.Exists(mainFlatPath) && !File.Exists(musicMainPath))
                {
                    File.Copy(mainFlatPath, musicMainPath, true);
                    Log.LogInfo($"[MusicSync] Restored music file: {musicMainPath}");
                }
                if (File.Exists(lobbyFlatPath) && !File.Exists(musicLobbyPath))
                {
                    File.Copy(lobbyFlatPath, musicLobbyPath, true);
                    Log.LogInfo($"[MusicSync] Restored music file: {musicLobbyPath}");
                }
                // The JSON file is only copied into replacers/ here; nothing in this method reads
                // it.
                if (File.Exists(jsonFlatPath) && !File.Exists(replacerJsonPath))
                {
                    File.Copy(jsonFlatPath, replacerJsonPath, true);
                    Log.LogInfo($"[MusicSync] Restored replacer config: {replacerJsonPath}");
                }
            }
            catch (Exception ex)
            {
                Log.LogWarning($"Auto-heal directory structure warning: {ex.Message}");
            }

            // Determine file paths (Priority: music/ folder -> flat fallback)
            string mainMenuPath = File.Exists(musicMainPath) ? musicMainPath : mainFlatPath;
            string lobbyMenuPath = File.Exists(musicLobbyPath) ? musicLobbyPath : lobbyFlatPath;

            Log.LogInfo($"Loading music from: mainMenu='{mainMenuPath}' (exists={File.Exists(mainMenuPath)}), lobbyMenu='{lobbyMenuPath}' (exists={File.Exists(lobbyMenuPath)})");

            // 1. Try loading via soft-dependent loaforcsSoundAPI soft reference
            try
            {
                // An exception from the sound API path, such as a different return type, is caught
                // here and ends that path for both tracks.
                if (TryLoadViaSoundAPI(mainMenuPath, lobbyMenuPath))
                {
                    Log.LogInfo("Successfully triggered asynchronous loads through loaforcsSoundAPI.");
                }
            }
            catch (Exception ex)
            {
                Log.LogWarning($"loaforcsSoundAPI loader exception: {ex.Message}");
            }

            // 2. Asynchronously load via UnityWebRequest as a safe offline background fallback
            if (File.Exists(mainMenuPath))
            {
                StartCoroutine(LoadAudioClipWebRequest(mainMenuPath, (clip) =>
                {
                    MainMenuClip = clip;
                    EnforceMenuMusic();
                }));
            }
            else
            {
                Log.LogWarning($"Main menu music not found at {mainMenuPath}");
            }

            if (File.Exists(lobbyMenuPath))
            {
                StartCoroutine(LoadAudioClipWebRequest(lobbyMenuPath, (clip) =>
                {
                    LobbyMenuClip = clip;
                    EnforceMenuMusic();
                }));
            }
            else
            {
                Log.LogWarning($"Lobby menu music not found at {lobbyMenuPath}");
            }
        }

        /// <summary>
        /// Finds the sound API type by assembly-qualified name first, then by scanning loaded
        /// assemblies, and calls its static LoadAudioFileAsync(string) by reflection. Returns true
        /// if at least one load was started.
        /// </summary>
        private bool TryLoadViaSoundAPI(string mainMenuPath, string lobbyMenuPath)
        {
            // The assembly-qualified form finds the type only when the assembly name matches
            // exactly, hence the scan below as a second try.
            Type type = Type.GetType("loaforcsSoundAPI.SoundAPI, me.loaforc.soundapi");
            if (type == null)
            {
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = asm.GetType("loaforcsSoundAPI.SoundAPI");
                    if (type != null) break;
                }
            }

            if (type != null)
            {
                // Only an overload taking exactly one string is accepted; any other signature
                // makes this return false and leaves loading to UnityWebRequest.
                var method = type.GetMethod("LoadAudioFileAsync", new Type[] { typeof(string) });
                if (method != null)
                {
                    bool triggered = false;
                    // If the main-menu call throws, the exception leaves this method before the
                    // lobby call is made.
                    if (File.Exists(mainMenuPath))
                    {
                        // The continuation runs on the main thread, where the engine's APIs may be
                        // called. It ignores faulted tasks and null results, which leaves any clip
                        // from the other loader in place.
                        var task = (System.Threading.Tasks.Task<AudioClip>)method.Invoke(null, new object[] { mainMenuPath });
                        task.ContinueWith(t =>
                        {
                            if (t.IsCompleted && !t.IsFaulted && t.Result != null)
                            {
                                MainMenuClip = t.Result;
                                Log.LogInfo("Successfully loaded main-menu.ogg via loaforcsSoundAPI!");
                                EnforceMenuMusic();
                            }
                        }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
                        triggered = true;
                    }

                    if (File.Exists(lobbyMenuPath))
                    {
                        var task = (System.Threading.Tasks.Task<AudioClip>)method.Invoke(null, new object[] { lobbyMenuPath });
                        task.ContinueWith(t =>
                        {
                            if (t.IsCompleted && !t.IsFaulted && t.Result != null)
                            {
                                LobbyMenuClip = t.Result;
                                Log.LogInfo("Successfully loaded lobby-menu.ogg via loaforcsSoundAPI!");
                                EnforceMenuMusic();
                            }
                        }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
                        triggered = true;
                    }
                    // True means a load was started, not that it succeeded; results arrive later
                    // through the continuations.
                    return triggered;
                }
            }
            return false;
        }

        /// <summary>
        /// Coroutine that loads an OGG Vorbis file from disk as an AudioClip and passes it to
        /// onLoaded. On failure it only logs and never calls onLoaded, so the clip property keeps
        /// its previous value. The request is disposed when the using block ends.
        /// </summary>
        private IEnumerator LoadAudioClipWebRequest(string filePath, Action<AudioClip> onLoaded)
        {
            string uri = "file://" + filePath.Replace("\\", "/");
            using (UnityWebRequest uwr = UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.OGGVORBIS))
            {
                yield return uwr.SendWebRequest();

                if (uwr.result == UnityWebRequest.Result.Success)
                {
                    AudioClip clip = DownloadHandlerAudioClip.GetContent(uwr);
                    if (clip != null)
                    {
                        // The clip is named after the file without its extension, so main-menu.ogg
                        // becomes "main-menu".
                        clip.name = Path.GetFileNameWithoutExtension(filePath);
                        onLoaded?.Invoke(clip);
                        Log.LogInfo($"Successfully loaded audio clip '{clip.name}' via UnityWebRequest!");
                    }
                }
                else
                {
                    // A null clip after a successful request produces neither a callback nor a log
                    // line.
                    Log.LogError($"Failed to load audio from {filePath}: {uwr.error}");
                }
            }
        }

        /// <summary>
        /// Called every frame from Update and from each loader's completion. Does nothing until
        /// RunManager exists. The main menu takes priority; the lobby branch is checked only when
        /// not in the main menu. The level's music preset and the live AudioSource are both
        /// updated, and Play is called only when the source's clip differs, so per-frame calls do
        /// not restart the track.
        /// </summary>
        public static void EnforceMenuMusic()
        {
            if (RunManager.instance == null) return;

            bool isMainMenu = SemiFunc.IsMainMenu();
            bool isLobbyMenu = SemiFunc.RunIsLobbyMenu();

            // Rewriting the level preset makes later music setups for this level use the custom
            // clip, while the block below switches the track already playing.
            if (isMainMenu && MainMenuClip != null)
            {
                // Override RunManager's menu presets
                if (RunManager.instance.levelMainMenu != null &&
                    RunManager.instance.levelMainMenu.ConstantMusicPreset != null &&
                    RunManager.instance.levelMainMenu.ConstantMusicPreset.clip != MainMenuClip)
                {
                    RunManager.instance.levelMainMenu.ConstantMusicPreset.clip = MainMenuClip;
                    RunManager.instance.levelMainMenu.ConstantMusicPreset.volume = 1.0f;
                }

                // Directly update the active ConstantMusic instance and its internal AudioSource
                if (ConstantMusic.instance != null)
                {
                    AudioSource src = ConstantMusic.instance.GetComponent<AudioSource>();
                    // Comparing against the source's current clip is what stops the track from
                    // being restarted on every frame.
                    if (src != null && src.clip != MainMenuClip)
                    {
                        // The private clip field is set as well so the component's own logic sees
                        // the same clip as the AudioSource.
                        Traverse.Create(ConstantMusic.instance).Field<AudioClip>("clip").Value = MainMenuClip;
                        src.clip = MainMenuClip;
                        src.volume = 1.0f;
                        src.Play();
                    }
                }
            }
            else if (isLobbyMenu && LobbyMenuClip != null)
            {
                // Same two-layer override as the main menu branch, applied to the lobby level and
                // its clip.
                if (RunManager.instance.levelLobbyMenu != null &&
                    RunManager.instance.levelLobbyMenu.ConstantMusicPreset != null &&
                    RunManager.instance.levelLobbyMenu.ConstantMusicPreset.clip != LobbyMenuClip)
                {
                    RunManager.instance.levelLobbyMenu.ConstantMusicPreset.clip = LobbyMenuClip;
                    RunManager.instance.levelLobbyMenu.ConstantMusicPreset.volume = 1.0f;
                }

                if (ConstantMusic.instance != null)
                {
                    AudioSource src = ConstantMusic.instance.GetComponent<AudioSource>();
                    if (src != null && src.clip != LobbyMenuClip)
                    {
                        Traverse.Create(ConstantMusic.instance).Field<AudioClip>("clip").Value = LobbyMenuClip;
                        src.clip = LobbyMenuClip;
                        src.volume = 1.0f;
                        src.Play();
                    }
                }
            }
        }

        // --- Scene Lights & Material Emissions Processing ---
        public static bool IsPlayerOrEnemy(GameObject go)
        {
            // Returns true when the object or any parent carries a player or enemy component, or
            // when any name up to the root contains one of the listed words, compared in lower
            // case. For example, a light under an object named "Hand_L" matches "hand_". The name
            // check is broad, so any name containing "player" counts.
            if (go == null) return false;
            if (go.GetComponentInParent<PlayerAvatar>() != null) return true;
            if (go.GetComponentInParent<PlayerAvatarVisuals>() != null) return true;
            if (go.GetComponentInParent<Enemy>() != null) return true;
            if (go.GetComponentInParent<EnemyParent>() != null) return true;

            // The walk goes from the object itself up to the scene root, so one matching ancestor
            // is enough.
            var current = go.transform;
            while (current != null)
            {
                string n = current.name.ToLower();
                if (n.Contains("player") || n.Contains("enemy") || n.Contains("monster") || n.Contains("avatar") || n.Contains("ragdoll") || n.Contains("arm_") || n.Contains("hand_") || n.Contains("snatcher") || n.Contains("bowtie"))
                    return true;
                current = current.parent;
            }
            return false;
        }

        /// <summary>
        /// Players and enemies are excluded first, so a lamp-named light held by a player is never
        /// treated as a fixture. After that, a prop-light, laser or menu-truck component anywhere
        /// up the parents qualifies, or a keyword in this object's own name.
        /// </summary>
        public static bool IsKeyLightFixture(GameObject go)
        {
            if (go == null) return false;
            if (IsPlayerOrEnemy(go)) return false;
            if (go.GetComponentInParent<PropLight>() != null) return true;
            if (go.GetComponentInParent<PropLightEmission>() != null) return true;
            if (go.GetComponentInParent<SemiLaser>() != null) return true;
            if (go.GetComponentInParent<TruckMenuAnimated>() != null) return true;

            // Only the object's own name is checked here, not its parents'; for example
            // "CeilingLamp (3)" matches through "lamp".
            string n = go.name.ToLower();
            if (n.Contains("lamp") || n.Contains("lantern") || n.Contains("bulb") || n.Contains("ceilinglight") || n.Contains("spotlight") || n.Contains("laser") || n.Contains("headlight") || n.Contains("proplight"))
                return true;

            return false;
        }

        /// <summary>
        /// Recolors lights in five passes: the LightManager's registered lists, then scene-wide
        /// PropLight, PropLightEmission, SemiLaser and Light searches. The first four passes
        /// recolor on every call; only the last one is limited by ProcessedLights. Player and enemy
        /// objects are skipped in the prop passes.
        /// </summary>
        public static void ProcessSceneLightsAndEmissions()
        {
            // 1. Process LightManager registered PropLights
            if (LightManager.instance != null)
            {
                // Private list fields are read through Traverse; a null list skips that part.
                var propLights = Traverse.Create(LightManager.instance)
                    .Field<List<PropLight>>("propLights").Value;
                if (propLights != null)
                {
                    foreach (var propLight in propLights)
                    {
                        if (propLight == null || IsPlayerOrEnemy(propLight.gameObject)) continue;
                        // The Light is taken from the same object first, then from the private
                        // lightComponent field.
                        Light l = propLight.GetComponent<Light>() ?? Traverse.Create(propLight).Field<Light>("lightComponent").Value;
                        if (l != null) l.color = ColorPurpleLight;
                    }
                }

                var propEmissions = Traverse.Create(LightManager.instance)
                    .Field<List<PropLightEmission>>("propEmissions").Value;
                if (propEmissions != null)
                {
                    foreach (var em in propEmissions)
                    {
                        if (em == null || IsPlayerOrEnemy(em.gameObject)) continue;
                        Material mat = Traverse.Create(em).Field<Material>("material").Value;
                        if (mat != null) ApplyLampEmissionMaterial(mat);
                    }
                }
            }

            // 2. Scan all PropLights in scene
            PropLight[] propLightsScene = UnityEngine.Object.FindObjectsByType<PropLight>(FindObjectsSortMode.None);
            // FindObjectsByType returns only active objects by default, so this pass also reaches
            // PropLights that the manager's list does not hold, as long as they are active.
            foreach (var pl in propLightsScene)
            {
                if (pl == null || IsPlayerOrEnemy(pl.gameObject)) continue;
                Light l = pl.GetComponent<Light>() ?? Traverse.Create(pl).Field<Light>("lightComponent").Value;
                if (l != null) l.color = ColorPurpleLight;
            }

            // 3. Scan all PropLightEmissions in scene
            PropLightEmission[] emissions = UnityEngine.Object.FindObjectsByType<PropLightEmission>(FindObjectsSortMode.None);
            foreach (var em in emissions)
            {
                if (em == null || IsPlayerOrEnemy(em.gameObject)) continue;
                Material mat = Traverse.Create(em).Field<Material>("material").Value;
                if (mat != null) ApplyLampEmissionMaterial(mat);
            }

            // 4. Scan all Semi Lasers in scene
            SemiLaser[] lasers = UnityEngine.Object.FindObjectsByType<SemiLaser>(FindObjectsSortMode.None);
            foreach (var laser in lasers)
            {
                if (laser != null) ProcessSemiLaser(laser);
            }

            // 5. Scan all Unity Lights in scene
            Light[] allLights = UnityEngine.Object.FindObjectsByType<Light>(FindObjectsSortMode.None);
            // Every active Light is tested, but only those IsKeyLightFixture accepts are
            // recolored.
            foreach (var l in allLights)
            {
                if (l == null) continue;
                // Once a light is recolored its ID is recorded, and this pass skips it until a
                // scene event clears the set, so a color the game sets on it later is not undone
                // here. Lights that are not fixtures are never recorded and are tested again on
                // each pass.
                int id = l.GetInstanceID();
                if (ProcessedLights.Contains(id)) continue;

                if (IsKeyLightFixture(l.gameObject))
                {
                    ProcessedLights.Add(id);
                    l.color = ColorPurpleLight;
                }
            }
        }

        /// <summary>
        /// Recolors every light a laser owns with the light color and its line renderers with the
        /// glow color, with emission at 2.5 times the glow. Private fields are read through
        /// Traverse, and a null field skips its part.
        /// </summary>
        public static void ProcessSemiLaser(SemiLaser laser)
        {
            if (laser == null) return;

            if (laser.laserSpotLight != null)
            {
                laser.laserSpotLight.color = ColorPurpleLight;
            }

            // The hit light and the point lights are private, so they are read by field name
            // instead of through public members.
            Light hitLight = Traverse.Create(laser).Field<Light>("hitLight").Value;
            if (hitLight != null)
            {
                hitLight.color = ColorPurpleLight;
            }

            List<Light> pointLights = Traverse.Create(laser).Field<List<Light>>("pointLights").Value;
            if (pointLights != null)
            {
                foreach (var p in pointLights)
                {
                    if (p != null) p.color = ColorPurpleLight;
                }
            }

            List<LineRenderer> rends = Traverse.Create(laser).Field<List<LineRenderer>>("lineRenderers").Value;
            if (rends != null)
            {
                foreach (var r in rends)
                {
                    if (r == null) continue;
                    r.startColor = ColorPurpleGlow;
                    r.endColor = ColorPurpleGlow;

                    // Reading Renderer.material gives this renderer its own material copy, so
                    // these color changes do not reach other users of the shared material.
                    if (r.material != null)
                    {
                        if (r.material.HasProperty("_Color"))
                            r.material.SetColor("_Color", ColorPurpleGlow);
                        if (r.material.HasProperty("_TintColor"))
                            r.material.SetColor("_TintColor", ColorPurpleGlow);
                        // Only properties the shader actually has are written; HasProperty keeps
                        // SetColor from targeting names the shader lacks.
                        if (r.material.HasProperty("_EmissionColor"))
                            r.material.SetColor("_EmissionColor", ColorPurpleGlow * 2.5f);
                    }
                }
            }
        }

        /// <summary>
        /// Enables the emission keyword and sets a violet emission. A material that also has an
        /// emission texture ends at 3.0 times the glow, because the second block runs after the 2.5
        /// times one and overwrites it.
        /// </summary>
        public static void ApplyLampEmissionMaterial(Material mat)
        {
            if (mat == null) return;

            if (mat.HasProperty("_EmissionColor"))
            {
                mat.EnableKeyword("_EMISSION");
                mat.SetColor("_EmissionColor", ColorPurpleGlow * 2.5f);
            }

            // The emission color multiplies the emission texture in shaders that use one, so the
            // higher factor lifts textured emission.
            if (mat.HasProperty("_EmissionMap") && mat.GetTexture("_EmissionMap") != null)
            {
                mat.EnableKeyword("_EMISSION");
                mat.SetColor("_EmissionColor", ColorPurpleGlow * 3.0f);
            }
        }

        /// <summary>
        /// Only in the main or lobby menu: sets global ambient light and fog, retints the truck
        /// lighting component and every light under the menu truck, and blends the road or ground
        /// renderers toward purple. RenderSettings is global, so these values stay until something
        /// else changes them.
        /// </summary>
        public static void ConfigureMenuAtmosphere()
        {
            bool isMainOrLobbyMenu = SemiFunc.IsMainMenu() || SemiFunc.RunIsLobbyMenu();
            if (!isMainOrLobbyMenu) return;

            // Override RenderSettings ambient & fog
            RenderSettings.ambientLight = ColorAmbientNight;
            // Exponential fog at density 0.025 leaves exp(-0.025 × 40), about 37 percent, of an
            // object's own color visible at 40 units.
            RenderSettings.fog = true;
            RenderSettings.fogColor = ColorFogNight;
            RenderSettings.fogMode = FogMode.Exponential;
            RenderSettings.fogDensity = 0.025f;

            // Locate Truck Halloween Lighting
            TruckHalloweenLighting truckHalloween = UnityEngine.Object.FindAnyObjectByType<TruckHalloweenLighting>();
            if (truckHalloween != null)
            {
                truckHalloween.emissionColor = ColorPurpleGlow;
                // The wet color is set directly rather than taken from the palette fields.
                truckHalloween.wetColor = new Color(0.35f, 0.05f, 0.65f, 1.0f);
                truckHalloween.fogColor = ColorFogNight;
                truckHalloween.ambientColor = ColorAmbientNight;

                if (truckHalloween.lightColors != null)
                {
                    foreach (var lc in truckHalloween.lightColors)
                    {
                        if (lc != null)
                        {
                            lc.color = ColorPurpleLight;
                            if (lc.light != null) lc.light.color = ColorPurpleLight;
                        }
                    }
                }
            }

            // Apply color to dynamic TruckMenuAnimated lighting
            TruckMenuAnimated truckMenu = UnityEngine.Object.FindAnyObjectByType<TruckMenuAnimated>();
            if (truckMenu != null)
            {
                // Passing true includes inactive children, so lights switched on later already
                // carry the violet color.
                var lights = truckMenu.GetComponentsInChildren<Light>(true);
                foreach (var l in lights)
                {
                    l.color = ColorPurpleLight;
                }
            }

            // Enforce custom violet coloring onto menu road/ground mesh materials
            GameObject roadObj = GameObject.Find("Road") ?? GameObject.Find("Ground") ?? GameObject.Find("Landscape");
            // Only the first of Road, Ground or Landscape that is found active is used, and every
            // renderer under it, inactive ones included, is blended.
            if (roadObj != null)
            {
                var rs = roadObj.GetComponentsInChildren<Renderer>(true);
                foreach (var r in rs)
                {
                    if (r != null && r.material != null && r.material.HasProperty("_Color"))
                    {
                        Color curr = r.material.GetColor("_Color");
                        // The blend compounds because each pass starts from the already blended
                        // color: 75 percent of the remaining difference stays each time, so after
                        // 10 passes, about 6 s at the 0.6 s cadence, only 0.75^10, roughly 5.6
                        // percent, is left.
                        r.material.SetColor("_Color", Color.Lerp(curr, ColorPurpleLight, 0.25f));
                    }
                }
            }
        }

        // --- UI Colors & Texts Processing ---
        public static void ApplySelectionBoxStyle(MenuSelectionBox box)
        {
            // Writes the idle and moving default colors into static fields of MenuSelectionBox,
            // which affects every box, and the flash color onto this box. It then gives the box's
            // RawImage one shared material copy, built once from the first box's material and
            // tinted with the hover color.
            if (box == null) return;

            // Traverse over the type writes static fields, so these two writes change defaults for
            // every selection box, not only this one.
            Traverse.Create(typeof(MenuSelectionBox)).Field("colorIdleDefault").SetValue(ColorButtonIdle);
            Traverse.Create(typeof(MenuSelectionBox)).Field("colorMovingDefault").SetValue(ColorButtonHover);

            // Flash color is an instance field, so each box needs this call.
            Traverse.Create(box).Field<Color>("flashColor").Value = ColorButtonFlash;

            // The child RawImage is tried first; the private rawImage field is the fallback.
            RawImage rawImg = box.GetComponentInChildren<RawImage>() ??
                              Traverse.Create(box).Field<RawImage>("rawImage").Value;

            if (rawImg != null)
            {
                // The copy is created only once per session and reused for every box. If it has
                // been destroyed, Unity's null check treats it as null and a fresh copy is made
                // from the current box.
                if (_selectionBoxMaterialInstance == null && rawImg.material != null)
                {
                    _selectionBoxMaterialInstance = new Material(rawImg.material);
                    _selectionBoxMaterialInstance.name = "VioletSpace_SelectionBox_Isolated";
                    if (_selectionBoxMaterialInstance.HasProperty("_Color"))
                        _selectionBoxMaterialInstance.SetColor("_Color", ColorButtonHover);
                    if (_selectionBoxMaterialInstance.HasProperty("_TintColor"))
                        _selectionBoxMaterialInstance.SetColor("_TintColor", ColorButtonHover);
                }

                // Assigning only when different avoids resetting the material on repeated calls.
                if (_selectionBoxMaterialInstance != null && rawImg.material != _selectionBoxMaterialInstance)
                {
                    rawImg.material = _selectionBoxMaterialInstance;
                }
            }
        }

        /// <summary>
        /// Marks color-picker and cosmetic elements so their text keeps its own colors. It matches
        /// by component types found up the parents or by name keywords on any ancestor, compared in
        /// lower case.
        /// </summary>
        public static bool IsCustomizationColorElement(Component comp)
        {
            if (comp == null) return false;

            // Component checks come before the name walk; either kind of match is enough.
            if (comp.GetComponentInParent<MenuButtonColor>() != null) return true;
            if (comp.GetComponentInParent<MenuPageColor>() != null) return true;
            if (comp.GetComponentInParent<MenuColorSelected>() != null) return true;
            if (comp.GetComponentInParent<MenuElementCosmeticButton>() != null) return true;

            // For example, a text under an object named "ColorSwatch 4" is matched by
            // "colorswatch".
            Transform t = comp.transform;
            while (t != null)
            {
                string n = t.name.ToLower();
                if (n.Contains("colorbutton") || n.Contains("menupagecolor") || n.Contains("colorholder") || n.Contains("colorswatch") || n.Contains("customizationcolor"))
                    return true;
                t = t.parent;
            }
            return false;
        }

        public static void ProcessAllUI()
        {
            // Finds all active TextMeshProUGUI objects, so inactive menus are recolored only once
            // they become active and the next 0.2 s pass runs.
            TextMeshProUGUI[] allTexts = UnityEngine.Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsSortMode.None);
            foreach (var tmp in allTexts)
            {
                // RecolorTMPText repeats this check itself, so calling it directly on its own is
                // also guarded.
                if (tmp != null && !IsCustomizationColorElement(tmp))
                {
                    RecolorTMPText(tmp);
                }
            }
        }

        /// <summary>
        /// Rewrites color tags inside rich text. The named tags orange, red and green map to fixed
        /// violet hex values, and 6- or 8-digit hex tags are passed through TryTransformColor. For
        /// example &lt;color="orange"&gt; becomes &lt;color=#4a03a6&gt;. A hex tag is left as it
        /// was when parsing or transforming fails.
        /// </summary>
        public static string TransformRichTextTags(string text)
        {
            // This early exit is case-sensitive, so text holding only an upper-case "<COLOR" tag
            // is returned as it is.
            if (string.IsNullOrEmpty(text) || !text.Contains("<color"))
                return text;

            // The name has to be followed directly by the optional quote and ">", so "orangered"
            // is not touched here.
            text = Regex.Replace(text, @"<color\s*=\s*[""']?orange[""']?>", "<color=#4a03a6>", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<color\s*=\s*[""']?red[""']?>", "<color=#430e8a>", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<color\s*=\s*[""']?green[""']?>", "<color=#5f15bf>", RegexOptions.IgnoreCase);

            // The hex pattern has no IgnoreCase, so only lower-case "<color" tags are matched, and
            // three-digit short forms are left alone.
            text = Regex.Replace(text, @"<color\s*=\s*[""']?#([0-9a-fA-F]{6}|[0-9a-fA-F]{8})[""']?>", (match) =>
            {
                string hex = match.Groups[1].Value;
                if (ColorUtility.TryParseHtmlString("#" + hex, out Color origCol))
                {
                    if (TryTransformColor(origCol, out Color newCol))
                    {
                        // ToHtmlStringRGBA always writes eight hex digits, so a six-digit tag
                        // comes back in eight-digit form with alpha included.
                        return $"<color=#{ColorUtility.ToHtmlStringRGBA(newCol)}>";
                    }
                }
                return match.Value;
            });

            return text;
        }

        /// <summary>
        /// Skips customization elements and any text whose object name contains Logo or REPO, or
        /// whose trimmed text equals the game's title string. Otherwise it transforms the vertex
        /// color through TryTransformColor and then the rich text color tags.
        /// </summary>
        public static void RecolorTMPText(TMP_Text tmp)
        {
            if (tmp == null) return;
            // Protect selection item menu color palette tints
            if (IsCustomizationColorElement(tmp)) return;

            // The name checks ignore case, so an object named "MenuLogoText" is skipped as well.
            string gameObjName = tmp.gameObject.name;
            string currentText = tmp.text;

            // Protect game logo text explicitly
            if (gameObjName.IndexOf("Logo", StringComparison.OrdinalIgnoreCase) >= 0 ||
                gameObjName.IndexOf("REPO", StringComparison.OrdinalIgnoreCase) >= 0 ||
                (currentText != null && currentText.Trim() == "R.E.P.O."))
            {
                return;
            }

            // The vertex color is changed only when TryTransformColor returns true, which leaves
            // colors it does not map untouched.
            if (TryTransformColor(tmp.color, out Color newColor))
            {
                tmp.color = newColor;
            }

            // The text is reassigned only when it holds a color tag; tags without one keep their
            // text exactly as it was.
            if (!string.IsNullOrEmpty(tmp.text) && tmp.text.Contains("<color"))
            {
                tmp.text = TransformRichTextTags(tmp.text);
            }
        }
    }
}
