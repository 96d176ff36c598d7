using System.Collections.Generic;
using CrimsonShards.Structs;

namespace CrimsonShards.Services;

public static class TeleportShard
{
    /// <summary>Dropped shard bags, each with the time it was first seen.</summary>
    public static readonly List<DroppedShard> DroppedShards = [];
}
