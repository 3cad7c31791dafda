/*
 * Each frame this casts a ray or sphere from an aim transform and tracks the focusable
 * Interactable it hits, firing focus and hover events when that target changes. It also reads the
 * target's network ids from a ClientNetObjectLink found on the hit collider or its parents. When
 * the interact key or mouse button is pressed, it raises a local event and, if the client is
 * connected and the target has a NetId, sends a reliable TryInteract message carrying that NetId.
 * A cooldown limits how often presses are handled.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Put on your camera (or an aim transform) to detect Interactables in front of you.
    /// - Detects focus enter/exit locally
    /// - Optionally notifies server when you press an interact key (TryInteract)
    /// </summary>
    [DisallowMultipleComponent]
    public class RaycastInteractor : MonoBehaviour
    {
        [Header("Ray / Cast Settings")]
        [Tooltip("Usually your Camera transform.")]
        public Transform rayOrigin;
        public float maxDistance = 4f;
        /// <summary>
        /// The default ~0 sets every bit, so every layer is tested.
        /// </summary>
        public LayerMask interactableMask = ~0;

        public bool useSphereCast = false;
        public float sphereRadius = 0.15f;
        public bool includeTriggers = false;

        [Header("Interaction Input")]
        [Tooltip("Send TryInteract to server when input is pressed.")]
        public bool sendInteractToServer = true;

        [Tooltip("Use this key for interact (e.g., 'E').")]
        public bool useKey = true;
        public KeyCode key = KeyCode.E;

        [Tooltip("Also allow mouse button to interact.")]
        public bool useMouseButton = false;
        /// <summary>
        /// 0, 1 and 2 are the mouse button indices passed to Input.GetMouseButtonDown.
        /// </summary>
        [Range(0, 2)] public int mouseButton = 0;

        [Tooltip("Cooldown between interaction sends (seconds).")]
        public float interactCooldown = 0.15f;

        [Header("UI / Events")]
        public InteractableEvent onHoverEnter;
        public InteractableEvent onHoverExit;

        [Tooltip("Invoke when we locally attempted an interaction (input pressed).")]
        public InteractableEvent onInteractLocal;

        [Header("Debug")]
        public bool drawGizmos = true;

        // Exposed state
        public Interactable Current => _current;
        /// <summary>
        /// This is the point of the most recent cast hit. After a miss it is the default hit's
        /// point, Vector3.zero.
        /// </summary>
        public Vector3 HitPoint => _lastHit.point;

        [System.Serializable]
        public class InteractableEvent : UnityEvent<Interactable> { }

        private Interactable _current;
        /// <summary>
        /// This holds the hit from this frame's cast, even when the hit collider had no focusable
        /// Interactable.
        /// </summary>
        private RaycastHit _lastHit;

        /// <summary>
        /// This is the Time.time before which presses are ignored. It is set only after a handled
        /// press.
        /// </summary>
        private float _nextInteractTime;

        // Exposed for HUD/UI
        public uint CurrentNetId { get; private set; }
        public ushort CurrentPrefabId { get; private set; }

        private void Awake()
        {
            if (!rayOrigin)
            {
                // Without an explicit origin, the main camera is used, and if there is none, this
                // object's own transform.
                rayOrigin = Camera.main ? Camera.main.transform : transform;
            }
        }

        private void Update()
        {
            // 1) raycast
            Interactable hitInteractable = CastForInteractable(out _lastHit);

            // 2) focus enter/exit
            if (hitInteractable != _current)
            {
                // exit old
                if (_current != null)
                {
                    _current.onFocusExit?.Invoke();
                    onHoverExit?.Invoke(_current);
                }

                _current = hitInteractable;

                // enter new
                if (_current != null)
                {
                    _current.onFocusEnter?.Invoke();
                    onHoverEnter?.Invoke(_current);
                }
            }

            // Update exposed net fields
            if (_current != null)
            {
                // The link is searched from the collider that was hit this frame, so it can sit on
                // that object or any of its ancestors. Objects without a link report 0 for both
                // ids.
                ClientNetObjectLink link = _lastHit.collider
                    ? _lastHit.collider.GetComponentInParent<ClientNetObjectLink>()
                    : null;

                CurrentNetId = link ? link.NetId : 0;
                CurrentPrefabId = link ? link.PrefabId : (ushort)0;
            }
            else
            {
                CurrentNetId = 0;
                CurrentPrefabId = 0;
            }

            // 3) interaction input
            if (sendInteractToServer && _current != null && Time.time >= _nextInteractTime)
            {
                bool pressed = (useKey && Input.GetKeyDown(key)) ||
                               (useMouseButton && Input.GetMouseButtonDown(mouseButton));

                if (pressed)
                {
                    // Local event (UI friendly)
                    onInteractLocal?.Invoke(_current);

                    // Send to server if networking is running and we have a valid NetId
                    if (CurrentNetId != 0 && IsClientConnected())
                    {
                        Message m = Message.Create(
                            MessageSendMode.Reliable,
                            InteractClientToServerId.TryInteract
                        );

                        m.AddUInt(CurrentNetId);

                        NetworkManager.Singleton.Client.Send(m);
                    }

                    // The cooldown starts whether or not a message was sent. It is clamped to at
                    // least 0.01 s, so a cooldown of 0 still spaces presses 0.01 s apart, while
                    // 0.15 allows the next press 0.15 s later.
                    _nextInteractTime = Time.time + Mathf.Max(0.01f, interactCooldown);
                }
            }
        }

        private bool IsClientConnected()
        {
            return NetworkManager.Singleton != null &&
                   NetworkManager.Singleton.Client != null &&
                   NetworkManager.Singleton.Client.IsConnected;
        }

        /// <summary>
        /// Returns the Interactable found by raycast/spherecast, or null.
        /// </summary>
        private Interactable CastForInteractable(out RaycastHit hit)
        {
            // The hit is reset first so callers get a default hit when there is no origin.
            hit = default;

            if (!rayOrigin)
                return null;

            Ray ray = new Ray(rayOrigin.position, rayOrigin.forward);

            QueryTriggerInteraction trigQuery = includeTriggers
                ? QueryTriggerInteraction.Collide
                : QueryTriggerInteraction.Ignore;

            bool didHit;
            if (useSphereCast)
                didHit = Physics.SphereCast(ray, sphereRadius, out hit, maxDistance, interactableMask, trigQuery);
            else
                didHit = Physics.Raycast(ray, out hit, maxDistance, interactableMask, trigQuery);

            if (!didHit)
                return null;

            // GetComponentInParent also checks ancestors, so a collider on a child object can
            // resolve to an Interactable on its parent. A non-focusable match is treated as a
            // miss.
            Interactable interactable = hit.collider.GetComponentInParent<Interactable>();
            if (interactable != null && interactable.focusable)
                return interactable;

            return null;
        }

        /// <summary>
        /// The exit events fire here because Update stops running once the component is disabled,
        /// so nothing else would report the loss of focus.
        /// </summary>
        private void OnDisable()
        {
            // Safety: ensure exit is called if disabled while focused.
            if (_current != null)
            {
                _current.onFocusExit?.Invoke();
                onHoverExit?.Invoke(_current);
                _current = null;
            }

            CurrentNetId = 0;
            CurrentPrefabId = 0;
        }

        private void OnDrawGizmos()
        {
            if (!drawGizmos) return;

            // In the editor rayOrigin may still be unset before Awake runs, so the gizmo falls
            // back to this transform.
            Vector3 origin = rayOrigin ? rayOrigin.position : transform.position;
            Vector3 dir = rayOrigin ? rayOrigin.forward : transform.forward;

            Gizmos.color = Color.cyan;

            if (useSphereCast)
            {
                Gizmos.DrawWireSphere(origin, sphereRadius);
                Gizmos.DrawLine(origin, origin + dir * maxDistance);
                Gizmos.DrawWireSphere(origin + dir * maxDistance, sphereRadius);
            }
            else
            {
                Gizmos.DrawLine(origin, origin + dir * maxDistance);
            }

            if (_current != null)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawWireSphere(HitPoint, 0.05f);
            }
        }
    }
}
