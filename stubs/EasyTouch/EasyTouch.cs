// Stand-in for EasyTouch's namespace: SkillComboSequence.cs only imports it, so it holds an empty class.
namespace HedgehogTeam.EasyTouch
{
    public class EasyTouch { }
}
