/*
 * Loads the plugin's translation file once, from the folder holding the plugin assembly, on first
 * use of the class, and returns translated strings by key.
 */
using System.IO;
using System.Reflection;

using SunkenlandLocalizationAPI.Api;

namespace FullRecycle.Localization
{
    internal static class I18n
    {
        /// <summary>
        /// FileName is a constant, so Load can use it even though it is declared after this
        /// initializer.
        /// </summary>
        private static readonly ModLocalizer _localizer = Load();
        private const string FileName = "FullRecycle.Localization.json";

        internal static ModLocalizer Localizer => _localizer;

        internal static string Text(string key, params object[] args)
        {
            return _localizer.GetLocalizedText(key, args);
        }

        private static ModLocalizer Load()
        {
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            ModLocalizer localizer = LocalizationApi.For(PluginInfo.PLUGIN_GUID);
            localizer.RegisterJson(Path.Combine(directory, FileName));
            return localizer;
        }
    }
}
