/*
 * One maze cell: connections holds open-side bits that Player reads, and the constructor starts
 * every link and flag empty.
 */
using UnityEngine;

public class Node
{
    public byte connections;
    public byte obstacle;
    public Vector2Int position;

    public Node previous;
    public Node next;
    public bool closed;

    public Node(Vector2Int pos)
    {
        connections = 0;
        obstacle = 0;
        closed = false;
        position = pos;
        previous = null;
        next = null;
    }
}
