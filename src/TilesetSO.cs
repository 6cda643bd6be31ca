/*
 * Asset listing the tiles used to draw a map: maze tiles, arrow tiles for each border side and one
 * tile per corner, created from the MapTileset menu.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName ="New tileset", menuName ="MapTileset")]
public class TilesetSO : ScriptableObject
{
    [Header("Main tiles")]
    public Tile[] MazeTiles;

    [Header("Border arrows")]
    public Tile[] TopBorderTiles;
    public Tile[] RightBorderTiles;
    public Tile[] BottomBorderTiles;
    public Tile[] LeftBorderTiles;

    [Header("Border corners")]
    public Tile TopRightCornerTile;
    public Tile BottomRightCornerTile;
    public Tile BottomLeftCornerTile;
    public Tile TopLeftCornerTile;
}
