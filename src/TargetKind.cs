namespace WWFlyers
{
    /// <summary>What a Damageable is; the names are shown on screen (the gunner's "LOCKED PLANE").</summary>
    public enum TargetKind { Soldier, Tank, Gun, Plane, Structure }
}
