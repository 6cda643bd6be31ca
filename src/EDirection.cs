/*
 * Names the four grid moves, plus None for no move.
 */
using UnityEngine;

public enum EDirection
{
    Right,
    Down,
    Left,
    Up,
    None
}
