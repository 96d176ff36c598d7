/*
 * Pairs a dropped shard bag's entity with the time it was first found.
 */
using System;
using Unity.Entities;

namespace CrimsonShards.Structs;

public struct DroppedShard(Entity entity, DateTime dropTime)
{
    public Entity entity = entity;
    public DateTime dropTime = dropTime;
}
