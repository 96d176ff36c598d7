/*
 * Starts the host on fresh folders to check the config file. A first start writes all 49 settings
 * with defaults in section order and creates the CrimsonShards data folder. A second start reads
 * edited values and rewrites the file keeping them, and ToggleMod = false leaves commands
 * unregistered and teleports unblocked.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests;

public class StartTests
{
    [Fact]
    public void FirstStartWritesEverySettingInSectionOrderAndASecondStartKeepsTheFilesValues()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        Assert.Contains("CrimsonShards is loaded.", Host.Run(folder));
        var text = File.ReadAllText(Host.ConfigFile(folder));
        var lines = text.Split('\n');
        Assert.Equal(
            ["[Config]", "[Replenish]", "[DropLimit]", "[Reset_Shards]", "[Reset_Dracula]", "[Reset_Monster]",
             "[Reset_WingedHorror]", "[Reset_Solarus]", "[Reset_Megara]"],
            lines.Where(line => line.StartsWith('[')));
        // Each setting appears as one "key = value" line and one "# Default value:" line, so both
        // counts are 49.
        Assert.Equal(49, lines.Count(line => !line.StartsWith('#') && line.Contains(" = ")));
        Assert.Equal(49, lines.Count(line => line.StartsWith("# Default value:")));
        Assert.Contains("## How long to drain the energy from shards.\n# Default value: 129600\nDurabilityTime = 129600", text);
        Assert.True(Directory.Exists(Path.Combine(folder, "BepInEx", "config", "CrimsonShards")));

        // FootballMode is written as lowercase "true"; it comes back as "True", which shows the
        // file was read, parsed and saved again, and Alice staying at 0, 0, 0 shows the mode took
        // effect.
        File.WriteAllText(Host.ConfigFile(folder),
            text.Replace("FootballMode = False", "FootballMode = true").Replace("DurabilityTime = 129600", "DurabilityTime = 500"));
        Assert.Contains("Alice is at 0, 0, 0.", Host.Run(folder, "join Alice", "give Alice dracula", "teleport Alice"));
        text = File.ReadAllText(Host.ConfigFile(folder));
        Assert.Contains("FootballMode = True", text);
        Assert.Contains("DurabilityTime = 500", text);
    }

    [Fact]
    public void ToggleModOffLeavesTheModOff()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.GetDirectoryName(Host.ConfigFile(folder)));
        // This file holds only three keys, and the mod stops at ToggleMod before anything else.
        File.WriteAllText(Host.ConfigFile(folder), "[Config]\nToggleMod = false\nFootballMode = true\n");

        var output = Host.Run(folder, "join Alice", "say Alice .pedestals who", "give Alice dracula", "teleport Alice");

        Assert.Contains("CrimsonShards is off", output);
        Assert.Contains("[to Alice] Command not found: .pedestals who", output);
        Assert.Contains("Alice is at 100, 0, 100.", output);
    }
}
