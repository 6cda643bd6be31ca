/*
 * Tracks a monster on the maze. CalculatePath stores a target and asks the map for a route from
 * the current position, passing the last move direction. Move then steps to the route's last
 * element and reports the direction of that step, or None when there is no route.
 */
using System.Collections.Generic;
using UnityEngine;

public class Monster
{
    MapData mapData;
    public Vector2Int position;
    public Vector2Int targetPos;
    public EDirection lastDirection;

    public List<Vector2Int> path = new List<Vector2Int>();

    public Monster(MapData newMapData)
    {
        mapData = newMapData;
    }

    public void CalculatePath(Vector2Int pos)
    {
        targetPos = pos;
        path = mapData.PathFind(position, pos, lastDirection);
    }
    
    public EDirection Move()
    {
        if(path!=null && path.Count>0)
        {
            Vector2Int newPos = path[path.Count - 1];
            EDirection direction = EDirection.None;
            // Later checks overwrite earlier ones, so a step that changes both axes is reported as
            // Up or Down; (2,3) to (2,2) gives Down.
            if(newPos.x<position.x)
            {
                direction = EDirection.Left;
            }
            if (newPos.x > position.x)
            {
                direction = EDirection.Right;
            }
            if (newPos.y < position.y)
            {
                direction = EDirection.Down;
            }
            if (newPos.y > position.y)
            {
                direction = EDirection.Up;
            }

            position = newPos;
            lastDirection = direction;
            return direction;
        }
        else
        {
            lastDirection = EDirection.None;
            return EDirection.None;
        }
    }
}
