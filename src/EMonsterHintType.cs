/*
 * Names the monster hint modes: Direction, None and Mixed.
 */
using UnityEngine;

public enum EMonsterHintType
{
    Direction,
    None,
    Mixed
}
