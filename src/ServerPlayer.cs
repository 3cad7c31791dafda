/*
 * Creates the server-side player when its client's PlayerName message arrives, lists it by client
 * id, and announces it. The newcomer is first sent every listed player, then all clients are sent
 * the newcomer. The spawn data is id, name and position, in the order ClientPlayer's SpawnPlayer
 * handler reads them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// The server's copy of a connected player, made when the client sends its name.
    /// </summary>
    public class ServerPlayer : MonoBehaviour
    {
        public static Dictionary<ushort, ServerPlayer> List { get; } = new Dictionary<ushort, ServerPlayer>();

        public ushort Id { get; private set; }
        public string Username { get; private set; }

        private void OnDestroy()
        {
            if (List.TryGetValue(Id, out ServerPlayer player) && player == this)
                List.Remove(Id);
        }

        [MessageHandler((ushort)ClientToServerId.PlayerName)]
        private static void Name(ushort fromClientId, Message message)
        {
            Spawn(fromClientId, message.GetString());
        }

        private static void Spawn(ushort id, string username)
        {
            NetworkManager network = NetworkManager.Singleton;
            // Every player starts at the spawn point.
            ServerPlayer player = Instantiate(network.ServerPlayerPrefab, network.SpawnPoint.position, Quaternion.identity).GetComponent<ServerPlayer>();
            player.name = $"[SRV] Player {id} ({username})";
            player.Id = id;
            player.Username = username;

            ServerPlayerCoins coins = player.GetComponent<ServerPlayerCoins>();
            // The coins component is optional; when present, it learns the player's id and name.
            if (coins != null)
            {
                coins.ConnectionId = id;
                coins.ConnectionUserName = username;
            }

            // The new client learns of the players already here, then everyone learns of the new one.
            foreach (ServerPlayer other in List.Values)
                network.Server.Send(other.AddSpawnData(Message.Create(MessageSendMode.Reliable, ServerToClientId.SpawnPlayer)), id);

            // Listed only after the loop, so the newcomer is not sent to itself twice: SendToAll
            // below includes it. Add throws on an id already listed, so a second PlayerName from
            // the same client gets no broadcast.
            List.Add(id, player);
            network.Server.SendToAll(player.AddSpawnData(Message.Create(MessageSendMode.Reliable, ServerToClientId.SpawnPlayer)));
        }

        private Message AddSpawnData(Message message)
        {
            message.AddUShort(Id);
            message.AddString(Username);
            message.AddVector3(transform.position);
            return message;
        }
    }
}
