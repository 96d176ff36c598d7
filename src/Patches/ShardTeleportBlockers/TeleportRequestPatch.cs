/*
 * Runs as a Harmony prefix on the teleportation request system. When football mode is on, it
 * checks every pending teleport request before the system handles it. Players in the shadow plane
 * region pass untouched; for everyone else, shard tracking is revalidated first. A request is then
 * blocked if the player carries a shard type not recorded for them in the database's football
 * entries, carries any shard at all, or is marked locked in the database. Blocking points the
 * request back at its source, writes it, and destroys the request entity. A request leaving
 * through the end-game portal instead moves the character to a fixed position; every other block
 * sends a chat warning, limited per platform id to one every 30 seconds through LastWarningTimes.
 */
using System;
using HarmonyLib;
using ProjectM;
using ProjectM.Network;
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;
using Stunlock.Core;
using ProjectM.Gameplay.Systems;
using CrimsonShards.Structs;
using VAMP;
using System.Collections.Generic;
using System.Linq;
using VAMP.Data;
using UnityEngine;
using System.Text.Json;
using ProjectM.Scripting;
using VAMP.Utilities;
using VAMP.Services;
using Unity.Transforms;
using ProjectM.Terrain;
using static CrimsonShards.Database;
using BepInEx.Logging;
using CrimsonShards.Services;

namespace CrimsonShards.Patches.ShardTeleportBlockers;

[HarmonyPatch(typeof(TeleportationRequestSystem), nameof(TeleportationRequestSystem.OnUpdate))]
class TeleportRequestPatch
{
    /// <summary>
    /// Gates all verbose logging and the chat dumps in DestroyRequest; nothing in this class sets
    /// it to true.
    /// </summary>
    private static bool debugMode = false;
    
    // Store last warning time per player (using PlatformId as key)
    public static readonly Dictionary<ulong, (DateTime lastMessageTime, bool hadSpaceTyped)> LastWarningTimes = new();
    
    static void Prefix(TeleportationRequestSystem __instance)
    {
        // When the setting is off, nothing is inspected and the system's own update runs on
        // unchanged requests.
        if (!Settings.FootballMode.Value)
            return;
            
        var entities = __instance._TeleportRequestQuery.ToEntityArray(Allocator.Temp);
        foreach (var entity in entities)
        {
            CheckTeleportRequest(entity);
        }
        entities.Dispose();
    }

    static void CheckTeleportRequest(Entity entity)
    {
        var teleportationRequest = entity.Read<TeleportationRequest>();
        
        // Get player name from PlayerEntity
        var playerCharacter = teleportationRequest.PlayerEntity.Read<PlayerCharacter>();
        var playerName = playerCharacter.Name.ToString();

        // Looks up the requesting player's current world zone; requests made from the shadow plane
        // skip every shard check below.
        var worldRegion = PlayerService.PlayerFromUser(playerCharacter.UserEntity.Read<User>()).GetWorldZone();
        if (worldRegion == WorldRegionType.ShadowPlane)
        {
            return;
        }

        // Log the teleportation attempt
        if (debugMode) Plugin.LogInstance.LogInfo($"Checking teleport for player: {playerName}");
 
        // Called before both inventory checks so that they run after this revalidation for the
        // same player name and entity.
        FootballService.RevalidatePlayerShards(playerName, teleportationRequest.PlayerEntity);
        
        // Check if player has untracked football relics
        bool hasUntrackedShard = HasUntrackedShard(teleportationRequest.PlayerEntity, playerName);
        if (debugMode) Plugin.LogInstance.LogInfo($"Player {playerName} has untracked shard: {hasUntrackedShard}");
        
        // If player has untracked relic, block regardless of lock status
        if (hasUntrackedShard)
        {
            if (debugMode) Plugin.LogInstance.LogInfo($"Blocking teleport for {playerName} due to untracked shard");
            DestroyRequest(entity, teleportationRequest);
            return;
        }
        
        // Check enforcement based on mode
        bool hasShard = HasShardInInventory(teleportationRequest.PlayerEntity);
        // Carrying any shard type is enough to lock the player; the database lock is consulted
        // only when Plugin.DB is not null, through short-circuit evaluation.
        var playerIsLocked = hasShard || (Plugin.DB != null && Plugin.DB.IsLocked(playerName));
        if (debugMode) Plugin.LogInstance.LogInfo($"Player {playerName} is locked: {playerIsLocked}");
        
        if (playerIsLocked)
        {
            if (debugMode) Plugin.LogInstance.LogInfo($"Blocking teleport for {playerName} due to being locked");
            DestroyRequest(entity, teleportationRequest);
        }
    }
    
