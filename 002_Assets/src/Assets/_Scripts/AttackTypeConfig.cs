using System;

// Inspector data of one sword attack.
[Serializable]
public class AttackTypeConfig
{
    public AttackType _attackType;
    public float _hitPoints = 1f;
    public float _duration = 0.4f;
    public float _range = 2.5f;
    public StrikeSector _strikeSector = StrikeSector.North;
}
