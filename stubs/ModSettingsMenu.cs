// Stand-in for the ModSettingsMenu mod's API (IxtaVex.Sunkenland.ModSettingsMenu): it keeps each mod's
// menu entry by GUID, a later Register replacing the earlier, and the host reads it back to show it.
using System;
using System.Collections.Generic;

namespace ModSettingsMenu.Api
{
    public sealed class ModSettingsModOptions
    {
        public string Name { get; set; }
        public Func<string> LocalizedName { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public string Version { get; set; }
        public int NexusModsId { get; set; }
        public string ThunderstoreTeam { get; set; }
        public string ThunderstoreModName { get; set; }
    }

    public static class ModSettingsRegistry
    {
        private static readonly Dictionary<string, ModSettingsModOptions> _mods = new Dictionary<string, ModSettingsModOptions>();

        public static void Register(string guid, ModSettingsModOptions options) => _mods[guid] = options;

        public static ModSettingsModOptions Get(string guid) => _mods.TryGetValue(guid, out ModSettingsModOptions options) ? options : null;
    }
}
