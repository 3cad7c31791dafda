namespace Riptide.Demos.Steam.PlayerHosted
{
    /// <summary>
    /// Client → Server messages
    /// </summary>
    public enum ClientToServerId : ushort
    {
        /// <summary>
        /// Only PlayerName is given a number explicitly. The next value counts on from it, so
        /// inserting a member renumbers every id after it.
        /// </summary>
        PlayerName = 1,
        PlayerInput
    }

    /// <summary>
    /// Server → Client messages
    /// </summary>
    public enum ServerToClientId : ushort
    {
        /// <summary>
        /// This is numbered separately from ClientToServerId. Both start at 1 because each
        /// direction is its own id space.
        /// </summary>
        SpawnPlayer = 1,
        PlayerMovement,
    }
}
