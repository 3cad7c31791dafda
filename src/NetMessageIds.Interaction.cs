namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// The 2100 range is for interaction messages. The server reply uses the next value, 2101.
    /// </summary>
    public enum InteractClientToServerId : ushort
    {
        // client -> server: "I pressed interact on NetId"
        TryInteract = 2100,
    }

    public enum InteractServerToClientId : ushort
    {
        // server -> client: "You hit NetId, gave you X coins (optional)"
        InteractResult = 2101,
    }
}
