namespace WWFlyers.Net
{
    /// <summary>The first byte of every datagram: what the rest of it holds (see NetCodec's layouts).</summary>
    public enum Msg : byte
    {
        Hello, Welcome, Lobby, Choice, Enter, PlaneState, GunAim, GunFire, Bomb,
        Snapshot, Match, Boom, Launch, Shot, Feed, Scored, Chat, Bye
    }
}
