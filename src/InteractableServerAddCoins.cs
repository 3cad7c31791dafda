/*
 * Server-side interactable that, after the base range check, credits coinAmount to the player's
 * ServerPlayerCoins if it has one, then optionally despawns its own network object.
 */
using UnityEngine;

    namespace Riptide.Demos.Steam.PlayerHosted
    {
        public class InteractableServerAddCoins : InteractableServerBase
        {
            [Header("Reward")]
            public int coinAmount = 1;

            [Header("Lifecycle")]
            [Tooltip("Despawn this network object after a successful interaction.")]
            public bool despawnOnInteract = true;

            public override void OnInteract(ServerPlayer player)
            {
                if (!CanInteract(player)) return;

                var wallet = player.GetComponent<ServerPlayerCoins>();
                if (wallet != null)
                    wallet.AddCoins(coinAmount);

                // A zero NetId means no id has been assigned yet, so no despawn is attempted; the
                // coins are still granted.
                if (despawnOnInteract && link != null && link.NetId != 0 && NetworkSpawnServer.Instance != null)
                    NetworkSpawnServer.Instance.Despawn(link.NetId);
            }
        }
    }
