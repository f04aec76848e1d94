namespace PhainonMod.Visuals
{
    /// <summary>What a camera track's positions are relative to: the ground where it started, or the rig.</summary>
    public enum CameraAnchor
    {
        GroundStart,
        Rig,
    }
}
