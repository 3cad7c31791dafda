using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// One lobby in the lobby list: its name, "cur/max", and a button that joins it.
    /// </summary>
    public class LobbyRowUI : MonoBehaviour
    {
        [SerializeField] private Text nameText;
        [SerializeField] private Text playersText;
        [SerializeField] private Button joinButton;

        public void Bind(string lobbyName, string cur, string max, UnityAction onJoin)
        {
            nameText.text = lobbyName;
            playersText.text = $"{cur}/{max}";
            joinButton.onClick.RemoveAllListeners();
            joinButton.onClick.AddListener(onJoin);
        }
    }
}
