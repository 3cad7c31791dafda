/*
 * Server-side pickup that adds amount of prefabIdToGrant to the player's ServerPlayerInventory. It
 * can also send that player a reliable BeginPlacement message for the same id and despawn itself.
 */
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class InteractableServerPickupPlaceable : InteractableServerBase
    {
        [Header("Grant")]
        public ushort prefabIdToGrant;
        public int amount = 1;

        [Header("Behavior")]
        public bool autoStartPlacementClientSide = true;   // send BeginPlacement right away
        public bool despawnOnPickup = true;

        public override void OnInteract(ServerPlayer player)
        {
            if (!CanInteract(player)) return;

            var inv = player.GetComponent<ServerPlayerInventory>();
            if (inv == null)
            {
                Debug.LogWarning($"[PickupPlaceable] ServerPlayerInventory missing on player.");
                // Without an inventory the interaction stops here, so no message is sent and the
                // pickup stays spawned.
                return;
            }

            // Unlike InteractableServerGivePrefabId, this path does not reject a prefab id of 0.
            inv.Add(prefabIdToGrant, amount);

            if (autoStartPlacementClientSide)
            {
                var m = Message.Create(MessageSendMode.Reliable, PlaceServerToClientId.BeginPlacement);
                m.AddUShort(prefabIdToGrant);
                NetworkManager.Singleton.Server.Send(m, player.Id);
            }

            if (despawnOnPickup && link != null && link.NetId != 0 && NetworkSpawnServer.Instance != null)
                NetworkSpawnServer.Instance.Despawn(link.NetId);
        }
    }
}
