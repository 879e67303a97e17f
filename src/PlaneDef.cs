namespace WWFlyers
{
    /// <summary>One aircraft type a pilot can choose: what the select page shows and the plane is built from.</summary>
    [System.Serializable]
    public class PlaneDef
    {
        public string name;
        public string blurb;
        /// <summary>Top speed in m/s (shown in km/h).</summary>
        public float maxSpeed;
        /// <summary>Turn rate as a multiple of the average fighter's (1 = average).</summary>
        public float agility;
        public float health;
        public int bombs;
        /// <summary>Paint scheme of the art; each plane has its own.</summary>
        public int skin;
    }
}
