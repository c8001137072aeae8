/*
 * Selects and runs the match mode of the current scene. It maps a mode to a scene and loads it,
 * and it answers which transform a player or bot should head for. For the brood-raid, payload and
 * colony modes it builds primitive objects and tracks eggs, deliveries, the payload and a sugar
 * store itself. Whenever an AWColonyRound is active, Update skips the local mode logic, and
 * ObjectiveFor and Interact hand off to it. A mode change survives a scene reload through two
 * static fields that BeginMode sets and the reloaded scene's Awake consumes. OnGUI draws the mode
 * banner, control hints and short status messages set through Say.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public sealed class AWMatchMode : MonoBehaviour
{
    /// <summary>
    /// The explicit numbers are what the serialized mode field stores, so renumbering members would
    /// change which mode existing scenes start with.
    /// </summary>
    public enum Mode
    {
        FactionBattle = 0,
        Ultimate = 1,
        BroodRaid = 2,
        Payload = 3,
        Colony = 4,
        TeamBattle = 5,
        Escort = 6,
        NestSupply = 7,
        Territory = 8,
        Conquest = 9,
        Firefly = 10,
        Kreedz = 11,
    }

    /// <summary>
    /// Static so they outlive SceneManager.LoadScene; overrideScene names the scene whose
    /// AWMatchMode should take overrideMode on Awake, and it is cleared once used.
    /// </summary>
    static string overrideScene;
    static Mode overrideMode;
    public Mode mode;
    /// <summary>
    /// Keyed by team number; nests holds each team's base transform and eggs each team's current
    /// egg, which Interact replaces after a delivery.
    /// </summary>
    readonly Dictionary<int, Transform> nests = new();
    readonly Dictionary<int, GameObject> eggs = new();
    /// <summary>
    /// Indexed directly by team number, so it has slots 0 to 15.
    /// </summary>
    readonly int[] deliveries = new int[16];
    Transform payload, colonyTarget;
    Vector3 payloadStart;
    float payloadSpeed = 6f, messageUntil;
    int food;
    /// <summary>
    /// One carry state for the whole component rather than per player: carriedTeam is the team
    /// whose egg is held while carryingEgg is true.
    /// </summary>
    bool carryingEgg;
    int carriedTeam;
    string message = "";
    /// <summary>
    /// Runs after the first scene loads; with arguments such as --ant-wars-map SceneName it
    /// switches only if that scene is listed in AWExpeditionMaps.SceneIds, is in the build and is
    /// not already active.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void OpenRequestedMap()
    {
        var args = System.Environment.GetCommandLineArgs(); int index = System.Array.IndexOf(args, "--ant-wars-map");
        // A missing flag, or a flag given as the last argument, leaves the scene unchanged.
        if (index < 0 || index + 1 >= args.Length) return; string scene = args[index + 1];
        if (System.Array.IndexOf(AWExpeditionMaps.SceneIds, scene) >= 0 && Application.CanStreamedLevelBeLoaded(scene) && SceneManager.GetActiveScene().name != scene) SceneManager.LoadScene(scene);
    }

    void Awake()
    {
        // Applies a mode stashed by BeginMode only in the scene it was stashed for, then clears it
        // so later loads of that scene keep their serialized mode.
        if (overrideScene != gameObject.scene.name) return;
        mode = overrideMode;
        overrideScene = null;
    }
    /// <summary>
    /// Colony has two names: with an AWColonyRound on this object it gets the nest-war label,
    /// otherwise the default one; the guarded case must stay above the discard.
    /// </summary>
    public string DisplayName => mode switch { Mode.FactionBattle => "Zuckerberg", Mode.Ultimate => "Ultimate", Mode.BroodRaid => "Brut-Raub (Capture the Flag)", Mode.Payload => "Beutezug (Payload Race)", Mode.TeamBattle => "Teamkampf", Mode.Escort => "Eskorte", Mode.NestSupply => "Nest um Nest", Mode.Territory => "Revierkampf", Mode.Conquest => "Eroberung", Mode.Firefly => "Glühwacht", Mode.Kreedz => "Kreedz", Mode.Colony when GetComponent<AWColonyRound>() => "Nestkrieg", _ => "Kolonie" };
    /// <summary>
    /// NestSupply gets different text when AWCampaign.UsesRoyalRules(this) is true; guarded cases
    /// must stay above their unguarded fallback.
    /// </summary>
    public string Description => mode switch { Mode.FactionBattle => "Halte den Zuckerberg, um den Rundenfortschritt zu sammeln.", Mode.Ultimate => "Halte den Punkt und lade dein Ultimate durch Kampf und Heilung auf.", Mode.BroodRaid => "Stiehl ein fremdes Ei und bringe es zur eigenen Basis.", Mode.Payload => "Schiebe deine Raupe ungestört auf ihrer eigenen Bahn zum Ziel.", Mode.TeamBattle => "Abschüsse zählen: 30 bei zwei, 25 bei vier Kolonien.", Mode.Escort => "Kolonie 1 schiebt, Kolonie 2 blockiert. Wegmarken geben Zeit.", Mode.Colony when GetComponent<AWColonyRound>() => "Zerstöre die feindliche Königin und verteidige dein Nest.", Mode.NestSupply when AWCampaign.UsesRoyalRules(this) => "Futter sichern · Königin schützen · Feindkönigin besiegen", Mode.NestSupply => "Futter liefern und alle feindlichen Nester ausschalten.", Mode.Territory => "Zwei Reviere halten und 100 Punkte erreichen.", Mode.Conquest => "Mehr Stellungen halten und ihren Koloniebonus nutzen.", Mode.Firefly => "Alle fünf Leuchtpunkte 12 Sekunden halten.", Mode.Kreedz => "Klettere vom Bachbett bis ins Kronendach.", _ => "Sammle Zucker, baue Verteidigung und zerstöre feindliche Nester." };
    public static bool IsUltimateMode() { var mode = FindAnyObjectByType<AWMatchMode>(); return mode && mode.mode == Mode.Ultimate; }
    /// <summary>
    /// With no AWMatchMode in the scene this returns true, so the control point is used by default.
    /// </summary>
    public static bool UsesControlPoint() { var mode = FindAnyObjectByType<AWMatchMode>(); return !mode || mode.mode == Mode.FactionBattle || mode.mode == Mode.Ultimate; }

    void Start()
    {
        // Kreedz and scenes already driven by an AWColonyRound need no setup here.
        if (mode == Mode.Kreedz || GetComponent<AWColonyRound>()) return;
        // These four modes are handed entirely to an AWColonyRound, which is added if absent;
        // nothing else in Start runs for them.
        if (mode is Mode.BroodRaid or Mode.Payload or Mode.TeamBattle or Mode.Escort) { if (!GetComponent<AWColonyRound>()) gameObject.AddComponent<AWColonyRound>(); return; }
        if (mode == Mode.Payload) CreatePayload();
        if (mode == Mode.Colony) CreateColony();
        // Fallback order for bots: payload, then the colony core, then any AWControlPoint; if none
        // exists, bots keep their current target.
        Transform target = payload ? payload : colonyTarget ? colonyTarget : FindAnyObjectByType<AWControlPoint>()?.transform;
        if (target) foreach (var bot in FindObjectsByType<AWBot>())
            {
                if (mode == Mode.Colony)
                {
                    // Each colony bot aims at the nearest enemy nest that is not destroyed,
                    // falling back to the colony core when none remain.
                    int team = bot.GetComponent<AWTeam>().team; AWColonyNest nearest = null; float best = float.MaxValue;
                    foreach (var candidate in FindObjectsByType<AWColonyNest>()) if (candidate.team != team && !candidate.IsDestroyed) { float d = Vector3.Distance(bot.transform.position, candidate.transform.position); if (d < best) { best = d; nearest = candidate; } }
                    bot.target = nearest ? nearest.transform : target;
                }
                else bot.target = target;
            }
    }

    public void BeginMode(Mode requested)
    {
        // Kreedz has a fixed scene and skips the expedition reload.
        if (requested == Mode.Kreedz) { SceneManager.LoadScene("Rindensprung"); return; }
        // Territory is redirected before anything else, so requesting it loads the Conquest scene.
        if (requested == Mode.Territory) requested = Mode.Conquest;
        var colony = GetComponent<AWColonyRound>();
        // In an expedition round, every mode other than FactionBattle and Ultimate reloads the
        // current scene and applies the mode through the static override instead of switching to
        // the mode's own map.
        if (colony && colony.expedition && requested != Mode.FactionBattle && requested != Mode.Ultimate)
        {
            overrideScene = gameObject.scene.name;
            overrideMode = requested;
            SceneManager.LoadScene(overrideScene);
            return;
        }
        // Colony and any unlisted value fall through to the default scene.
        string scene = requested switch { Mode.FactionBattle => "Zuckerberg", Mode.Ultimate => "Ultimate", Mode.BroodRaid => "BrutRaub", Mode.Payload => "Beutezug", Mode.TeamBattle => "Teamkampf", Mode.Escort => "Eskorte", Mode.NestSupply => "Wurzelkammern", Mode.Territory => "Kieselpass", Mode.Conquest => "Sandwall", Mode.Firefly => "Gluhlichtgrund", _ => "Kolonie" };
        SceneManager.LoadScene(scene);
    }

    public void BeginMap(string scene)
    {
        SceneManager.LoadScene(scene);
    }
    /// <summary>
    /// Returns the transform a player should head for, or null when there is none.
    /// </summary>
    public Transform ObjectiveFor(AWPlayer actor)
    {
        if (!actor) return null;
        // An active AWColonyRound decides the objective for every mode.
        if (AWColonyRound.Current) return AWColonyRound.Current.Objective(actor.GetComponent<AWCombatant>());
        var team = actor.GetComponent<AWTeam>();
        switch (mode)
        {
            case Mode.Payload: return payload;
            case Mode.Colony:
                if (team)
                {
                    AWColonyNest nearest = null; float best = float.MaxValue;
                    foreach (var candidate in FindObjectsByType<AWColonyNest>())
                        if (candidate.team != team.team && !candidate.IsDestroyed) { float d = Vector3.Distance(actor.transform.position, candidate.transform.position); if (d < best) { best = d; nearest = candidate; } }
                    if (nearest) return nearest.transform;
                }
                // Reached when the actor has no team or no enemy nest survives.
                return colonyTarget;
            case Mode.BroodRaid:
                if (!team) return null;
                // While an egg is carried, the objective is the actor's own nest; without a nest
                // entry it falls through to the nearest enemy egg.
                if (carryingEgg && nests.TryGetValue(team.team, out var home)) return home;
                GameObject stolen = null; float shortest = float.MaxValue;
                // Skips own-team and destroyed eggs; an empty dictionary, or one holding only the
                // actor's own egg, yields null.
                foreach (var pair in eggs) if (pair.Key != team.team && pair.Value) { float d = Vector3.Distance(actor.transform.position, pair.Value.transform.position); if (d < shortest) { shortest = d; stolen = pair.Value; } }
                return stolen ? stolen.transform : null;
            default: return FindAnyObjectByType<AWControlPoint>()?.transform;
        }
    }

    void CreateBroodRaid()
    {
        // Builds a base and an egg only for team numbers 1 to 15 that at least one AWTeam uses.
        for (int team = 1; team <= 15; team++) if (FindObjectsByType<AWTeam>().Length != 0 && System.Array.Find(FindObjectsByType<AWTeam>(), t => t.team == team))
            {
                // Places team n on a ring of radius 34 at (n - 1) × 24°; team 1 sits at (34, 0.2,
                // 0) and team 4 at 72°, about (10.5, 0.2, 32.3).
                float angle = (team - 1) * Mathf.PI * 2f / 15f; Vector3 position = new(Mathf.Cos(angle) * 34f, .2f, Mathf.Sin(angle) * 34f);
                var nest = GameObject.CreatePrimitive(PrimitiveType.Cylinder); nest.name = "Basis · " + AWClassCatalog.SpeciesName(team - 1); nest.transform.position = position; nest.transform.localScale = new(4f, .6f, 4f);
                var tint = AWClassCatalog.SpeciesTint(team - 1); nest.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = tint }; nests[team] = nest.transform;
                eggs[team] = MakeEgg(team, position + Vector3.up * .62f);
            }
    }

    void CreatePayload()
    {
        // The payload starts at the origin, the same distance of 34 from every team's goal.
        payload = GameObject.CreatePrimitive(PrimitiveType.Sphere).transform; payload.name = "Nektar-Raupe · Nutzlast"; payloadStart = new(0f, .8f, 0f); payload.position = payloadStart; payload.localScale = new(2.4f, 1.2f, 1.4f);
        payload.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = new(.8f, .42f, .16f) };
        // Goal tiles use index 0 to 14, which matches team numbers 1 to 15 through UpdatePayload's
        // (occupying - 1) angle.
        for (int team = 0; team < 15; team++)
        {
            float angle = team * Mathf.PI * 2f / 15f; var tile = GameObject.CreatePrimitive(PrimitiveType.Cylinder); tile.name = "Ziel · " + AWClassCatalog.SpeciesName(team); tile.transform.position = new(Mathf.Cos(angle) * 34f, .08f, Mathf.Sin(angle) * 34f); tile.transform.localScale = new(2f, .12f, 2f);
            tile.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = AWClassCatalog.SpeciesTint(team) };
        }
    }
    void CreateColony()
    {
        // An empty marker at the origin that serves as the fallback attack target.
        colonyTarget = new GameObject("Nestkern · Angriffsziel").transform; colonyTarget.position = Vector3.zero;
        // The nests check gives each team number one nest, even when many AWTeam objects share it.
        foreach (var team in FindObjectsByType<AWTeam>()) if (!nests.ContainsKey(team.team))
            {
                // Same ring layout as the brood-raid bases, one point per team number, raised to
                // 1.4.
                float angle = (team.team - 1) * Mathf.PI * 2f / 15f; Vector3 position = new(Mathf.Cos(angle) * 34f, 1.4f, Mathf.Sin(angle) * 34f);
                var nest = GameObject.CreatePrimitive(PrimitiveType.Sphere); nest.name = "Nestkern · " + team.FactionName; nest.transform.position = position; nest.transform.localScale = new(4f, 2.8f, 4f);
                nest.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = AWClassCatalog.SpeciesTint(team.species) };
                nest.AddComponent<AWColonyNest>().team = team.team; nests[team.team] = nest.transform;
            }
        // Twelve sugar crumbs on an inner ring of radius 12, 30° apart, collected with F in
        // Interact.
        for (int i = 0; i < 12; i++)
        {
            float angle = i * Mathf.PI * 2f / 12f; var crumb = GameObject.CreatePrimitive(PrimitiveType.Sphere); crumb.name = "Zuckerkrümel"; crumb.transform.position = new(Mathf.Cos(angle) * 12f, .35f, Mathf.Sin(angle) * 12f); crumb.transform.localScale = Vector3.one * .7f;
            crumb.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = new(1f, .75f, .12f) }; crumb.AddComponent<AWFood>();
        }
    }

    /// <summary>
    /// Local mode logic runs only while no AWColonyRound is active.
    /// </summary>
    void Update() { if (AWColonyRound.Current) return; if (mode == Mode.BroodRaid) UpdateBroodRaid(); else if (mode == Mode.Payload) UpdatePayload(); else if (mode == Mode.Colony) UpdateColony(); }
    /// <summary>
    /// Handles the F interaction; when AWColonyRound.Current is present, it takes every
    /// interaction.
    /// </summary>
    public void Interact(AWPlayer player)
    {
        if (!player) return;
        if (AWColonyRound.Current) { AWColonyRound.Current.Touch(player.GetComponent<AWCombatant>()); return; }
        var team = player.GetComponent<AWTeam>();
        if (!team) return;
        if (mode == Mode.BroodRaid)
        {
            // Delivery needs the carrier within 5 units of their own nest. The carried egg is
            // destroyed and a fresh one spawns on its owner's nest, and the third delivery
            // announces a win without ending the match. Away from the nest the press does nothing.
            if (carryingEgg) { if (nests.TryGetValue(team.team, out var home) && Vector3.Distance(player.transform.position, home.position) < 5f) { deliveries[team.team]++; carryingEgg = false; Destroy(eggs[carriedTeam]); eggs[carriedTeam] = MakeEgg(carriedTeam, nests[carriedTeam].position + Vector3.up * .9f); Say($"Ei abgeliefert · {deliveries[team.team]}/3"); if (deliveries[team.team] >= 3) Say(AWClassCatalog.SpeciesName(team.species) + " gewinnt!"); } return; }
            // Picks the nearest enemy egg closer than 3 units; stolen stays 0 when none is in
            // range, which works because team keys start at 1.
            int stolen = 0; float bestDistance = 3f; foreach (var pair in eggs) if (pair.Key != team.team && pair.Value) { float d = Vector3.Distance(player.transform.position, pair.Value.transform.position); if (d < bestDistance) { stolen = pair.Key; bestDistance = d; } }
            // Parenting with worldPositionStays false lets the local offset hold the egg above and
            // behind the carrier.
            if (stolen > 0) { carryingEgg = true; carriedTeam = stolen; eggs[stolen].transform.SetParent(player.transform, false); eggs[stolen].transform.localPosition = new(0f, 1.2f, -.45f); Say("Ei aufgenommen · zur eigenen Basis!"); } else Say("Gehe an ein fremdes Ei und drücke F");
        }
        else if (mode == Mode.Colony)
        {
            // The first crumb found within 3 units is taken, adding 10 sugar; only one crumb per
            // press.
            foreach (var crumb in FindObjectsByType<AWFood>())
                if (crumb && Vector3.Distance(player.transform.position, crumb.transform.position) < 3f)
                { Destroy(crumb.gameObject); food += 10; Say("+10 Zucker · Vorrat " + food); return; }
            Say("Kein Zucker in Reichweite");
        }
    }

    /// <summary>
    /// Uses the AntEggPrefab resource when it exists, adding a collider if the prefab has none;
    /// otherwise it builds a yellow sphere. The label uses team - 1 because species indices start
    /// at 0.
    /// </summary>
    GameObject MakeEgg(int team, Vector3 position)
    {
        var prefab = Resources.Load<GameObject>("AntEggPrefab"); GameObject egg;
        if (prefab) { egg = Instantiate(prefab, position, Quaternion.identity); egg.transform.localScale = Vector3.one * 1.15f; if (!egg.GetComponent<Collider>()) egg.AddComponent<SphereCollider>().radius = .46f; }
        else { egg = GameObject.CreatePrimitive(PrimitiveType.Sphere); egg.transform.position = position; egg.transform.localScale = new(.8f, 1.1f, .8f); egg.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = new(1f, .8f, .24f) }; }
        egg.name = "Kolonie-Ei · " + AWClassCatalog.SpeciesName(team - 1); return egg;
    }
    /// <summary>
    /// Re-applies the carry offset every frame so the held egg stays in place.
    /// </summary>
    void UpdateBroodRaid() { if (carryingEgg && eggs.TryGetValue(carriedTeam, out var egg) && egg) egg.transform.localPosition = new(0f, 1.2f, -.45f); }
    void UpdatePayload()
    {
        if (!payload) return;
        // occupying ends as 0 when nobody is within 8 units, as the team number when only one team
        // is near, or as -1 once two different teams are near; an AWTeam without AWCombatant
        // counts as alive.
        int occupying = 0; foreach (var team in FindObjectsByType<AWTeam>()) if ((team.GetComponent<AWCombatant>()?.IsAlive ?? true) && Vector3.Distance(team.transform.position, payload.position) < 8f) { if (occupying != 0 && occupying != team.team) { occupying = -1; break; } occupying = team.team; }
        // Only an uncontested team from 1 to 15 moves the payload.
        if (occupying > 0 && occupying <= 15)
        {
            // The same ring point as that team's goal tile, at the payload's height.
            var target = new Vector3(Mathf.Cos((occupying - 1) * Mathf.PI * 2f / 15f) * 34f, .8f, Mathf.Sin((occupying - 1) * Mathf.PI * 2f / 15f) * 34f);
            // Moves at payloadSpeed, 6 units per second; within 2 units of the goal, the win
            // message is re-sent every frame, which keeps it on screen.
            payload.position = Vector3.MoveTowards(payload.position, target, payloadSpeed * Time.deltaTime); if (Vector3.Distance(payload.position, target) < 2f) Say(AWClassCatalog.SpeciesName(occupying - 1) + " hat den Beutezug gewonnen!");
        }
    }
    void UpdateColony()
    {
        if (Input.GetKeyDown(KeyCode.B))
        {
            var player = FindAnyObjectByType<AWPlayer>(); var team = player ? player.GetComponent<AWTeam>() : null;
            // Costs 30 sugar from the shared store: with 40 stored, one press builds a turret 2
            // units in front of the player and leaves 10, and a second press shows the
            // missing-sugar hint.
            if (player && team && food >= 30) { food -= 30; var turret = GameObject.CreatePrimitive(PrimitiveType.Cylinder); turret.name = "Säuredrüse · Verteidigung"; turret.transform.position = player.transform.position + player.transform.forward * 2f; turret.transform.localScale = new(.8f, 1f, .8f); turret.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { color = AWClassCatalog.SpeciesTint(team.species) }; turret.AddComponent<AWDefenseTurret>().team = team.team; Say("Säuredrüse gebaut · Vorrat " + food); } else Say("30 Zucker nötig · F sammelt Zucker ein");
        }
    }
    /// <summary>
    /// A message stays visible for 3 seconds after the last call.
    /// </summary>
    void Say(string text) { message = text; messageUntil = Time.time + 3f; }
    void OnGUI()
    {
        if (mode == Mode.Kreedz) return;
        // Ultimate mode shows only messages, with no banner or hints.
        if (mode == Mode.Ultimate) { if (Time.time < messageUntil) AWUltimateHUD.DrawMessage(message); return; }
        // The mode name and description show for the first 9 seconds after the level loads.
        if (Time.timeSinceLevelLoad < 9f) AWUltimateHUD.DrawMessage(DisplayName + " · " + Description);
        // Shows the local player's team deliveries, or 0 when the player has no team.
        if (mode == Mode.BroodRaid && !AWColonyRound.Current) { var player = FindAnyObjectByType<AWPlayer>(); var team = player ? player.GetComponent<AWTeam>() : null; AWText.Label(new Rect(16f, 145f, 340f, 24f), $"Ei-Raubzüge: {(team ? deliveries[team.team] : 0)}/3 · F aufnehmen/abliefern"); }
        if (mode == Mode.Colony && !AWColonyRound.Current) AWText.Label(new Rect(16f, 145f, 380f, 24f), $"Zuckervorrat: {food} · F sammeln · B Säuredrüse (30) · Nestkerne angreifen");
        // Flight maps relabel Space and Ctrl as climb and sink.
        var rules = FindAnyObjectByType<AWMapRules>(); string jump = rules && rules.IsFlightMap ? "Leertaste steigen · Strg sinken" : "Leertaste springen · Strg ducken";
        // Control hints show for the first 14 seconds; the second row adds the Q ultimate key when
        // IsUltimateMode is true.
        if (Time.timeSinceLevelLoad < 14f)
        {
            AWUi.Begin(); Rect hint = new(AWUi.W * .5f - 300f, AWUi.H - 64f, 600f, 44f);
            AWUi.Fill(hint, AWUi.Deep); AWUi.Text(new Rect(hint.x, hint.y + 3f, hint.width, 19f), "WASD · " + jump + " · LMB Primär · RMB Sekundär · F Interaktion", 12, AWUi.Bright, TextAnchor.MiddleCenter, false); AWUi.Text(new Rect(hint.x, hint.y + 22f, hint.width, 19f), IsUltimateMode() ? "Shift Fähigkeit 1 · E Fähigkeit 2 · Q Ultimate" : "Shift Fähigkeit 1 · E Fähigkeit 2", 12, AWUi.Dim, TextAnchor.MiddleCenter, false); AWUi.End();
        }
        // Drawn last so status messages appear above the banner and hints.
        if (Time.time < messageUntil) AWUltimateHUD.DrawMessage(message);
    }
}
