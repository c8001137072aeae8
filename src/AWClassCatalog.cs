/*
 * Maps the 15-entry species list and a role string onto display names, colors, speed factors,
 * flight and a numeric slot. Every species lookup reduces its index with Mathf.Abs and a modulo by
 * 15 or the array length, so negative and out-of-range indices wrap instead of failing: -17
 * becomes 2 and reads the third entry. Name lookups branch on the role first and only then pick by
 * species.
 */
using UnityEngine;

public static class AWClassCatalog
{
    public static readonly string[] Species = { "Ameisen", "Termiten", "Käfer", "Wespen", "Bienen",
            "Heuschrecken", "Lauerjäger", "Schaben", "Fliegen", "Falter", "Libellen",
            "Bodenbewohner", "Leuchtkäfer", "Spinnen", "Wasserinsekten" };
    public static readonly string[] Roles = { "Tank", "Damage", "Support" };
    /// <summary>
    /// True for indices 3, 4, 8, 9, 10 and 12 after wrapping, which are Wespen, Bienen, Fliegen,
    /// Falter, Libellen and Leuchtkäfer in Species.
    /// </summary>
    public static bool FliesSpecies(int species) =>
        Mathf.Abs(species) % Species.Length is 3 or 4 or 8 or 9 or 10 or 12;
    /// <summary>
    /// The slot argument is not used, so the answer depends on the species alone.
    /// </summary>
    public static bool Flies(int species, int slot) => FliesSpecies(species);

    public static int Slot(AWTeam team)
    {
        // The flags are checked before the role, and dungBeetle before shieldTank, so a team with
        // both flags gets 6 whatever its role; "Damage" and any unlisted role give 0.
        if (team.dungBeetle) return 6;
        if (team.shieldTank) return 3;
        return team.role switch { "Tank" => 1, "Support" => 2, "Rocket" => 4, "Grenade" => 5, _ => 0 };
    }
    /// <summary>
    /// Anything other than Damage or Support, including null, is shown as Tank.
    /// </summary>
    public static string RoleName(string role) => role switch
    { "Damage" => "Schaden", "Support" => "Heiler", _ => "Tank" };
    /// <summary>
    /// The palette is built anew on each call and holds one color per species index.
    /// </summary>
    public static Color SpeciesTint(int i) => (new Color[]
        { new Color(0.72f, 0.31f, 0.22f), new Color(0.80f, 0.62f, 0.40f), new Color(0.24f, 0.55f, 0.33f),
            new Color(0.85f, 0.62f, 0.12f), new Color(0.92f, 0.52f, 0.10f), new Color(0.45f, 0.72f, 0.22f),
            new Color(0.80f, 0.42f, 0.62f), new Color(0.48f, 0.31f, 0.20f), new Color(0.40f, 0.55f, 0.66f),
            new Color(0.78f, 0.48f, 0.28f), new Color(0.22f, 0.68f, 0.77f), new Color(0.56f, 0.40f, 0.30f),
            new Color(0.70f, 0.85f, 0.28f), new Color(0.55f, 0.44f, 0.72f), new Color(0.20f, 0.48f, 0.78f) })[Mathf.Abs(i) % 15];
    /// <summary>
    /// Movement factors per species, from 0.8 to 1.25, indexed the same way as SpeciesTint.
    /// </summary>
    public static float Speed(int i) => new[] { 1f, .85f, .8f, 1.05f, .95f, 1.1f, .9f, 1.2f, 1.15f, .9f, 1.15f, .85f, .95f, 1.25f, .95f }[Mathf.Abs(i) % 15];
    public static string SpeciesName(int i) => Species[Mathf.Abs(i) % Species.Length];
    public static string ClassName(int species, string role)
    {
        // Rocket and Grenade skip the name table; a grenade user of species 2 is named
        // Bombardierkäfer, and every other species gets its species name with a suffix.
        if (role == "Rocket") return SpeciesName(species) + "-Raketenwerfer";
        if (role == "Grenade")
            return Mathf.Abs(species) % Species.Length == 2
                ? "Bombardierkäfer" : SpeciesName(species) + "-Granatwerfer";
        var names = new[]
        {
            new[]{"Türsteherin","Säureschützin","Arbeiterin"}, new[]{"Termitenkönigin","Soldat","Leimspritzerin"},
            new[]{"Herkuleskäfer","Sandlaufkäfer","Totengräber"}, new[]{"Hornisse","Stecherin","Pflegewespe"},
            new[]{"Wächterin","Stachelbiene","Bienenkönigin"}, new[]{"Maulwurfsgrille","Laubspringerin","Buckelzirpe"},
            new[]{"Stabschrecke","Orchideenmantis","Wandelndes Blatt"}, new[]{"Küchenschabe","Ohrwurm","Silberfischchen"},
            new[]{"Bremse","Stubenfliege","Stechmücke"}, new[]{"Totenkopfschwärmer","Nachtfalter","Schmetterling"},
            new[]{"Großlibelle","Kleinlibelle","Azurjungfer"}, new[]{"Assel","Hundertfüßer","Regenwurm"},
            new[]{"Großer Leuchtkäfer","Glühwürmchen","Lichtträgerin"}, new[]{"Vogelspinne","Springspinne","Netzweberin"},
            new[]{"Riesenwasserwanze","Wasserläufer","Gelbrandkäfer"} };
        // Column 0 is Tank, 2 is Support, and every other role, Damage included, uses column 1;
        // for example species 4 with Support reads Bienenkönigin.
        int r = role == "Tank" ? 0 : role == "Support" ? 2 : 1;
        return names[Mathf.Abs(species) % names.Length][r];
    }
    public static string ShieldTankName(int species)
    {
        var names = new[] { "Schildkönigin", "Schildsoldat", "Schildkäfer", "Schildhornisse", "Wachbiene",
            "Panzergrille", "Blattschild", "Panzerschabe", "Schildbremse", "Schildfalter", "Schildlibelle",
            "Schildassel", "Lichtwächter", "Panzerspinne", "Wasserschildwache" };
        return names[Mathf.Abs(species) % names.Length];
    }
}

/// <summary>
/// Indices into AWClassCatalog.Species for the species that lead workers.
/// </summary>
public static class AWSpecies
{
    public const int Ants = 0, Termites = 1, Wasps = 3, Bees = 4;
}

/// <summary>
/// Species indices of the special tanks: the dung beetle (Käfer) and the door tank (Ameisen).
/// </summary>
public enum WormSpecies { Scorpion = 0, DungBeetle = 2 }
