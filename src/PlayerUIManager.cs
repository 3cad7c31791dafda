/*
 * Turns a name label every frame to face along the line from the local player's object to the
 * label, and lets other code set its text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Riptide.Demos.Steam.PlayerHosted
{
    internal class PlayerUIManager : MonoBehaviour
    {
        [SerializeField] private Text usernameText;

        private void Update()
        {
            if (ClientPlayer.list.TryGetValue(NetworkManager.Singleton.Client.Id, out ClientPlayer player))
            {
                // The label's forward axis points from the player toward the label, so a
                // world-space text faces that player.
                transform.rotation = Quaternion.LookRotation(transform.position - player.transform.position);
            }
        }
        internal void SetName(string _name)
        {
            usernameText.text = _name;
        }
    }
}
