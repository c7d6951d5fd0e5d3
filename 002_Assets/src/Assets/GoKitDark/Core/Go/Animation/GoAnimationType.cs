/// <summary>
/// Kinds of value a tween can animate, either transform parts or typed properties; the value 4 is
/// unassigned.
/// </summary>
public enum GoAnimationType
{
    LocalPosition = 0,
    LocalScale = 1,
    LocalEulerAngles = 2,
    Position = 3,
    EulerAngles = 5,
    Vector2Property = 6,
    Vector3Property = 7,
    Vector3RotationProperty = 8,
    Vector4Property = 9,
    ColorProperty = 10,
    ColorAlphaProperty = 11,
    FloatProperty = 12,
    IntProperty = 13,
}
