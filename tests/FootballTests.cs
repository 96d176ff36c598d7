/*
 * Drives the host through scripted player actions with FootballMode on and checks how shard
 * carriers' teleports are handled. A carrier stays in place and is sent Messages[0], while others
 * reach the waypoint, and warnings are throttled through LastWarningTimes. The endgame portal
 * sends a carrier to a fixed position, and the shadow plane or a disabled mode lets carriers
 * through. The last test calls RevalidatePlayerShards and HasUntrackedShard directly against
 * Plugin.DB.Footballs and the saved footballs.json.
 */
using System.IO;
using System.Linq;
using CrimsonShards;
using CrimsonShards.Patches.ShardTeleportBlockers;
using CrimsonShards.Services;
using CrimsonShards.Structs;
using ProjectM;
using Unity.Collections;
using Unity.Entities;
using VAMP;
using VAMP.Data;
using Xunit;

namespace Tests;

public class FootballTests
{
    public FootballTests()
    {
        // Reading World.Value before each test makes the shared world exist, and FootballMode is
        // set on again each time because one test turns it off.
        _ = Host.World.Value;
        Settings.FootballMode.Value = true;
    }

    [Fact]
    public void ShardCarrierIsBlockedAndWarnedWhileOthersTeleport()
    {
        // Carla carries a shard, so her teleport leaves her at the origin she joined at; Cody
        // carries none and reaches the waypoint 100, 0, 100.
        var output = Host.Play("join Carla", "join Cody", "give Carla dracula", "teleport Carla", "teleport Cody");

        Assert.Contains($"[to Carla] {Plugin.DB.Messages[0].Value}", output);
        Assert.Contains("Carla is at 0, 0, 0.", output);
        Assert.Contains("Cody is at 100, 0, 100.", output);
        Assert.DoesNotContain("[to Cody]", output);
    }

    [Fact]
    public void WarningIsSentAtMostOnceIn30SecondsOfTheLastWarning()
    {
        Host.Play("join Wendy", "give Wendy monster");
        // Counts warnings by splitting on the recipient tag: n occurrences give n + 1 pieces.
        int Warnings() => Host.Play("teleport Wendy").Split("[to Wendy]").Length - 1;
        void Wait(int seconds)
        {
            // Moves every stored warning time back by the given seconds to imitate elapsed time
            // without sleeping, keeping the second tuple item.
            foreach (var (key, last) in TeleportRequestPatch.LastWarningTimes.ToList())
            {
                TeleportRequestPatch.LastWarningTimes[key] = (last.lastMessageTime.AddSeconds(-seconds), last.hadSpaceTyped);
            }
        }

        // Trace: the first teleport warns. At 20 seconds, which is under 30, nothing is sent. At
        // 40 seconds a warning is sent and resets the time, so an immediate retry sends none.
        Assert.Equal(1, Warnings());
        Wait(20);
        Assert.Equal(0, Warnings());
        Wait(20);
        Assert.Equal(1, Warnings());
        Assert.Equal(0, Warnings());
    }

    [Fact]
    public void LeavingThroughTheEndGamePortalMovesTheCarrierToTheNoblesHall()
    {
        // Paula leaves from an entity tagged as the Dracula endgame portal, so she is expected at
        // a fixed position rather than at the waypoint or origin, and still warned.
        var output = Host.Play("join Paula", "give Paula solarus", "teleport Paula portal");

        Assert.Contains("Paula is at -431.98706, 15.312004, -504.41953.", output);
        Assert.Contains($"[to Paula] {Plugin.DB.Messages[0].Value}", output);
    }

    [Fact]
    public void CarriersTeleportInTheShadowPlaneAndWhenTheModeIsOff()
    {
        Assert.Contains("Sam is at 100, 0, 100.", Host.Play("join Sam", "give Sam dracula", "shadow Sam", "teleport Sam"));

        // With FootballMode off a carrier moves like anyone else.
        Settings.FootballMode.Value = false;
        Assert.Contains("Olga is at 100, 0, 100.", Host.Play("join Olga", "give Olga dracula", "teleport Olga"));
    }

    [Fact]
    public void EntriesForShardsNoLongerCarriedAreDroppedAndCarriedShardsWithNoEntryAreUntracked()
    {
        // Dora carries Morgana, but only a Dracula entry is saved, so her carried shard is
        // untracked and revalidation drops the Dracula entry, leaving her unlocked and absent from
        // the file.
        Host.Play("join Dora", "give Dora morgana");
        var dora = Character("Dora");
        Plugin.DB.Footballs["dora-dracula"] = new("Dora", Prefabs.Item_MagicSource_SoulShard_Dracula.GuidHash);
        Plugin.DB.SaveFootballs();

        Assert.True(TeleportRequestPatch.HasUntrackedShard(dora, "Dora"));
        FootballService.RevalidatePlayerShards("Dora", dora);
        Assert.False(Plugin.DB.IsLocked("Dora"));
        Assert.DoesNotContain("Dora", File.ReadAllText(Path.Combine(Plugin.ConfigFiles, "footballs.json")));

        // Added without saving: now the carried shard is tracked, revalidation keeps its entry,
        // and Dora counts as locked.
        Plugin.DB.Footballs["dora-morgana"] = new("Dora", Prefabs.Item_MagicSource_SoulShard_Morgana.GuidHash);
        Assert.False(TeleportRequestPatch.HasUntrackedShard(dora, "Dora"));
        FootballService.RevalidatePlayerShards("Dora", dora);
        Assert.True(Plugin.DB.IsLocked("Dora"));
    }

    /// <summary>
    /// Scans every PlayerCharacter for the name and gives Entity.Null when none matches.
    /// </summary>
    private static Entity Character(string name)
    {
        var query = Core.EntityManager.CreateEntityQuery(new EntityQueryDesc { All = [ComponentType.ReadOnly(typeof(PlayerCharacter))] });
        foreach (var character in query.ToEntityArray(Allocator.Temp))
        {
            if (character.Read<PlayerCharacter>().Name.ToString() == name) return character;
        }
        return Entity.Null;
    }
}
