/*
 * Runs one match round for its colonies: Start places every combatant at a colony home and builds
 * what the chosen mode needs, such as eggs for BroodRaid, carts on lanes for Payload and Escort,
 * or queens for Colony, and may attach a campaign. Update calls Tick each frame to apply that
 * mode's scoring and set Winner, after which Tick does nothing. Objective and BotObjective tell
 * combatants where to head, and OnGUI shows timer and scores. Awake publishes the instance through
 * Current, and the early execution order runs it before default-order scripts.
 */
using System.Linq;
using UnityEngine;

[DefaultExecutionOrder(-50)]
public sealed class AWColonyRound : MonoBehaviour
{
    [System.Serializable] public class Lane
    {
        /// <summary>
        /// distance is how far the cart has travelled along points, and checkpoint counts the
        /// Escort time bonuses already granted.
        /// </summary>
        public Vector3[] points; public float distance; public Transform cart; public int checkpoint;
        public float Length { get { float l = 0; for (int i = 1; i < points.Length; i++) l += Vector3.Distance(points[i - 1], points[i]); return l; } }
        /// <summary>
        /// Walks the segments, subtracting each length until d falls inside one: for points
        /// (0,0,0), (10,0,0), (10,0,5), d = 12 gives (10,0,2), and any d past the end returns the
        /// last point. The .001 floor avoids dividing by a zero-length segment.
        /// </summary>
        public Vector3 Position(float d) { for (int i = 1; i < points.Length; i++) { float l = Vector3.Distance(points[i - 1], points[i]); if (d <= l) return Vector3.Lerp(points[i - 1], points[i], d / Mathf.Max(.001f, l)); d -= l; } return points[points.Length - 1]; }
    }
    /// <summary>
    /// An egg is at home only when nobody carries it and it was not dropped; droppedAt is -1 when
    /// not dropped and otherwise the time of the drop.
    /// </summary>
    public class Egg { public Transform visual; public AWCombatant carrier; public bool Home => !carrier && droppedAt < 0; public float droppedAt = -1; }
    public Lane[] lanes;
    public float remaining; public bool expedition; public bool royalEconomy;
    public Vector3[] supplySites;
    public Vector3 growthChamber;
    AWCampaign campaign;
    AWControlPoint controlPoint;
    public Egg[] eggs;
    public int colonyCount = 2;
    /// <summary>
    /// homes needs one entry per colony, since Start indexes it up to colonyCount.
    /// </summary>
    public Vector3[] homes = { new Vector3(-34,.1f,0), new Vector3(34,.1f,0) };
    /// <summary>
    /// One slot per colony index, counting egg captures in BroodRaid and kills in TeamBattle.
    /// </summary>
    public readonly int[] scores = new int[4];
    Transform[] objectives;
    AWColonyNest[] queens;
    public static AWColonyRound Current { get; private set; }
    public int Winner { get; private set; }
    public bool Overtime => remaining <= 0f && Winner == 0;
    public int KillLimit => colonyCount <= 2 ? 30 : 25;
    public AWMatchMode.Mode Mode => GetComponent<AWMatchMode>().mode;
    public string ModeName => GetComponent<AWMatchMode>().DisplayName;
    bool UsesControlPoint => controlPoint
        && Mode is AWMatchMode.Mode.FactionBattle or AWMatchMode.Mode.Ultimate;
    public void FinishField(int team) { if (Winner == 0) Winner = team; }
    void Awake() => Current = this;
    void OnDestroy() { if (Current == this) Current = null; }
    void Start()
    {
        controlPoint = Object.FindAnyObjectByType<AWControlPoint>();
        remaining = Mode == AWMatchMode.Mode.Escort ? 240f : 300f;
        // Outside the lane modes lanes is cleared, and Tick, Objective and OnGUI use a null lanes
        // to tell that no cart is in play.
        if (Mode != AWMatchMode.Mode.Payload && Mode != AWMatchMode.Mode.Escort) lanes = null;
        objectives = new Transform[colonyCount];
        for (int k = 0; k < colonyCount; k++)
            objectives[k] = Marker($"Nest Kolonie {k + 1}", homes[k], new(3, .12f, 3), k);
        int foreign = 0;
        var fill = new int[colonyCount];
        bool royal = AWCampaign.UsesRoyalRules(GetComponent<AWMatchMode>());
        var map = Object.FindAnyObjectByType<AWMapRules>();
        // Players come first and the rest follow by name, so the assignment below runs in a fixed
        // order.
        foreach (var c in Object.FindObjectsByType<AWCombatant>().OrderBy(c => c.GetComponent<AWPlayer>() ? 0 : 1).ThenBy(c => c.name))
        {
            // A preset colony is kept, a player without one joins colony 1, and every other
            // combatant is dealt round-robin starting at index 1: with two colonies the first bot
            // goes to colony 2, the next to colony 1.
            int k = c.Team.colony > 0 ? c.Team.colony - 1 : c.GetComponent<AWPlayer>() ? 0 : ++foreign % colonyCount;
            c.Team.colony = k + 1;
            // Royal rules give each colony the species whose index matches its own; otherwise the
            // map, if present, may choose one.
            int species = royal ? k : map ? map.SpawnSpecies(c.Team.species, k + 1) : c.Team.species;
            if (royal || species != c.Team.species)
            {
                // A changed species clears both special tank flags and rebuilds the model, whose
                // builder takes species + 1.
                c.Team.species = species;
                c.Team.dungBeetle = false;
                c.Team.shieldTank = false;
                AWAntVisual.Build(c.gameObject, species + 1, c.Team.role);
                c.RefreshFaction();
            }
            // Each combatant placed at a home sits 1.5 units further along z than the previous
            // one.
            c.SetSpawn(homes[k] + new Vector3(0, .5f, 1.5f * fill[k]++));
        }
        if (Mode == AWMatchMode.Mode.BroodRaid)
        {
            eggs = new Egg[colonyCount];
            for (int k = 0; k < colonyCount; k++)
                eggs[k] = new() { visual = Marker($"Larve {k + 1}", homes[k] + Vector3.up, new(.6f, .9f, .6f), k) };
        }
        if (Mode == AWMatchMode.Mode.Payload || Mode == AWMatchMode.Mode.Escort)
        {
            int count = Mode == AWMatchMode.Mode.Escort ? 1 : colonyCount;
            // Scene lanes are kept only if their count matches; otherwise each lane runs straight
            // from its home to the next colony's home, offset 5 units on z.
            if (lanes == null || lanes.Length != count)
            {
                // With two colonies in Payload, lane 0 runs from home 0 to home 1 at z - 5 and
                // lane 1 from home 1 back to home 0 at z + 5; Escort builds only lane 0.
                lanes = new Lane[count];
                for (int k = 0; k < count; k++)
                    lanes[k] = new()
                    {
                        points = new[]
                        {
                            homes[k] + new Vector3(0, .7f, k == 0 ? -5 : 5),
                            homes[(k + 1) % colonyCount] + new Vector3(0, .7f, k == 0 ? -5 : 5)
                        }
                    };
            }
            for (int k = 0; k < count; k++)
            {
                lanes[k].cart = Marker($"Nektar-Raupe {k + 1}", lanes[k].points[0], new(2, 1, 1), k);
                DrawLane(lanes[k], k);
            }
        }
        if (Mode == AWMatchMode.Mode.Colony)
        {
            queens = new AWColonyNest[colonyCount];
            for (int k = 0; k < colonyCount; k++)
            {
                var q = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                q.name = "Koenigin Kolonie " + (k + 1);
                q.transform.position = homes[k] + Vector3.up * .7f;
                q.transform.localScale = new(2, 1.4f, 2);
                queens[k] = q.AddComponent<AWColonyNest>();
                // The queen replaces the nest marker as this colony's objective and starts at 1500
                // health.
                queens[k].team = k + 1; queens[k].health = 1500; objectives[k] = q.transform;
                AWModelAsset.Spawn(k == 0 ? "AmeiseEigen" : "TermiteEigen", q.transform, 1.6f);
                q.GetComponent<Renderer>().enabled = false;
            }
        }
        if (expedition || AWCampaign.IsMode(Mode))
        {
            campaign = gameObject.AddComponent<AWCampaign>();
            campaign.Setup(this);
        }
        AWAntRoad.Create(this);
        // Flugkarten brauchen kein Bodennetz.
        if (!map || !map.IsFlightMap)
            if (!Object.FindAnyObjectByType<AWNavigation>()) new GameObject("Bodennavigation").AddComponent<AWNavigation>();
    }
    static Transform Marker(string name, Vector3 p, Vector3 scale, int team)
    {
        var o = GameObject.CreatePrimitive(PrimitiveType.Sphere); o.name = name;
        o.transform.position = p; o.transform.localScale = scale;
        // Markers lose their collider so they take part in no collisions.
        Object.Destroy(o.GetComponent<Collider>());
        var renderer = o.GetComponent<Renderer>();
        // Colony index 0 is blue, 1 red, 2 yellow and any higher index green.
        AWObjectiveSurface.Apply(renderer, team switch { 0 => new Color(.25f, .69f, .95f), 1 => new Color(.9f, .25f, .15f), 2 => Color.yellow, _ => Color.green });
        return o.transform;
    }
    void DrawLane(Lane lane, int team)
    {
        var l = new GameObject("Raupenbahn " + team).AddComponent<LineRenderer>();
        l.positionCount = lane.points.Length; l.SetPositions(lane.points);
        l.startWidth = l.endWidth = .15f; l.material = new Material(Shader.Find("Sprites/Default"));
        l.startColor = l.endColor = team == 0 ? Color.cyan : Color.red;
    }
    public bool Carrying(AWCombatant c) => eggs != null && eggs.Any(e => e.carrier == c);
    public void Drop(AWCombatant c)
    {
        if (eggs == null) return;
        foreach (var e in eggs)
            if (e.carrier == c)
            {
                e.visual.position = c.transform.position + Vector3.up * .4f;
                e.carrier = null; e.droppedAt = Time.time;
            }
    }
    void Return(int i)
    {
        eggs[i].carrier = null; eggs[i].droppedAt = -1;
        eggs[i].visual.position = homes[i] + Vector3.up;
    }
    public void Touch(AWCombatant c)
    {
        if (Winner != 0 || !c || !c.isActiveAndEnabled || !c.IsAlive || eggs == null)
            return;
        // Egg i belongs to colony i + 1, so k is the index of the toucher's own egg.
        int k = c.Team.team - 1;
        for (int i = 0; i < eggs.Length; i++)
        {
            var egg = eggs[i];
            if (egg.carrier == c)
            {
                // A capture counts only while the carrier's own egg is at home, within 3 units of
                // its home, with a clear path to its objective; the third capture wins.
                if (eggs[k].Home && Vector3.Distance(c.transform.position, homes[k]) < 3f
                        && c.ClearMeleePath(objectives[k]))
                {
                    scores[k]++; Return(i);
                    if (scores[k] >= 3) Winner = k + 1;
                }
            }
            else if (!egg.carrier && Vector3.Distance(c.transform.position, egg.visual.position) <= 2f
                    && c.ClearMeleePath(egg.visual))
            {
                // Touching your own loose egg sends it home at once; an enemy egg is picked up
                // only by someone carrying none.
                if (i == k) { if (!egg.Home) Return(i); }
                else if (!Carrying(c)) { egg.carrier = c; egg.droppedAt = -1; }
            }
        }
    }
    public void RecordKill(int killer, int victim)
    {
        // Counts only in TeamBattle, ignoring self-kills and colony numbers outside 1 to
        // colonyCount.
        if (Winner != 0 || Mode != AWMatchMode.Mode.TeamBattle || killer == victim
                || killer < 1 || killer > colonyCount) return;
        if (++scores[killer - 1] >= KillLimit) Winner = killer;
    }
    public void Tick(float dt)
    {
        if (Winner != 0) return;
        // The campaign advances before the mode check, and campaign modes use none of the logic
        // below.
        if (campaign) campaign.Advance(dt);
        if (AWCampaign.IsMode(Mode)) return;
        if (eggs != null)
        {
            foreach (var c in Object.FindObjectsByType<AWCombatant>()) Touch(c);
            for (int i = 0; i < eggs.Length; i++)
            {
                var e = eggs[i];
                if (e.carrier)
                {
                    // A dead carrier drops the egg where it stands; an egg left lying for 12
                    // seconds returns home.
                    if (!e.carrier.IsAlive) Drop(e.carrier);
                    else e.visual.position = e.carrier.transform.position + Vector3.up * 1.3f;
                }
                else if (e.droppedAt >= 0 && Time.time - e.droppedAt >= 12f) Return(i);
            }
            return;
        }
        if (queens != null)
        {
            // Losing queen i makes colony (i + 1) % colonyCount + 1 the winner: with two colonies,
            // losing queen 1 makes colony 2 win and the reverse.
            for (int i = 0; i < queens.Length; i++) if (queens[i].IsDestroyed) Winner = (i + 1) % colonyCount + 1;
            return;
        }
        if (lanes == null) return;
        remaining -= dt; bool push = false;
        var fighters = Object.FindObjectsByType<AWCombatant>();
        for (int i = 0; i < lanes.Length; i++)
        {
            var lane = lanes[i]; int friends = 0; bool foes = false;
            foreach (var c in fighters)
                if (c.isActiveAndEnabled && c.IsAlive && (c.transform.position - lane.cart.position).sqrMagnitude < 16f)
                    if (c.Team.team == i + 1) friends++; else foes = true;
            bool ok = friends > 0 && !foes; push |= ok;
            float len = lane.Length;
            // Speed is 3 units per second with one pusher and rises by 35 percent per extra pusher
            // up to six: three pushers give 5.1, six or more give 8.25.
            if (ok) { lane.distance = Mathf.Min(len, lane.distance + 3f * (1 + .35f * (Mathf.Min(friends, 6) - 1)) * dt); lane.cart.position = lane.Position(lane.distance); }
            if (Mode == AWMatchMode.Mode.Escort)
            {
                // Passing one third and two thirds of the lane each add 75 seconds once; the cap
                // at 2 means reaching the end adds nothing.
                int stage = Mathf.Min(2, Mathf.FloorToInt(lane.distance / len * 3));
                while (lane.checkpoint < stage) { lane.checkpoint++; remaining += 75f; }
            }
            if (lane.distance >= len)
            {
                // Reaching the end wins for the lane's team, which in Escort is team 1.
                Winner = i + 1; return;
            }
        }
        if (remaining <= 0f)
        {
            // When Escort time runs out, team 2 wins unless a cart is being pushed this tick,
            // which keeps the round in overtime.
            if (Mode == AWMatchMode.Mode.Escort) { if (!push) Winner = 2; return; }
            // Payload ranks the carts by the fraction of their lane covered; a lead above 0.0001
            // wins, and a tie keeps the round going in overtime.
            var order = lanes.Select((l, i) => (l.distance / l.Length, i)).OrderByDescending(x => x.Item1).ToArray();
            if (order[0].Item1 - order[1].Item1 > 0.0001f) Winner = order[0].Item2 + 1;
        }
    }
    void Update() => Tick(Time.deltaTime);
    /// <summary>
    /// Checks in order: the control point, the campaign goal, the egg task, the nearest living
    /// enemy in TeamBattle, the cart, and finally the next colony's nest or queen. Returns null
    /// before Start or for a team outside the colony range.
    /// </summary>
    public Transform Objective(AWCombatant c)
    {
        int k = c.Team.team - 1;
        if (objectives == null || k < 0 || k >= colonyCount) return null;
        if (UsesControlPoint) return controlPoint.transform;
        if (AWCampaign.IsMode(Mode) && campaign) return campaign.Goal(c);
        if (eggs != null)
            return !Carrying(c) ? eggs[(k + 1) % colonyCount].visual : !eggs[k].Home ? eggs[k].visual : objectives[k];
        if (Mode == AWMatchMode.Mode.TeamBattle)
        {
            var target = Object.FindObjectsByType<AWCombatant>().Where(x => x != c && x.IsAlive && x.Team
                && x.Team.team != c.Team.team).OrderBy(x => (x.transform.position - c.transform.position).sqrMagnitude).FirstOrDefault();
            if (target) return target.transform;
        }
        if (lanes != null) return lanes[Mode == AWMatchMode.Mode.Escort ? 0 : k].cart;
        return objectives[(k + 1) % colonyCount];
    }
    public Transform BotObjective(AWCombatant c)
    {
        // Carriers and supports guard their own egg, following whoever holds it or going to where
        // it lies.
        if (eggs != null && (c.Carrying || c.Team.role == "Support"))
        {
            var e = eggs[c.Team.team - 1];
            if (e.carrier)
                return e.carrier.transform;
            if (!e.Home)
                return e.visual;
        }
        return Objective(c);
    }
    void OnGUI()
    { if (UsesControlPoint || AWCampaign.IsMode(Mode)) return;
        if (queens != null)
        {
            AWText.Box(new Rect(Screen.width / 2 - 320, 18, 640, 40), Winner > 0 ? $"Kolonie {Winner} gewinnt · F1 neue Runde" : $"{ModeName} · Eigene Königin schützen · Feindkönigin besiegen");
            // Only the first two queens are listed.
            AWText.Box(new Rect(Screen.width / 2 - 185, 62, 370, 28), $"Königinnen {queens[0].health:0} / 1500 · {queens[1].health:0} / 1500");
            return;
        }
        string t = Winner > 0 ? $"Kolonie {Winner} gewinnt · F1 neue Runde" : $"{Mode} · {Mathf.Max(0, remaining):0}s {(Overtime ? "VERLÄNGERUNG" : "")}";
        // Each colony's score is followed by the kill limit, by /3 for captures, or in lane modes
        // by its cart's progress as a percentage.
        for (int k = 0; k < colonyCount; k++)
            t += $"   K{k + 1}: {scores[k]}" + (Mode == AWMatchMode.Mode.TeamBattle ? $"/{KillLimit}" : eggs != null ? "/3" : lanes != null && k < lanes.Length ? $" · {lanes[k].distance / lanes[k].Length:P0}" : "");
        AWText.Box(new Rect(Screen.width / 2 - 390, 18, 780, 40), t);
    }
}
