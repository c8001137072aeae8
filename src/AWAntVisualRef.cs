using UnityEngine;

/// <summary>
/// The model that AWAntVisual.Build puts on this fighter instead of primitives.
/// </summary>
public sealed class AWAntVisualRef : MonoBehaviour
{
    public GameObject modelPrefab;
}
