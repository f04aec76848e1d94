// Stand-in for RoR2 (absent here): per-body handling options that CharacterBody.CheckHandlingConfig answers.
namespace RoR2
{
    public enum BodyHandlingOption { DisableSoulExtraction, DisableTeleportation, DisableStun }
}
