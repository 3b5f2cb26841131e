/*
 * Identifier, name and version constants used by the plugin attribute, Harmony and settings
 * registration.
 */
namespace FullRecycle
{
    public static class PluginInfo
    {
        public const string PLUGIN_GUID = "IxtaVex.Sunkenland.FullRecycle";
        public const string PLUGIN_NAME = "FullRecycle";
        public const string PLUGIN_VERSION = "1.0.1";
    }
}
