namespace WWFlyers
{
    /// <summary>A side of the battle. None (also called Neutral) is no side: a spectator's view, a draw, an untargetable default.</summary>
    public enum Team { None, Allies, Central, Neutral = None }
}
