/*
 * Holds the one on/off switch for full recycling, bound into the plugin's config file; Enabled
 * reads as true until Bind has run.
 */
using BepInEx.Configuration;

using FullRecycle.Localization;

namespace FullRecycle.Configuration
{
    internal static class ConfigManager
    {
        private const string Section = "Full Recycle";
        private static ConfigEntry<bool> _enabled;

        internal static bool Enabled => _enabled == null || _enabled.Value;

        internal static void Bind(ConfigFile config)
        {
            _enabled = config.Bind(
                Section,
                "EnableFullRecycle",
                true,
                I18n.Localizer.Config("config.enabled", 10, Section, "config.section", 10, null));
        }
    }
}
