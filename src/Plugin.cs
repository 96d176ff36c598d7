/*
 * Entry point the mod loader calls once: Load stores the instance, notes whether CrimsonLog is
 * loaded and reads settings, and stops there when ToggleMod is off. Otherwise it builds the
 * Database, applies every Harmony patch in this assembly, registers the chat commands and starts
 * the bag and castle heart services.
 */
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using CrimsonShards.Services;
using CrimsonShards.Structs;
using HarmonyLib;
using VampireCommandFramework;

namespace CrimsonShards;

[BepInPlugin("CrimsonShards", "CrimsonShards", "1.0.0")]
public class Plugin : BasePlugin
{
    public static Plugin Instance { get; private set; }
    /// <summary>
    /// Reads Instance, so it throws a NullReferenceException until Load has set it.
    /// </summary>
    public static ManualLogSource LogInstance => Instance.Log;
    public static Database DB { get; private set; }
    public static bool UsingCL { get; private set; }

    /// <summary>The plug-in's data folder. The host sets Paths.ConfigPath before it creates the plug-in.</summary>
    public static readonly string ConfigFiles = Path.Combine(Paths.ConfigPath, "CrimsonShards");

    public override void Load()
    {
        Instance = this;
        UsingCL = IL2CPPChainloader.Instance.Plugins.ContainsKey("CrimsonLog");
        if (!Settings.InitConfig())
        {
            Log.LogInfo("CrimsonShards is off (ToggleMod = false).");
            return;
        }

        DB = new Database();
        new Harmony("CrimsonShards").PatchAll(Assembly.GetExecutingAssembly());
        CommandRegistry.RegisterAll();
        _ = new BagService();
        _ = new CastleHeartService();
        Log.LogInfo("CrimsonShards is loaded.");
    }
}
