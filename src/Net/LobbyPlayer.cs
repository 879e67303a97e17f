namespace WWFlyers.Net
{
    /// <summary>A human as the lobby list shows it; team and role are the enums' numbers (role 1 = gunner).</summary>
    public class LobbyPlayer
    {
        public string name;
        public bool host;
        public bool spectate;
        public byte team;
        public byte role;
    }
}
