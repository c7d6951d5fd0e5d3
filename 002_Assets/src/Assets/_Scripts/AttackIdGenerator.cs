// Unique ids for attacks; starts above the small ids enemies derive from AttackType values.
public static class AttackIdGenerator
{
    private static int _lastAttackId = 1000;

    public static int GetNextAttackId()
    {
        return ++_lastAttackId;
    }
}
