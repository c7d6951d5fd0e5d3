/// <summary>
/// True when the two flag values share any bit, e.g. A|B contains B and also contains A|C.
/// </summary>
public static class MissionTagExtensions {
  public static bool Contains(this MissionTag missionTag, MissionTag missionTagToFind) {
    return (missionTag & missionTagToFind) != 0;
  }
}
