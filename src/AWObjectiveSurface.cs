using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The look of objective markers: one lit material per colour, and the flat ring on capture
/// points.
/// </summary>
public static class AWObjectiveSurface
{
    static readonly Dictionary<Color, Material> materials = new Dictionary<Color, Material>();
    static Mesh ring;
    public static void Apply(Renderer renderer, Color tint)
    {
        if (!materials.TryGetValue(tint, out var material) || !material)
            materials[tint] = material = new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = tint };
        renderer.sharedMaterial = material;
    }
    /// <summary>
    /// An annulus in the xz-plane, facing up, that fits the unit cylinder: outer radius 0.5, inner
    /// 0.38.
    /// </summary>
    public static Mesh Ring
    {
        get
        {
            if (ring) return ring;
            const int segments = 48; var vertices = new Vector3[segments * 2]; var triangles = new int[segments * 6];
            for (int i = 0; i < segments; i++)
            {
                float a = i * Mathf.PI * 2f / segments; var d = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
                vertices[i * 2] = d * .5f; vertices[i * 2 + 1] = d * .38f;
                int o = i * 2, inner = o + 1, next = (i + 1) % segments * 2, t = i * 6;
                triangles[t] = o; triangles[t + 1] = inner; triangles[t + 2] = next;
                triangles[t + 3] = inner; triangles[t + 4] = next + 1; triangles[t + 5] = next;
            }
            ring = new Mesh { name = "Punktring", vertices = vertices, triangles = triangles };
            ring.RecalculateNormals(); ring.RecalculateBounds();
            return ring;
        }
    }
}
