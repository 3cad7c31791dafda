/*
 * Client-side sender of a single RequestSpawnSnapshot message. A coroutine polls until the Riptide
 * client is connected and, if waitForLocalPlayer is set, until ClientPlayer.list holds the local
 * client id, then sends the request reliably.
 */
using System.Collections;
using Riptide;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Requests a world snapshot from the server after the local Riptide client is connected.
    /// Optionally waits until the local ClientPlayer exists (so roster is in).
    /// </summary>
    public class RequestSpawnSnapshotOnJoin : MonoBehaviour
    {
        [Tooltip("Wait until ClientPlayer.list contains the local client id before requesting.")]
        public bool waitForLocalPlayer = true;
        public float pollInterval = 0.2f;

        bool _sent;

        void OnEnable()
        {
            // Each enable starts a fresh coroutine; _sent keeps the request to one per component,
            // even across disable and re-enable.
            StartCoroutine(WaitThenSend());
        }

        IEnumerator WaitThenSend()
        {
            // One WaitForSeconds is reused for every poll; a pollInterval of 0 or less falls back
            // to 0.2 seconds.
            var wait = new WaitForSeconds(pollInterval <= 0 ? 0.2f : pollInterval);

            while (!IsClientConnected()) yield return wait;

            if (waitForLocalPlayer)
            {
                while (!HasLocalPlayer()) yield return wait;
            }

            if (!_sent)
            {
                var msg = Message.Create(MessageSendMode.Reliable, ObjClientToServerId.RequestSpawnSnapshot);
                NetworkManager.Singleton.Client.Send(msg);
                _sent = true;
            }
        }

        bool IsClientConnected()
        {
            return NetworkManager.Singleton != null &&
                   NetworkManager.Singleton.Client != null &&
                   NetworkManager.Singleton.Client.IsConnected;
        }

        bool HasLocalPlayer()
        {
            var c = NetworkManager.Singleton.Client;
            return ClientPlayer.list != null && c != null && ClientPlayer.list.ContainsKey(c.Id);
        }
    }
}
