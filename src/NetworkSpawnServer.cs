/*
 * Keeps every spawned server copy by network id and mirrors spawns and despawns to the clients
 * listed in _snapshotClients. A RequestSpawnSnapshot sends the asking client one SpawnObject per
 * live object, then SnapshotDone, and only then lists the client. This whole sequence runs in one
 * handler call inside the server's Update, so no Spawn or Despawn can fall between the snapshot
 * and the listing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Spawns and despawns the server copies of network objects and tells the clients. A client gets
    /// spawn and despawn messages once it has asked for its snapshot, so no object reaches it twice.
    /// </summary>
    public class NetworkSpawnServer : MonoBehaviour
    {
        public static NetworkSpawnServer Instance { get; private set; }

        [Header("Assign registry asset")]
        [SerializeField] private NetworkSpawnRegistry registry;

        private readonly Dictionary<uint, NetworkSpawnLink> _spawned = new Dictionary<uint, NetworkSpawnLink>();
        private readonly HashSet<ushort> _snapshotClients = new HashSet<ushort>();
        /// <summary>
        /// Ids start at 1 and are never reused, so 0 is free to mean a failed Spawn.
        /// </summary>
        private uint _nextNetId = 1;

        private void Awake()
        {
            // A second instance destroys its whole GameObject and keeps the first as Instance.
            if (Instance && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
        }

        private void Start()
        {
            // A client id that is freed may be given to a new client, which must ask again.
            NetworkManager.Singleton.Server.ClientDisconnected += clientId => _snapshotClients.Remove(clientId);
        }

        public uint Spawn(ushort prefabId, Vector3 position, Quaternion rotation)
        {
            if (!registry.TryGetServerPrefab(prefabId, out var prefab))
            {
                Debug.LogError($"[NetworkSpawnServer] Missing server prefab for {prefabId}");
                return 0;
            }

            uint netId = _nextNetId++;
            var go = Instantiate(prefab, position, rotation);
            go.name = $"[SRV] NetObj {netId} (id {prefabId})";

            var link = go.GetComponent<NetworkSpawnLink>();
            // Covers a server prefab that lacks a link; those registered through DemoScene already
            // have one.
            if (link == null) link = go.AddComponent<NetworkSpawnLink>();
            link.Init(netId, prefabId);

            _spawned[netId] = link;
            // Clients still waiting for their snapshot are skipped here; they get this object in
            // the snapshot instead.
            SendToSnapshotClients(SpawnMessage(link));
            return netId;
        }

        public void Despawn(uint netId)
        {
            // An unknown or already despawned id is ignored. The link may already be destroyed
            // (Unity's null), and the despawn is still sent.
            if (!_spawned.Remove(netId, out var link)) return;
            if (link) Destroy(link.gameObject);

            var m = Message.Create(MessageSendMode.Reliable, ObjServerToClientId.DespawnObject);
            m.AddUInt(netId);
            SendToSnapshotClients(m);
        }

        public bool IsSpawned(uint netId)
        {
            return _spawned.ContainsKey(netId);
        }

        private Message SpawnMessage(NetworkSpawnLink link)
        {
            var m = Message.Create(MessageSendMode.Reliable, ObjServerToClientId.SpawnObject);
            m.AddUInt(link.NetId);
            m.AddUShort(link.PrefabId);
            // The field order is id, prefab id, position, rotation, which is the order the client
            // must read.
            m.AddVector3(link.transform.position);
            m.AddQuaternion(link.transform.rotation);
            return m;
        }

        private void SendToSnapshotClients(Message m)
        {
            foreach (ushort clientId in _snapshotClients)
                NetworkManager.Singleton.Server.Send(m, clientId);
        }

        [MessageHandler((ushort)ObjClientToServerId.RequestSpawnSnapshot)]
        private static void OnRequestSpawnSnapshot(ushort fromClientId, Message m)
        {
            var server = NetworkManager.Singleton.Server;
            foreach (var link in Instance._spawned.Values)
                server.Send(Instance.SpawnMessage(link), fromClientId);
            server.Send(Message.Create(MessageSendMode.Reliable, ObjServerToClientId.SnapshotDone), fromClientId);
            // Listed last, after SnapshotDone, so every later spawn or despawn reaches this client
            // after its snapshot.
            Instance._snapshotClients.Add(fromClientId);
        }
    }
}
