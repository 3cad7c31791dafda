/*
 * Runs a Riptide server and client in one object and ticks both every frame, so every message
 * handler runs inside Update. Hosting completes only in Steam's LobbyCreated callback. There the
 * server starts, its address is published, and the host's own client joins through that address
 * like any other. Disconnects on either side destroy the matching player object.
 */
using Steamworks;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Owns the Riptide server and client and ticks them every frame. Hosting creates a public Steam
    /// lobby, starts the server and writes its address into the lobby; a player who enters a lobby
    /// without hosting connects to that address.
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        public const string HostAddressKey = "HostAddress";

        public static NetworkManager Singleton { get; private set; }

        [Header("Connection")]
        [SerializeField] private ushort port = 7777;
        /// <summary>
        /// Used both as the lobby's member limit and as the server's client limit.
        /// </summary>
        [SerializeField] private ushort maxClientCount = 4;
        [Tooltip("Address the host writes into its lobby; joining players connect to it.")]
        [SerializeField] private string hostAddress = "127.0.0.1";

        [Header("Players")]
        [SerializeField] private GameObject serverPlayerPrefab;
        [SerializeField] private GameObject clientPlayerPrefab;
        [SerializeField] private Transform spawnPoint;

        public GameObject ServerPlayerPrefab => serverPlayerPrefab;
        public GameObject ClientPlayerPrefab => clientPlayerPrefab;
        public Transform SpawnPoint => spawnPoint;

        public Server Server { get; private set; }
        public Client Client { get; private set; }

        /// <summary>
        /// The Callbacks must stay referenced for Steam to keep delivering them.
        /// </summary>
        private Callback<LobbyCreated_t> _lobbyCreated;
        private Callback<LobbyEnter_t> _lobbyEntered;
        private bool _isHosting;

        private void Awake()
        {
            Singleton = this;
            Server = new Server();
            Client = new Client();
            Server.ClientDisconnected += OnServerClientDisconnected;
            Client.Connected += OnClientConnected;
            Client.ClientDisconnected += OnOtherClientDisconnected;

            _lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
            _lobbyEntered = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
        }

        private void Update()
        {
            // Received messages and their handlers are processed only here, once per frame, server
            // first.
            Server.Update();
            Client.Update();
        }

        private void OnDestroy()
        {
            Server.Stop();
            Client.Disconnect();
            if (Singleton == this) Singleton = null;
        }

        public void StartHost()
        {
            // Set before the request because Steam also enters the creator into its new lobby. The
            // flag makes OnLobbyEntered ignore that entry, so the host does not connect a second
            // time.
            _isHosting = true;
            SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, maxClientCount);
        }

        private void OnLobbyCreated(LobbyCreated_t callback)
        {
            // A failed creation does nothing more: no server starts and _isHosting stays true.
            if (!_isHosting || callback.m_eResult != EResult.k_EResultOK) return;

            var lobbyId = new CSteamID(callback.m_ulSteamIDLobby);
            string address = $"{hostAddress}:{port}";
            Server.Start(port, maxClientCount);
            SteamMatchmaking.SetLobbyData(lobbyId, HostAddressKey, address);
            Debug.Log($"[NetworkManager] Hosting lobby {lobbyId} at {address}");
            Client.Connect(address);
        }

        private void OnLobbyEntered(LobbyEnter_t callback)
        {
            if (_isHosting) return;

            // Steam gives an empty string for a missing key; Client.Connect then fails for want of
            // a colon.
            string address = SteamMatchmaking.GetLobbyData(new CSteamID(callback.m_ulSteamIDLobby), HostAddressKey);
            Debug.Log($"[NetworkManager] Entered lobby {callback.m_ulSteamIDLobby}, connecting to {address}");
            Client.Connect(address);
        }

        private void OnClientConnected()
        {
            // Runs for the host's own client as well, so every player, host included, names
            // itself; ServerPlayer's PlayerName handler spawns the player from this name.
            Message message = Message.Create(MessageSendMode.Reliable, ClientToServerId.PlayerName);
            message.AddString(SteamFriends.GetPersonaName());
            Client.Send(message);
        }

        private void OnServerClientDisconnected(ushort clientId)
        {
            // Destroying the object lets ServerPlayer.OnDestroy remove its list entry.
            if (ServerPlayer.List.TryGetValue(clientId, out ServerPlayer player))
                Destroy(player.gameObject);
        }

        private void OnOtherClientDisconnected(ushort clientId)
        {
            // Same for the client copy; ClientPlayer.OnDestroy removes its list entry.
            if (ClientPlayer.list.TryGetValue(clientId, out ClientPlayer player))
                Destroy(player.gameObject);
        }
    }
}
