using System;
using System.Collections.Generic;
using System.Linq;
using CrimsonShards.Structs;
using ProjectM;
using Stunlock.Core;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using static VAMP.Core;
using VAMP.Utilities;

namespace CrimsonShards.Services
{
    /// <summary>
    /// The constructor creates both queries and stores them in static fields. FindBags reads those
    /// fields, so an instance must be built first.
    /// </summary>
    public class BagService
    {
        public static EntityQuery bagSearchQuery;
        public static EntityQuery relicMapIconsQuery;

        public BagService()
        {
            // A dropped bag must have all six components. IncludeSystems also lets system entities
            // match.
            EntityQueryDesc bagQueryDesc = new()
            {
                All = new ComponentType[]
                {
                    ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<PrefabGUID>()),
                    ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<Interactable>()),
                    ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<ItemPickup>()),
                    ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<DestroyAfterDuration>()),
                    ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<AttachedBuffer>()),
                    ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<InventoryInstanceElement>())
                },
                Options = EntityQueryOptions.IncludeSystems
            };
            bagSearchQuery = VAMP.Core.EntityManager.CreateEntityQuery(bagQueryDesc);

            EntityQueryDesc relicMapQueryDesc = new()
            {
                All = new ComponentType[]
                {
                    ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<PrefabGUID>()),
                    ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<Attach>()),
                    ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<MapIconData>()),
                    ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<MapIconTargetEntity>()),
                    ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<RelicMapIcon>())
                },
                Options = EntityQueryOptions.IncludeSystems
            };
            relicMapIconsQuery = VAMP.Core.EntityManager.CreateEntityQuery(relicMapQueryDesc);
        }

        /// <summary>
        /// This is specifically used for shards that are dropped in the game world by
        /// the player or when the horse dies and the bag it's kept in falls and despawns.
        /// 
        /// This will make it so that the script is blind to any dropped shards that are
        /// keeping their position on the map, which should be vanilla shards only.
        /// </summary>
        public static void FindBags()
        {
            // Get all entities with bag-specific components
            NativeArray<Entity> bagEntities = bagSearchQuery.ToEntityArray(Allocator.Temp);

            // Get all entities with relic map icon components
            NativeArray<Entity> relicMapItems = relicMapIconsQuery.ToEntityArray(Allocator.Temp);

            List<float3> mapIconLocations = [];
            foreach (var relicMapItem in relicMapItems)
            {
                mapIconLocations.Add(EntityUtil.Read<Translation>(relicMapItem).Value);
            }

            foreach (var bagEntity in bagEntities)
            {
                float3 bagPosition = EntityUtil.Read<Translation>(bagEntity).Value;
                // A bag counts as a dropped shard only when a relic map icon sits at exactly the
                // same position, compared by float3 equality. Bags already listed are skipped, so
                // each one keeps the time it was first seen.
                if (mapIconLocations.Contains(bagPosition) && !TeleportShard.DroppedShards.Exists(x => x.entity == bagEntity))
                {
                    // DateTime.Now is server local time.
                    TeleportShard.DroppedShards.Add(new DroppedShard(bagEntity, DateTime.Now));
                }
            }
        }
    }
}
