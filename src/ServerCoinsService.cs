/*
 * Sends every connected client one reliable PlayerCoinPublicUpdate carrying the player's
 * connection id, user name and coin total, in the order the receiving handler must read them.
 */
using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Tells every client when a player's coin total changes.
    /// </summary>
    public class ServerCoinsService : MonoBehaviour
    {
        public static ServerCoinsService Instance { get; private set; }

        private void Awake()
        {
            // A second instance destroys its whole GameObject and leaves Instance as it was.
            if (Instance && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
        }

        public void BroadcastPublicCoinUpdate(ushort connectionId, string userName, int coins)
        {
            Message message = Message.Create(MessageSendMode.Reliable, ObjServerToClientId.PlayerCoinPublicUpdate);
            message.AddUShort(connectionId);
            message.AddString(userName);
            message.AddInt(coins);
            NetworkManager.Singleton.Server.SendToAll(message);
        }
    }
}
