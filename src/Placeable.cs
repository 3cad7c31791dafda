using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Marks a prefab as "placeable" and defines the bounds needed for collision checks
    /// during placement preview AND placement validation.
    ///
    /// This uses a BoxCollider as a *placement bounds* (NOT physics collision).
    /// Keep one BoxCollider on the same GameObject as this component.
    /// </summary>
    [DisallowMultipleComponent]
    public class Placeable : MonoBehaviour
    {
        [Header("Required Bounds")]
        [Tooltip("BoxCollider representing the object's placement footprint (NOT physics collision).")]
        public BoxCollider boundsCollider;

        [Header("Preview Visuals (Optional)")]
        [Tooltip("If set, preview materials will be applied only under this node. If null, the whole prefab is used.")]
        public Transform visualsRoot;

        [Header("Gizmos")]
        public bool drawBoundsGizmos = true;
        public Color gizmoColor = new Color(0f, 0.7f, 1f, 0.25f);
        public Color gizmoWireColor = new Color(0f, 0.7f, 1f, 0.9f);

        private void OnValidate()
        {
            if (boundsCollider == null)
                boundsCollider = GetComponent<BoxCollider>();
        }

        /// <summary>
        /// Returns world-space OverlapBox parameters for this object at a hypothetical world position/rotation.
        /// Uses BoxCollider.center + BoxCollider.size (local-space), scaled by this transform's lossyScale.
        ///
        /// IMPORTANT:
        /// - This does NOT use BoxCollider.bounds (which is already world-space and becomes unreliable when you pass world values back into OverlapBox).
        /// </summary>
        public void GetOverlapBoxParams(Vector3 worldPosition, Quaternion worldRotation, out Vector3 center, out Vector3 halfExtents, out Quaternion rotation)
        {
            // With no bounds collider, the box has zero half extents. An overlap test with it then
            // covers only a point at worldPosition.
            if (boundsCollider == null)
            {
                center = worldPosition;
                halfExtents = Vector3.zero;
                rotation = worldRotation;
                return;
            }

            // lossyScale is the scale of this instance. The box is right for another position or
            // rotation, but not for a different scale.
            Vector3 scale = transform.lossyScale;

            // The center offset is scaled first and then rotated. For example, a center of (0,1,0)
            // at scale 2 ends up 2 units along the rotated up axis from worldPosition.
            Vector3 localCenterScaled = Vector3.Scale(boundsCollider.center, scale);
            Vector3 localHalfExtentsScaled = Vector3.Scale(boundsCollider.size * 0.5f, scale);

            center = worldPosition + (worldRotation * localCenterScaled);
            // Half extents stay in local axes. The rotation is returned separately, so the box is
            // oriented, not axis-aligned.
            halfExtents = localHalfExtentsScaled;
            rotation = worldRotation;
        }

        private void OnDrawGizmosSelected()
        {
            if (!drawBoundsGizmos || boundsCollider == null) return;

            Vector3 worldPos = transform.position;
            Quaternion worldRot = transform.rotation;

            GetOverlapBoxParams(worldPos, worldRot, out Vector3 center, out Vector3 halfExtents, out Quaternion rot);

            Matrix4x4 oldMatrix = Gizmos.matrix;
            // The matrix has unit scale because halfExtents are already scaled. Scaling here would
            // apply the transform scale twice.
            Gizmos.matrix = Matrix4x4.TRS(center, rot, Vector3.one);

            Vector3 size = halfExtents * 2f;
            Gizmos.color = gizmoColor;
            Gizmos.DrawCube(Vector3.zero, size);
            Gizmos.color = gizmoWireColor;
            Gizmos.DrawWireCube(Vector3.zero, size);

            // The previous gizmo matrix is restored so later gizmo drawing is not offset by this
            // box.
            Gizmos.matrix = oldMatrix;
        }
    }
}
