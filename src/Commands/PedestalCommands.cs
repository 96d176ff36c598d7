/*
 * Handles the "pedestals who" chat command (shorthand "w"), which lists the distinct character
 * names of players who own a soulshard pedestal. It builds a query over owned, nameable castle
 * tile entities once, caches it in static fields, and then keeps only entities whose prefab is one
 * of five soulshard container prefabs. Owner names are collected in the order they are first
 * found. If the whole list fits within 460 characters it goes out as one reply; otherwise it is
 * split over several replies, with the header on the first and the total on the last. The
 * temporary entity array is disposed before either return.
 */
using Unity.Transforms;
using VampireCommandFramework;
using VAMP;
using VAMP.Data;
using VAMP.Utilities;
using VAMP.Services;
using ProjectM.Network;
using ProjectM;
using Unity.Entities;
using Stunlock.Core;
using Unity.Mathematics;
using System.Collections.Generic;
using System.Text;

namespace CrimsonShards.Commands;

[CommandGroup("pedestals")]
static class PedestalCommands
{
    #region Who

    /// <summary>
    /// Cached between calls and created on the first WhoHas call; queryInitialized guards it so the
    /// query is built only once per process.
    /// </summary>
    private static EntityQuery pedestalQuery;
    private static bool queryInitialized = false;

    /// <summary>
    /// Prefab templates and disabled entities match too, so the query alone does not narrow the set
    /// to live pedestals; the prefab GUID and owner checks below do the filtering.
    /// </summary>
    private static EntityQueryDesc pedestalQueryDesc = new EntityQueryDesc()
    {
        All = new ComponentType[]
        {
            ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<PrefabGUID>()),
            ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<ProjectM.Tiles.TileModel>()),
            ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<ProjectM.CastleBuilding.CastleBuildingAttachSettings>()),
            ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<NameableInteractable>()),
            ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<Interactable>()),
            ComponentType.ReadOnly(Il2CppInterop.Runtime.Il2CppType.Of<UserOwner>()),
        },
        Options = EntityQueryOptions.IncludePrefab | EntityQueryOptions.IncludeDisabledEntities
    };

    [Command("Who", shortHand: "w")]
    public static void WhoHas(ChatCommandContext ctx)
    {
        // Initialize query only once
        if (!queryInitialized)
        {
            pedestalQuery = VAMP.Core.EntityManager.CreateEntityQuery(new EntityQueryDesc[] { pedestalQueryDesc });
            queryInitialized = true;
        }

        // A Temp allocation, so it must be disposed on every path out of the method, which happens
        // at the early return and at the end.
        var entities = pedestalQuery.ToEntityArray(Unity.Collections.Allocator.Temp);
        var ownerNames = new List<string>();

        foreach (var entity in entities)
        {
            // The try sits around each entity, so a failed component read is logged and only that
            // entity is skipped; the rest of the list is still built.
            try
            {
                PrefabGUID prefabGUID = EntityUtil.Read<PrefabGUID>(entity);
                
                // Check for valid shard pedestal prefab types (Dracula, Manticore, Monster, Solarus, Morgana)
                if (prefabGUID == Prefabs.TM_Castle_Container_Specialized_Soulshards_Dracula ||
                    prefabGUID == Prefabs.TM_Castle_Container_Specialized_Soulshards_Manticore ||
                    prefabGUID == Prefabs.TM_Castle_Container_Specialized_Soulshards_Monster ||
                    prefabGUID == Prefabs.TM_Castle_Container_Specialized_Soulshards_Solarus ||
                    prefabGUID == Prefabs.TM_Castle_Container_Specialized_Soulshards_Morgana)
                {
                    
                    // Get the owner entity
                    var castleOwner = EntityUtil.Read<UserOwner>(entity);
                    
                    // Pedestals with no owner entity, or whose owner entity no longer exists, add
                    // nothing to the list.
                    if (castleOwner.Owner._Entity != Entity.Null)
                    {
                        // Check if the owner entity exists before trying to read it
                        if (VAMP.Core.EntityManager.Exists(castleOwner.Owner._Entity))
                        {
                            // Get owner's character name from network User component
                            var ownerUser = EntityUtil.Read<User>(castleOwner.Owner._Entity);
                            string ownerName = ownerUser.CharacterName.ToString();
                            
                            // Add unique names
                            if (!string.IsNullOrEmpty(ownerName) && !ownerNames.Contains(ownerName))
                            {
                                ownerNames.Add(ownerName);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Plugin.LogInstance.LogError($"Error processing pedestal entity: {ex.Message}");
            }
        }

        // This is also reached when pedestals exist but none has an existing owner with a
        // non-empty name.
        if (ownerNames.Count == 0)
        {
            ctx.Reply("No pedestals exist.");
            entities.Dispose();
            return;
        }

        // Build the message with proper chat limits (460 chars per message)
        string header = "<color=white>Pedestals Owned By:</color>\n";
        // The leading newline, together with the "\n" placed before it in fullMessage, leaves a
        // blank line between the names and the total.
        string totalLine = $"\n<color=white>Total:</color> {ownerNames.Count}";
        string namesList = string.Join(", ", ownerNames);
        string fullMessage = $"{header}\n{namesList}\n{totalLine}";

        const int maxChatLength = 460;

        // If message fits in one chat message, send it directly
        if (fullMessage.Length <= maxChatLength)
        {
            ctx.Reply(fullMessage);
        }
        else
        {
            // Split the names list across multiple messages
            var messageBuilder = new StringBuilder();
            bool isFirstMessage = true;

            foreach (var name in ownerNames)
            {
                string prefix = isFirstMessage ? $"{header}\n" : "";
                // The candidate is measured together with the header (first chunk only) and the
                // total line, so each chunk keeps room for the total even though only the last
                // chunk prints it.
                string proposedMessage = $"{messageBuilder}{(messageBuilder.Length > 0 ? ", " : "")}{name}";
                string messageToCheck = $"{prefix}{proposedMessage}\n{totalLine}";

                // If adding this name would exceed the limit, send current message and start new one
                if (messageBuilder.Length > 0 && messageToCheck.Length > maxChatLength)
                {
                    // Flushed chunks get the header only if they are the first, and never get the
                    // total. For example, if adding C would overflow after "A, B", the reply is
                    // "header\nA, B" and C starts the next chunk.
                    string messageToSend = isFirstMessage ? $"{header}\n{messageBuilder}" : messageBuilder.ToString();
                    ctx.Reply(messageToSend);
                    messageBuilder.Clear();
                    isFirstMessage = false;
                }

                // Add the name to current message
                if (messageBuilder.Length > 0)
                {
                    messageBuilder.Append(", ");
                }
                messageBuilder.Append(name);
            }

            // Send the final message with total appended
            if (messageBuilder.Length > 0)
            {
                // The header appears here only when no earlier chunk was flushed, which happens
                // for a single over-long name.
                string finalPrefix = isFirstMessage ? $"{header}\n" : "";
                string finalMessage = $"{finalPrefix}{messageBuilder}\n{totalLine}";
                ctx.Reply(finalMessage);
            }
        }
        
        entities.Dispose();
    }
    #endregion
}
