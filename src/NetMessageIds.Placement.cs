namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// The 2200 range is for placement messages. Ids must stay the same on host and clients.
    /// </summary>
    public enum PlaceClientToServerId : ushort
    {
        // client -> server
        // Client asks to buy+spawn ONE prefab and immediately enter placement preview.
        TryPlace = 2200,
    }

    public enum PlaceServerToClientId : ushort
    {
        // server -> client
        // Server tells client: you now own this instance and should enter placement mode with these allowed prefabs.
        BeginPlacement = 2202,
    }
}
