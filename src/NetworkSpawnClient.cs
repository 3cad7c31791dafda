/*
 * Client half of the network spawn protocol: Riptide handlers create client prefabs from
 * SpawnObject messages, tag them with a ClientNetObjectLink, track them by netId and destroy them
 * on DespawnObject. The handlers are static, so they reach the registry through the singleton
 * Instance, while the object table is static.
 */
using Riptide;
using System.Collections.Generic;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class NetworkSpawnClient : MonoBehaviour
    {
        public static NetworkSpawnClient Instance { get; private set; }

        [Header("Assign registry asset")]
        [SerializeField] private NetworkSpawnRegistry registry;

        /// <summary>
        /// Static netId-to-object table shared by both handlers; it is not tied to the component's
        /// lifetime.
        /// </summary>
        private static readonly Dictionary<uint, GameObject> instances = new();

        void Awake()
        {
            // A second copy destroys its whole GameObject, so Instance keeps pointing at the
            // first.
            if (Instance && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
        }

        [MessageHandler((ushort)ObjServerToClientId.SpawnObject)]
        private static void OnSpawn(Message m)
        {
            // Read order is netId uint, prefab id ushort, position, rotation, and must match the
            // order the server writes.
            uint netId = m.GetUInt();
            ushort prefabId = m.GetUShort();
            Vector3 pos = m.GetVector3();
            Quaternion rot = m.GetQuaternion();

            if (Instance.registry.TryGetClientPrefab(prefabId, out var prefab))
            {
                var go = Instantiate(prefab, pos, rot);
                go.name = $"[CLI] NetObj {netId} (id {prefabId})";

                // Ensure the link component is present & populated
                var link = go.GetComponent<ClientNetObjectLink>();
                if (link == null) link = go.AddComponent<ClientNetObjectLink>();
                link.Init(netId, prefabId);

                instances[netId] = go;
            }
            else
            {
                Debug.LogError($"[NetworkSpawnClient] Missing client prefab for {prefabId}");
            }
        }

        [MessageHandler((ushort)ObjServerToClientId.DespawnObject)]
        private static void OnDespawn(Message m)
        {
            uint netId = m.GetUInt();
            if (instances.TryGetValue(netId, out var go))
            {
                // The Unity null check skips Destroy if the object is already gone, but the entry
                // is removed either way.
                if (go) Destroy(go);
                instances.Remove(netId);
            }
        }

        [MessageHandler((ushort)ObjServerToClientId.SnapshotDone)]
        private static void OnSnapshotDone(Message m)
        {
        }
    }
}
