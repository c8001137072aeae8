using UnityEngine;

/// <summary>
/// Which colonies a map admits, and what its banner says. A desert map also sets the neutral
/// scorpion going when the scene has none.
/// </summary>
public sealed class AWMapRules : MonoBehaviour
{
    public enum MapKind { AbsoluteWeapon, Desert, Pond, Flight, HillWar, Ground }
    public MapKind kind;
    /// <summary>
    /// The scorpion's model. Without it only the tail is drawn.
    /// </summary>
    public GameObject scorpionModel;
    public bool IsFlightMap => kind == MapKind.Flight;
    /// <summary>
    /// Pond admits only water insects (14), Flight only flying species, HillWar ants and termites,
    /// Ground no flying species; Desert and the test arena admit all.
    /// </summary>
    public bool AllowsSpecies(int species)
    {
        species = Mathf.Abs(species) % AWClassCatalog.Species.Length;
        switch (kind)
        {
            case MapKind.Pond: return species == 14;
            case MapKind.Flight: return AWClassCatalog.FliesSpecies(species);
            case MapKind.HillWar: return species == AWSpecies.Ants || species == AWSpecies.Termites;
            case MapKind.Ground: return !AWClassCatalog.FliesSpecies(species);
            default: return true;
        }
    }
    /// <summary>
    /// Steps by direction from species, wrapping over the 15, to the first species allowed here.
    /// </summary>
    public int NextAllowed(int species, int direction)
    {
        int count = AWClassCatalog.Species.Length;
        for (int step = 1; step <= count; step++)
        {
            int next = ((species + step * direction) % count + count) % count;
            if (AllowsSpecies(next)) return next;
        }
        return species;
    }
    /// <summary>
    /// On HillWar colony 1 fields ants and colony 2 termites; elsewhere a species not allowed gives
    /// way to the next allowed one.
    /// </summary>
    public int SpawnSpecies(int species, int colony)
    {
        if (kind == MapKind.HillWar) return colony == 2 ? AWSpecies.Termites : AWSpecies.Ants;
        return AllowsSpecies(species) ? species : NextAllowed(species, 1);
    }
    void Start()
    {
        if (kind != MapKind.Desert || FindAnyObjectByType<AWScorpion>()) return;
        var scorpion = new GameObject("Neutraler Skorpion") { transform = { position = transform.position } };
        scorpion.AddComponent<AWScorpion>();
        AWScorpionVisual.Build(scorpion, scorpionModel);
    }
}
