/*
 * Moves the player one cell at a time, and only through open sides given by the current node's
 * connections bits.
 */
using UnityEngine;

public class Player
{
    MapData mapData;
    public Vector2Int position;

    public Player(MapData newMapData)
    {
        mapData = newMapData;
    }

    /// <summary>
    /// Returns false without moving when that side is closed or the direction is None. Bits are 0
    /// right, 1 up, 2 left and 3 down, and y grows upward; with connections 5, only Right and Left
    /// succeed.
    /// </summary>
    public bool Move(EDirection direction)
    {
        // position must lie inside the map, since it indexes nodes directly.
        int connections = mapData.nodes[position.x][position.y].connections;
        switch (direction)
        {
            case EDirection.Right:
                if ((connections & (1 << 0)) > 0)
                {
                    position.x += 1;
                    return true;
                }
                break;
            case EDirection.Down:
                if ((connections & (1 << 3)) > 0)
                {
                    position.y -= 1;
                    return true;
                }
                break;
            case EDirection.Left:
                if ((connections & (1 << 2)) > 0)
                {
                    position.x -= 1;
                    return true;
                }
                break;
            case EDirection.Up:
                if ((connections & (1 << 1)) > 0)
                {
                    position.y += 1;
                    return true;
                }
                break;
        }
        return false;
    }
}
