using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ground paths over a grid of 1-unit cells, searched with A* over the eight neighbours. Each cell
/// is worked out once and kept; solid colony nests are looked up again for each route.
/// </summary>
public sealed class AWNavigation : MonoBehaviour
{
    public static AWNavigation Current { get; private set; }
    /// <summary>
    /// The grid covers x ±64 and z ±40: the colony homes and every supply, bend and point
    /// position. Cells whose ground differs by more than Climb are not neighbours.
    /// </summary>
    const int HalfX = 64, HalfZ = 40, Width = HalfX * 2 + 1, Depth = HalfZ * 2 + 1;
    const float Probe = 4f, Climb = .75f;
    readonly sbyte[] state = new sbyte[Width * Depth];
    readonly float[] ground = new float[Width * Depth];
    readonly Collider[] floor = new Collider[Width * Depth];
    readonly bool[] nested = new bool[Width * Depth];
    static readonly float[] Heights = { .6f, 1.3f };
    const float Body = .45f;
    int start, goal;
    void Awake() => Current = this;
    void OnDestroy() { if (Current == this) Current = null; }

    /// <summary>
    /// The cell centres between the two ends, each on the ground of its cell; empty when there is
    /// no path. The cells of both ends count as walkable even when a nest stands on them, and a nest
    /// that holds one of the ends is no obstacle, so that a route still reaches it.
    /// </summary>
    public List<Vector3> Route(Vector3 from, Vector3 to)
    {
        var path = new List<Vector3>();
        start = Cell(from); goal = Cell(to);
        if (start < 0 || goal < 0 || start == goal) return path;
        Ends(start, from); Ends(goal, to); Nests(from, to);
        var cost = new float[state.Length]; var came = new int[state.Length]; var closed = new bool[state.Length];
        for (int i = 0; i < cost.Length; i++) cost[i] = float.MaxValue;
        var open = new SortedSet<(float, int)>(); cost[start] = 0; open.Add((Estimate(start, goal), start));
        while (open.Count > 0)
        {
            var (_, at) = open.Min; open.Remove(open.Min);
            if (at == goal) break;
            if (closed[at]) continue; closed[at] = true;
            int ax = at / Depth, az = at % Depth;
            for (int dx = -1; dx <= 1; dx++) for (int dz = -1; dz <= 1; dz++)
            {
                if (dx == 0 && dz == 0) continue;
                int next = Index(ax + dx, az + dz);
                if (next < 0 || closed[next] || !Step(at, next)) continue;
                // A diagonal step may not cut the corner of a blocked cell.
                if (dx != 0 && dz != 0 && (!Step(at, Index(ax + dx, az)) || !Step(at, Index(ax, az + dz)))) continue;
                float through = cost[at] + (dx != 0 && dz != 0 ? 1.4142f : 1f);
                if (through >= cost[next]) continue;
                if (cost[next] < float.MaxValue) open.Remove((cost[next] + Estimate(next, goal), next));
                cost[next] = through; came[next] = at; open.Add((through + Estimate(next, goal), next));
            }
        }
        if (cost[goal] == float.MaxValue) return path;
        for (int at = came[goal]; at != start; at = came[at]) path.Add(Centre(at));
        path.Reverse();
        return path;
    }
    static int Index(int x, int z) => x < 0 || z < 0 || x >= Width || z >= Depth ? -1 : x * Depth + z;
    static int Cell(Vector3 p) => Index(Mathf.RoundToInt(p.x) + HalfX, Mathf.RoundToInt(p.z) + HalfZ);
    Vector3 Centre(int cell) => new Vector3(cell / Depth - HalfX, ground[cell], cell % Depth - HalfZ);
    static float Estimate(int a, int b)
    {
        int dx = Mathf.Abs(a / Depth - b / Depth), dz = Mathf.Abs(a % Depth - b % Depth);
        return Mathf.Max(dx, dz) + .4142f * Mathf.Min(dx, dz);
    }
    bool Step(int from, int to) => to >= 0 && (Walkable(to) && !nested[to] || to == start || to == goal) && Mathf.Abs(ground[to] - ground[from]) <= Climb;
    void Ends(int cell, Vector3 at) { if (!Walkable(cell) && !floor[cell]) ground[cell] = at.y; }
    /// <summary>
    /// Marks the cells at whose body height a solid colony nest stands, as Clear finds other
    /// obstacles. Nests are looked up for each route, so a chamber built during the round counts
    /// from then on.
    /// </summary>
    void Nests(Vector3 from, Vector3 to)
    {
        System.Array.Clear(nested, 0, nested.Length);
        foreach (var nest in FindObjectsByType<AWColonyNest>())
            foreach (var collider in nest.GetComponentsInChildren<Collider>())
            {
                if (!collider.enabled || collider.ClosestPoint(from) == from || collider.ClosestPoint(to) == to) continue;
                var box = collider.bounds;
                for (int x = Mathf.FloorToInt(box.min.x - Body); x <= Mathf.CeilToInt(box.max.x + Body); x++)
                    for (int z = Mathf.FloorToInt(box.min.z - Body); z <= Mathf.CeilToInt(box.max.z + Body); z++)
                    {
                        int cell = Index(x + HalfX, z + HalfZ);
                        if (cell < 0 || !Walkable(cell)) continue;
                        foreach (float up in Heights)
                        { var at = Centre(cell) + Vector3.up * up; if ((collider.ClosestPoint(at) - at).sqrMagnitude <= Body * Body) nested[cell] = true; }
                    }
            }
    }
    bool Walkable(int cell)
    {
        if (state[cell] == 0) state[cell] = (sbyte)(Ground(cell, out ground[cell]) && Clear(cell) ? 1 : 2);
        return state[cell] == 1;
    }
    /// <summary>
    /// The highest surface below the probe height that is neither a combatant nor a colony nest.
    /// </summary>
    bool Ground(int cell, out float height)
    {
        var top = new Vector3(cell / Depth - HalfX, Probe, cell % Depth - HalfZ); height = 0;
        foreach (var hit in Physics.RaycastAll(top, Vector3.down, Probe + 10f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            if (!Ignored(hit.collider)) { height = hit.point.y; floor[cell] = hit.collider; return true; }
        return false;
    }
    /// <summary>
    /// Nothing but combatants, colony nests and the ground itself may stand at body height.
    /// </summary>
    bool Clear(int cell)
    {
        var foot = Centre(cell);
        foreach (float up in Heights)
            foreach (var collider in Physics.OverlapSphere(foot + Vector3.up * up, Body, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                if (!Ignored(collider) && collider != floor[cell]) return false;
        return true;
    }
    static bool Ignored(Collider collider) => collider.GetComponentInParent<AWCombatant>() || collider.GetComponentInParent<AWColonyNest>();
}
