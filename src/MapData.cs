/*
 * Holds one maze level: its settings, its spawn cells and a size×size grid of nodes, each carrying
 * a bit mask of open sides. ResetData builds the grid and must run before GetNeighbors or
 * PathFind. GetNeighbors turns a node's bits into adjacent nodes. PathFind runs a breadth-first
 * search over those neighbours and stores back-links in each node's previous field. WorldToMap and
 * MapToWorld convert between grid indices and coordinates centred on the origin.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

public class MapData
{
    public string name = "-";
    public int size = 6;

    public EMonsterHintType monsterHintType;
    public bool hasMonster;
    public bool hasGun;
    public bool playerVisible;
    public bool monsterVisible;
    public bool hasTreasure;
    public bool monsterRandomPos;
    public bool playerRandomPos;
    public string objective;
    /// <summary>
    /// Jagged array indexed [x][y]; it is null until ResetData runs.
    /// </summary>
    public Node[][] nodes;

    public bool hasThunder;
    public int minThunderDelay;
    public int maxThunderDelay;

    /// <summary>
    /// Each spawn starts as (-1, -1), outside the grid, until it is assigned.
    /// </summary>
    public Vector2Int playerSpawn = new Vector2Int(-1, -1);
    public Vector2Int monsterSpawn = new Vector2Int(-1, -1);
    public Vector2Int victorySpawn = new Vector2Int(-1, -1);

    public int minMonsterDistance;

    public bool canMove = true;

    public int temple;

    public void ResetData()
    {
        // Discards the old grid; every cell gets a new Node built only from its position.
        nodes = new Node[size][];
        for (int x = 0; x < size; x++)
        {
            nodes[x] = new Node[size];
            for (int y = 0; y < size; y++)
            {
                Node node = new Node(new Vector2Int(x, y));
                nodes[x][y] = node;
            }
        }
    }

    public List<Node> GetNeighbors(Node node)
    {
        List<Node> retList = new List<Node>();

        // Bits are 1 = +x, 2 = +y, 4 = -x, 8 = -y; connections 5 yields the +x and -x neighbours.
        // No bounds check is made, so every set bit must point inside the grid.
        byte n = node.connections;

        if ((n & 1) > 0)
            retList.Add(nodes[node.position.x + 1][node.position.y]);

        if ((n & 2) > 0)
            retList.Add(nodes[node.position.x][node.position.y + 1]);

        if ((n & 4) > 0)
            retList.Add(nodes[node.position.x - 1][node.position.y]);

        if ((n & 8) > 0)
            retList.Add(nodes[node.position.x][node.position.y - 1]);

        return retList;
    }

    public Vector2Int WorldToMap(Vector2Int pos)
    {
        // Adding the integer half size moves index 0 to the low edge: with size 6, -3 maps to 0
        // and 2 maps to 5.
        return new Vector2Int(Mathf.FloorToInt(pos.x) + size / 2, Mathf.FloorToInt(pos.y) + size / 2);
    }

    public Vector2 MapToWorld(Vector2Int pos)
    {
        // Inverse shift: with size 6, index 0 maps back to -3.
        return new Vector2(Mathf.FloorToInt(pos.x) - size / 2, Mathf.FloorToInt(pos.y) - size / 2);
    }

    public List<Vector2Int> PathFind(Vector2Int from, Vector2Int to, EDirection forbiddenDirection = EDirection.None)
    {
        // Returns null when start equals target, when the grid is missing, or when no path is
        // found.
        if (from == to) return null;
        if (nodes == null) return null;

        // Clears back-links left by earlier searches, so path reconstruction follows only this
        // search's links.
        for (int x = 0; x < size; x++)
        {
            for (int y = 0; y < size; y++)
            {
                nodes[x][y].previous = null;
            }
        }

        Node forbiddenNode = null;
        // Excludes the neighbour on the side opposite forbiddenDirection: Right excludes (x-1, y),
        // Down (x, y+1), Left (x+1, y), Up (x, y-1).
        switch (forbiddenDirection)
        {
            case EDirection.Right: forbiddenNode = nodes[from.x - 1][from.y]; break;
            case EDirection.Down: forbiddenNode = nodes[from.x][from.y + 1]; break;
            case EDirection.Left: forbiddenNode = nodes[from.x + 1][from.y]; break;
            case EDirection.Up: forbiddenNode = nodes[from.x][from.y - 1]; break;
        }

        List<Node> queue = new List<Node>();
        List<Node> visited = new List<Node>();

        queue.Add(nodes[from.x][from.y]);

        Node solution = null;

        // Counts down once for each queued node and stops the search when it reaches zero.
        int safety = size * size;
        while (queue.Count > 0)
        {
            // Taking queue[0] gives first-in, first-out order, so the first time the target is
            // reached, it is by a path with the fewest steps.
            Node currentNode = queue[0];

            if (currentNode.position == to)
            {
                solution = currentNode;

                List<Vector2Int> retList = new List<Vector2Int>();

                safety = size * size;
                // Walks the back-links from the target, so the list starts at the target and
                // leaves out the start: from (0,0) to (2,0) gives [(2,0), (1,0)].
                while (solution.previous != null)
                {
                    safety--;
                    if (safety <= 0)
                    {
                        Debug.LogWarning("Found path, but infinite loop");
                        break;
                    }

                    retList.Add(solution.position);
                    solution = solution.previous;
                }

                return retList;
            }

            visited.Add(currentNode);
            queue.Remove(currentNode);
            var list = GetNeighbors(currentNode);
            foreach (Node node in list)
            {
                // Each node is queued at most once, and its previous link points to the node that
                // reached it first.
                if (!visited.Contains(node) && !queue.Contains(node) && node != forbiddenNode)
                {
                    node.previous = currentNode;
                    currentNode.next = node;
                    queue.Add(node);
                    safety--;
                    if (safety <= 0)
                    {
                        break;
                    }
                }
            }

            if (safety <= 0)
            {
                break;
            }
        }

        if (safety == 0)
        {
            Debug.LogWarning("Safety exit");
        }

        return null;
    }
}
