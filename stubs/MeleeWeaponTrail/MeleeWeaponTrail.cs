// Stand-in for the MeleeWeaponTrail asset: emit flag and trail colours only, no mesh.
using UnityEngine;

public class MeleeWeaponTrail : MonoBehaviour
{
    public bool Emit { get; set; }
    public Color[] Colors { get; set; }
}
