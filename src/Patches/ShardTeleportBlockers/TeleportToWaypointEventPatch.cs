/*
 * Binds a Harmony patch class to TeleportToWaypointEventSystem.OnUpdate, in the same shard
 * teleport blocker namespace as the teleport request patch.
 */
using HarmonyLib;
using ProjectM;
using Unity.Entities;
using Stunlock.Core;
using ProjectM.Gameplay.Systems;
using CrimsonShards.Structs;
using VAMP;
using VAMP.Data;
using UnityEngine;
using System.Text.Json;
using ProjectM.Scripting;
using VAMP.Utilities;
using Unity.Transforms;
using ProjectM.Terrain;
using static CrimsonShards.Database;

namespace CrimsonShards.Patches.ShardTeleportBlockers;

[HarmonyPatch(typeof(TeleportToWaypointEventSystem), nameof(TeleportToWaypointEventSystem.OnUpdate))]
class TeleportToWaypointEventPatch
{

}
