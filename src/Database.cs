using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace CrimsonShards;

/// <summary>
/// The plug-in's data, kept as JSON files in Plugin.ConfigFiles so that the server owner can edit them.
/// </summary>
public class Database
{
    public record Message(string Value);

    /// <summary>A shard held by a player. RelicType is the shard item's PrefabGUID.GuidHash.</summary>
    public record Football(string PlayerName, int RelicType);

    private static readonly string MessagesPath = Path.Combine(Plugin.ConfigFiles, "messages.json");
    private static readonly string FootballsPath = Path.Combine(Plugin.ConfigFiles, "footballs.json");

    /// <summary>Entry 0 is the warning sent to a player whose teleport is blocked.</summary>
    public List<Message> Messages { get; }

    public Dictionary<string, Football> Footballs { get; }

    public Database()
    {
        Messages = Load(MessagesPath, new List<Message>
        {
            new("You cannot teleport while carrying a soul shard. Bring it to your castle first.")
        });
        Footballs = Load(FootballsPath, new Dictionary<string, Football>());
    }

    public bool IsLocked(string playerName) => Footballs.Values.Any(x => x.PlayerName == playerName);

    public void SaveFootballs() => Save(FootballsPath, Footballs);

    /// <summary>Writes the defaults when the file does not exist yet.</summary>
    private static T Load<T>(string path, T defaults)
    {
        if (!File.Exists(path)) Save(path, defaults);
        return JsonSerializer.Deserialize<T>(File.ReadAllText(path));
    }

    private static void Save<T>(string path, T data) =>
        File.WriteAllText(path, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
}
