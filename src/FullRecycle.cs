/*
 * Entry point of the plugin. On Awake it keeps the logger for other classes, binds the config
 * switch, registers the entry in the mod settings menu and applies every Harmony patch in this
 * assembly. Binding comes before patching so patched game code reads a bound value, though Enabled
 * also copes with an unbound one. Each language change registers the settings entry again so that
 * its translated text follows the new language.
 */
using System;
using System.Reflection;

using BepInEx;
using BepInEx.Logging;

using HarmonyLib;
using ModSettingsMenu.Api;
using SunkenlandLocalizationAPI.Api;

using FullRecycle.Configuration;
using FullRecycle.Localization;

namespace FullRecycle
{
    [BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
    [BepInDependency("IxtaVex.Sunkenland.ModSettingsMenu", "1.2.0")]
    [BepInDependency("IxtaVex.Sunkenland.LocalizationAPI", "1.1.0")]
    public sealed class FullRecycle : BaseUnityPlugin
    {
        private Harmony _harmony;
        internal static ManualLogSource Log { get; private set; }

        private void Awake()
        {
            Log = Logger;
            // Subscribed before the try block, so language changes still re-register the settings
            // even when the rest of initialization fails.
            LocalizationApi.LanguageChanged += OnLanguageChanged;

            try
            {
                Log.LogInfo("=============================================");
                Log.LogInfo($"FullRecycle {I18n.Text("plugin.initializing")}");
                Log.LogInfo($"{I18n.Text("plugin.author_prefix")}IxtaVex(https://steamcommunity.com/id/obsatec/)");

                ConfigManager.Bind(Config);
                RegisterSettings();

                _harmony = new Harmony(PluginInfo.PLUGIN_GUID);
                _harmony.PatchAll(Assembly.GetExecutingAssembly());
                Log.LogInfo($"FullRecycle {I18n.Text("plugin.initialized")}");
                Log.LogInfo("=============================================");
            }
            catch (Exception exception)
            {
                // A failure in binding, registration or patching is logged here, and Awake then
                // returns normally without finishing setup.
                Log.LogError($"Failed to initialize Full Recycle: {exception}");
            }
        }

        private static void RegisterSettings()
        {
            ModSettingsRegistry.Register(PluginInfo.PLUGIN_GUID, new ModSettingsModOptions
            {
                Name = "Full Recycle",
                LocalizedName = () => I18n.Text("mod.name"),

                Description = I18n.Text("mod.description"),

                Author = "IxtaVex",

                Version = PluginInfo.PLUGIN_VERSION,

                NexusModsId = 83,
                ThunderstoreTeam = "IxtaVex_Sunkenland",
                ThunderstoreModName = "FullRecycle",
            });
        }

        private static void OnLanguageChanged(string language)
        {
            RegisterSettings();
        }
    }
}
