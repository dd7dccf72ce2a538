/*
 * Grows a board of tiles ring by ring from the origin, then answers queries about it: lookup by
 * position, the first free rim tile, colored highlights and step distances. Awake walks the list
 * while adding to it, so every new tile is visited later and linked in all six directions. Awake
 * stores each tile's ring in bfsVal, and GetDistanceBetweenGrids later overwrites that field with
 * search depths.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GridGenerator : MonoBehaviour
{
    public int size = 4;
    public List<Grid> grids = new List<Grid>();

    private void Awake()
    {
        Constants.Init();
        AddGrid(new Vector3(), 0);
        // grids.Count is read again on every pass, so tiles added below are processed in turn.
        // Tiles of ring size add no new tiles, which ends the loop; the tests expect 61 tiles for
        // size 4.
        for (int k = 0; k < grids.Count; k++)
        {
            Grid grid = grids[k];
            for (int i = 0; i < 6; i++)
            {
                Vector3 position = grid.position + Constants.positionIncrease[i];
                Grid neighbour = GetGridWithPosition(position);
                if (neighbour == null && grid.bfsVal < size)
                {
                    neighbour = AddGrid(position, grid.bfsVal + 1);
                }
                grid.neighbours[i] = neighbour;
                if (neighbour != null)
                {
                    // The link back through the opposite direction means a newly made tile already
                    // knows its parent before its own turn comes.
                    neighbour.neighbours[Constants.opposites[i]] = grid;
                }
            }
            // Counted once all six directions are settled; a nonzero count marks a rim tile.
            grid.emptyEdgeCount = grid.neighbours.Count(n => n == null);
        }
    }

    private Grid AddGrid(Vector3 position, int ring)
    {
        Grid grid = new Grid(position);
        grid.id = grids.Count;
        grid.bfsVal = ring;
        grid.gameObject = new GameObject("Grid " + grid.id);
        grid.gameObject.transform.position = position;
        grid.gameObject.AddComponent<SphereCollider>().radius = Constants.sqrt3over2;
        grid.highlight = new GameObject("Highlight " + grid.id);
        grid.highlight.transform.position = position;
        grid.highlight.AddComponent<Renderer>();
        grid.highlight.SetActive(false);
        grids.Add(grid);
        return grid;
    }

    public Grid SpawnGrid
    {
        // The first rim tile with no player on it; First throws InvalidOperationException when
        // every rim tile is taken.
        get { return grids.First(g => g.emptyEdgeCount > 0 && g.player == null); }
    }

    public Grid GetGridWithPosition(Vector3 position)
    {
        // The parameter is a copy, so dropping its height leaves the caller's value alone. A point
        // above a tile, such as a player 1.4 up in the tests, still matches that tile.
        position.y = 0;
        return grids.FirstOrDefault(g => Vector3.Distance(g.position, position) < Constants.sqrt3over2);
    }

    public void UnHighlightAll()
    {
        foreach (Grid grid in grids)
        {
            grid.highlight.SetActive(false);
            grid.isSelected = false;
            grid.isMouseHover = false;
        }
    }

    private void Highlight(Grid grid, Color color)
    {
        grid.highlight.SetActive(true);
        grid.highlight.GetComponent<Renderer>().material.color = color;
    }

    public void MarkAsSelection(Grid grid)
    {
        grid.isSelected = true;
        Highlight(grid, new Color(0, 255, 0));
    }

    public void MarkAsMouseHover(Grid grid)
    {
        if (grid != null)
        {
            grid.isMouseHover = true;
            Highlight(grid, new Color(255, 255, 0));
        }
    }

    public void HighlightNeighbours(Grid grid, int depth, int radius, Color color, bool onlyIfUnoccupied)
    {
        if (depth >= radius)
        {
            return;
        }
        foreach (Grid neighbour in grid.neighbours.Where(n => n != null))
        {
            // When onlyIfUnoccupied is true, only tiles holding a player are lit. Selected and
            // hovered tiles keep their own color.
            if ((!onlyIfUnoccupied || neighbour.player != null) && !neighbour.isSelected && !neighbour.isMouseHover)
            {
                Highlight(neighbour, color);
            }
            // Recursion continues through every neighbour, lit or not, so every tile within radius
            // steps is reached, some of them many times. With radius 2 the start tile is lit from
            // its own neighbours.
            HighlightNeighbours(neighbour, depth + 1, radius, color, onlyIfUnoccupied);
        }
    }

    public int GetDistanceBetweenGrids(Grid from, Grid to)
    {
        Queue<Grid> queue = new Queue<Grid>();
        grids.ForEach(g => g.visited = false);
        // The search starts from the neighbours of from at 0. An adjacent tile gives 0, a tile two
        // steps away gives 1, from itself gives 1, and an unreachable tile gives int.MaxValue.
        foreach (Grid neighbour in from.neighbours.Where(n => n != null))
        {
            neighbour.visited = true;
            neighbour.bfsVal = 0;
            queue.Enqueue(neighbour);
        }
        while (queue.Count > 0)
        {
            Grid grid = queue.Dequeue();
            if (grid == to)
            {
                return grid.bfsVal;
            }
            foreach (Grid neighbour in grid.neighbours.Where(n => n != null && !n.visited))
            {
                neighbour.visited = true;
                neighbour.bfsVal = grid.bfsVal + 1;
                queue.Enqueue(neighbour);
            }
        }
        return int.MaxValue;
    }
}
