/*
 * Invokes a UnityEvent once, when the local client is connected, or with waitForLocalPlayer on,
 * when its own ClientPlayer is also listed. A coroutine started on enable polls these conditions
 * every pollInterval until it fires. _fired stays set afterwards, so a later enable restarts the
 * loop but it exits at once without firing again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class OnClientJoinEvent : MonoBehaviour
    {
        [Header("When to fire")]
        [Tooltip("If ON, waits until your local ClientPlayer exists (more strict). If OFF, fires as soon as the client is connected.")]
        public bool waitForLocalPlayer = false;

        [Tooltip("How often to poll the condition (seconds).")]
        public float pollInterval = 0.2f;

        [Header("Event")]
        public UnityEvent onJoined;

        private bool _fired;
        private Coroutine _loop;

        private void OnEnable()
        {
            _loop = StartCoroutine(WaitLoop());
        }

        private void OnDisable()
        {
            if (_loop != null) StopCoroutine(_loop);
            _loop = null;
        }

        private IEnumerator WaitLoop()
        {
            // Non-positive intervals fall back to 0.2 seconds; the wait is built once per loop
            // start.
            var wait = new WaitForSeconds(pollInterval <= 0f ? 0.2f : pollInterval);

            while (!_fired)
            {
                // The check runs before the first wait, so a client that is already connected
                // fires on the loop's first step.
                if (IsClientConnected())
                {
                    if (!waitForLocalPlayer || HasLocalPlayerObject())
                    {
                        FireOnce();
                    }
                }
                yield return wait;
            }
        }

        private bool IsClientConnected()
        {
            return NetworkManager.Singleton != null
                   && NetworkManager.Singleton.Client != null
                   && NetworkManager.Singleton.Client.IsConnected;
        }

        private bool HasLocalPlayerObject()
        {
            if (ClientPlayer.list == null) return false;
            var client = NetworkManager.Singleton.Client;
            if (client == null) return false;
            // The local player counts as present when the client's connection id is a key in
            // ClientPlayer.list.
            return ClientPlayer.list.ContainsKey(client.Id);
        }

        private void FireOnce()
        {
            if (_fired) return;
            _fired = true;
            onJoined?.Invoke();
        }
    }
}
