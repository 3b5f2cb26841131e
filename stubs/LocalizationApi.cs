// Stand-in for the Sunkenland Localization API mod (IxtaVex.Sunkenland.LocalizationAPI): one localizer
// per mod GUID with its texts read from a JSON file of language code -> key -> text, and the current
// language, which the host sets.
using System;
using System.Collections.Generic;
using System.IO;

using BepInEx.Configuration;
using Newtonsoft.Json;

namespace SunkenlandLocalizationAPI.Api
{
    public static class LocalizationApi
    {
        private static readonly Dictionary<string, ModLocalizer> _localizers = new Dictionary<string, ModLocalizer>();

        public static event Action<string> LanguageChanged;

        public static string CurrentLanguage { get; private set; } = "en";

        public static ModLocalizer For(string guid)
        {
            if (!_localizers.TryGetValue(guid, out ModLocalizer localizer))
                _localizers[guid] = localizer = new ModLocalizer();

            return localizer;
        }

        public static void SetLanguage(string language)
        {
            CurrentLanguage = language;
            LanguageChanged?.Invoke(language);
        }
    }

    public sealed class ModLocalizer
    {
        private Dictionary<string, Dictionary<string, string>> _texts = new Dictionary<string, Dictionary<string, string>>();

        public void RegisterJson(string path)
        {
            _texts = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path));
        }

        /// <summary>
        /// The key's text in the current language, else in English, else the key itself.
        /// </summary>
        public string GetLocalizedText(string key, params object[] args)
        {
            string text = Find(LocalizationApi.CurrentLanguage, key) ?? Find("en", key) ?? key;
            return args.Length > 0 ? string.Format(text, args) : text;
        }

        /// <summary>
        /// The orders and the section's names lay out the mod loader's config menu, which isn't here.
        /// </summary>
        public ConfigDescription Config(string key, int order, string section, string sectionKey, int sectionOrder, object tags)
        {
            return new ConfigDescription(GetLocalizedText(key));
        }

        private string Find(string language, string key)
        {
            return _texts.TryGetValue(language, out Dictionary<string, string> texts) && texts.TryGetValue(key, out string text) ? text : null;
        }
    }
}
