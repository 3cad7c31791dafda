/*
 * Client-side placement preview. BeginPlacement looks up a client prefab in the registry and
 * instantiates it as a ghost with its colliders disabled and preview materials applied. Each
 * Update rotates the ghost from input, raycasts from the screen centre to seat it on a surface,
 * checks an overlap box for blockers and tints it valid or invalid. Confirming sends a reliable
 * TryPlace request and ends placement locally, and the server decides whether to spawn.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Riptide;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Client-side ghost/ validation; only sends a request to the server.
    /// </summary>
    public class PlacementSystemOnline : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] Camera playerCamera;
        [SerializeField] NetworkSpawnRegistry registry;   // <-- links ghosts to prefabs by Id
        /// <summary>
        /// Zero is treated as unset: TryConfirmPlacement refuses to send while it is 0, so ids used
        /// for placement must be above zero.
        /// </summary>
        [SerializeField] ushort prefabIdToPlace = 0;      // <-- set via BeginPlacement(prefabId)

        [Header("Preview Materials (transparent)")]
        [SerializeField] Material previewValidMat;
        [SerializeField] Material previewInvalidMat;

        [Header("Masks (client-side approx)")]
        [SerializeField] LayerMask groundMask = ~0;
        [SerializeField] LayerMask blockingMask = ~0;

        [Header("Tuning")]
        [SerializeField] float maxRayDistance = 8f;
        [SerializeField] float rotateSpeedDegPerSec = 180f;
        /// <summary>
        /// These rates are multiplied by Time.deltaTime; at 60 fps, 12 closes about 0.2 of the
        /// remaining angle per frame and 20 about 0.33 of the remaining distance.
        /// </summary>
        [SerializeField] float smoothRotateLerp = 12f;
        [SerializeField] float surfaceFollowLerp = 20f;
        [SerializeField] bool alignToSurfaceNormal = false;

        [Header("Input (PC Defaults)")]
        [SerializeField] KeyCode placeKey = KeyCode.Mouse0;
        [SerializeField] KeyCode cancelKey = KeyCode.Escape;
        [SerializeField] KeyCode rotateStepNegKey = KeyCode.Z;
        [SerializeField] KeyCode rotateStepPosKey = KeyCode.C;
        [SerializeField] KeyCode rotateNegKey = KeyCode.Q;
        [SerializeField] KeyCode rotatePosKey = KeyCode.E;

        // preview state
        GameObject _preview;
        GameObject _clientPrefab;     // instance of the client ghost prefab per registry
        Placeable _placeableDef;

        bool _isValid;
        /// <summary>
        /// Written by UpdateGhostPose and read by ValidatePlacement, so the pose must be updated
        /// before validating.
        /// </summary>
        bool _onSurface;
        /// <summary>
        /// _targetYaw is the goal in degrees, driven by input and unbounded; _currentYaw eases
        /// toward it and is what the ghost shows while on a surface.
        /// </summary>
        float _targetYaw, _currentYaw;
        Vector3 _targetPos;
        Quaternion _targetRot;

        /// <summary>
        /// Parallel lists: entry i of _originalMats is the material array of _renderers[i], so both
        /// are cleared and filled together.
        /// </summary>
        readonly List<Renderer> _renderers = new List<Renderer>();
        readonly List<Material[]> _originalMats = new List<Material[]>();

        public bool IsPlacing => _preview != null;
        public event Action OnStartPlacing;
        public event Action OnFinishPlacing;

        public UnityEngine.Events.UnityEvent OnStartPlacingEvents;
        public UnityEngine.Events.UnityEvent OnFinishPlacingEvents;

        void Awake()
        {
            if (!playerCamera) playerCamera = Camera.main;
        }

        /// <summary>Entry point (client-side).</summary>
        public void BeginPlacement(ushort prefabId)
        {
            prefabIdToPlace = prefabId;

            if (registry == null || !registry.TryGetClientPrefab(prefabIdToPlace, out var clientGhost) || clientGhost == null)
            {
                Debug.LogError($"[PlacementSystemOnline] No client prefab for id {prefabIdToPlace} in registry.");
                return;
            }

            BeginPlacementInternal(clientGhost);
        }

        public void CancelPlacement()
        {
            if (!IsPlacing) return;

            RestoreOriginalMaterials();
            Destroy(_preview);
            _preview = null; _clientPrefab = null; _placeableDef = null;
            _renderers.Clear(); _originalMats.Clear();

            OnFinishPlacing?.Invoke();
            OnFinishPlacingEvents?.Invoke();
        }

        public void ConfirmPlacement()
        {
            TryConfirmPlacement();
        }

        void Update()
        {
            if (!IsPlacing) return;

            // Order matters: rotation input sets the target yaw, and the pose step uses it and
            // sets _onSurface. Validation then reads that flag and the new transform, and the tint
            // shows the result.
            HandleRotateInput();
            UpdateGhostPose();
            ValidatePlacement();
            UpdateGhostMaterials();

            if (Input.GetKeyDown(rotateStepNegKey)) StepSnap(-1);
            if (Input.GetKeyDown(rotateStepPosKey)) StepSnap(+1);
            // Returns right after cancelling so the place key cannot act on the preview that was
            // just torn down.
            if (Input.GetKeyDown(cancelKey)) { CancelPlacement(); return; }
            if (Input.GetKeyDown(placeKey)) TryConfirmPlacement();
        }

        // ---------------- internals ----------------

        void BeginPlacementInternal(GameObject clientPrefab)
        {
            // Only one ghost exists at a time; an active one is cancelled first, which raises
            // OnFinishPlacing before the new OnStartPlacing.
            if (IsPlacing) CancelPlacement();

            _clientPrefab = clientPrefab;
            _preview = Instantiate(clientPrefab);
            _preview.name = clientPrefab.name + " (Preview)";
            _preview.layer = LayerMask.NameToLayer("Ignore Raycast");

            _placeableDef = _preview.GetComponent<Placeable>();
            // A Placeable with a boundsCollider is required because both the pose and the
            // validation size the ghost from that box.
            if (_placeableDef == null || _placeableDef.boundsCollider == null)
            {
                Debug.LogError("[PlacementSystemOnline] Prefab must have Placeable with a BoxCollider assigned.");
                Destroy(_preview); _preview = null;
                return;
            }

            // cache renderers for swapping mats
            CacheRenderers(_placeableDef.visualsRoot ? _placeableDef.visualsRoot.gameObject : _preview);
            // The originals are cached first so the swap can be undone; the ghost shows the
            // invalid material until the first validation.
            SwapToPreviewMaterials(previewInvalidMat); // start as invalid

            // ghost shouldn't interact with colliders (avoid self-blocking)
            foreach (var c in _preview.GetComponentsInChildren<Collider>()) c.enabled = false;

            // init yaw from camera forward snapped to 90
            float yaw = playerCamera.transform.eulerAngles.y;
            // Snaps the camera heading to the nearest 90 degrees: a heading of 130 gives 130 / 90
            // = 1.44, which rounds to 1, so 90.
            _targetYaw = _currentYaw = Mathf.Round(yaw / 90f) * 90f;

            UpdateGhostPose(forceSnap: true);
            ValidatePlacement();
            UpdateGhostMaterials();

            OnStartPlacing?.Invoke();
            OnStartPlacingEvents?.Invoke();
        }

        void TryConfirmPlacement()
        {
            // Invalid means no surface under the screen centre or a blocking overlap; the press is
            // ignored and placement stays open.
            if (!_isValid) return;

            if (prefabIdToPlace == 0)
            {
                Debug.LogWarning("[PlacementSystemOnline] prefabIdToPlace is 0; set it before confirming.");
                return;
            }

            if (!IsClientConnected())
            {
                Debug.LogWarning("[PlacementSystemOnline] Client not connected; cannot send placement.");
                return;
            }

            // Send request to server
            var msg = Message.Create(MessageSendMode.Reliable, PlaceClientToServerId.TryPlace);
            msg.AddUShort(prefabIdToPlace);
            msg.AddVector3(_preview.transform.position);
            msg.AddQuaternion(_preview.transform.rotation);
            NetworkManager.Singleton.Client.Send(msg);

            // Optimistically leave placement mode; server snapshot or broadcast will add the object
            CancelPlacement();
        }

        bool IsClientConnected()
        {
            return NetworkManager.Singleton != null && NetworkManager.Singleton.Client != null && NetworkManager.Singleton.Client.IsConnected;
        }

        void HandleRotateInput()
        {
            float dir = 0f;
            if (Input.GetKey(rotateNegKey)) dir -= 1f;
            if (Input.GetKey(rotatePosKey)) dir += 1f;
            // Scroll adds to the key direction; holding E at the default 180 degrees per second
            // over a 0.02 s frame adds 3.6 degrees.
            if (Input.mouseScrollDelta.y != 0f) dir += Input.mouseScrollDelta.y;
            _targetYaw += dir * rotateSpeedDegPerSec * Time.deltaTime;
        }

        void UpdateGhostPose(bool forceSnap = false)
        {
            Vector3 screenCenter = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f);
            Ray ray = playerCamera.ScreenPointToRay(screenCenter);

            _onSurface = Physics.Raycast(ray, out RaycastHit hit, maxRayDistance, groundMask, QueryTriggerInteraction.Ignore);
            if (!_onSurface)
            {
                // With no hit, the ghost floats along the ray, 2.5 units out at the default
                // distance of 8, and turns to the target yaw with no easing; _currentYaw is left
                // unchanged.
                _targetPos = ray.origin + ray.direction * Mathf.Min(maxRayDistance, 2.5f);
                _targetRot = Quaternion.Euler(0f, _targetYaw, 0f);
            }
            else
            {
                Quaternion yawRot = Quaternion.Euler(0f, _targetYaw, 0f);
                // surfaceRot only orients the pivot offset; the final rotation is rebuilt below
                // from the eased yaw.
                Quaternion surfaceRot = alignToSurfaceNormal
                    ? Quaternion.FromToRotation(Vector3.up, hit.normal) * yawRot
                    : yawRot;

                var box = _placeableDef.boundsCollider;
                Vector3 scaledSize = Vector3.Scale(box.size, _preview.transform.lossyScale);
                // Offset from the pivot to the box's bottom centre, in scaled local units. For a
                // box centred on the pivot with height 2 and scale 1 it is (0, -1, 0), so the
                // pivot sits 1 above the hit point and the box bottom touches the surface.
                Vector3 pivotToBottom =
                    Vector3.Scale(box.center, _preview.transform.lossyScale) -
                    new Vector3(0f, scaledSize.y * 0.5f, 0f);

                Vector3 worldPivotOffset = (surfaceRot * pivotToBottom);
                Vector3 desiredPos = hit.point - worldPivotOffset;

                _targetPos = Vector3.Lerp(_preview.transform.position, desiredPos, Time.deltaTime * surfaceFollowLerp);

                // LerpAngle takes the short way across the 0/360 wrap, so easing from 350 to 10
                // turns 20 degrees, not 340.
                float nextYaw = Mathf.LerpAngle(_currentYaw, _targetYaw, Time.deltaTime * smoothRotateLerp);
                if (forceSnap) nextYaw = _targetYaw;
                _currentYaw = nextYaw;

                _targetRot = alignToSurfaceNormal
                    ? Quaternion.FromToRotation(Vector3.up, hit.normal) * Quaternion.Euler(0, _currentYaw, 0)
                    : Quaternion.Euler(0, _currentYaw, 0);
            }

            _preview.transform.SetPositionAndRotation(_targetPos, _targetRot);
        }

        void ValidatePlacement()
        {
            var box = _placeableDef.boundsCollider;

            // TransformPoint applies position, rotation and scale to the box centre, and the half
            // extents are scaled to match, so the test box lines up with the ghost.
            Vector3 center = _preview.transform.TransformPoint(box.center);
            Vector3 halfExtents = Vector3.Scale(box.size * 0.5f, _preview.transform.lossyScale);
            Quaternion rot = _preview.transform.rotation;

            Collider[] overlaps = Physics.OverlapBox(center, halfExtents, rot, blockingMask, QueryTriggerInteraction.Ignore);
            // A ghost with no surface under the ray hangs in the air and can't be placed.
            _isValid = _onSurface;

            for (int i = 0; i < overlaps.Length; i++)
            {
                // Colliders inside the preview's own hierarchy are skipped; any other hit on
                // blockingMask makes the placement invalid.
                if (!overlaps[i].transform.IsChildOf(_preview.transform))
                {
                    _isValid = false;
                    break;
                }
            }
        }

        void CacheRenderers(GameObject root)
        {
            _renderers.Clear();
            _originalMats.Clear();
            root.GetComponentsInChildren<Renderer>(true, _renderers);
            foreach (var r in _renderers) _originalMats.Add(r.sharedMaterials);
        }

        void SwapToPreviewMaterials(Material mat)
        {
            for (int i = 0; i < _renderers.Count; i++)
            {
                var r = _renderers[i];
                var count = r.sharedMaterials.Length;
                Material[] mats = new Material[count];
                for (int m = 0; m < count; m++) mats[m] = mat;
                r.sharedMaterials = mats;
            }
        }

        void UpdateGhostMaterials()
        {
            SwapToPreviewMaterials(_isValid ? previewValidMat : previewInvalidMat);
        }

        void RestoreOriginalMaterials()
        {
            for (int i = 0; i < _renderers.Count; i++)
                _renderers[i].sharedMaterials = _originalMats[i];
        }

        /// <summary>
        /// Wraps any angle into [0, 360): -30 stays -30 after the remainder, then becomes 330.
        /// </summary>
        static float Normalize360(float a) { a %= 360f; if (a < 0f) a += 360f; return a; }
        static float FloorToMultiple(float value, float step) => Mathf.Floor(value / step) * step;
        static float CeilToMultiple(float value, float step) => Mathf.Ceil(value / step) * step;

        void StepSnap(int dir)
        {
            // Steps the target yaw to the next multiple of 90 in the given direction. For 130,
            // lower is 90 and upper is 180, so a negative step gives 90 and a positive one gives
            // 180. When the yaw is already on a multiple such as 90, a step moves a full 90, to 0
            // or to 180.
            float y = Normalize360(_targetYaw);
            float lower = FloorToMultiple(y, 90f);
            float upper = CeilToMultiple(y, 90f);

            if (dir < 0)
                _targetYaw = (Mathf.Abs(y - lower) < 0.0001f) ? lower - 90f : lower;
            else
                _targetYaw = (Mathf.Abs(y - upper) < 0.0001f) ? upper + 90f : upper;
        }

        // ---------------- Riptide server -> client ----------------

        [MessageHandler((ushort)PlaceServerToClientId.BeginPlacement)]
        static void OnBeginPlacement(Message msg)
        {
            ushort prefabId = msg.GetUShort();
            // Find my placement system (single-player assumption).
            var mine = FindFirstObjectByType<PlacementSystemOnline>();
            if (mine != null) mine.BeginPlacement(prefabId);
            else Debug.LogWarning($"[Placement] BeginPlacement({prefabId}) received but no PlacementSystemOnline found.");
        }
    }
}
