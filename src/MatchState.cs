namespace WWFlyers
{
    /// <summary>Where the match stands: None before any match, Lobby while players gather, then Playing and Ended.</summary>
    public enum MatchState { None, Lobby, Playing, Ended }
}
