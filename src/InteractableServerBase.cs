/*
 * Base for server-side interactables. It caches the object's NetworkSpawnLink and registers itself
 * with ServerInteractSystem under the link's net id once that id is non-zero, then unregisters on
 * disable. Subclasses implement OnInteract and call CanInteract first. CanInteract rejects null
 * players and, when requiredDistance is positive, any player farther away than that.
 */
using System.Collections;
using UnityEngine;

    namespace Riptide.Demos.Steam.PlayerHosted
    {
        [RequireComponent(typeof(NetworkSpawnLink))]
        [DisallowMultipleComponent]
        public abstract class InteractableServerBase : MonoBehaviour
        {
            protected NetworkSpawnLink link;
            /// <summary>
            /// Set only after Register ran, so OnDisable unregisters only what was actually
            /// registered.
            /// </summary>
            private bool _registered;

            [Header("Interaction Rules")]
            [Tooltip("Max distance (in meters) the player must be within to interact. Set <= 0 to skip distance check.")]
            public float requiredDistance = 3f;

            // Central entry called by the server interaction system.
            public abstract void OnInteract(ServerPlayer player);

            protected virtual void Awake()
            {
                link = GetComponent<NetworkSpawnLink>();
            }

            protected virtual void OnEnable()
            {
                // Link.NetId may be set at the end of Spawn(); wait until valid.
                StartCoroutine(RegisterWhenReady());
            }

            protected virtual void OnDisable()
            {
                if (_registered && link != null && link.NetId != 0)
                    ServerInteractSystem.Unregister(link.NetId, this);
                _registered = false;
            }

            private IEnumerator RegisterWhenReady()
            {
                // Polls once per frame until the link reports a non-zero id.
                while (link == null || link.NetId == 0)
                    yield return null;

                ServerInteractSystem.Register(link.NetId, this);
                _registered = true;
            }

            public virtual bool CanInteract(ServerPlayer player)
            {
                if (player == null) return false;

                if (requiredDistance > 0f)
                {
                    // Distance is full 3D, so height counts; e.g. a player 2 m away horizontally
                    // and 3 m above is about 3.6 m away, outside the default 3 m.
                    float d = Vector3.Distance(player.transform.position, transform.position);
                    if (d > requiredDistance) return false;
                }

                return true;
            }
        }
    }
