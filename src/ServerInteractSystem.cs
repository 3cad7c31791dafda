/*
 * Maps network ids to server-side interactables. A TryInteract message carries a uint id, and
 * OnInteract runs only when both that id and the sender's ServerPlayer are found; otherwise the
 * message is dropped without reply.
 */
using System.Collections.Generic;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Finds the interactable that a client's TryInteract names and lets the sender's player use it.
    /// </summary>
    public static class ServerInteractSystem
    {
        private static readonly Dictionary<uint, InteractableServerBase> _interactables = new Dictionary<uint, InteractableServerBase>();

        public static void Register(uint netId, InteractableServerBase interactable)
        {
            // A later registration under the same id replaces the earlier one.
            _interactables[netId] = interactable;
        }

        public static void Unregister(uint netId, InteractableServerBase interactable)
        {
            // Only the instance that is still registered can remove the entry, so a stale
            // Unregister does not drop a newer one.
            if (_interactables.TryGetValue(netId, out var registered) && registered == interactable)
                _interactables.Remove(netId);
        }

        [MessageHandler((ushort)InteractClientToServerId.TryInteract)]
        private static void OnTryInteract(ushort fromClientId, Message message)
        {
            uint netId = message.GetUInt();
            if (!_interactables.TryGetValue(netId, out var interactable)) return;
            if (!ServerPlayer.List.TryGetValue(fromClientId, out var player)) return;

            interactable.OnInteract(player);
        }
    }
}
