/*
 * Server coin pickup that forces its collider into a trigger. When a collider with requiredTag
 * enters, it despawns itself through NetworkSpawnServer, using the NetId from its
 * NetworkSpawnLink.
 */
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    [RequireComponent(typeof(Collider))]
    public class CoinServerBehaviour : MonoBehaviour
    {
        [Tooltip("Only react to colliders with this tag (leave empty to allow any).")]
        public string requiredTag = "Player";

        NetworkSpawnLink link;

        void Awake()
        {
            // Make sure the collider is a trigger
            var col = GetComponent<Collider>();
            col.isTrigger = true;

            // Only the component reference is cached; its NetId is read at trigger time.
            link = GetComponent<NetworkSpawnLink>();
            if (link == null)
                Debug.LogWarning("[CoinServerBehaviour] Missing NetworkSpawnLink on server coin prefab.");
        }

        void OnTriggerEnter(Collider other)
        {
            // Optional tag filter
            if (!string.IsNullOrEmpty(requiredTag) && !other.CompareTag(requiredTag))
                return;

            // A NetId of 0 means the link has not been initialised, so there is nothing to despawn
            // yet.
            if (link == null || link.NetId == 0)
            {
                Debug.LogWarning("[CoinServerBehaviour] No netId set yet; cannot despawn.");
                return;
            }

            // This is SERVER-ONLY code (lives only in SERVER objects)
            if (NetworkSpawnServer.Instance != null)
            {
                NetworkSpawnServer.Instance.Despawn(link.NetId);
            }
        }
    }
}
