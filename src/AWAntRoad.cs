using System.Linq;
using UnityEngine;

/// <summary>
/// A colony's ant road. AWWorkers.SpeedFactor gives ants and termites 15 % more speed on it.
/// </summary>
public sealed class AWAntRoad : MonoBehaviour
{
    public int colony;
    public Vector3[] points;
    static readonly Color[] Colors = { new Color(.25f, .69f, .95f), new Color(.9f, .25f, .15f), Color.yellow, Color.green };
    /// <summary>
    /// Each colony without a road gets one from its home to the middle between the homes.
    /// </summary>
    public static void Create(AWColonyRound round)
    {
        var roads = FindObjectsByType<AWAntRoad>();
        var middle = Vector3.zero; for (int k = 0; k < round.colonyCount; k++) middle += round.homes[k];
        middle /= round.colonyCount;
        for (int k = 0; k < round.colonyCount; k++)
        {
            if (roads.Any(r => r.colony == k + 1)) continue;
            var road = new GameObject("Ameisenstraße · Kolonie " + (k + 1)).AddComponent<AWAntRoad>();
            road.colony = k + 1; road.points = new[] { round.homes[k], middle };
            var line = road.gameObject.AddComponent<LineRenderer>();
            line.positionCount = road.points.Length; line.SetPositions(road.points); line.widthMultiplier = .35f;
            line.material = new Material(Shader.Find("Sprites/Default")); line.startColor = line.endColor = Colors[k % Colors.Length];
        }
    }
    /// <summary>
    /// Whether position lies within 1.5 units, in the xz-plane, of a road of that colony.
    /// </summary>
    public static bool OnRoad(int colony, Vector3 position)
    {
        var p = new Vector2(position.x, position.z);
        foreach (var road in FindObjectsByType<AWAntRoad>())
            if (road.colony == colony && road.points != null)
                for (int i = 1; i < road.points.Length; i++)
                {
                    Vector2 a = new Vector2(road.points[i - 1].x, road.points[i - 1].z), b = new Vector2(road.points[i].x, road.points[i].z), ab = b - a;
                    float t = ab.sqrMagnitude > 0 ? Mathf.Clamp01(((p.x - a.x) * ab.x + (p.y - a.y) * ab.y) / ab.sqrMagnitude) : 0;
                    if ((a + ab * t - p).sqrMagnitude <= 1.5f * 1.5f) return true;
                }
        return false;
    }
}
