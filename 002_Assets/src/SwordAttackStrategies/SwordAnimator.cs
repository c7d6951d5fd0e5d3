using UnityEngine;

// Marker of the sword's animation object (the clips are played by CharacterEventAnimator).
public class SwordAnimator : MonoBehaviour
{
}
