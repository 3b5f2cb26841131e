// The start: does the host's part. It reads the world file into the game, loads the plugin from
// FullRecycle.dll as BepInEx does and calls its Awake as Unity does, then recycles each item id given
// and switches the language on --language CODE.
using System.Reflection;

using BepInEx;
using ModSettingsMenu.Api;
using Newtonsoft.Json;
using SunkenlandLocalizationAPI.Api;

RM.code = JsonConvert.DeserializeObject<RM>(File.ReadAllText(args[0]));

Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "FullRecycle.dll"));
Type pluginType = assembly.GetTypes().First(type => type.GetCustomAttribute<BepInPlugin>() != null);
object plugin = Activator.CreateInstance(pluginType);
pluginType.GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
ShowSettingsEntry();

for (int i = 1; i < args.Length; i++)
{
    if (args[i] == "--language")
    {
        LocalizationApi.SetLanguage(args[++i]);
        ShowSettingsEntry();
        continue;
    }

    var table = new DecomposeTable();
    table.RPC_OnConfirmTakeItem(default, true, int.Parse(args[i]), 0, Array.Empty<int>());
    IEnumerable<string> given = table.GivenMaterials.Select(material => $"{material.amount} x item {material.itemID}")
        .Concat(table.GivenDrops.Select(drop => $"drop {drop.amount} x item {drop.itemID}"));
    Console.WriteLine($"Recycled item {args[i]}: {(given.Any() ? string.Join(", ", given) : "nothing")}");
}

void ShowSettingsEntry()
{
    ModSettingsModOptions entry = ModSettingsRegistry.Get(pluginType.GetCustomAttribute<BepInPlugin>().GUID);
    Console.WriteLine($"Mod settings: {entry.LocalizedName()} ({entry.Name}) {entry.Version} by {entry.Author}: {entry.Description}");
    Console.WriteLine($"  Nexus Mods {entry.NexusModsId}, Thunderstore {entry.ThunderstoreTeam}/{entry.ThunderstoreModName}");
}
