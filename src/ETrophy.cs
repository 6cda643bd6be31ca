/*
 * Trophy kind; display scripts choose a sprite array by it.
 */
using UnityEngine;

public enum ETrophy
{
    None,
    Campaign,
    Puzzle
}
