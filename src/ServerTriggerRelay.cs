/*
 * Fans Unity trigger events out to every IServerTriggerAction on the same GameObject, passing
 * along the collider and this object's NetworkSpawnLink. Events are relayed only while the local
 * Riptide server is running and the collider passes the tag filter, so a peer that is only a
 * client ignores them.
 */
using Riptide;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    [RequireComponent(typeof(Collider))]
    public class ServerTriggerRelay : MonoBehaviour
    {
        [Tooltip("If set, only colliders with this tag will be relayed.")]
        public string requiredTag = "Player";

        private IServerTriggerAction[] _actions;
        private NetworkSpawnLink _link;

        void Awake()
        {
            var col = GetComponent<Collider>();
            // Forced to be a trigger so Unity raises OnTriggerEnter and OnTriggerExit instead of
            // collision events.
            col.isTrigger = true;

            // Collected once; actions added to the object after Awake are not called.
            _actions = GetComponents<IServerTriggerAction>();
            _link = GetComponent<NetworkSpawnLink>();
            if (_link == null)
                Debug.LogWarning("[ServerTriggerRelay] Missing NetworkSpawnLink; actions may not have a netId.");
        }

        void OnTriggerEnter(Collider other)
        {
            Debug.Log("[ServerTriggerRelay] OnTriggerEnter: " + other.name);
            // --- Server-only translator for headless builds ---
        if (!IsServerRunning()) return;
        Debug.Log("[ServerTriggerRelay] OnTriggerEnter on the server: " + other.name);

            if (!PassesTag(other)) return;
        Debug.Log("[ServerTriggerRelay] OnTriggerEnter passed the tag filter: " + other.name);

            for (int i = 0; i < _actions.Length; i++)
            {
                // Actions run in GetComponents order, and each receives the same link, which may
                // be null.
                _actions[i].OnServerTriggerEnter(other, _link);
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (!IsServerRunning()) return;
            if (!PassesTag(other)) return;

            for (int i = 0; i < _actions.Length; i++)
            {
                _actions[i].OnServerTriggerExit(other, _link);
            }
        }

        bool PassesTag(Collider other)
        {
            // An empty or null tag lets every collider through.
            return string.IsNullOrEmpty(requiredTag) || other.CompareTag(requiredTag);
        }
        bool IsServerRunning()
        {
            return NetworkManager.Singleton != null
                && NetworkManager.Singleton.Server != null
                && NetworkManager.Singleton.Server.IsRunning;
        }
    }
}
