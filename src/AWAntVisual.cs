using UnityEngine;

/// <summary>
/// Builds a fighter's look as a child of its root: the given model, or primitives in the species
/// tint with the parts that AWInsectMotion moves.
/// </summary>
public static class AWAntVisual
{
    const string VisualName = "Insektenmodell";
    /// <summary>
    /// species is 1-based. The visual built before is replaced; the Tank role is drawn larger, and
    /// flying species get four wings.
    /// </summary>
    public static void Build(GameObject root, int species, string role, GameObject modelPrefab = null)
    {
        foreach (Transform child in root.transform)
            if (child.name == VisualName) { child.gameObject.SetActive(false); Object.Destroy(child.gameObject); }
        var visual = new GameObject(VisualName).transform;
        visual.SetParent(root.transform, false);
        visual.localPosition = new Vector3(0, -.2f, 0);
        visual.localScale = Vector3.one * (role == "Tank" ? 1.25f : 1f);
        if (modelPrefab) Object.Instantiate(modelPrefab, visual);
        else
        {
            var tint = new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = AWClassCatalog.SpeciesTint(species - 1) };
            Part(visual, PrimitiveType.Sphere, "Körper", new Vector3(0, 0, -.15f), new Vector3(.45f, .35f, .8f), tint);
            var head = new GameObject("HeadPivot").transform; head.SetParent(visual, false); head.localPosition = new Vector3(0, .05f, .3f);
            Part(head, PrimitiveType.Sphere, "Kopf", new Vector3(0, 0, .12f), Vector3.one * .3f, tint);
            // Three legs a side, spread along the body.
            for (int i = 0; i < 6; i++)
                Part(visual, PrimitiveType.Cylinder, "Leg_" + i, new Vector3(i % 2 == 0 ? -.3f : .3f, -.15f, -.3f + i / 2 * .25f), new Vector3(.05f, .18f, .05f), tint)
                    .transform.localRotation = Quaternion.Euler(0, 0, i % 2 == 0 ? -35 : 35);
            if (AWClassCatalog.FliesSpecies(species - 1))
                for (int i = 0; i < 4; i++)
                    Part(visual, PrimitiveType.Sphere, "Wing_" + i, new Vector3(i % 2 == 0 ? -.35f : .35f, .22f, i < 2 ? 0 : -.3f), new Vector3(.5f, .03f, .22f), tint);
        }
        foreach (var collider in visual.GetComponentsInChildren<Collider>()) Object.DestroyImmediate(collider);
        visual.gameObject.AddComponent<AWInsectMotion>();
    }
    static GameObject Part(Transform parent, PrimitiveType shape, string name, Vector3 position, Vector3 scale, Material material)
    {
        var part = GameObject.CreatePrimitive(shape); part.name = name;
        part.transform.SetParent(parent, false); part.transform.localPosition = position; part.transform.localScale = scale;
        part.GetComponent<Renderer>().sharedMaterial = material;
        return part;
    }
}
