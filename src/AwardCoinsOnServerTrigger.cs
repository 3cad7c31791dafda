/*
 * Server-side trigger action: when a collider belonging to a ServerPlayer enters, it adds
 * coinAmount to that player's ServerPlayerCoins and broadcasts the new total with the connection
 * id and name. It then despawns the networked object through NetworkSpawnServer.
 */
using Riptide;
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    public class AwardCoinsOnServerTrigger : MonoBehaviour, IServerTriggerAction
    {
        public int coinAmount = 1;

        public void OnServerTriggerEnter(Collider other, NetworkSpawnLink link)
        {
            var player = other.GetComponentInParent<ServerPlayer>();
            if (player == null) return;

            var coins = player.GetComponent<ServerPlayerCoins>();
            if (coins != null)
            {
                coins.AddCoins(coinAmount);
                ServerCoinsService.Instance?.BroadcastPublicCoinUpdate(
                    coins.ConnectionId,
                    coins.ConnectionUserName,
                    coins.Current
                );
            }

            // Despawn runs whether or not coins were found; a NetId of 0 counts as unassigned and
            // skips it.
            if (link != null && link.NetId != 0)
                NetworkSpawnServer.Instance?.Despawn(link.NetId);
        }

        public void OnServerTriggerExit(Collider other, NetworkSpawnLink link) { }
    }
}
