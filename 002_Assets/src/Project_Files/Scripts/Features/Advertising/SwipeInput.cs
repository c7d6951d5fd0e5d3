/*
 * Turns the first touch on screen into swipe directions and publishes them through the static
 * OnSwipe delegate, alongside extension methods that test SwipeDirection as a bit mask. Start
 * converts the centimetre threshold to pixels from the screen DPI. Update feeds touch 0 to
 * ProcessTouch, which records the start point on Began and, on Ended, classifies the movement
 * either by angle into eight directions or by the dominant axis into four. A direction is
 * published only when it differs from the last one published since the touch began.
 */
using UnityEngine;
using UnityEngine.Events;
using ZensaLor;
using Debug = UnityEngine.Debug;

/// <summary>
/// Each test requires every bit of the given flag to be set in the value, so a value that combines
/// flags can pass several tests.
/// </summary>
public static class SwipeDirectionExtensions
{
    public static bool IsUp(this SwipeDirection val)
    {
        return (val & SwipeDirection.Up) == SwipeDirection.Up;
    }

    public static bool IsDown(this SwipeDirection val)
    {
        return (val & SwipeDirection.Down) == SwipeDirection.Down;
    }

    public static bool IsLeft(this SwipeDirection val)
    {
        return (val & SwipeDirection.Left) == SwipeDirection.Left;
    }

    public static bool IsRight(this SwipeDirection val)
    {
        return (val & SwipeDirection.Right) == SwipeDirection.Right;
    }

    public static bool IsDiagonal(this SwipeDirection val)
    {
        return (val & SwipeDirection.Diagonal) == SwipeDirection.Diagonal;
    }
}

public class SwipeInput : MonoBehaviour
{
    public delegate void OnSwipeDelegate(SwipeDirection swipeDirection);
    /// <summary>
    /// Static, so every SwipeInput instance raises the same delegate and subscribers receive swipes
    /// from any of them.
    /// </summary>
    public static OnSwipeDelegate OnSwipe;

    private Vector2 _lastSwipePosition = Vector2.zero;
    private SwipeDirection _lastSwipeDirection;
    private int _minSwipePixels = 0;
    public float _minSwipeCentimeters = 1;
    public bool _diagonalSwipesEnabled = true;

    public void Start()
    {
        float screenDpi = DisplayMetrics.GetScreenDPI(DisplayMetrics.DisplayMetricsType.Hard);
        float screenDpcm = screenDpi / 2.54f;
        // E.g. 326 dpi gives about 128.35 dots per cm, so the default 1 cm becomes 128 pixels
        // after the cast truncates.
        _minSwipePixels = (int)(_minSwipeCentimeters * screenDpcm);

        Log.Debug(this, "dpi: {0}, dpcm: {1}, pixel swipe distance: {2}", screenDpi, screenDpcm, _minSwipePixels);
    }

    private void TryOnSwipe(SwipeDirection swipeDireciton)
    {
        // None is never published, and a null delegate means there are no subscribers.
        if (OnSwipe != null && swipeDireciton != SwipeDirection.None)
        {
            OnSwipe(swipeDireciton);
        }
    }

