namespace WWFlyers.Net
{
    /// <summary>One chat line; kind 0 is a player, 1 a bot, 2 the system.</summary>
    public class ChatMsg
    {
        public string from;
        public string text;
        public byte kind;
    }
}
