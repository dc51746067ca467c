/// <summary>
/// Two walkability rules; WalkableIfAtLeastOne is value zero, so unassigned fields default to it.
/// </summary>
public enum TileGridWalkabilityRule
{
    WalkableIfAtLeastOne,
    WalkableIfNotBlocked
}
