// Spawn point flag rules used by the level tile filters: skill requirements and the placement priority per selected group.
public static class ObstacleSpawnPointFlagExtensions
{
    public static bool Contains(this ObstacleSpawnPointFlag flags, ObstacleSpawnPointFlag flagsToFind)
    {
        return (flags & flagsToFind) != 0;
    }

    // A spawn point needing a skill is used only once the player can do it.
    public static bool MeetsRequirements(this ObstacleSpawnPointFlag flags)
    {
        if (flags.Contains(ObstacleSpawnPointFlag.RequiresDragonDash) && !UpgradableItem.Skill.CanDragonDash)
        {
            return false;
        }
        return !flags.Contains(ObstacleSpawnPointFlag.RequiresHammerChop) || UpgradableItem.Skill.CanHammerChop;
    }

    // Grouped points: included when one of their groups is selected, else excluded; then required, mission tag match, default.
    public static int CalculatePriority(this ObstacleSpawnPointFlag flags, ObstacleSpawnPointFlag selectedGroups)
    {
        if (flags.Contains(ObstacleSpawnPointFlag.AllGroups))
        {
            return (flags & selectedGroups & ObstacleSpawnPointFlag.AllGroups) != 0 ? ObstacleSpawnPointBinding.PRIORITY_GROUP_INCLUDE : ObstacleSpawnPointBinding.PRIORITY_GROUP_EXCLUDE;
        }
        if (flags.Contains(ObstacleSpawnPointFlag.Probability100))
        {
            return ObstacleSpawnPointBinding.PRIORITY_REQUIRED;
        }
        MissionTag missionTags = MissionManager.instance != null ? MissionManager.instance.MissionTags : MissionTag.None;
        if ((flags.Contains(ObstacleSpawnPointFlag.MissionTagKnockIntoSpikes) && missionTags.Contains(MissionTag.Spikes))
            || (flags.Contains(ObstacleSpawnPointFlag.MissionTagKnockIntoWater) && missionTags.Contains(MissionTag.KnockIntoWater))
            || (flags.Contains(ObstacleSpawnPointFlag.MissionTagKnockIntoDoor) && missionTags.Contains(MissionTag.Door)))
        {
            return ObstacleSpawnPointBinding.PRIORITY_MISSION_TAG_MATCH;
        }
        return ObstacleSpawnPointBinding.PRIORITY_DEFAULT;
    }
}
