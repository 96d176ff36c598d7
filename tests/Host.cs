using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

static class Host
{
    /// <summary>Starts the server stand-in in the folder, plays the lines and returns all that it printed.</summary>
    public static string Run(string folder, params string[] lines)
    {
        var start = new ProcessStartInfo("dotnet", typeof(Server.Server).Assembly.Location)
        {
            WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true
        };
        using var process = Process.Start(start);
        foreach (var line in lines) process.StandardInput.WriteLine(line);
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    public static string ConfigFile(string folder) => Path.Combine(folder, "BepInEx", "config", "CrimsonShards.cfg");

    /// <summary>One server with the plug-in loaded in this process, started with no config, for tests that reach into it.</summary>
    public static readonly Lazy<Server.Server> World = new(() =>
    {
        if (Directory.Exists("BepInEx")) Directory.Delete("BepInEx", true);
        return new Server.Server();
    });

    /// <summary>Plays the lines on the in-process server and returns what it printed.</summary>
    public static string Play(params string[] lines)
    {
        var previous = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            foreach (var line in lines) World.Value.Execute(line);
        }
        finally
        {
            Console.SetOut(previous);
        }
        return output.ToString();
    }
}
