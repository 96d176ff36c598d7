// Stand-in for Unity's ECS (Unity.Entities, Unity.Collections, Unity.Mathematics, Unity.Transforms),
// UnityEngine.Random and Il2CppInterop's Il2CppType: a small in-memory entity store with the members this
// plug-in calls. Prefab, disabled and system entities do not exist here, so the query options change nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Mathematics;

namespace Unity.Entities
{
    public readonly record struct Entity(int Index)
    {
        public static readonly Entity Null = default;
    }

    public class EntityManager
    {
        private readonly Dictionary<Entity, Dictionary<Type, object>> entities = new();
        private int lastIndex;

        public Entity CreateEntity()
        {
            // Indexes only grow and are never reused, and Entity has no Version; Unity reuses a
            // destroyed entity's index with a higher Version.
            var entity = new Entity(++lastIndex);
            entities[entity] = new();
            return entity;
        }

        public bool Exists(Entity entity) => entities.ContainsKey(entity);

        public void DestroyEntity(Entity entity) => entities.Remove(entity);

        public bool HasComponent<T>(Entity entity) => Exists(entity) && entities[entity].ContainsKey(typeof(T));

        public T GetComponentData<T>(Entity entity) =>
            HasComponent<T>(entity) ? (T)entities[entity][typeof(T)] : throw new ArgumentException($"{entity} has no {typeof(T).Name}");

        /// <summary>
        /// Stores under the runtime type, so components passed as object land under their own
        /// types; Unity constrains T to component structs and stores by T.
        /// </summary>
        public void AddComponentData<T>(Entity entity, T component) => entities[entity][component.GetType()] = component;

        public void SetComponentData<T>(Entity entity, T component)
        {
            GetComponentData<T>(entity);
            entities[entity][typeof(T)] = component;
        }

        public EntityQuery CreateEntityQuery(params EntityQueryDesc[] queryDesc) => new(this, queryDesc);

        internal Entity[] WithAll(IEnumerable<EntityQueryDesc> queryDesc) => entities
            .Where(entity => queryDesc.Any(desc => desc.All.All(type => entity.Value.ContainsKey(type.Type))))
            .Select(entity => entity.Key).ToArray();
    }

    public class EntityQuery
    {
        private readonly EntityManager entityManager;
        private readonly EntityQueryDesc[] queryDesc;

        internal EntityQuery(EntityManager entityManager, EntityQueryDesc[] queryDesc)
        {
            this.entityManager = entityManager;
            this.queryDesc = queryDesc;
        }

        public NativeArray<Entity> ToEntityArray(Allocator allocator) => new(entityManager.WithAll(queryDesc));
    }

    public class EntityQueryDesc
    {
        public ComponentType[] All = [];
        public EntityQueryOptions Options;
    }

    [Flags]
    public enum EntityQueryOptions { Default = 0, IncludePrefab = 1, IncludeDisabledEntities = 2, IncludeSystems = 4 }

    public readonly record struct ComponentType(Type Type)
    {
        public static ComponentType ReadOnly(Type type) => new(type);
    }
}

namespace Unity.Collections
{
    public enum Allocator { Temp, TempJob }

    /// <summary>Managed memory: Dispose has nothing to free.</summary>
    public readonly struct NativeArray<T>(T[] items) : IDisposable
    {
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();

        public void Dispose() { }
    }

    /// <summary>
    /// Holds a string of any length, where Unity's FixedString64Bytes holds at most 61 bytes of
    /// UTF-8.
    /// </summary>
    public readonly struct FixedString64Bytes(string value)
    {
        public static implicit operator FixedString64Bytes(string value) => new(value);

        public override string ToString() => value ?? "";
    }
}

namespace Unity.Mathematics
{
    public record struct float3(float x, float y, float z);
}

namespace Unity.Transforms
{
    public struct Translation { public float3 Value; }

    public struct LastTranslation { public float3 Value; }
}

namespace UnityEngine
{
    public static class Random
    {
        public static int Range(int minInclusive, int maxExclusive) => System.Random.Shared.Next(minInclusive, maxExclusive);
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Type Of<T>() => typeof(T);
    }
}
