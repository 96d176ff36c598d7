// Stand-in for the game's dedicated server, the host's part only: it makes the world, loads the plug-in as the
// mod loader would, then plays what the players do, one line of standard input each:
//   join NAME | pedestal NAME SHARD | give NAME SHARD | shadow NAME | say NAME TEXT | teleport NAME [portal]
// SHARD is dracula, manticore, monster, solarus or morgana. It prints what each player is sent and where a
// teleport left the player.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using CrimsonShards;
using ProjectM;
using ProjectM.CastleBuilding;
using ProjectM.Gameplay.Scripting;
using ProjectM.Gameplay.Systems;
using ProjectM.Network;
using ProjectM.Terrain;
using ProjectM.Tiles;
using Stunlock.Core;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using VAMP;
using VAMP.Data;
using VampireCommandFramework;

namespace Server;

public class Server
{
    private static readonly float3 Waypoint = new(100, 0, 100);
    private readonly Dictionary<string, Entity> users = new();
    private readonly TeleportationRequestSystem teleportationRequestSystem;

    public Server()
    {
        Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
        Core.EntityManager = new EntityManager();
        teleportationRequestSystem = new TeleportationRequestSystem(Core.EntityManager);
        new Plugin().Load();
    }

    public static void Main()
    {
        var server = new Server();
        for (string line; (line = Console.ReadLine()) != null;)
        {
            try { server.Execute(line); }
            catch (Exception e) { Console.WriteLine($"Cannot do \"{line}\": {e.Message}"); }
        }
    }

    public static Entity Spawn(params object[] components)
    {
        var entity = Core.EntityManager.CreateEntity();
        foreach (var component in components) Core.EntityManager.AddComponentData(entity, component);
        return entity;
    }

    public void Execute(string line)
    {
        var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words[0] == "join")
        {
            var character = Spawn(new PlayerCharacter { Name = words[1] }, new Translation(), new LastTranslation(),
                new InventoryBuffer { Items = [] }, new CurrentWorldRegion());
            var joined = Spawn(new User
            {
                CharacterName = words[1],
                PlatformId = (ulong)users.Count + 1,
                LocalCharacter = new NetworkedEntity { _Entity = character }
            });
            users[words[1]] = joined;
            character.Write(character.Read<PlayerCharacter>() with { UserEntity = joined });
            Console.WriteLine($"{words[1]} joined.");
            return;
        }

        var userEntity = users[words[1]];
        var user = userEntity.Read<User>();
        var player = user.LocalCharacter._Entity;
        switch (words[0])
        {
            case "pedestal":
                Spawn(Prefab("TM_Castle_Container_Specialized_Soulshards_", words[2]), new TileModel(), new CastleBuildingAttachSettings(),
                    new NameableInteractable(), new Interactable(), new UserOwner { Owner = new NetworkedEntity { _Entity = userEntity } });
                break;
            case "give":
                player.Read<InventoryBuffer>().Items.Add(Prefab("Item_MagicSource_SoulShard_", words[2]));
                break;
            case "shadow":
                player.Write(new CurrentWorldRegion { Value = WorldRegionType.ShadowPlane });
                break;
            case "say" when words[2].StartsWith('.'):
                CommandRegistry.Handle(user, words[2]);
                break;
            case "say":
                Console.WriteLine($"{words[1]}: {words[2]}");
                break;
            case "teleport":
                var from = Spawn(player.Read<Translation>());
                if (words.Length > 2 && words[2] == "portal") Core.EntityManager.AddComponentData(from, new Script_Dracula_EndGamePortal_Tag());
                Spawn(new TeleportationRequest { PlayerEntity = player, FromTarget = from, ToTarget = Spawn(new Translation { Value = Waypoint }) });
                // The request is handled at once by this single OnUpdate call, not by a world that
                // runs systems each frame as the game does.
                teleportationRequestSystem.OnUpdate();
                var position = player.Read<Translation>().Value;
                Console.WriteLine($"{words[1]} is at {position.x}, {position.y}, {position.z}.");
                break;
            default:
                throw new ArgumentException($"unknown action {words[0]}");
        }
    }

    private static PrefabGUID Prefab(string prefix, string shard) =>
        (PrefabGUID)typeof(Prefabs).GetFields().Single(field => field.Name.Equals(prefix + shard, StringComparison.OrdinalIgnoreCase)).GetValue(null);
}
