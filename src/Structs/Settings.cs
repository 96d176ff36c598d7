/*
 * Binds every setting of the mod as a BepInEx config entry held in a static property, so nothing
 * here is usable until InitConfig has run once. InitConfig creates the config folder, then binds
 * each entry through InitConfigEntry. When CrimsonShards.cfg exists in the BepInEx config folder,
 * InitConfigEntry copies that file's value over the freshly bound one. InitConfig then sets
 * TimedReset from the five reset flags and binds the Integrations entries only when Plugin.UsingCL
 * is true. Finally it rewrites that file with its sections in OrderedSections order and returns
 * the ToggleMod value.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CrimsonShards.Structs
{
    /// <summary>
    /// Every member is static, so no instance of this struct carries any state and readonly only
    /// constrains instance fields it does not have.
    /// </summary>
    public readonly struct Settings
    {
        /// <summary>
        /// Each of these properties stays null until InitConfig assigns it, and only InitConfig
        /// can, since the setters are private.
        /// </summary>
        public static ConfigEntry<bool> ToggleMod { get; private set; }
        /// <summary>
        /// Bound under the key DurabilityTime, not the property name, with a default of 129600; the
        /// unit is decided by whatever code reads it.
        /// </summary>
        public static ConfigEntry<int> ShardDurabilityTime { get; private set; }
        public static ConfigEntry<bool> BlockStorage { get; private set; }
        /// <summary>
        /// Per its description, a value of 0 turns teleporting of dropped shards off and any other
        /// value is a delay in seconds.
        /// </summary>
        public static ConfigEntry<int> TeleportDropped { get; private set; }
        public static ConfigEntry<bool> DroppedPlotsOnly { get; private set; }
        public static ConfigEntry<bool> FootballMode { get; private set; }
        public static ConfigEntry<bool> ClanCastleFootball { get; private set; }
        public static ConfigEntry<bool> TimesInUTC { get; private set; }
        public static ConfigEntry<bool> BatShardOverride { get; private set; }
        public static ConfigEntry<bool> TeamCombatLocksBat { get; private set; }

        /// <summary>
        /// These four live in the Replenish section, index 1 of OrderedSections.
        /// </summary>
        public static ConfigEntry<bool> ReplenishOnKill { get; private set; }
        public static ConfigEntry<bool> RequireDrain { get; private set; }
        public static ConfigEntry<int> ReplenishPercentage { get; private set; }
        public static ConfigEntry<bool> ReplenishEquippedOnly { get; private set; }

        /// <summary>
        /// The Morgana limit is stored in the file under the key Megara_DropLimit, so the property
        /// name and the file key differ.
        /// </summary>
        public static ConfigEntry<int> ShardDraculaDropLimit { get; private set; }
        public static ConfigEntry<int> ShardWingedHorrorDropLimit { get; private set; }
        public static ConfigEntry<int> ShardMonsterDropLimit { get; private set; }
        public static ConfigEntry<int> ShardSolarusDropLimit { get; private set; }
        public static ConfigEntry<int> ShardMorganaDropLimit { get; private set; }

        /// <summary>
        /// If any one of these five is true after binding, InitConfig sets TimedReset.
        /// </summary>
        public static ConfigEntry<bool> ResetDracula { get; private set; }
        public static ConfigEntry<bool> ResetMonster { get; private set; }
        public static ConfigEntry<bool> ResetWingedHorror { get; private set; }
        public static ConfigEntry<bool> ResetSolarus { get; private set; }
        public static ConfigEntry<bool> ResetMorgana { get; private set; }
        /// <summary>
        /// Each shard has the same five schedule settings: Mode 0 is interval and 1 is fixed day,
        /// and Time is kept as an HH:mm:ss string that is not parsed here.
        /// </summary>
        public static ConfigEntry<int> Dracula_Mode { get; private set; }
        public static ConfigEntry<string> Dracula_Time { get; private set; }
        public static ConfigEntry<int> Dracula_Interval_Count { get; private set; }
        public static ConfigEntry<int> Dracula_Fixed_Day { get; private set; }
        public static ConfigEntry<int> Dracula_Fixed_SkipWeeks { get; private set; }
        public static ConfigEntry<int> Monster_Mode { get; private set; }
        public static ConfigEntry<string> Monster_Time { get; private set; }
        public static ConfigEntry<int> Monster_Interval_Count { get; private set; }
        public static ConfigEntry<int> Monster_Fixed_Day { get; private set; }
        public static ConfigEntry<int> Monster_Fixed_SkipWeeks { get; private set; }
        public static ConfigEntry<int> WingedHorror_Mode { get; private set; }
        public static ConfigEntry<string> WingedHorror_Time { get; private set; }
        public static ConfigEntry<int> WingedHorror_Interval_Count { get; private set; }
        public static ConfigEntry<int> WingedHorror_Fixed_Day { get; private set; }
        public static ConfigEntry<int> WingedHorror_Fixed_SkipWeeks { get; private set; }
        public static ConfigEntry<int> Solarus_Mode { get; private set; }
        public static ConfigEntry<string> Solarus_Time { get; private set; }
        public static ConfigEntry<int> Solarus_Interval_Count { get; private set; }
        public static ConfigEntry<int> Solarus_Fixed_Day { get; private set; }
        public static ConfigEntry<int> Solarus_Fixed_SkipWeeks { get; private set; }
        public static ConfigEntry<int> Morgana_Mode { get; private set; }
        public static ConfigEntry<string> Morgana_Time { get; private set; }
        public static ConfigEntry<int> Morgana_Interval_Count { get; private set; }
        public static ConfigEntry<int> Morgana_Fixed_Day { get; private set; }
        public static ConfigEntry<int> Morgana_Fixed_SkipWeeks { get; private set; }

        /// <summary>
        /// Bound only when Plugin.UsingCL is true; otherwise both stay null, so readers must check
        /// UsingCL or null first.
        /// </summary>
        public static ConfigEntry<bool> CrimsonLog_Resets { get; private set; }
        public static ConfigEntry<bool> CrimsonLog_Teleports { get; private set; }

        // 0 = Config, 1 = Replenish, 2 = DropLimit, 3 = Reset_Shards, 4 = Reset_Dracula, 5 = Reset_Monster,
        // 6 = Reset_WingedHorror, 7 = Reset_Solarus, 8 = Reset_Megara, 9 = Integrations
        private static readonly List<string> OrderedSections = new List<string>
        {
            "Config", "Replenish", "DropLimit", "Reset_Shards", "Reset_Dracula", "Reset_Monster",
            "Reset_WingedHorror", "Reset_Solarus", "Reset_Megara", "Integrations"
        };

        /// <summary>
        /// This method returns true to Plugin Init on whether the mod is enabled or disabled
        /// </summary>
        public static bool InitConfig()
        {
            // ensure directory paths exist
            foreach (var path in directoryPaths) CreateDirectories(path);

            // bind config settings
            ToggleMod = InitConfigEntry(OrderedSections[0], "ToggleMod", true, "Enable or disable the mod.");
            // The file key DurabilityTime is what users edit; renaming the key here would make
            // existing files fall back to the default.
            ShardDurabilityTime = InitConfigEntry(OrderedSections[0], "DurabilityTime", 129600,
                "How long to drain the energy from shards.");
            BlockStorage = InitConfigEntry(OrderedSections[0], "BlockStorage", false,
                "Disables ability to store shards in containers & disables building of pedestals.");
            // Default 0 means a fresh config does not teleport dropped shards.
            TeleportDropped = InitConfigEntry(OrderedSections[0], "TeleportDropped", 0,
                "After a shard has been dropped it will teleport away after X seconds; 0 disables teleporting.");
            DroppedPlotsOnly = InitConfigEntry(OrderedSections[0], "DroppedPlotsOnly", false,
                "If true, only shards dropped on castle plots will be affected by " +
                "TeleportDropped. \nWARNING: Read disclaimer in README.md / Thunderstore Page.");
            // Performance notes for this mode are referenced in the description text only; nothing
            // here enforces them.
            FootballMode = InitConfigEntry(OrderedSections[0], "FootballMode", false,
                "If true, a player must bring a newly aquired shard to their castle before they can teleport. " +
                "\nWARNING: Read performance disclaimer in README.md / Thunderstore Page.");
            ClanCastleFootball = InitConfigEntry(OrderedSections[0], "ClanCastleFootball", false,
                "If true, clan member's castles will count for Football Mode.");
            TimesInUTC = InitConfigEntry(OrderedSections[0], "TimesInUTC", false,
                "If true, times in config files will be read as UTC times instead of the server's local time.");
            BatShardOverride = InitConfigEntry(OrderedSections[0], "BatShardOverride", true,
                "If true, having an unlocked (brought to castle in footballmode) shard will allow you to use batform.");
            TeamCombatLocksBat = InitConfigEntry(OrderedSections[0], "TeamCombatLocksBat", true,
                "If true, clan members in combat will lock batform for shard holders.");

            // Section index 1, Replenish.
            ReplenishOnKill = InitConfigEntry(OrderedSections[1], "ReplenishOnKill", false,
                "If true, shards will replenish durability when killing other players.");
            RequireDrain = InitConfigEntry(OrderedSections[1], "RequireDrain", false,
                "If true, ReplenishOnKill will require drain killing other players to count.");
            // Default 5; this value is not range-checked here, so 0 or over 100 passes through
            // unchanged.
            ReplenishPercentage = InitConfigEntry(OrderedSections[1], "ReplenishPercentage", 5,
                "The percentage of durability to replenish when killing a player.");
            ReplenishEquippedOnly = InitConfigEntry(OrderedSections[1], "ReplenishEquippedOnly", false,
                "If true, shards will only replenish durability when equipped.");

            // Section index 2, DropLimit; each limit defaults to 1.
            ShardDraculaDropLimit = InitConfigEntry(OrderedSections[2], "Dracula_DropLimit", 1,
                "How many of the Dracula soul shard can exist at once. Server RelicSpawnType must be set to \"Unique\".");
            ShardMonsterDropLimit = InitConfigEntry(OrderedSections[2], "Monster_DropLimit", 1,
                "How many of the Monster soul shard can exist at once. Server RelicSpawnType must be set to \"Unique\".");
            ShardWingedHorrorDropLimit = InitConfigEntry(OrderedSections[2], "WingedHorror_DropLimit", 1,
                "How many of the Winged Horror soul shard can exist at once. Server RelicSpawnType must be set to \"Unique\".");
            ShardSolarusDropLimit = InitConfigEntry(OrderedSections[2], "Solarus_DropLimit", 1,
                "How many of the Solarus soul shard can exist at once. Server RelicSpawnType must be set to \"Unique\".");
            // The Morgana property reads the Megara key, so changing either name alters which line
            // of the file is used.
            ShardMorganaDropLimit = InitConfigEntry(OrderedSections[2], "Megara_DropLimit", 1,
                "How many of the Megara soul shard can exist at once. Server RelicSpawnType must be set to \"Unique\".");

            // Section index 3, Reset_Shards; all five reset flags default to false.
            ResetDracula = InitConfigEntry(OrderedSections[3], "Reset_Dracula", false,
                "Enable or disable the resetting of the Dracula soul shard.");
            ResetMonster = InitConfigEntry(OrderedSections[3], "Reset_Monster", false,
                "Enable or disable the resetting of the Monster soul shard.");
            ResetWingedHorror = InitConfigEntry(OrderedSections[3], "Reset_WingedHorror", false,
                "Enable or disable the resetting of the Winged Horror soul shard.");
            ResetSolarus = InitConfigEntry(OrderedSections[3], "Reset_Solarus", false,
                "Enable or disable the resetting of the Solarus soul shard.");
            ResetMorgana = InitConfigEntry(OrderedSections[3], "Reset_Megara", false,
                "Enable or disable the resetting of the Megara soul shard.");
            // This test must come after all five binds, because each Value may already have been
            // replaced by the CrimsonShards.cfg copy; with every flag false, TimedReset keeps its
            // false default.
            if (ResetSolarus.Value || ResetMonster.Value || ResetWingedHorror.Value || ResetDracula.Value || ResetMorgana.Value) TimedReset = true; 

            // Section index 4, Reset_Dracula; Mode defaults to 0, interval.
            Dracula_Mode = InitConfigEntry(OrderedSections[4], "Dracula_Mode", 0,
                "Interval (0) is for X days between resets. Fixed Day (1) is to reset on a specific day of the week.");
            // Stored as plain text, so a malformed time is accepted at bind time and only matters
            // where it is parsed.
            Dracula_Time = InitConfigEntry(OrderedSections[4], "Dracula_Time", "12:00:00",
                "Time of day to reset. (HH:mm:ss format) (Both Interval and Fixed Day Modes)");
            // Default 3, meaning three days between resets in interval mode.
            Dracula_Interval_Count = InitConfigEntry(OrderedSections[4], "Dracula_Interval_Count", 3,
                "Number of days between each reset. (Interval Mode)");
            // The 0 to 6 numbering from Sunday matches System.DayOfWeek, for example 1 is Monday.
            Dracula_Fixed_Day = InitConfigEntry(OrderedSections[4], "Dracula_Fixed_Day", 1,
                "Day of the week to reset. 0 = Sunday, 1 = Monday, ..., 6 = Saturday. (Fixed Day Mode)");
            // Default 0, so fixed day mode resets every week.
            Dracula_Fixed_SkipWeeks = InitConfigEntry(OrderedSections[4], "Dracula_Fixed_SkipWeeks", 0,
                "Number of weeks to skip between resets. (Fixed Day Mode)");

            // Section index 5, Reset_Monster, with the same five settings as Dracula.
            Monster_Mode = InitConfigEntry(OrderedSections[5], "Monster_Mode", 0,
                "Interval (0) is for X days between resets. Fixed Day (1) is to reset on a specific day of the week.");
            Monster_Time = InitConfigEntry(OrderedSections[5], "Monster_Time", "12:00:00",
                "Time of day to reset. (HH:mm:ss format) (Both Interval and Fixed Day Modes)");
            Monster_Interval_Count = InitConfigEntry(OrderedSections[5], "Monster_Interval_Count", 3,
                "Number of days between each reset. (Interval Mode)");
            Monster_Fixed_Day = InitConfigEntry(OrderedSections[5], "Monster_Fixed_Day", 1,
                "Day of the week to reset. 0 = Sunday, 1 = Monday, ..., 6 = Saturday. (Fixed Day Mode)");
            Monster_Fixed_SkipWeeks = InitConfigEntry(OrderedSections[5], "Monster_Fixed_SkipWeeks", 0,
                "Number of weeks to skip between resets. (Fixed Day Mode)");

            // Section index 6, Reset_WingedHorror, with the same five settings.
            WingedHorror_Mode = InitConfigEntry(OrderedSections[6], "WingedHorror_Mode", 0,
                "Interval (0) is for X days between resets. Fixed Day (1) is to reset on a specific day of the week.");
            WingedHorror_Time = InitConfigEntry(OrderedSections[6], "WingedHorror_Time", "12:00:00",
                "Time of day to reset. (HH:mm:ss format) (Both Interval and Fixed Day Modes)");
            WingedHorror_Interval_Count = InitConfigEntry(OrderedSections[6], "WingedHorror_Interval_Count", 3,
                "Number of days between each reset. (Interval Mode)");
            WingedHorror_Fixed_Day = InitConfigEntry(OrderedSections[6], "WingedHorror_Fixed_Day", 1,
                "Day of the week to reset. 0 = Sunday, 1 = Monday, ..., 6 = Saturday. (Fixed Day Mode)");
            WingedHorror_Fixed_SkipWeeks = InitConfigEntry(OrderedSections[6], "WingedHorror_Fixed_SkipWeeks", 0,
                "Number of weeks to skip between resets. (Fixed Day Mode)");

            // Section index 7, Reset_Solarus, with the same five settings.
            Solarus_Mode = InitConfigEntry(OrderedSections[7], "Solarus_Mode", 0,
                "Interval (0) is for X days between resets. Fixed Day (1) is to reset on a specific day of the week.");
            Solarus_Time = InitConfigEntry(OrderedSections[7], "Solarus_Time", "12:00:00",
                "Time of day to reset. (HH:mm:ss format) (Both Interval and Fixed Day Modes)");
            Solarus_Interval_Count = InitConfigEntry(OrderedSections[7], "Solarus_Interval_Count", 3,
                "Number of days between each reset. (Interval Mode)");
            Solarus_Fixed_Day = InitConfigEntry(OrderedSections[7], "Solarus_Fixed_Day", 1,
                "Day of the week to reset. 0 = Sunday, 1 = Monday, ..., 6 = Saturday. (Fixed Day Mode)");
            Solarus_Fixed_SkipWeeks = InitConfigEntry(OrderedSections[7], "Solarus_Fixed_SkipWeeks", 0,
                "Number of weeks to skip between resets. (Fixed Day Mode)");

            // Section index 8 is named Reset_Megara and its keys use Megara, while the properties
            // keep the Morgana name.
            Morgana_Mode = InitConfigEntry(OrderedSections[8], "Megara_Mode", 0,
                "Interval (0) is for X days between resets. Fixed Day (1) is to reset on a specific day of the week.");
            Morgana_Time = InitConfigEntry(OrderedSections[8], "Megara_Time", "12:00:00",
                "Time of day to reset. (HH:mm:ss format) (Both Interval and Fixed Day Modes)");
            Morgana_Interval_Count = InitConfigEntry(OrderedSections[8], "Megara_Interval_Count", 3,
                "Number of days between each reset. (Interval Mode)");
            Morgana_Fixed_Day = InitConfigEntry(OrderedSections[8], "Megara_Fixed_Day", 1,
                "Day of the week to reset. 0 = Sunday, 1 = Monday, ..., 6 = Saturday. (Fixed Day Mode)");
            Morgana_Fixed_SkipWeeks = InitConfigEntry(OrderedSections[8], "Megara_Fixed_SkipWeeks", 0,
                "Number of weeks to skip between resets. (Fixed Day Mode)");

            // Without CrimsonLog the Integrations section is never bound; ReorderConfigSections
            // writes only sections that exist in the file, so it stays absent.
            if (Plugin.UsingCL)
            {
                // Defaults to true, so resets are logged as soon as the integration is present.
                CrimsonLog_Resets = InitConfigEntry(OrderedSections[9], "CrimsonLog_Resets", true,
                    "This will log timed shard resets to CrimsonLog's files.");
                // Defaults to false, so teleport logging must be turned on explicitly.
                CrimsonLog_Teleports = InitConfigEntry(OrderedSections[9], "CrimsonLog_Teleports", false,
                    "This will log origin and destination of any shards and bags that were teleported due to drops or deathbags.");
            }
            // reorder config file to keep original order
            ReorderConfigSections();

            // Read after the file copy in InitConfigEntry, so a ToggleMod value saved in
            // CrimsonShards.cfg decides whether the mod starts.
            return ToggleMod.Value;
        }

        /// Reg config settings, and check the original config file for the setting and sets to it to that
        private static ConfigEntry<T> InitConfigEntry<T>(string section, string key, T defaultValue, string description)
        {
            // Binds the entry in the plugin's own config; BepInEx hands back the already-bound
            // entry if this section and key were bound before.
            var entry = Plugin.Instance.Config.Bind(section, key, defaultValue, description);

            // Check the original config file
            string originalConfigPath = System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "CrimsonShards.cfg");
            // When CrimsonShards.cfg exists in the BepInEx config folder, it is opened again for
            // every entry and the key is bound there too, as TryGetEntry finds bound keys only. The
            // value it finds under the same section and key replaces the bound one.
            if (System.IO.File.Exists(originalConfigPath))
            {
                // A new ConfigFile is built for every entry, so the file is opened and read once
                // per setting that InitConfig binds.
                var originalConfigFile = new ConfigFile(originalConfigPath, true);
                // If the key is missing from the file, this bind gives it the default, so
                // TryGetEntry returns the default and the plugin entry is set to it.
                originalConfigFile.Bind(section, key, defaultValue, description);
                // The type T must match the one used in the bind above, or the lookup does not
                // find the entry.
                if (originalConfigFile.TryGetEntry<T>(section, key, out var originalEntry))
                {
                    // For example, if the file holds ToggleMod = false and the plugin config holds
                    // true, the returned entry ends up false.
                    entry.Value = originalEntry.Value;
                }
            }

            // The returned entry is the plugin-config entry, not the one from CrimsonShards.cfg,
            // so later edits go to the plugin config.
            return entry;
        }

        /// <summary>
        /// Holds the single path Plugin.ConfigFiles, which InitConfig creates before binding
        /// anything.
        /// </summary>
        private static readonly List<string> directoryPaths = new List<string>(1) { Plugin.ConfigFiles, };
        /// <summary>
        /// Starts false and is set only in InitConfig, from the reset flags.
        /// </summary>
        public static bool TimedReset { get; private set; } = false;
        
        /// Setup config directory
        private static void CreateDirectories(string path)
        {
            // CreateDirectory also builds any missing parent folders of the path.
            if (!System.IO.Directory.Exists(path)) System.IO.Directory.CreateDirectory(path);
        }

        /// <summary>
        /// This makes sure that the config file uses the original ordering.
        /// </summary>
        private static void ReorderConfigSections()
        {
            // Works on CrimsonShards.cfg only, the same file that InitConfigEntry copies values
            // from.
            var originalConfigPath = System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "CrimsonShards.cfg");
            // With no file there is nothing to reorder, and none is created here.
            if (!System.IO.File.Exists(originalConfigPath)) return;
            // The whole file is read into memory first, because the writer below truncates it
            // before anything is written back.
            var lines = System.IO.File.ReadAllLines(originalConfigPath).ToList();
            var sections = new Dictionary<string, List<string>>();
            // Starts empty, so any lines before the first section header are skipped and are not
            // written back.
            string currentSection = "";

            foreach (var line in lines)
            {
                // Any line starting with a bracket counts as a header; Trim strips the brackets,
                // so [Config] becomes the key Config.
                if (line.StartsWith("["))
                {
                    currentSection = line.Trim('[', ']');
                    // A header that appears twice replaces the earlier list, so only the lines of
                    // its last occurrence survive.
                    sections[currentSection] = new List<string> { line };
                }
                else if (!string.IsNullOrWhiteSpace(currentSection))
                {
                    // Blank lines and comment lines are kept with their section, so setting
                    // descriptions move along with it.
                    sections[currentSection].Add(line);
                }
            }

            // Passing false overwrites the file; disposing the writer at the end of the method
            // flushes what was written.
            using var writer = new System.IO.StreamWriter(originalConfigPath, false);
            // Writing follows OrderedSections, so a section whose name is not in that list, such
            // as [Extra], is dropped from the file.
            foreach (var section in OrderedSections)
            {
                // Absent sections are skipped, for example Integrations when CrimsonLog is not in
                // use.
                if (sections.ContainsKey(section))
                {
                    foreach (var line in sections[section])
                    {
                        writer.WriteLine(line);
                    }

                    // One extra empty line is written after every section that was present.
                    writer.WriteLine(); // Add empty line after each section
                }
            }
        }
    }
}
