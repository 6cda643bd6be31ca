// Stand-in for the Unity engine: UnityEngine.Tilemaps. A tilemap keeps its tile per cell so the host
// can print it; local and world points are the same.
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject
    {
    }

    public class Tile : TileBase
    {
        public Sprite sprite;
    }

    public class Tilemap : Behaviour
    {
        private readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) tiles.Remove(position);
            else tiles[position] = tile;
        }

        public TileBase GetTile(Vector3Int position)
        {
            return tiles.GetValueOrDefault(position);
        }

        public void ClearAllTiles()
        {
            tiles.Clear();
        }

        public Vector3 WorldToLocal(Vector3 worldPosition)
        {
            return worldPosition;
        }

        public Vector3 LocalToWorld(Vector3 localPosition)
        {
            return localPosition;
        }
    }
}
