namespace WWFlyers
{
    /// <summary>How a human fights: flying a plane or manning a field cannon (sent as a number, 1 = Gunner).</summary>
    public enum PlayerRole { Pilot, Gunner }
}
