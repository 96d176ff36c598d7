// Stand-in for the helper library VAMP: the server world's EntityManager, component reads and writes, chat to
// players (printed to standard output, as the server stand-in shows what each player is sent), prefab names and
// the player's world zone.
using System;
using System.Linq;
using ProjectM.Network;
using ProjectM.Terrain;
using Stunlock.Core;
using Unity.Entities;
using VAMP.Data;
using VAMP.Utilities;

namespace VAMP
{
    public static class Core
    {
        public static EntityManager EntityManager { get; set; }
    }

    public static class Extensions
    {
        public static T Read<T>(this Entity entity) => EntityUtil.Read<T>(entity);

        public static void Write<T>(this Entity entity, T component) => EntityUtil.Write(entity, component);

        public static bool Has<T>(this Entity entity) => EntityUtil.Has<T>(entity);

        public static string LookupName(this PrefabGUID prefabGUID) =>
            typeof(Prefabs).GetFields().FirstOrDefault(field => prefabGUID.Equals(field.GetValue(null)))?.Name ?? prefabGUID.ToString();
    }
}

namespace VAMP.Utilities
{
    public static class EntityUtil
    {
        public static T Read<T>(Entity entity) => Core.EntityManager.GetComponentData<T>(entity);

        public static void Write<T>(Entity entity, T component) => Core.EntityManager.SetComponentData(entity, component);

        public static bool Has<T>(Entity entity) => Core.EntityManager.HasComponent<T>(entity);
    }

    public static class ChatUtil
    {
        public static void SystemSendUser(User user, string message) => Console.WriteLine($"[to {user.CharacterName}] {message}");

        public static void SystemSendAll(string message) => Console.WriteLine($"[to all] {message}");
    }

    public static class DevUtil
    {
        public static void Dump(Entity entity, string name) => Console.WriteLine($"{name}: {entity}");
    }
}

namespace VAMP.Data
{
    public static class Prefabs
    {
        public static readonly PrefabGUID TM_Castle_Container_Specialized_Soulshards_Dracula = new(1001);
        public static readonly PrefabGUID TM_Castle_Container_Specialized_Soulshards_Manticore = new(1002);
        public static readonly PrefabGUID TM_Castle_Container_Specialized_Soulshards_Monster = new(1003);
        public static readonly PrefabGUID TM_Castle_Container_Specialized_Soulshards_Solarus = new(1004);
        public static readonly PrefabGUID TM_Castle_Container_Specialized_Soulshards_Morgana = new(1005);
        public static readonly PrefabGUID Item_MagicSource_SoulShard_Dracula = new(2001);
        public static readonly PrefabGUID Item_MagicSource_SoulShard_Manticore = new(2002);
        public static readonly PrefabGUID Item_MagicSource_SoulShard_Monster = new(2003);
        public static readonly PrefabGUID Item_MagicSource_SoulShard_Solarus = new(2004);
        public static readonly PrefabGUID Item_MagicSource_SoulShard_Morgana = new(2005);
    }
}

namespace VAMP.Services
{
    public static class PlayerService
    {
        public static Player PlayerFromUser(User user) => new(user);
    }

    public record Player(User User)
    {
        public WorldRegionType GetWorldZone() => EntityUtil.Read<CurrentWorldRegion>(User.LocalCharacter._Entity).Value;
    }
}
