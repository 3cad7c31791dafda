/*
 * Server handler for TryPlace requests: it reads prefab id, position and rotation, then applies
 * the optional distance and overlap checks configured on the scene's ServerPlacementSystemSimple.
 * If none of them reject the request, it spawns the prefab through NetworkSpawnServer. Rejected
 * requests are dropped with no reply to the client.
 */
using Riptide;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class ServerPlacementSystemSimple : MonoBehaviour
    {
        [Header("Optional sanity checks (can be all OFF)")]
        public bool checkMaxDistanceFromPlayer;
        public float maxDistanceFromPlayer = 12f;
        public bool checkBlockingOverlap;
        public LayerMask blockingMask = ~0;
        public bool requirePlaceableOnServerPrefab;

        [MessageHandler((ushort)PlaceClientToServerId.TryPlace)]
        static void OnTryPlace(ushort fromClientId, Message msg)
        {
            ushort prefabId = msg.GetUShort();
            Vector3 pos = msg.GetVector3();
            Quaternion rot = msg.GetQuaternion();

            // The handler is static, so it fetches the scene instance to read its settings; with
            // no instance, or no spawn server, every request is dropped.
            var sys = Object.FindFirstObjectByType<ServerPlacementSystemSimple>();
            if (sys == null || NetworkSpawnServer.Instance == null) return;

            // Optional: distance check vs the sender's player controller
            if (sys.checkMaxDistanceFromPlayer)
            {
                if (!ServerPlayer.List.TryGetValue(fromClientId, out var sp) || sp == null) return;
                // Example: with the default limit of 12, a request 13 units from the sender's
                // ServerPlayer is dropped.
                if (Vector3.Distance(sp.transform.position, pos) > sys.maxDistanceFromPlayer) return;
            }

            // Optional: overlap check against server prefab bounds
            if (sys.checkBlockingOverlap)
            {
                // Needs the NetworkSpawnRegistry used by NetworkSpawnServer
                if (!sys.TryGetRegistry(out var reg)) return;
                if (!reg.TryGetServerPrefab(prefabId, out var serverPrefab) || serverPrefab == null) return;

                var placeable = serverPrefab.GetComponent<Placeable>();
                // With requirePlaceableOnServerPrefab off, a prefab without a Placeable skips the
                // overlap test and is accepted.
                if (sys.requirePlaceableOnServerPrefab && (placeable == null || placeable.boundsCollider == null)) return;
                if (placeable != null)
                {
                    placeable.GetOverlapBoxParams(pos, rot, out var center, out var half, out var boxRot);
                    var cols = Physics.OverlapBox(center, half, boxRot, sys.blockingMask, QueryTriggerInteraction.Ignore);
                    // Any non-trigger collider on blockingMask inside the box rejects the request.
                    if (cols != null && cols.Length > 0) return; // blocked
                }
            }

            // Accept: spawn it as a network object (this will broadcast Obj/Spawn to all clients)
            NetworkSpawnServer.Instance.Spawn(prefabId, pos, rot);
        }

        // Tiny helper to read the registry that NetworkSpawnServer already has
        bool TryGetRegistry(out NetworkSpawnRegistry reg)
        {
            reg = null;
            var nss = NetworkSpawnServer.Instance;
            if (nss == null) return false;

            // Reads the private field via reflection
            var field = typeof(NetworkSpawnServer).GetField("registry", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (field == null) return false;
            reg = field.GetValue(nss) as NetworkSpawnRegistry;
            return reg != null;
        }
    }
}
