namespace WWFlyers.Net
{
    /// <summary>What this machine is in a game: alone, the server, or a client of one.</summary>
    public enum NetMode { Standalone, Host, Client }
}
