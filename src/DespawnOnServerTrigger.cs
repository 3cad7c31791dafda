/*
 * Server trigger action that despawns its own networked object by NetId when something enters,
 * optionally only once; exits do nothing.
 */
using Riptide;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class DespawnOnServerTrigger : MonoBehaviour, IServerTriggerAction
    {
        [Tooltip("If true, only despawn the first time; subsequent enters ignored.")]
        public bool onlyOnce = true;

        private bool _consumed;

        public void OnServerTriggerEnter(Collider other, NetworkSpawnLink link)
        {
            Debug.Log("[DespawnOnServerTrigger] OnServerTriggerEnter: " + other.name);

            // With onlyOnce false, every enter sends a despawn; with it true, the first enter that
            // gets past the NetId check sets _consumed, and later enters return here.
            if (_consumed && onlyOnce) return;
            if (link == null || link.NetId == 0) return;

            if (NetworkSpawnServer.Instance != null)
            {
                NetworkSpawnServer.Instance.Despawn(link.NetId);
            }

            _consumed = true;
        }

        public void OnServerTriggerExit(Collider other, NetworkSpawnLink link)
        {
            // no-op for simple coin
        }
    }
}
