/*
 * Plans routes on the horizontal plane around rectangular colliders with a visibility graph and
 * A*. generate_graph places a node just outside each corner of every Excluder and PathFind
 * collider, and links every pair of nodes whose segment crosses neither type. find_path returns a
 * straight two-point line when the ends see each other. Otherwise it runs a_star between the nodes
 * nearest each end and wraps the result with the real endpoints. generate_graph must run before
 * find_path, and again after colliders move, because node positions are copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the per-search state that a_star resets. CompareTo orders nodes by fscore for the heap,
/// and equal scores compare as greater.
/// </summary>
public class PathNode : IComparable
{
    public Vector3 position;
    public float fscore;
    public float gscore = Mathf.Infinity;
    public bool closed = false;
    public bool open = false;
    public List<PathNode> adj_nodes = new List<PathNode>();
    public PathNode comefrom;

    public int CompareTo(object obj)
    {
        PathNode other = obj as PathNode;

        if (this.fscore < other.fscore)
            return -1;

        return 1;
    }
}

public class Pathfinder
{
    public List<PathNode> node_list = new List<PathNode>();
    private Heap<PathNode> open_set = new Heap<PathNode>();

    /// <summary>
    /// sw and sh are ±1 signs that pick the corner, and height runs along z. For example, a
    /// collider at (0, y, 0) with width 4 and height 2, using sw = 1 and sh = -1, gives (2.1, y,
    /// -1.1).
    /// </summary>
    private void add_node(RectCollider c, float sw, float sh)
    {
        PathNode new_node = new PathNode();
        new_node.position = c.transform.position;
        new_node.position.x += sw * (c.width / 2 + 0.1f);
        new_node.position.z += sh * (c.height / 2 + 0.1f);

        node_list.Add(new_node);
    }

    public void generate_graph()
    {
        node_list.Clear();

        var excluders = RectCollider.rectCollidersByType[(int)RectCollider.ColliderType.Excluder];
        var paths = RectCollider.rectCollidersByType[(int)RectCollider.ColliderType.PathFind];
        List<RectCollider> colliders = new List<RectCollider>();
        if(excluders!=null)
            foreach(RectCollider r in excluders)
                colliders.Add(r);
        if(paths!=null)
            foreach(RectCollider r in paths)
                colliders.Add(r);

        for (int i = 0; i < colliders.Count; ++i)
        {
            RectCollider coll = colliders[i];
            add_node(coll, 1, 1);
            add_node(coll, 1, -1);
            add_node(coll, -1, -1);
            add_node(coll, -1, 1);
        }

        // Checks each pair once, because j starts after i, and links the pair both ways. Cost
        // grows with the square of the node count.
        for (int i = 0; i < node_list.Count; ++i)
        {
            for (int j = i + 1; j < node_list.Count; ++j)
            {
                float t;
                if (RectCollider.segmentIntersection(RectCollider.ColliderType.Excluder, node_list[i].position, node_list[j].position, out t) == null
                    && RectCollider.segmentIntersection(RectCollider.ColliderType.PathFind, node_list[i].position, node_list[j].position, out t) == null)
                {
                    node_list[i].adj_nodes.Add(node_list[j]);
                    node_list[j].adj_nodes.Add(node_list[i]);
                }
            }
        }
    }

    /// <summary>
    /// Uses squared distance, returns null for an empty graph, and keeps the earlier node on ties.
    /// </summary>
    PathNode get_nearest_node(Vector3 to)
    {
        PathNode nearest = null;

        float dist = float.MaxValue;

        foreach (PathNode n in node_list)
        {
            float new_dist = (to - n.position).sqrMagnitude;
            if (new_dist < dist)
            {
                dist = new_dist;
                nearest = n;
            }
        }

        return nearest;
    }

    List<PathNode> a_star(PathNode start, PathNode goal)
    {
        // Search state lives on the shared nodes, so every search clears it first. The heuristic
        // is straight-line distance to the goal.
        foreach (PathNode node in node_list)
        {
            node.fscore = Mathf.Infinity;
            node.gscore = Mathf.Infinity;
            node.open = false;
            node.closed = false;
            node.comefrom = null;
        }

        open_set.Clear();

        start.gscore = 0;
        start.fscore = (start.position - goal.position).magnitude;
        start.open = true;
        open_set.Add(start);

        while (open_set.Count>0)
        {
            // Pops the lowest fscore. On reaching the goal, it follows comefrom back to the start
            // and reverses the list.
            PathNode current = open_set.DelMin();

            if (current == goal)
            {
                List<PathNode> ret = new List<PathNode>();

                while (current != null)
                {
                    ret.Add(current);
                    current = current.comefrom;
                }
                ret.Reverse();
                return ret;
            }

            current.closed = true;

            foreach (PathNode n in current.adj_nodes)
            {
                if (n.closed)
                    continue;

                float tgscore = current.gscore + (current.position - n.position).magnitude;

                // A neighbour is updated only when this route is strictly shorter, and it is added
                // to the heap only if it isn't already open.
                if (tgscore >= n.gscore)
                    continue;

                n.gscore = tgscore;
                n.fscore = n.gscore + (n.position - goal.position).magnitude;
                n.comefrom = current;

                if (!n.open)
                {
                    n.open = true;
                    open_set.Add(n);
                }
            }
        }
        // The heap emptied without reaching the goal, so there is no route.
        return null; //failure
    }

    public List<Vector3> find_path(Vector3 start, Vector3 dest)
    {
        List<Vector3> ret = new List<Vector3>();
        float t;
        if (RectCollider.segmentIntersection(RectCollider.ColliderType.Excluder, start, dest, out t) == null
        && RectCollider.segmentIntersection(RectCollider.ColliderType.PathFind, start, dest, out t) == null)
        {
            ret.Add(start);
            ret.Add(dest);
            return ret;
        }

        List<PathNode> list = a_star(get_nearest_node(start), get_nearest_node(dest));


        // A failure returns null rather than an empty list.
        if (list == null || list.Count == 0)
        {
            return null;
        }
        
        ret.Add(start);
        foreach (PathNode pn in list)
        {
            ret.Add(pn.position);
        }
        ret.Add(dest);

        // Drops the first graph node when the start sees the next waypoint. For example, [start,
        // A, B, dest] becomes [start, B, dest] if start→B is clear.
        if (RectCollider.segmentIntersection(RectCollider.ColliderType.Excluder, ret[0], ret[2], out t) == null
            && RectCollider.segmentIntersection(RectCollider.ColliderType.PathFind, ret[0], ret[2], out t) == null)
        {
            ret.RemoveAt(1);
        }

        // Drops the last graph node when the waypoint before it sees dest. With [start, A, dest],
        // this re-tests start→dest, which is already blocked, so A stays.
        if (ret.Count > 2 && RectCollider.segmentIntersection(RectCollider.ColliderType.Excluder, ret[ret.Count - 3], ret[ret.Count - 1], out t) == null
            && RectCollider.segmentIntersection(RectCollider.ColliderType.PathFind, ret[ret.Count - 3], ret[ret.Count - 1], out t) == null)
        {
            ret.RemoveAt(ret.Count - 2);
        }
        
        return ret;
    }
}