    // Destroys the travel request when the shard checks fail
    static void DestroyRequest(Entity entity, TeleportationRequest teleportationRequest)
    {   
        // debug mode, output properties to chat
        if (debugMode)
        {
            // Five random capital letters tag the broadcast and both dumps, so the "to" and "from"
            // dumps of one request can be matched up.
            string randomCode = new string(Enumerable.Range(0, 5).Select(_ => (char)('A' + UnityEngine.Random.Range(0, 26))).ToArray());
            ChatUtil.SystemSendAll($"TeleportRequest[To/From]_{randomCode}");
            DevUtil.Dump(teleportationRequest.ToTarget, $"TeleportRequestTo_{randomCode}");
            DevUtil.Dump(teleportationRequest.FromTarget, $"TeleportRequestFrom_{randomCode}");
        }

        // leaving through the end-game portal relocates the player, anything else gets a warning
        if (teleportationRequest.FromTarget.Has<ProjectM.Gameplay.Scripting.Script_Dracula_EndGamePortal_Tag>())
        {
            // Relocation replaces the throttled warning, so each blocked portal exit moves the
            // character and sends a message.
            Relocate(teleportationRequest.PlayerEntity);
        }
        else
        {
            var user = teleportationRequest.PlayerEntity.Read<PlayerCharacter>().UserEntity.Read<User>();
            var platformId = user.PlatformId;
            var now = DateTime.Now;

            // Check if we have a previous message for this player
            if (LastWarningTimes.TryGetValue(platformId, out var lastWarning))
            {
                // Measured from the last warning sent, not from the last attempt, because
                // suppressed attempts keep the old timestamp.
                var timeSinceLastMessage = (now - lastWarning.lastMessageTime).TotalSeconds;
                
                // An attempt within 30 seconds of the last message sends nothing and keeps that
                // message's time. Attempts at 0s, 20s and 40s give warnings at 0s and 40s.
                if (timeSinceLastMessage < 30)
                {
                    // Less than 30 seconds - mark that they typed more and keep counting
                    LastWarningTimes[platformId] = (lastWarning.lastMessageTime, true);
                }
                else
                {
                    // 30+ seconds since last message - send new warning and reset
                    ChatUtil.SystemSendUser(user, Plugin.DB.Messages[0].Value);
                    LastWarningTimes[platformId] = (now, false);
                }
            }
            else
            {
                // First message for this player
                ChatUtil.SystemSendUser(user, Plugin.DB.Messages[0].Value);
                LastWarningTimes[platformId] = (now, false);
            }
        }
        // The destination is overwritten with the origin and written back to the entity before it
        // is destroyed.
        teleportationRequest.ToTarget = teleportationRequest.FromTarget;
        entity.Write(teleportationRequest);

        // A destroy event is created first, and then the entity is destroyed through the same
        // EntityManager.
        ProjectM.Shared.DestroyUtility.CreateDestroyEvent(VAMP.Core.EntityManager, entity, DestroyReason.Default, DestroyDebugReason.TryRemoveEntity);
        ProjectM.Shared.DestroyUtility.Destroy(VAMP.Core.EntityManager, entity);
    }

    /// <summary>
    /// Looks up the user from the given entity's PlayerCharacter and moves that user's
    /// LocalCharacter. Translation and LastTranslation are both written with the same point.
    /// </summary>
    static void Relocate(Entity entity)
    {
        var user = entity.Read<PlayerCharacter>().UserEntity.Read<User>();
        var location = new float3(-431.98706f, 15.312004f, -504.41953f); // noble's hall

        Entity character = user.LocalCharacter.GetEntityOnServer();
        EntityUtil.Write(character, new Translation()
        {
            Value = location
        });
        EntityUtil.Write(character, new LastTranslation()
        {
            Value = location
        });

        // Sent on every relocation, with no check against LastWarningTimes.
        ChatUtil.SystemSendUser(user, Plugin.DB.Messages[0].Value);
    }

    /// <summary>
    /// Returns false when the database or its football collection is null, so with no tracking data
    /// nothing counts as untracked. Otherwise it returns true at the first shard type found in the
    /// inventory that is missing from this player's tracked set.
    /// </summary>
    public static bool HasUntrackedShard(Entity playerEntity, string playerName)
    {
        if (debugMode) Plugin.LogInstance.LogInfo($"Checking untracked shards for player: {playerName}");
        
        if (Plugin.DB == null)
        {
            if (debugMode) Plugin.LogInstance.LogInfo("Plugin.DB is null");
            return false;
        }
        if (Plugin.DB.Footballs == null)
        {
            if (debugMode) Plugin.LogInstance.LogInfo("Plugin.DB.Footballs is null");
            return false;
        }

        // Get tracked relic guids from playerName's Football entries, hashset for quick lookup
        var trackedShardTypes = Plugin.DB.Footballs.Values.Where(x => x.PlayerName == playerName).Select(x => x.RelicType).ToHashSet();
        
        if (debugMode) Plugin.LogInstance.LogInfo($"Player {playerName} has {trackedShardTypes.Count} tracked relic types");
        foreach (var trackedType in trackedShardTypes)
        {
            if (debugMode) Plugin.LogInstance.LogInfo($"  - Tracked relic: {trackedType}");
        }
        
        // Check player's inventory for shard types
        foreach (var guid in FootballService.ShardTypes)
        {
            bool hasItem = InventoryUtilities.HasItemInInventory(VAMP.Core.EntityManager, playerEntity, guid);
            if (debugMode) Plugin.LogInstance.LogInfo($"Checking shard {guid.LookupName()} (GuidHash: {guid.GuidHash}): in inventory = {hasItem}");
            
            if (hasItem)
            {
                // Check if this shard is tracked for this player
                bool isTracked = trackedShardTypes.Contains(guid.GuidHash);
                if (debugMode) Plugin.LogInstance.LogInfo($"  - Shard {guid.LookupName()} found in inventory, tracked = {isTracked}");
                
                if (!isTracked)
                {
                    if (debugMode) Plugin.LogInstance.LogInfo($"UNTRACKED SHARD FOUND: {guid.LookupName()} for player {playerName}");
                    return true;
                }
            }
        }
        
        if (debugMode) Plugin.LogInstance.LogInfo($"No untracked shards found for player {playerName}");
        return false;
    }

    /// <summary>
    /// Uses |= over every shard type without stopping early, and returns true if any one of them is
    /// in the inventory.
    /// </summary>
    public static bool HasShardInInventory(Entity playerEntity)
    {
        bool hasItem = false;
        foreach (var guid in FootballService.ShardTypes)
        {
            hasItem |= InventoryUtilities.HasItemInInventory(VAMP.Core.EntityManager, playerEntity, guid);
        }
        return hasItem;
    }
}
