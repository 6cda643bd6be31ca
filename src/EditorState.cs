/*
 * Editor modes, from unloaded through placing each kind of map object.
 */
using UnityEngine;

enum EditorState
{
    Unloaded,
    Main,
    PlacingPlayer,
    PlacingMonster,
    PlacingTreasure,
    PlacingPuddles,
}
