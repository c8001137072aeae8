using UnityEngine;

/// <summary>
/// Model prefabs loaded by name from Resources. Missing art gets a blank placeholder.
/// </summary>
public static class AWModelAsset
{
    /// <summary>
    /// The model is named after the asset, sits at local zero under parent (which may be null),
    /// is scaled to size and keeps no colliders, so that it never blocks melee paths, line casts
    /// or the dung ball's own sphere cast.
    /// </summary>
    public static Transform Spawn(string name, Transform parent, float size)
    {
        var prefab = Resources.Load<GameObject>(name);
        var model = prefab ? Object.Instantiate(prefab) : GameObject.CreatePrimitive(PrimitiveType.Sphere);
        model.name = name;
        model.transform.SetParent(parent, false);
        model.transform.localPosition = Vector3.zero; model.transform.localRotation = Quaternion.identity;
        model.transform.localScale = Vector3.one * size;
        foreach (var collider in model.GetComponentsInChildren<Collider>()) Object.DestroyImmediate(collider);
        return model.transform;
    }
}