    private void ProcessTouch(Touch touch)
    {
        switch (touch.phase)
        {
            case TouchPhase.Began:
                _lastSwipePosition = touch.position;
                // Resetting here means the duplicate check at Ended compares only against
                // directions published since this touch began.
                _lastSwipeDirection = SwipeDirection.None;
                break;

            case TouchPhase.Ended:
                SwipeDirection swipeDirection = SwipeDirection.None;

                // The diagonal flag chooses the classifier: straight-line distance and angle when
                // set, otherwise per-axis distances.
                if (_diagonalSwipesEnabled)
                {
                    float distance = Vector2.Distance(_lastSwipePosition, touch.position);
                    
                    if (distance >= _minSwipePixels)
                    { 
                        // Converted to degrees for AngleToSwipeDirection, whose sectors put 0
                        // degrees at Right and 90 at Up.
                        float angle = Mathf.Rad2Deg * EvlanixMath.GetAngle(_lastSwipePosition, touch.position);
                        swipeDirection = AngleToSwipeDirection(angle, _diagonalSwipesEnabled);
                        Log.Debug(this, "Swipe Angle: {0}, Distance: {1}, Direction: {2}", angle, distance, swipeDirection);
                    }
                }
                else
                {
                    float xSwipeDist = touch.position.x - _lastSwipePosition.x;
                    float ySwipeDist = touch.position.y - _lastSwipePosition.y;

                    // The horizontal axis is tested first, so when both axes pass the threshold
                    // the swipe counts as horizontal, e.g. with 128 px a move of (+150, -300)
                    // gives Right.
                    if (Mathf.Abs(xSwipeDist) >= _minSwipePixels)
                    {
                        swipeDirection = DistanceToSwipeDirection(xSwipeDist, true);
                    }
                    else if (Mathf.Abs(ySwipeDist) >= _minSwipePixels)
                    {
                        swipeDirection = DistanceToSwipeDirection(ySwipeDist, false);
                    }
                }

                if (swipeDirection != SwipeDirection.None && swipeDirection != _lastSwipeDirection)
                {
                    TryOnSwipe(swipeDirection);
                    _lastSwipeDirection = swipeDirection;
                }

                // The end point is stored as the next start point; a following Began overwrites it
                // anyway.
                _lastSwipePosition = touch.position;
                break;
        }
    }

    /// <summary>
    /// A distance of zero counts as positive and gives Right or Up.
    /// </summary>
    private SwipeDirection DistanceToSwipeDirection(float distance, bool isHorizontal)
    {
        SwipeDirection directionMask = SwipeDirection.None;
        if (distance >= 0)
        {
            directionMask = (isHorizontal) ? SwipeDirection.Right : SwipeDirection.Up;
        }
        else
        {
            directionMask = (isHorizontal) ? SwipeDirection.Left : SwipeDirection.Down;
        }

        Log.Debug(this, "Swipe Direction: {0}, Dist: {1}, isHorizontal: {2}", directionMask, distance, isHorizontal);
        return directionMask;
    }

    /// <summary>
    /// With diagonals on, the circle is split into 45-degree sectors centred on eight directions,
    /// e.g. 30 degrees falls in 22.5 to 67.5 and gives DiagonalUpRight; otherwise 90-degree sectors
    /// centred on four directions, so 30 gives Right. Lower bounds are inclusive, and the ±157.5
    /// (or ±135) boundaries go to Left.
    /// </summary>
    private SwipeDirection AngleToSwipeDirection(float angle, bool diagonalSwipesEnabled)
    {
        if (diagonalSwipesEnabled)
        {
            if (angle <= -157.5 || angle >= 157.5)
            {
                return SwipeDirection.Left;
            }

            if (angle >= 112.5 && angle < 157.5)
            {
                return SwipeDirection.DiagonalUpLeft;
            }

            if (angle >= 67.5 && angle < 112.5)
            {
                return SwipeDirection.Up;
            }


            if (angle >= 22.5 && angle < 67.5)
            {
                return SwipeDirection.DiagonalUpRight;
            }


            if (angle >= -22.5 && angle < 22.5)
            {
                return SwipeDirection.Right;
            }


            if (angle >= -67.5 && angle < -22.5)
            {
                return SwipeDirection.DiagonalDownRight;
            }


            if (angle >= -112.5 && angle < -67.5)
            {
                return SwipeDirection.Down;
            }


            if (angle >= -157.5 && angle < -112.5)
            {
                return SwipeDirection.DiagonalDownLeft;
            }
        }
        else
        {
            if (angle <= -135 || angle >= 135)
            {
                return SwipeDirection.Left;
            }

            if (angle >= 45 && angle < 135)
            {
                return SwipeDirection.Up;
            }


            if (angle >= -45 && angle < 45)
            {
                return SwipeDirection.Right;
            }


            if (angle >= -135 && angle < -45)
            {
                return SwipeDirection.Down;
            }
        }

        // Every finite angle falls in some sector above, so only a value such as NaN reaches here.
        return SwipeDirection.None;
    }

    public void Update()
    {
        // Only the first touch is read, so any other fingers are ignored.
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            ProcessTouch(touch);
        }
    }
}
