/*
 * Server-side interactable that sends a reliable BeginPlacement message carrying prefabIdToGive to
 * the interacting player only, so that client starts placing that prefab, then optionally despawns
 * itself.
 */
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class InteractableServerGivePrefabId : InteractableServerBase
    {
        [Header("What to give")]
        public ushort prefabIdToGive;

        [Header("Behavior")]
        public bool despawnAfterGive;

        public override void OnInteract(ServerPlayer player)
        {
            if (!CanInteract(player)) return;
            // A prefab id of 0 is treated as unset, so nothing is sent and the object is not
            // despawned.
            if (prefabIdToGive == 0) return;

            // Message to the interacting player only: begin placement with the provided prefabId
            Message begin = Message.Create(MessageSendMode.Reliable, PlaceServerToClientId.BeginPlacement);
            begin.AddUShort(prefabIdToGive);
            NetworkManager.Singleton.Server.Send(begin, player.Id);

            // Optional: remove interactable
            if (despawnAfterGive && link != null && link.NetId != 0 && NetworkSpawnServer.Instance != null)
                NetworkSpawnServer.Instance.Despawn(link.NetId);
        }
    }
}
