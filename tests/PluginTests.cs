using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

using BepInEx.Configuration;
using HarmonyLib;
using ModSettingsMenu.Api;
using Newtonsoft.Json;
using SunkenlandLocalizationAPI.Api;
using Xunit;

using FullRecycle.Configuration;
using FullRecycle.Patches;
using FullRecycle.Runtime;

namespace FullRecycle.Tests
{
    /// <summary>
    /// Loads the example's world and the plugin once for the run, as the host does: Awake patches the
    /// whole process, so the tests share it in one class and don't run in parallel.
    /// </summary>
    public sealed class PluginFixture
    {
        public readonly global::FullRecycle.FullRecycle Plugin = new global::FullRecycle.FullRecycle();
        public readonly string Log;

        public PluginFixture()
        {
            // The stub DropManager and DecomposeTable read every item and table from this static.
            // Json.NET fills its public fields by name.
            RM.code = JsonConvert.DeserializeObject<RM>(File.ReadAllText("world.json"));
            // The stub logger writes straight to Console, so output is captured by swapping the
            // writer and then putting the original back.
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            // Awake is a non-public instance method, so it is reached by reflection, as the host
            // calls it.
            typeof(global::FullRecycle.FullRecycle).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Plugin, null);
            Console.SetOut(console);
            Log = log.ToString();
        }
    }

    public sealed class PluginTests : IClassFixture<PluginFixture>
    {
        private readonly PluginFixture _fixture;

        public PluginTests(PluginFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// A fresh table each time keeps both lists empty before the call. pass must be true, or
        /// the stub returns at once. The stub never reads the player, slot or itemIDs arguments.
        /// </summary>
        private static DecomposeTable Recycle(int itemID)
        {
            var table = new DecomposeTable();
            table.RPC_OnConfirmTakeItem(default, true, itemID, 0, Array.Empty<int>());
            return table;
        }

        // EnableFullRecycle = false, read from a config file as a user sets it.
        private void WithSettingOff(Action test)
        {
            // A unique temporary file keeps the plugin's own config under BepInEx/config
            // untouched.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cfg");
            File.WriteAllText(path, "[Full Recycle]\nEnableFullRecycle = false\n");
            // Binding reads EnableFullRecycle = false from the parsed file. The stub's Bind then
            // saves, rewriting this file.
            ConfigManager.Bind(new ConfigFile(path));
            try
            {
                test();
            }
            finally
            {
                // This runs even when an assertion fails, so later tests see the plugin's enabled
                // setting again.
                ConfigManager.Bind(_fixture.Plugin.Config);
                File.Delete(path);
            }
        }

        [Fact]
        public void Awake_LogsEnglishBannerAndWritesTheSetting()
        {
            Assert.Contains("FullRecycle is initializing...", _fixture.Log);
            Assert.Contains("Author: IxtaVex(", _fixture.Log);
            Assert.Contains("FullRecycle is initialized.", _fixture.Log);
            Assert.DoesNotContain("Failed to initialize", _fixture.Log);
            // The stub writes lines with AppendLine, which uses Environment.NewLine, so carriage
            // returns are stripped first. That lets the test pass on Windows too.
            Assert.Contains(
                "[Full Recycle]\n\n## Return all crafting materials on recycling and always give the item's recycling drops.\nEnableFullRecycle = true",
                File.ReadAllText($"BepInEx/config/{PluginInfo.PLUGIN_GUID}.cfg").Replace("\r", ""));
        }

        [Fact]
        public void Recycling_ReturnsAllMaterialsAndAlwaysDrops_DropRollsOutsideKeepTheirChance()
        {
            // Drops are rolled at random, so the checks repeat. A chance that was merely high
            // would likely fail within 20 runs.
            for (int i = 0; i < 20; i++)
            {
                DecomposeTable table = Recycle(1);
                // Full amounts come back here. The same item gives 2 and 0 with the setting off,
                // because the stub halves with integer division: 5 / 2 = 2 and 1 / 2 = 0.
                Assert.Equal(new[] { 5, 1 }, table.GivenMaterials.Select(material => material.amount));
                Assert.Equal(20, Assert.Single(table.GivenDrops).itemID);
                // Outside a recycle, drop 100 must still give nothing every time, which holds only
                // while its chances stay unchanged there.
                Assert.Empty(DropManager.GetDroppedItems(100));
            }
        }

        [Fact]
        public void Recycling_WithSettingOff_ReturnsHalfAndKeepsDropChances()
        {
            WithSettingOff(() =>
            {
                for (int i = 0; i < 20; i++)
                {
                    DecomposeTable table = Recycle(1);
                    Assert.Equal(new[] { 2, 0 }, table.GivenMaterials.Select(material => material.amount));
                    Assert.Empty(table.GivenDrops);
                }
            });
        }

        [Fact]
        public void Recycling_UnknownItemGivesNothing_ItemWithoutDropGivesOnlyMaterials()
        {
            // Item 99 is not in the world, so TryGetItem fails and the stub adds nothing at all.
            DecomposeTable unknown = Recycle(99);
            Assert.Empty(unknown.GivenMaterials);
            Assert.Empty(unknown.GivenDrops);

            // For item 2 the test expects a single full material and no drops, which follows from
            // a RecyclingDropID of 0 in the stub.
            DecomposeTable withoutDrop = Recycle(2);
            Assert.Equal(3, Assert.Single(withoutDrop.GivenMaterials).amount);
            Assert.Empty(withoutDrop.GivenDrops);
        }

        [Fact]
        public void SettingsEntry_IsRegisteredAndFollowsTheLanguage()
        {
            ModSettingsModOptions entry = ModSettingsRegistry.Get(PluginInfo.PLUGIN_GUID);
            // Comparing one tuple reports every mismatched field in a single failure.
            Assert.Equal(("Full Recycle", "Full Recycle", "IxtaVex", "1.0.1", 83, "IxtaVex_Sunkenland", "FullRecycle"),
                (entry.Name, entry.LocalizedName(), entry.Author, entry.Version, entry.NexusModsId, entry.ThunderstoreTeam, entry.ThunderstoreModName));
            Assert.StartsWith("Recycling at the decompose table", entry.Description);

            // The entry is fetched again after the switch, and English is restored in finally so
            // other tests keep English text.
            LocalizationApi.SetLanguage("de");
            try
            {
                entry = ModSettingsRegistry.Get(PluginInfo.PLUGIN_GUID);
                Assert.Equal("Volles Recycling", entry.LocalizedName());
                Assert.StartsWith("Das Recyceln am Zerlegetisch", entry.Description);
            }
            finally
            {
                LocalizationApi.SetLanguage("en");
            }
        }

        [Fact]
        public void Transpilers_ThrowUnlessTheyFindExactlyOneMatch()
        {
            // Two equal 10000f constants make the match ambiguous, so ReplaceDenominator must
            // throw rather than pick one.
            var denominators = new List<CodeInstruction> { new CodeInstruction(OpCodes.Ldc_R4, 10000f), new CodeInstruction(OpCodes.Ldc_R4, 10000f) };
            Assert.Throws<InvalidOperationException>(() => DropChancePatchHelper.ReplaceDenominator(denominators, "Target"));

            FieldInfo amount = AccessTools.Field(typeof(CraftingItemRequirement), nameof(CraftingItemRequirement.amount));
            // The ldfld amount, ldc.i4.2, div pattern mirrors the stub's requirement.amount / 2,
            // repeated twice. Because Transpiler is invoked through reflection, its exception
            // arrives wrapped and the inner one is checked.
            var halvings = Enumerable.Range(0, 2).SelectMany(_ => new[]
            {
                new CodeInstruction(OpCodes.Ldfld, amount), new CodeInstruction(OpCodes.Ldc_I4_2), new CodeInstruction(OpCodes.Div),
            }).ToList();
            var exception = Assert.Throws<TargetInvocationException>(
                () => AccessTools.Method(typeof(DecomposeTableFullRecoveryPatch), "Transpiler").Invoke(null, new object[] { halvings }));
            Assert.IsType<InvalidOperationException>(exception.InnerException);
        }

        [Fact]
        public void RecycleContext_OpensOnlyForEnabledPassingRecyclesOfItemsWithADrop()
        {
            // Enter returns false in each case: pass false, unknown item 99, item 2 without a
            // drop, setting off, and no world.
            Assert.False(RecycleContext.Enter(false, 1));
            Assert.False(RecycleContext.Enter(true, 99));
            Assert.False(RecycleContext.Enter(true, 2));
            WithSettingOff(() => Assert.False(RecycleContext.Enter(true, 1)));

            RM world = RM.code;
            RM.code = null;
            try
            {
                Assert.False(RecycleContext.Enter(true, 1));
            }
            finally
            {
                RM.code = world;
            }

            // None of the refused Enter calls may leave the context open.
            Assert.False(RecycleContext.IsActive);
        }

        [Fact]
        public void RecycleContext_UnmatchedExitDoesNotOutlastTheNextScope()
        {
            // An Exit with nothing open comes first. The next Enter must still open the context
            // and one Exit must close it, so the stray Exit leaves no count either way.
            RecycleContext.Exit();
            Assert.True(RecycleContext.Enter(true, 1));
            Assert.True(RecycleContext.IsActive);
            RecycleContext.Exit();
            Assert.False(RecycleContext.IsActive);
        }
    }
}
