/*
 * Plain data for one board tile: its position, six neighbour slots, the occupying Player, its
 * scene objects and per-tile flags and counters.
 */
using UnityEngine;

public class Grid
{
    public Grid[] neighbours = new Grid[6];

    public int id;

    public Vector3 position;

    public GameObject gameObject;
    public bool isMouseHover;
    public bool isSelected;
    public bool visited;
    /// <summary>
    /// GameManager sets and clears this through SetGridPlayer and Execute and treats null as an
    /// empty tile.
    /// </summary>
    public Player player;
    public GameObject highlight;

    public int emptyEdgeCount;
    public int bfsVal;

    public Grid(Vector3 position)
    {
        this.position = position;
    }
}
