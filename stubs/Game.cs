// Stand-in for Sunkenland's own classes and Photon Fusion's PlayerRef: only what FullRecycle names,
// in the code shape that its transpilers look for. The host fills RM.code from a world file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Fusion;

namespace Fusion
{
    /// <summary>
    /// This struct holds no fields here, while Fusion's PlayerRef carries a player's index.
    /// </summary>
    public struct PlayerRef
    {
    }
}

namespace cfg
{
    public sealed class DropGroup
    {
        public int dropID, chance, poolID;
    }

    public sealed class DropPool
    {
        public int id, itemID, amount, chance;
    }

    public sealed class Tables
    {
        public List<DropGroup> dropGroups = new List<DropGroup>();
        public List<DropPool> dropPools = new List<DropPool>();
    }
}

public sealed class CraftingItemRequirement
{
    public int itemID, amount;
}

public sealed class Item
{
    public int id, RecyclingDropID;
    public List<CraftingItemRequirement> craftingRequirements = new List<CraftingItemRequirement>();
}

public sealed class RM
{
    public static RM code;
    public List<Item> items = new List<Item>();
    public cfg.Tables tables = new cfg.Tables();

    public bool TryGetItem(int id, out Item item)
    {
        item = items.FirstOrDefault(candidate => candidate.id == id);
        return item != null;
    }
}

// The patched methods are kept from inlining, so that their callers reach the patches.
public static class DropManager
{
    private static readonly Random _random = new Random();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static List<cfg.DropPool> GetDroppedItems(int dropID)
    {
        var dropped = new List<cfg.DropPool>();
        foreach (cfg.DropGroup group in RM.code.tables.dropGroups.Where(group => group.dropID == dropID))
        {
            cfg.DropPool pool = _random.NextDouble() < group.chance / 10000f ? GetDropPoolDataByID(RM.code.tables, group.poolID) : null;
            if (pool != null)
                dropped.Add(pool);
        }

        return dropped;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static cfg.DropPool GetDropPoolDataByID(cfg.Tables tables, int poolID)
    {
        cfg.DropPool pool = tables.dropPools.FirstOrDefault(candidate => candidate.id == poolID);
        return pool != null && _random.NextDouble() < pool.chance / 10000f ? pool : null;
    }
}

public sealed class DecomposeTable
{
    public readonly List<CraftingItemRequirement> GivenMaterials = new List<CraftingItemRequirement>();
    public readonly List<cfg.DropPool> GivenDrops = new List<cfg.DropPool>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_OnConfirmTakeItem(PlayerRef player, bool pass, int itemID, int slot, int[] itemIDs)
    {
        if (!pass || !RM.code.TryGetItem(itemID, out Item item))
            return;

        foreach (CraftingItemRequirement requirement in item.craftingRequirements)
            GivenMaterials.Add(new CraftingItemRequirement { itemID = requirement.itemID, amount = requirement.amount / 2 });

        if (item.RecyclingDropID != 0)
            GivenDrops.AddRange(DropManager.GetDroppedItems(item.RecyclingDropID));
    }
}
