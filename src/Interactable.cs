using UnityEngine;
using UnityEngine.Events;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Put on any object that can be focused/interacted.
    /// Requires a Collider on the same GameObject.
    /// Focus events are LOCAL-only by design.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider))]
    public class Interactable : MonoBehaviour
    {
        [Header("Display")]
        public string displayName = "Object";
        public Sprite icon;
        public bool focusable = true;

        [Header("Focus Events (per-object)")]
        public UnityEvent onFocusEnter;
        public UnityEvent onFocusExit;

        /// <summary>
        /// Reset runs in the editor only, when the component is first added or reset. A trigger
        /// collider is skipped by the interactor unless its includeTriggers option is on.
        /// </summary>
        private void Reset()
        {
            Collider col = GetComponent<Collider>();
            if (col) col.isTrigger = false; // typical: normal collider needed for raycast hit
        }
    }
}
