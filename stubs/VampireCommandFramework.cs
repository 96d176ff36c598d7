// Stand-in for the chat command framework VampireCommandFramework: registers the [Command] methods of
// [CommandGroup] classes and runs the one a chat line names (".group command", long or short names).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using ProjectM.Network;
using VAMP.Utilities;

namespace VampireCommandFramework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandGroupAttribute(string name, string shortHand = null) : Attribute
    {
        public string Name { get; } = name;
        public string ShortHand { get; } = shortHand;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute(string name, string shortHand = null) : Attribute
    {
        public string Name { get; } = name;
        public string ShortHand { get; } = shortHand;
    }

    public class ChatCommandContext(User user)
    {
        public User User { get; } = user;

        public void Reply(string message) => ChatUtil.SystemSendUser(User, message);
    }

    public static class CommandRegistry
    {
        /// <summary>Each command under every "group command" spelling, in lower case.</summary>
        private static readonly Dictionary<string, MethodInfo> commands = new();

        /// <summary>Registers the commands of the calling plug-in's assembly.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterAll()
        {
            foreach (var type in Assembly.GetCallingAssembly().GetTypes())
            {
                var group = type.GetCustomAttribute<CommandGroupAttribute>();
                if (group == null) continue;
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    var command = method.GetCustomAttribute<CommandAttribute>();
                    if (command == null) continue;
                    foreach (var groupName in new[] { group.Name, group.ShortHand }.Where(name => name != null))
                    {
                        foreach (var commandName in new[] { command.Name, command.ShortHand }.Where(name => name != null))
                        {
                            commands[$"{groupName} {commandName}".ToLowerInvariant()] = method;
                        }
                    }
                }
            }
        }

        /// <summary>Runs the command that a chat line starting with '.' names, for the user who typed it.</summary>
        public static void Handle(User user, string line)
        {
            var ctx = new ChatCommandContext(user);
            var words = line.TrimStart('.').ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2 || !commands.TryGetValue($"{words[0]} {words[1]}", out var method))
            {
                ctx.Reply($"Command not found: {line}");
                return;
            }
            method.Invoke(null, [ctx]);
        }
    }
}
