/*
 * Marks which side a movement log entry belongs to.
 */
using UnityEngine;

public enum ELogSide
{
    Player,
    Neutral,
    Monster
}
