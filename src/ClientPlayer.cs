using System.Collections.Generic;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// A client's copy of a player. Its controller is inactive in the prefab and comes to life only
    /// once the player is listed, so that EnableOnlyForLocalClient can tell whose it is.
    /// </summary>
    public class ClientPlayer : MonoBehaviour
    {
        public static Dictionary<ushort, ClientPlayer> list = new Dictionary<ushort, ClientPlayer>();

        [SerializeField] private PlayerUIManager uiManager;
        [Tooltip("Camera, interaction and placement; inactive in the prefab.")]
        [SerializeField] private GameObject controller;

        public ushort Id { get; private set; }
        public string Username { get; private set; }

        private void OnDestroy()
        {
            if (list.TryGetValue(Id, out ClientPlayer player) && player == this)
                list.Remove(Id);
        }

        [MessageHandler((ushort)ServerToClientId.SpawnPlayer)]
        private static void SpawnPlayer(Message message)
        {
            Spawn(message.GetUShort(), message.GetString(), message.GetVector3());
        }

        private static void Spawn(ushort id, string username, Vector3 position)
        {
            ClientPlayer player = Instantiate(NetworkManager.Singleton.ClientPlayerPrefab, position, Quaternion.identity).GetComponent<ClientPlayer>();
            player.name = $"[CLI] Player {id} ({username})";
            player.Id = id;
            player.Username = username;

            list.Add(id, player);
            player.uiManager.SetName(username);
            player.controller.SetActive(true);
        }
    }
}
