/*
 * Finds grid paths with A* over integer cells, using one shared instance. Colliders block or
 * unblock cells over their rounded bounds, and each cell is stored as an "x_y" string key.
 * getPathToTarget rounds both positions to cells and searches eight directions, with cost 10 for
 * straight moves, 14 for diagonal ones and a Manhattan heuristic. It returns the cells from start
 * to target, or null when the search fails or runs too long.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Solvenex{
public class MyAStarPathFind
{
    static MyAStarPathFind instance;
    /// <summary>
    /// Only the keys matter: a cell is blocked when its key is present.
    /// </summary>
    Dictionary<string, bool> collider_map;
    /// <summary>
    /// A search node holds the cell coordinates, G as the cost from the start, H as the estimated
    /// cost to the target, and the parent used to rebuild the path.
    /// </summary>
    class AStarVertex
    {
        public int x;
        public int y;
        public int G;
        public int H;
        public AStarVertex parent;
    }
    MyAStarPathFind()
    {
        collider_map = new Dictionary<string, bool>();
    }
    /// <summary>
    /// The instance is created on the first call. Every caller shares one blocked-cell set, so
    /// ClearCollider affects all of them.
    /// </summary>
    public static MyAStarPathFind getSingleton()
    {
        if (instance == null)
        {
            instance = new MyAStarPathFind();
        }
        return instance;
    }
    public void ClearCollider()
    {
        collider_map.Clear();
    }
    /// <summary>
    /// Blocks every cell from the rounded min to the rounded max, both ends included. For example,
    /// min (0.4, 1.6) and max (2.6, 3.2) round to x 0..3 and y 2..3, which blocks 8 cells.
    /// </summary>
    public void addMoveCollide(BoxCollider2D collider)
    {
        Vector3 max = collider.bounds.max;
        Vector3 min = collider.bounds.min;
        int max_x = Mathf.RoundToInt(max.x);
        int max_y = Mathf.RoundToInt(max.y);
        int min_x = Mathf.RoundToInt(min.x);
        int min_y = Mathf.RoundToInt(min.y);
        for (int x = min_x; x <= max_x; x++)
        {
            for (int y = min_y; y <= max_y; y++)
            {
                if (!collider_map.ContainsKey(x.ToString() + "_" + y.ToString()))
                {
                    collider_map.Add(x.ToString() + "_" + y.ToString(), true);
                }
            }
        }
    }
    public void removeMoveCollider(BoxCollider2D collider)
    {
        Vector3 max = collider.bounds.max;
        Vector3 min = collider.bounds.min;
        removeMoveCollider(min, max);
    }
    /// <summary>
    /// Cells are stored once each, not counted per collider. This unblocks every cell in the
    /// rounded box even if another collider also covers it.
    /// </summary>
    public void removeMoveCollider(Vector2 min,Vector2 max)
    {

        int max_x = Mathf.RoundToInt(max.x);
        int max_y = Mathf.RoundToInt(max.y);
        int min_x = Mathf.RoundToInt(min.x);
        int min_y = Mathf.RoundToInt(min.y);
        for (int x = min_x; x <= max_x; x++)
        {
            for (int y = min_y; y <= max_y; y++)
            {
                if (collider_map.ContainsKey(x.ToString() + "_" + y.ToString()))
                {
                    collider_map.Remove(x.ToString() + "_" + y.ToString());
                }
            }
        }
    }
    
    /// <summary>
    /// The start cell is never checked against the blocked set. If start and target round to the
    /// same cell, the result is an empty list, not null.
    /// </summary>
    public List<Vector2> getPathToTarget(Vector3 self_pos, Vector3 target_pos)
    {
        AStarVertex start = new AStarVertex();
        start.x = Mathf.RoundToInt(self_pos.x);
        start.y = Mathf.RoundToInt(self_pos.y);
        start.G = 0;
        Vector2 target_first = Vector2.zero;
        target_first.x = Mathf.RoundToInt(target_pos.x);
        target_first.y = Mathf.RoundToInt(target_pos.y);

        List<AStarVertex> open_list = new List<AStarVertex>();
        List<AStarVertex> close_list = new List<AStarVertex>();
        open_list.Add(start);

        // Each pass expands one node. After 50 passes the search returns null, so only fairly
        // short paths can be found.
        int total_steps = 0;
        while (true)
        {
            total_steps++;
            if (total_steps > 50)
            {
                Debug.Log("A* findpath step num is large then 200!!!!!!!!!!!!!!!!");
                return null;
            }
            if (open_list.Count == 0)
            {
                return null;
            }
            AStarVertex cur_process_vertex = null;
            // Picks the open node with the lowest G + H. On a tie, the earliest node in the list
            // wins. Both lists are scanned linearly.
            for (int i = 0; i < open_list.Count;i++)
            {
                if(cur_process_vertex == null)
                {
                    cur_process_vertex = open_list[i];
                    continue;
                }
                if ((cur_process_vertex.G + cur_process_vertex.H) > (open_list[i].G + open_list[i].H))
                {
                    cur_process_vertex = open_list[i];
                }
            }
            open_list.Remove(cur_process_vertex);
            close_list.Add(cur_process_vertex);

            // The target is tested when a node leaves the open list, not when it is first added.
            if (cur_process_vertex.x == target_first.x && cur_process_vertex.y == target_first.y)
            {
                //find target!
                List<Vector2> path_list = new List<Vector2>();
                AStarVertex vertex = cur_process_vertex;
                // Walks the parents back to the start, which is left out. The target cell's y is
                // replaced by the exact target y. The list is then reversed, so the first point is
                // the step after the start.
                while (vertex != start)
                {
                    Vector2 v = Vector2.zero;
                    v.x = vertex.x;
                    v.y = vertex.y;
                    if (v.x == target_first.x && v.y == target_first.y)
                    {
                        v.y = target_pos.y;
                    }
                    path_list.Add(v);
                    vertex = vertex.parent;
                }
                List<Vector2> temp2 = new List<Vector2>();
                if (path_list.Count > 0)
                {
                    for (int i = path_list.Count - 1; i >= 0; i--)
                    {
                        temp2.Add(path_list[i]);
                    }
                }
                return temp2;
            }
            //find all cur_process_vertex neighbors
            for (int i = 0; i < 8; i++)
            {
                Vector2 neigbor = Vector2.zero;
                if (i == 0)
                {
                    neigbor.x = cur_process_vertex.x + 1;
                    neigbor.y = cur_process_vertex.y;
                }
                else if (i == 1)
                {
                    neigbor.x = cur_process_vertex.x;
                    neigbor.y = cur_process_vertex.y + 1;
                }
                else if (i == 2)
                {
                    neigbor.x = cur_process_vertex.x - 1;
                    neigbor.y = cur_process_vertex.y;
                }
                else if (i == 3)
                {
                    neigbor.x = cur_process_vertex.x;
                    neigbor.y = cur_process_vertex.y - 1;
                }
                else if (i == 4)
                {
                    neigbor.x = cur_process_vertex.x + 1;
                    neigbor.y = cur_process_vertex.y + 1;
                }
                else if (i == 5)
                {
                    neigbor.x = cur_process_vertex.x - 1;
                    neigbor.y = cur_process_vertex.y + 1;
                }
                else if (i == 6)
                {
                    neigbor.x = cur_process_vertex.x - 1;
                    neigbor.y = cur_process_vertex.y - 1;
                }
                else if (i == 7)
                {
                    neigbor.x = cur_process_vertex.x + 1;
                    neigbor.y = cur_process_vertex.y - 1;
                }

                // The key is built from float coordinates here. Whole floats print without a
                // decimal part, so the key matches the int keys from addMoveCollide.
                if (collider_map.ContainsKey(neigbor.x + "_" + neigbor.y))
                {
                    continue;
                }
                //in close list ?
                bool skip_this_neigbor = false;
                for (int j = 0; j < close_list.Count;j++)
                {
                    if (close_list[j].x == neigbor.x && close_list[j].y == neigbor.y)
                    {
                        skip_this_neigbor = true;
                        break;
                    }
                }
                if (skip_this_neigbor)
                {
                    continue;
                }
                //in open list ?
                AStarVertex v_n = null;
                for (int j = 0; j < open_list.Count; j++)
                {
                    if (open_list[j].x == neigbor.x && open_list[j].y == neigbor.y)
                    {
                        v_n = open_list[j];
                        break;
                    }
                }
                if (v_n == null)
                {
                    v_n = new AStarVertex();
                    v_n.x = (int)neigbor.x;
                    v_n.y = (int)neigbor.y;
                    // Example from start (0,0) toward target (3,1): the diagonal neighbour (1,1)
                    // gets G 14 and H 20, a total of 34. The neighbour (1,0) gets G 10 and H 30, a
                    // total of 40, so (1,1) is expanded next.
                    if (v_n.x != cur_process_vertex.x && v_n.y != cur_process_vertex.y)
                    {
                        v_n.G = 14 + cur_process_vertex.G;
                    }
                    else
                    {
                        v_n.G = cur_process_vertex.G + 10;
                    }
                    v_n.H = (int)(Mathf.Abs(target_first.x - v_n.x) * 10 + Mathf.Abs(target_first.y - v_n.y) * 10);
                    v_n.parent = cur_process_vertex;
                    open_list.Add(v_n);
                }
                else
                {
                    int new_g = 0;
                    if (v_n.x != cur_process_vertex.x && v_n.y != cur_process_vertex.y)
                    {
                        new_g = 14 + cur_process_vertex.G;
                    }
                    else
                    {
                        new_g = cur_process_vertex.G + 10;
                    }
                    // A cell already in the open list is re-parented only when reaching it through
                    // the current node is cheaper. Its H keeps the value computed when it was
                    // added.
                    if (new_g < v_n.G)
                    {
                        v_n.parent = cur_process_vertex;
                        v_n.G = new_g;
                    }

                }
            }
        }
    }
}
}
