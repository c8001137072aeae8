// The host's part of each scene: what the engine would load from the scene file. Engine scenes
// are not written; this lays out plainly what each one holds.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mode = AWMatchMode.Mode;
using Kind = AWMapRules.MapKind;

public static class Scenes
{
    /// <summary>
    /// A null rules makes no map-rules object; round adds a colony round, and expedition is only
    /// passed on to that round.
    /// </summary>
    sealed class Entry { public Mode mode; public Kind? rules; public bool round, expedition; }
    static readonly Dictionary<string, Entry> table = new Dictionary<string, Entry>();
    /// <summary>
    /// A name added twice keeps its later entry, so the expedition loop below would replace any
    /// fixed name it repeats.
    /// </summary>
    static void Add(string name, Mode mode, Kind? rules = null, bool round = false, bool expedition = false) => table[name] = new Entry { mode = mode, rules = rules, round = round, expedition = expedition };
    static Scenes()
    {
        Add("Testarena", Mode.FactionBattle, Kind.AbsoluteWeapon); Add("Teichkarte", Mode.FactionBattle, Kind.Pond);
        Add("Flugkarte", Mode.FactionBattle, Kind.Flight); Add("Staubstadt", Mode.FactionBattle, Kind.Desert);
        Add("Huegelkrieg", Mode.Colony, Kind.HillWar, true); Add("Zuckerberg", Mode.FactionBattle); Add("Ultimate", Mode.Ultimate);
        Add("BrutRaub", Mode.BroodRaid); Add("Beutezug", Mode.Payload); Add("Garten", Mode.Payload); Add("Keller", Mode.Escort);
        Add("Teamkampf", Mode.TeamBattle); Add("Eskorte", Mode.Escort); Add("Kolonie", Mode.Colony);
        Add("Lichtung", Mode.TeamBattle, null, true); Add("Bluetenwiese", Mode.BroodRaid, Kind.Flight);
        // NewIds and Modes share one index, so Modes must be at least as long as NewIds or this
        // constructor throws.
        for (int i = 0; i < AWExpeditionMaps.NewIds.Length; i++)
        {
            string id = AWExpeditionMaps.NewIds[i];
            Add(id, AWExpeditionMaps.Modes[i], id == "Wurzelkammern" ? Kind.Ground : id == "Harzsteg" ? Kind.Flight : (Kind?)null, true, true);
        }
        Add("Eichelbruch", Mode.BroodRaid, Kind.Ground, true, true); Add("Tropfenrinne", Mode.Escort, null, true, true);
        Add("Schieferhoefe", Mode.Colony, null, true, true); Add("Klettenpass", Mode.Payload, null, true, true); Add("Nachtlaub", Mode.Ultimate, null, true, true);
        Add("Rindensprung", Mode.Kreedz);
        foreach (var id in new[] { "Pilzzisternen", "Wurzelwehr", "Blatthafen", "Muschelufer", "Zapfenforst" }) Add(id, Mode.NestSupply, null, true, true);
    }

    /// <summary>The scene that --mode applies to, and the mode it holds instead of its own.</summary>
    public static string ModeScene;
    public static Mode ModeOverride;
    public static bool Exists(string name) => table.ContainsKey(name);

    public static void LayOut(string name)
    {
        // A name not in the table throws here, so check Exists first; ModeOverride counts only
        // when ModeScene names this very scene.
        var entry = table[name]; var mode = name == ModeScene ? ModeOverride : entry.mode;
        var ground = GameObject.CreatePrimitive(PrimitiveType.Cube); ground.name = name == "Testarena" ? "Waldlichtung" : "Boden";
        // Lowered by half its 1-unit height, the 240 by 240 cube has its top face at y = 0.
        ground.transform.position = new Vector3(0, -.5f, 0); ground.transform.localScale = new Vector3(240, 1, 240);
        var holder = new GameObject("Spielmodus"); holder.AddComponent<AWMatchMode>().mode = mode;
        int colonies = 2;
        // The campaign modes run through a round, as every scene that holds them has one.
        if (entry.round || AWCampaign.IsMode(mode))
        {
            var round = holder.AddComponent<AWColonyRound>(); round.expedition = entry.expedition;
            if (name == "Lichtung") { round.colonyCount = colonies = 4; round.homes = new[] { new Vector3(-34, .1f, 0), new Vector3(34, .1f, 0), new Vector3(0, .1f, -34), new Vector3(0, .1f, 34) }; }
        }
        AWMapRules rules = null;
        if (entry.rules.HasValue) { rules = new GameObject("Kartenregeln") { transform = { position = new Vector3(0, 1, 14) } }.AddComponent<AWMapRules>(); rules.kind = entry.rules.Value; }
        if (mode == Mode.FactionBattle || mode == Mode.Ultimate)
            new GameObject("Kontrollpunkt").AddComponent<AWControlPoint>().arenaName = name == "Nachtlaub" ? "Nachtlaub" : null;
        if (mode == Mode.Kreedz) new GameObject("Kletterparcours").AddComponent<AWKreedz>();
        var roles = new[] { "Damage", "Tank", "Support" };
        // Three roles per colony give 6 fighters with 2 colonies and 12 on Lichtung; Kreedz makes
        // only the player.
        for (int colony = 1; colony <= colonies; colony++)
            for (int slot = 0; slot < roles.Length; slot++)
            {
                bool player = colony == 1 && slot == 0;
                if (!player && mode == Mode.Kreedz) continue;
                int species = colony == 2 ? 1 : 0; if (rules) species = rules.SpawnSpecies(species, colony);
                // Odd colonies stand at x = -20 and even ones at x = 20, slots at z = -3, 0 and 3,
                // and colonies 3 and 4 shift by 8: colony 3, slot 2 stands at (-20, .45, 11).
                var at = new Vector3(colony % 2 == 1 ? -20 : 20, .45f, (slot - 1) * 3 + (colony > 2 ? 8 : 0));
                var fighter = new GameObject(player ? "Spieler" : $"Kolonie {colony} · {roles[slot]}") { transform = { position = at, rotation = mode == Mode.Kreedz ? Quaternion.identity : Quaternion.LookRotation(-at) } };
                var body = fighter.AddComponent<CharacterController>(); body.height = .78f; body.radius = .35f;
                var team = fighter.AddComponent<AWTeam>(); team.colony = colony; team.role = roles[slot]; team.species = species;
                if (player)
                {
                    fighter.AddComponent<AWPlayer>();
                    new GameObject("Kamera") { transform = { parent = fighter.transform, localPosition = new Vector3(0, .2f, 0) } }.AddComponent<Camera>();
                }
                else { fighter.AddComponent<AWBot>(); fighter.AddComponent<AWCombatant>(); }
            }
    }

    public static IEnumerable<string> Names => table.Keys.ToList();
}
