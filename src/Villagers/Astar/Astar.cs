using System;
using System.Collections.Generic;

/// <summary>
/// A* search over nodes of type T: the subclass gives the distance between two nodes, used both as the cost of a
/// step between neighbours and as the estimate to the goal.
/// </summary>
public abstract class Astar<T> where T : class
{
    protected abstract float DistanceBetween(T start, T end);

    /// <summary> Fills path with the nodes from start to goal (both included); leaves it empty when goal can't be reached. </summary>
    public bool FindPath(T start, T goal, Func<T, IEnumerable<T>> neighbours, List<T> path)
    {
        path.Clear();
        if (start == null || goal == null) return false;

        var cameFrom = new Dictionary<T, T>();
        var cost = new Dictionary<T, float> { { start, 0f } };
        var closed = new HashSet<T>();
        var open = new PriorityQueue<T, float>();
        open.Enqueue(start, DistanceBetween(start, goal));

        while (open.Count > 0)
        {
            T current = open.Dequeue();
            if (!closed.Add(current)) continue;
            if (current == goal)
            {
                for (T n = goal; n != null; n = cameFrom.TryGetValue(n, out var prev) ? prev : null) path.Add(n);
                path.Reverse();
                return true;
            }
            foreach (T next in neighbours(current))
            {
                if (next == null || closed.Contains(next)) continue;
                float c = cost[current] + DistanceBetween(current, next);
                if (cost.TryGetValue(next, out var known) && known <= c) continue;
                cost[next] = c;
                cameFrom[next] = current;
                open.Enqueue(next, c + DistanceBetween(next, goal));
            }
        }
        return false;
    }
}
