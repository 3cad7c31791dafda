using UnityEngine;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// A player's coins, kept on the server.
    /// </summary>
    public class ServerPlayerCoins : MonoBehaviour
    {
        public ushort ConnectionId { get; set; }
        public string ConnectionUserName { get; set; }
        public int Current { get; private set; }

        public void AddCoins(int amount)
        {
            Current += amount;
        }
    }
}
