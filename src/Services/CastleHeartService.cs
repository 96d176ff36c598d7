using System.Collections.Generic;
using ProjectM;
using ProjectM.CastleBuilding;
using ProjectM.Network;
using Stunlock.Core;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Collections;
using static VAMP.Core;
using static VAMP.Utilities.EntityUtil;
using System.Linq;

namespace CrimsonShards.Services;

public class CastleHeartService
{
    private static readonly ComponentType[] CastleHeartComponent =
    [
        ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<CastleHeart>()),
    ];
    private static EntityQuery HeartQuery;
    /// <summary>
    /// Fills the static HeartQuery, which GetHearts needs, so an instance must be built first.
    /// Disabled hearts are included.
    /// </summary>
    public CastleHeartService()
    {
        EntityQueryDesc queryDesc = new()
        {
            All = CastleHeartComponent,
            Options = EntityQueryOptions.IncludeDisabledEntities
        };
        HeartQuery = VAMP.Core.EntityManager.CreateEntityQuery(queryDesc);
    }

    /// <summary>
    /// Returns a list of entities containing the "CastleHeart" component
    /// </summary>
    public static IEnumerable<Entity> GetHearts()
    {
        // This runs on the first MoveNext, not at call time. The finally disposes the array when
        // enumeration ends or the caller leaves foreach early, as GetHeartByOwnerName does on a
        // match.
        var heartEntities = HeartQuery.ToEntityArray(Allocator.TempJob);
        try
        {
            foreach (var heart in heartEntities)
            {
                // Skips hearts destroyed after the array was taken.
                if (VAMP.Core.EntityManager.Exists(heart))
                {
                    yield return heart;
                }
            }
        }
        finally
        {
            heartEntities.Dispose();
        }
    }

    /// <summary>
    /// Returns an entity from list containing "CastleHeart" components if player's name matches
    /// the same as the User.CharacterName in the entity
    /// </summary>
    public static bool GetHeartByOwnerName(string playerName, out Entity heartEntity)
    {
        // Iterate over each heart and verify their owner
        foreach (var heart in GetHearts())
        {
            // Hearts with no UserOwner, or whose owner entity has no User, are skipped.
            if (!Has<UserOwner>(heart) || !Has<User>(Read<UserOwner>(heart).Owner._Entity)) continue;
            var userCharName = Read<User>(Read<UserOwner>(heart).Owner._Entity).CharacterName;
            // The match is exact and case-sensitive, and the first matching heart wins.
            if (userCharName.ToString() != playerName) continue;
            heartEntity = heart;
            return true;
        }

        heartEntity = Entity.Null;
        return false;
    }
}
