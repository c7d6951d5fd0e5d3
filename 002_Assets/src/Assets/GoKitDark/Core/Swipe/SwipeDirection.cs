/*
 * Swipe bit flags; each diagonal adds Diagonal (16) to two axes, e.g. DiagonalUpLeft 22 = 16|4|2.
 */
using System;

[System.Flags]
public enum SwipeDirection
{
    None = 0,
    Right = 1,
    Left = 2,
    Up = 4,
    Down = 8,
    Diagonal = 16,
    DiagonalUpLeft = 22,
    DiagonalUpRight = 21,
    DiagonalDownLeft = 26,
    DiagonalDownRight = 25
}
