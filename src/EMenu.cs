/*
 * Lists the game's menu screens, from main menu to treasure.
 */
using UnityEngine;

public enum EMenu
{
    Main,
    LevelSelect,
    Puzzle,
    Options,
    Play,
    Treasure
}
