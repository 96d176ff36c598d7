/*
 * Keeps a player's tracked shard entries in step with the inventory. Each of the five soul shard
 * item types is tested with HasItemInInventory, and that player's Plugin.DB.Footballs entries
 * whose RelicType is not carried are removed, with a save only when at least one was removed.
 */
using System.Collections.Generic;
using System.Linq;
using ProjectM.Scripting;
using Stunlock.Core;
using Unity.Entities;
using VAMP.Data;

namespace CrimsonShards.Services;

public static class FootballService
{
    public static readonly List<PrefabGUID> ShardTypes =
    [
        Prefabs.Item_MagicSource_SoulShard_Dracula,
        Prefabs.Item_MagicSource_SoulShard_Manticore,
        Prefabs.Item_MagicSource_SoulShard_Monster,
        Prefabs.Item_MagicSource_SoulShard_Solarus,
        Prefabs.Item_MagicSource_SoulShard_Morgana
    ];

    /// <summary>
    /// Drops the player's tracked entries for shard types that are no longer in the inventory, and saves when
    /// any was dropped.
    /// </summary>
    public static void RevalidatePlayerShards(string playerName, Entity playerEntity)
    {
        var carried = ShardTypes
            .Where(guid => InventoryUtilities.HasItemInInventory(VAMP.Core.EntityManager, playerEntity, guid))
            .Select(guid => guid.GuidHash).ToHashSet();
        // Example: a player who carries only Morgana and has entries for Dracula and Morgana gets
        // a carried set holding only Morgana's hash, so only the Dracula key is stale.
        var stale = Plugin.DB.Footballs
            .Where(x => x.Value.PlayerName == playerName && !carried.Contains(x.Value.RelicType))
            .Select(x => x.Key).ToList();
        foreach (var key in stale) Plugin.DB.Footballs.Remove(key);
        if (stale.Count > 0) Plugin.DB.SaveFootballs();
    }
}
