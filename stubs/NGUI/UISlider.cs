// Stand-in for NGUI's UISlider (NGUI 2.x): the value and the foreground it sizes (scale, or fill amount for a filled sprite).
using UnityEngine;

public class UISlider : MonoBehaviour
{
    public enum Direction { Horizontal, Vertical }

    public Transform foreground;
    public Direction direction = Direction.Horizontal;
    public Vector2 fullSize = Vector2.zero;

    [SerializeField] float rawValue = 1f;
    bool mInitDone;

    public float sliderValue
    {
        get { return rawValue; }
        set { Set(value); }
    }

    void Start() { Set(rawValue); }

    void Init()
    {
        mInitDone = true;
        if (foreground != null && fullSize == Vector2.zero && !IsFilled()) fullSize = foreground.localScale;
    }

    bool IsFilled()
    {
        UISprite sprite = foreground != null ? foreground.GetComponent<UISprite>() : null;
        return sprite != null && sprite.type == UISprite.Type.Filled;
    }

    /// <summary>
    /// A change reaches no listener here. NGUI's slider also calls onValueChange and its event
    /// receiver's function.
    /// </summary>
    void Set(float value)
    {
        if (!mInitDone) Init();
        rawValue = Mathf.Clamp01(value);
        if (foreground == null) return;
        if (IsFilled())
        {
            foreground.GetComponent<UISprite>().fillAmount = rawValue;
            return;
        }
        Vector3 scale = foreground.localScale;
        if (direction == Direction.Horizontal) { scale.x = fullSize.x * rawValue; scale.y = fullSize.y; }
        else { scale.x = fullSize.x; scale.y = fullSize.y * rawValue; }
        foreground.localScale = scale;
    }
}
