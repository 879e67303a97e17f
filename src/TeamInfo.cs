/*
 * Maps a team to a display name, its opponent and a colour; any value other than Central or Allies
 * yields Neutral, None and gray.
 */
namespace WWFlyers
{
    public static class TeamInfo
    {
        public static string Name(Team t) => t == Team.Central ? "Axis" : t == Team.Allies ? "Allies" : "Neutral";
        public static Team Opposite(Team t) => t == Team.Central ? Team.Allies : t == Team.Allies ? Team.Central : Team.None;
        public static UnityEngine.Color Colour(Team t) => t == Team.Central ? new UnityEngine.Color(0.8f, 0.25f, 0.2f) : t == Team.Allies ? new UnityEngine.Color(0.25f, 0.45f, 0.85f) : UnityEngine.Color.gray;
    }
}
