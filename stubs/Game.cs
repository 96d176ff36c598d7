// Stand-in for the game's own types (ProjectM*, Stunlock.Core): the components this plug-in queries and reads,
// and the systems it patches. Tag components carry no data; the game's fields that nothing reads are left out.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ProjectM.Network;
using Stunlock.Core;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;

namespace Stunlock.Core
{
    public readonly record struct PrefabGUID(int GuidHash);
}

namespace ProjectM
{
    public struct Interactable { }
    public struct ItemPickup { }
    public struct DestroyAfterDuration { }
    public struct AttachedBuffer { }
    public struct InventoryInstanceElement { }
    public struct Attach { }
    public struct MapIconData { }
    public struct MapIconTargetEntity { }
    public struct RelicMapIcon { }
    public struct CastleHeart { }
    public struct NameableInteractable { }

    public struct UserOwner { public NetworkedEntity Owner; }

    public struct PlayerCharacter
    {
        public FixedString64Bytes Name;
        public Entity UserEntity;
    }

    public struct TeleportationRequest
    {
        public Entity PlayerEntity;
        public Entity FromTarget;
        public Entity ToTarget;
    }

    /// <summary>The item types a character carries.</summary>
    public struct InventoryBuffer { public List<PrefabGUID> Items; }

    public struct DestroyEvent
    {
        public Entity Entity;
        public DestroyReason Reason;
        public DestroyDebugReason DebugReason;
    }

    public enum DestroyReason { Default }

    public enum DestroyDebugReason { TryRemoveEntity }
}

namespace ProjectM.Network
{
    public struct NetworkedEntity
    {
        public Entity _Entity;

        public Entity GetEntityOnServer() => _Entity;
    }

    public struct User
    {
        public FixedString64Bytes CharacterName;
        public ulong PlatformId;
        public NetworkedEntity LocalCharacter;
    }
}

namespace ProjectM.Scripting
{
    public static class InventoryUtilities
    {
        public static bool HasItemInInventory(EntityManager entityManager, Entity character, PrefabGUID item) =>
            entityManager.HasComponent<InventoryBuffer>(character) && entityManager.GetComponentData<InventoryBuffer>(character).Items.Contains(item);
    }
}

namespace ProjectM.Terrain
{
    public enum WorldRegionType { None, ShadowPlane }

    public struct CurrentWorldRegion { public WorldRegionType Value; }
}

namespace ProjectM.Tiles
{
    public struct TileModel { }
}

namespace ProjectM.CastleBuilding
{
    public struct CastleBuildingAttachSettings { }
}

namespace ProjectM.Gameplay.Scripting
{
    public struct Script_Dracula_EndGamePortal_Tag { }
}

namespace ProjectM.Shared
{
    public static class DestroyUtility
    {
        public static void CreateDestroyEvent(EntityManager entityManager, Entity entity, DestroyReason reason, DestroyDebugReason debugReason)
        {
            var destroyEvent = entityManager.CreateEntity();
            entityManager.AddComponentData(destroyEvent, new DestroyEvent { Entity = entity, Reason = reason, DebugReason = debugReason });
        }

        public static void Destroy(EntityManager entityManager, Entity entity) => entityManager.DestroyEntity(entity);
    }
}

namespace ProjectM.Gameplay.Systems
{
    /// <summary>
    /// A plain class whose OnUpdate runs only when a caller invokes it, where the game's world
    /// updates its systems every frame.
    /// </summary>
    public class TeleportationRequestSystem
    {
        public EntityQuery _TeleportRequestQuery;
        private readonly EntityManager entityManager;

        public TeleportationRequestSystem(EntityManager entityManager)
        {
            this.entityManager = entityManager;
            _TeleportRequestQuery = entityManager.CreateEntityQuery(new EntityQueryDesc { All = [ComponentType.ReadOnly(typeof(TeleportationRequest))] });
        }

        /// <summary>Moves the player of each request that is left to the target's position, then removes the request.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnUpdate()
        {
            foreach (var request in _TeleportRequestQuery.ToEntityArray(Allocator.Temp))
            {
                var teleport = entityManager.GetComponentData<TeleportationRequest>(request);
                if (entityManager.Exists(teleport.PlayerEntity))
                {
                    entityManager.SetComponentData(teleport.PlayerEntity, entityManager.GetComponentData<Translation>(teleport.ToTarget));
                }
                entityManager.DestroyEntity(request);
            }
        }
    }

    public class TeleportToWaypointEventSystem
    {
        /// <summary>The stand-in world raises no waypoint events, so there is nothing to handle.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnUpdate() { }
    }
}
