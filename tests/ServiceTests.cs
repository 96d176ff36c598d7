/*
 * Calls BagService.FindBags and CastleHeartService.GetHeartByOwnerName directly on entities
 * spawned into the shared world, without player actions.
 */
using CrimsonShards.Services;
using ProjectM;
using ProjectM.Network;
using Stunlock.Core;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Xunit;

namespace Tests;

public class ServiceTests
{
    public ServiceTests() => _ = Host.World.Value;

    [Fact]
    public void FindBagsRecordsEachBagAtARelicIconOnceWithTheTimeFirstSeen()
    {
        var icon = new Translation { Value = new float3(5, 6, 7) };
        object[] Bag(Translation at) =>
            [new PrefabGUID(1), new Interactable(), new ItemPickup(), new DestroyAfterDuration(), new AttachedBuffer(), new InventoryInstanceElement(), at];
        Server.Server.Spawn(new PrefabGUID(2), new Attach(), new MapIconData(), new MapIconTargetEntity(), new RelicMapIcon(), icon);
        var bag = Server.Server.Spawn(Bag(icon));
        // This bag sits at 5, 6, 8, one off the icon's z, so only the bag at the icon's exact 5,
        // 6, 7 is recorded.
        Server.Server.Spawn(Bag(new Translation { Value = new float3(5, 6, 8) }));

        BagService.FindBags();
        var found = Assert.Single(TeleportShard.DroppedShards);
        Assert.Equal(bag, found.entity);

        // A second scan keeps the first dropTime, so a bag already recorded is neither added again
        // nor re-timed.
        BagService.FindBags();
        Assert.Equal(found.dropTime, Assert.Single(TeleportShard.DroppedShards).dropTime);
    }

    [Fact]
    public void GetHeartByOwnerNameFindsTheHeartOfThatOwnerOnly()
    {
        Entity Heart(string owner) =>
            Server.Server.Spawn(new CastleHeart(), new UserOwner { Owner = new NetworkedEntity { _Entity = Server.Server.Spawn(new User { CharacterName = owner }) } });
        // A heart with no UserOwner must be passed over rather than fail, and Alice's heart must
        // not match Bob.
        Server.Server.Spawn(new CastleHeart());
        Heart("Alice");
        var bob = Heart("Bob");

        Assert.True(CastleHeartService.GetHeartByOwnerName("Bob", out var heart));
        Assert.Equal(bob, heart);
        // An unknown owner gives false and Entity.Null.
        Assert.False(CastleHeartService.GetHeartByOwnerName("Carol", out heart));
        Assert.Equal(Entity.Null, heart);
    }
}
