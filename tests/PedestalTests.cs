/*
 * Checks the .pedestals who chat command on fresh config folders. With no pedestals it says so;
 * otherwise it names each owning player once with a total of distinct owners. Long replies are
 * split into messages of at most 460 characters, with the header only in the first and the total
 * only in the last. Pedestals whose owner entity no longer exists are skipped.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ProjectM;
using ProjectM.CastleBuilding;
using ProjectM.Network;
using ProjectM.Tiles;
using VAMP;
using VAMP.Data;
using Xunit;

namespace Tests;

public class PedestalTests
{
    [Fact]
    public void WhoListsEachOwnerOnceWithTheTotal()
    {
        var output = Host.Run(Directory.CreateTempSubdirectory().FullName,
            "join Alice", "join Bob", "say Bob .pedestals who",
            "pedestal Alice dracula", "pedestal Bob monster", "pedestal Alice solarus",
            "say Bob .pedestals who", "say Bob .pedestals w");

        Assert.Contains("[to Bob] No pedestals exist.", output);
        const string reply = "[to Bob] <color=white>Pedestals Owned By:</color>\n\nAlice, Bob\n\n<color=white>Total:</color> 2\n";
        // Alice owns two pedestals but is listed once, so Total is 2, and the short form
        // ".pedestals w" gets the same reply as "who", which gives exactly two matches.
        Assert.Equal(2, output.Split(reply).Length - 1);
    }

    [Fact]
    public void LongListsAreSplitIntoMessagesOfAtMost460Characters()
    {
        // Range(10, 40) gives 10 to 49, so there are 40 owners whose names all have the same
        // two-digit length.
        var names = Enumerable.Range(10, 40).Select(i => $"Owner_with_a_long_name_{i}").ToArray();
        var output = Host.Run(Directory.CreateTempSubdirectory().FullName,
            names.SelectMany(name => new[] { $"join {name}", $"pedestal {name} morgana" }).Append($"say {names[0]} .pedestals who").ToArray());

        // Splitting on the recipient prefix leaves an empty first piece, which Skip(1) drops, and
        // each message's trailing newline is trimmed before its length is measured.
        var messages = output.Split($"[to {names[0]}] ").Skip(1).Select(message => message.TrimEnd('\n')).ToList();
        Assert.True(messages.Count > 1);
        Assert.All(messages, message => Assert.True(message.Length <= 460));
        Assert.StartsWith("<color=white>Pedestals Owned By:</color>", messages[0]);
        Assert.Single(messages, message => message.Contains("Pedestals Owned By:"));
        Assert.EndsWith("<color=white>Total:</color> 40", messages[^1]);
        Assert.Single(messages, message => message.Contains("Total:"));
        // The names must come back in join order, with none lost or repeated across messages.
        Assert.Equal(names, messages.SelectMany(message => Regex.Matches(message, @"Owner_with_a_long_name_\d+").Select(match => match.Value)));
    }

    [Fact]
    public void PedestalWhoseOwnerIsGoneIsSkipped()
    {
        Host.Play("join Gail");
        // An entity created and then destroyed gives an owner reference that no longer exists.
        var gone = Core.EntityManager.CreateEntity();
        Core.EntityManager.DestroyEntity(gone);
        Server.Server.Spawn(Prefabs.TM_Castle_Container_Specialized_Soulshards_Dracula, new TileModel(), new CastleBuildingAttachSettings(),
            new NameableInteractable(), new Interactable(), new UserOwner { Owner = new NetworkedEntity { _Entity = gone } });

        var output = Host.Play("say Gail .pedestals who");

        // The exact output shows that a pedestal with a missing owner counts as no pedestal at
        // all.
        Assert.Equal("[to Gail] No pedestals exist.\n", output);
    }
}
