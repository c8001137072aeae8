/*
 * Runtime assertion routines that build throwaway combatants and test combat, tank, worker, audio
 * and round rules inside a live scene. Check throws on a false condition and otherwise logs a
 * success line, so a routine stops at its first broken expectation. Dummy builds each test actor
 * from a bare GameObject with an AWTeam and an AWCombatant. CombatDuration, Tanks and Workers are
 * coroutines because they wait on game time. Sounds and Round run synchronously, and Round drives
 * the current AWColonyRound directly through Tick, Touch, Drop and RecordKill with fixed time
 * steps instead of waiting.
 */
using System.Collections;
using UnityEngine;

public static class AWParityChecks
{
    /// <summary>
    /// Throwing instead of logging an error aborts the calling routine, so the Destroy calls at the
    /// end of a failed coroutine are never reached and its test objects stay in the scene.
    /// </summary>
    public static void Check(bool ok, string name)
    {
        if (!ok) throw new System.Exception("AW_CHECK FAILED: " + name);
        Debug.Log("AW_CHECK OK: " + name);
    }

    /// <summary>
    /// Every dummy starts with role "Tank". Callers that need another class set Team.role and then
    /// call RefreshFaction, as CombatDuration does. Species and colony go straight into AWTeam, and
    /// the optional flag sets dungBeetle.
    /// </summary>
    static AWCombatant Dummy(string name, int species, int colony, Vector3 position, bool dung = false)
    {
        // The nested initializer assigns position on the new object's existing Transform rather
        // than replacing it.
        var g = new GameObject(name) { transform = { position = position } };
        var team = g.AddComponent<AWTeam>();
        team.species = species;
        team.colony = colony;
        team.role = "Tank";
        team.dungBeetle = dung;
        return g.AddComponent<AWCombatant>();
    }

    /// <summary>
    /// The attacker and victim share species 1 but have colonies 1 and 2. The routine expects a
    /// 175-health Damage victim to survive six standard bites and die on the seventh, then to come
    /// back at full health.
    /// </summary>
    public static IEnumerator CombatDuration()
    {
        var attacker = Dummy("combat duration attacker", 1, 1, new Vector3(710, 1, 710));
        var victim = Dummy("combat duration victim", 1, 2, attacker.transform.position + Vector3.forward);
        attacker.Team.role = victim.Team.role = "Damage";
        attacker.RefreshFaction(); victim.RefreshFaction();

        Check(victim.maxHealth == 175 && victim.health == 175, "damage class starts at 175 health");
        float started = Time.time;
        for (int hit = 1; hit <= 7; hit++)
        {
            // The first bite lands at once and each later one waits one attackCooldown, so the
            // logged elapsed time is about six cooldowns.
            if (hit > 1) yield return new WaitForSeconds(attacker.attackCooldown);
            Check(attacker.TryAttackTarget(victim), "land standard bite " + hit);
            Check(victim.IsAlive == (hit < 7), "survival after standard bite " + hit);
        }
        Debug.Log(string.Format("AW_COMBAT bites=7 previous=4 elapsed={0:F2}s", Time.time - started));

        // The victim is expected to have respawned at full health within 4.1 seconds of dying.
        yield return new WaitForSeconds(4.1f);
        Check(victim.IsAlive && victim.health == 175, "respawn restores scaled health");
        // Halving gives 87.5 of 175, a 50% fraction. After the switch to Support the check expects
        // 157.5 max and 78.75 health, the same 50%. Exact == is used, and all these values have
        // exact binary forms.
        victim.health /= 2f;
        victim.Team.role = "Support";
        victim.RefreshFaction();
        Check(victim.maxHealth == 157.5f && victim.health == 78.75f, "class change preserves health fraction");
        Object.Destroy(attacker.gameObject); Object.Destroy(victim.gameObject);
    }

    public static IEnumerator Tanks()
    {
        var attacker = Dummy("wall attacker", 1, 1, new Vector3(650, 1, 650));
        var victim = Dummy("wall victim", 1, 2, attacker.transform.position + Vector3.forward * 2);
        // The cube is 3 by 3 by 0.2 and sits halfway along the two-unit gap, so it lies across the
        // line between attacker and victim.
        var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        wall.transform.position = attacker.transform.position + Vector3.forward;
        wall.transform.localScale = new Vector3(3, 3, .2f);
        // SyncTransforms pushes the new transform into the physics scene, so queries made in this
        // same frame see the wall without waiting for a physics step.
        Physics.SyncTransforms();
        float before = victim.health;
        Check(!attacker.TryAttackTarget(victim) && victim.health == before, "wall blocks melee damage");
        // The collider is disabled rather than the wall destroyed, because Destroy only takes
        // effect at the end of the frame and the next attack happens in this frame.
        wall.GetComponent<Collider>().enabled = false;
        Physics.SyncTransforms();
        Check(attacker.TryAttackTarget(victim) && victim.health < before, "unblocked melee damages target");
        Object.Destroy(wall); Object.Destroy(attacker.gameObject); Object.Destroy(victim.gameObject);

        // The foe stands two units on the +z side of the door and the ally one unit on the -z
        // side. The checks treat +z hits as front hits.
        var door = Dummy("test door", 0, 1, new Vector3(400, 1, 400));
        var foe = Dummy("test foe", 1, 2, door.transform.position + Vector3.forward * 2);
        var ally = Dummy("test ally", 1, 1, door.transform.position - Vector3.forward);
        // With 40 damage per hit, the checks expect 28 taken at the front (70%), 6 once Toggle has
        // entrenched the door (15%), and 20 on the covered ally (half). After Ram the foe should
        // lose 25, and after moving to -z the door should take the full 40.
        Check(door.maxHealth == 490, "door health 490");
        float hp = door.health;
        door.TakeDamage(40f, 2, foe);
        Check(Mathf.Approximately(hp - door.health, 28f), "door front 70 percent");
        door.Tank.Toggle();
        hp = door.health;
        door.TakeDamage(40f, 2, foe);
        Check(Mathf.Approximately(hp - door.health, 6f), "entrenched front 15 percent");
        hp = ally.health;
        ally.TakeDamage(40f, 2, foe);
        Check(Mathf.Approximately(hp - ally.health, 20f), "ally cover halves damage");
        hp = foe.health;
        door.Tank.Ram();
        Check(Mathf.Approximately(hp - foe.health, 25f), "head ram 25");
        foe.transform.position = door.transform.position - Vector3.forward * 2;
        hp = door.health;
        door.TakeDamage(40f, 2, foe);
        Check(Mathf.Approximately(hp - door.health, 40f), "rear remains vulnerable");
        // The foe is placed 0.2 units in front of the door. After 0.2 seconds it must have been
        // pushed out to at least 0.89 along +z, while the ally keeps its exact position and the
        // door's health has risen.
        foe.transform.position = door.transform.position + Vector3.forward*.2f;
        Vector3 allyPos = ally.transform.position;
        hp = door.health; yield return new WaitForSeconds(.2f);
        Check(door.health > hp, "nest heals entrenched door");
        Check(Vector3.Dot(foe.transform.position-door.transform.position,Vector3.forward)>=.89f && ally.transform.position==allyPos, "barrier repels enemies only");

        var dung = Dummy("test dung", 2, 1, new Vector3(450, 1, 400), true);
        // Four hits of 100 should cost only 100 in total, since 25% of 400 is 100, and the ball
        // must still be held.
        Check(dung.maxHealth == 402.5f, "dung health 402.5");
        hp = dung.health;
        for (int i=0; i<4; i++) dung.TakeDamage(100f, 2, foe);
        Check(Mathf.Approximately(dung.health, hp-100f) && dung.Tank.HasBall, "ball stays intact after heavy damage and blocks 75 percent");
        var row = new AWCombatant[5];
        // Five enemies line up 3, 5, 7, 9 and 11 units ahead of the dung tank. After the throw and
        // 2.2 seconds, exactly four of them must be below max health.
        for (int i=0;i<5;i++) row[i] = Dummy("roll victim "+i, 1, 2, dung.transform.position+Vector3.forward*(3+i*2));
        Check(dung.Tank.Throw(dung.transform) && !dung.Tank.HasBall, "throw removes shield");
        // BallReadyAt must lie more than 24 seconds after the throw, and the later WaitUntil
        // blocks on game time until then, so this routine lasts at least that long.
        Check(dung.Tank.BallReadyAt-Time.time>24f, "shield recovery is 25 seconds after the throw");
        hp = dung.health;
        dung.TakeDamage(40f, 2, foe);
        Check(Mathf.Approximately(dung.health, hp-40f), "full damage while ball is away");
        yield return new WaitForSeconds(2.2f);
        Check(System.Linq.Enumerable.Count(row, c => c.health < c.maxHealth) == 4, "ball rolls over exactly four enemies");
        foreach (var c in row) Object.Destroy(c.gameObject);
        Check(!dung.Tank.HasBall, "no shield after throw");
        yield return new WaitUntil(() => Time.time >= dung.Tank.BallReadyAt);
        Check(dung.Tank.HasBall, "shield returns after the extended recovery");

        foreach (var model in new[] { "Mistkaefer", "Tuersteherin", "Mistkugel" })
        {
            // Each named model is spawned under the dung tank's transform. It passes if it has at
            // least one Renderer, and it is destroyed right after.
            var pose = AWModelAsset.Spawn(model, dung.transform, 1f);
            Check(pose.GetComponentsInChildren<Renderer>().Length > 0, "model loaded " + model);
            Object.Destroy(pose.gameObject);
        }

        Object.Destroy(door.gameObject); Object.Destroy(foe.gameObject); Object.Destroy(ally.gameObject); Object.Destroy(dung.gameObject);
    }

    public static IEnumerator Workers()
    {
        // Enabled is a static flag and is cleared at the end, so it carries over to anything that
        // runs while this routine is in progress.
        AWWorkers.Enabled = true;
        var owner = Dummy("worker owner", 0, 1, new Vector3(600, 1, 600));
        var victim = Dummy("worker target", 2, 2, owner.transform.position + Vector3.forward);
        // One frame is yielded before the AWWorkers component is looked up on the owner.
        yield return null;
        var group = owner.GetComponent<AWWorkers>();
        Check(group.Count == 4, "four workers at spawn");
        float hp = victim.health;
        yield return new WaitForSeconds(1.7f);
        Check(victim.health < hp, "workers bite enemy");
        // Hit(2) must report two workers killed and leave two. After 5.1 seconds exactly one
        // worker must have come back.
        Check(group.Hit(2) == 2 && group.Count == 2, "main attack kills two workers");
        yield return new WaitForSeconds(5.1f);
        Check(group.Count == 3, "one worker hatches after five seconds");
        var road = new GameObject("test road").AddComponent<AWAntRoad>(); road.colony = 1;
        // A two-point road runs ten units along +z from the owner and belongs to colony 1. OnRoad
        // is expected to be true only for the matching colony.
        road.points = new[] { owner.transform.position, owner.transform.position + Vector3.forward * 10f };
        Check(AWAntRoad.OnRoad(1, owner.transform.position) && !AWAntRoad.OnRoad(2, owner.transform.position), "road belongs to colony");
        // 1.12 × 1.15 = 1.288, so the two speed bonuses are expected to multiply rather than add.
        Check(Mathf.Abs(AWWorkers.SpeedFactor(owner) - 1.288f) < .001f, "12 percent haste plus 15 percent road");
        Check(AWWorkers.Strike(owner.transform.position, 2, 10f, 1000, default(Vector3)) > 0 && group.Count == 0, "explosion kills workers");
        AWWorkers.Enabled = false; Object.Destroy(owner.gameObject); Object.Destroy(victim.gameObject); Object.Destroy(road.gameObject);
    }

    public static void Sounds()
    {
        // Cues with the "flug_" prefix get an extra loop check below.
        string[] cues = { "biss", "treffer", "heilen", "faehigkeit", "schild", "explosion", "wurf", "tod", "schluepfen", "ultimate", "flug_biene", "flug_hummel", "flug_wespe", "flug_hornisse", "flug_muecke", "flug_fliege", "flug_bremse", "flug_falter", "flug_libelle", "flug_kaefer" };
        foreach (var cue in cues)
        {
            var clip = AWSound.Clip(cue);
            // The Unity bool conversion of clip fails on a null or destroyed clip before samples
            // is read.
            Check(clip && clip.samples > 0, "audio asset " + cue);
            var samples = new float[clip.samples];
            // Every sample must be finite and within [-1, 1], and at least one must exceed 0.01 in
            // magnitude so the clip is not silent.
            bool readable = clip.GetData(samples, 0) && System.Linq.Enumerable.All(samples, v => !float.IsNaN(v) && !float.IsInfinity(v) && Mathf.Abs(v) <= 1f);
            Check(readable && System.Linq.Enumerable.Any(samples, v => Mathf.Abs(v) > .01f), "audio finite and audible " + cue);
            if (cue.StartsWith("flug_"))
            {
                // Flight clips must last 1 second. Their first and last samples must differ by
                // less than 0.35 so repeating the clip has no large jump.
                Check(Mathf.Abs(clip.length - 1f) < .001f && Mathf.Abs(samples[0] - samples[samples.Length - 1]) < .35f,
                    "periodic flight loop " + cue);
            }
        }
    }

    public static void Round()
    {
        // Without a current round nothing is checked. The scene-name branches below only test the
        // layouts of the named scenes.
        var r = AWColonyRound.Current; if (!r) return;
        string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        if (scene == "Lichtung") Check(r.colonyCount == 4 && r.KillLimit == 25, "four colonies in clearing");
        if (scene == "Garten") Check(r.lanes.Length == 2 && r.lanes[0].Length > 200, "two long garden lanes");
        if (scene == "Keller") { Check(r.lanes[0].points.Length > 40 && r.Mode == AWMatchMode.Mode.Escort, "cellar route through corners");
            Check(AWNavigation.Current && AWNavigation.Current.Route(r.homes[0],r.homes[1]).Count>60, "cellar ground route reaches both nests"); }
        if (scene == "Huegelkrieg" || scene == "Schieferhoefe") { Check(r.Mode == AWMatchMode.Mode.Colony, "nest war queen mode");
            var nests = Object.FindObjectsByType<AWColonyNest>(); Check(nests.Length==2 && System.Linq.Enumerable.All(nests, n => n.health==1500), "two queens at 1500 health");
            System.Linq.Enumerable.First(nests, n => n.team==2).TakeDamage(1500, null); r.Tick(0); Check(r.Winner==1, "destroyed queen ends hill war"); }
        if (scene == "Bluetenwiese") { var rules = Object.FindAnyObjectByType<AWMapRules>(); Check(rules.IsFlightMap && !rules.AllowsSpecies(0) && rules.AllowsSpecies(4), "flight colony restrictions"); }
        if (scene == "Eichelbruch" || scene=="Tropfenrinne" || scene=="Schieferhoefe" || scene=="Klettenpass" || scene=="Nachtlaub")
        { var expected = scene=="Eichelbruch"?AWMatchMode.Mode.BroodRaid:scene=="Tropfenrinne"?AWMatchMode.Mode.Escort:scene=="Klettenpass"?AWMatchMode.Mode.Payload:scene=="Nachtlaub"?AWMatchMode.Mode.Ultimate:AWMatchMode.Mode.Colony;
            Check(r.Mode==expected && r.colonyCount==2 && System.Linq.Enumerable.Contains(AWExpeditionMaps.SceneIds,scene), scene+" opens its intended mode from the map menu");
            foreach (var home in r.homes) {
                // A ray nine units straight up from just above each home must hit something.
                Check(Physics.Raycast(home+Vector3.up, Vector3.up, 9f), "covered spawn on "+scene);
                // The direction points toward x = 0. For example, a home at x = -60 gives +1,
                // which tests the exit toward the map's middle.
                float direction = -Mathf.Sign(home.x);
                // Rays at z offsets ±4.2, 1.5 units up and 8 units long may only hit combatant
                // colliders.
                foreach (float lane in new[]{-4.2f,4.2f}) Check(!System.Linq.Enumerable.Any(Physics.RaycastAll(home+new Vector3(0,1.5f,lane), Vector3.right*direction, 8f), hit => !hit.collider.GetComponentInParent<AWCombatant>()), "open offset spawn exit on "+scene);
            }
            Check(AWNavigation.Current && AWNavigation.Current.Route(r.homes[0], r.homes[1]).Count>30, scene + " has a traversable ground route");
            if (scene=="Tropfenrinne" || scene=="Klettenpass") {
                bool parallel = scene=="Klettenpass"; Check(r.lanes.Length==(parallel?2:1) && System.Linq.Enumerable.All(r.lanes, lane => lane.Length>140 && lane.points.Length>=7),
                    scene + " loads its full caterpillar lanes");
                if (parallel) Check(Vector3.Distance(r.lanes[0].Position(r.lanes[0].Length*.5f), r.lanes[1].Position(r.lanes[1].Length*.5f))>40,
                    "Caterpillar Race routes stay separate through the middle");
                // Each lane segment is swept with a 0.45-radius sphere, and any hit that is not
                // part of a combatant fails the check.
                foreach (var lane in r.lanes) for (int i=1;i<lane.points.Length;i++) {
                    var from=lane.points[i-1]; var delta=lane.points[i]-from;
                    Check(!System.Linq.Enumerable.Any(Physics.SphereCastAll(from,.45f,delta.normalized,delta.magnitude), hit => !hit.collider.GetComponentInParent<AWCombatant>()),
                        "caterpillar lane segment is clear");
                }
            }
        }
        // This snapshot comes before the payload pushers are created, so those pushers never
        // appear in it.
        var all = Object.FindObjectsByType<AWCombatant>();
        if (scene=="Wurzelkammern" || scene=="Harzsteg") {
            bool air=scene=="Harzsteg"; var rules=Object.FindAnyObjectByType<AWMapRules>();
            // Every species the map allows, and every actor already in the scene, must match the
            // map's flight flag.
            Check(rules && rules.IsFlightMap==air && System.Linq.Enumerable.All(System.Linq.Enumerable.Where(System.Linq.Enumerable.Range(0,AWClassCatalog.Species.Length),rules.AllowsSpecies),species=>AWClassCatalog.FliesSpecies(species)==air)
                && System.Linq.Enumerable.All(all,actor=>AWClassCatalog.FliesSpecies(actor.Team.species)==air), scene+" enforces movement for the roster and starting actors");
            if (air) Check(System.Linq.Enumerable.All(r.eggs,egg=>egg.visual.position.y>7) && System.Linq.Enumerable.All(r.homes,home=>Physics.Raycast(home+Vector3.up*.2f,Vector3.down,.5f)),
                "Harzsteg eggs are reachable from supported elevated platforms");
        }
        // Bots are switched off before actors are placed by hand. SetSpawn is used from here on to
        // put combatants at each test point, with team n at x = 500 + 10n.
        foreach (var b in Object.FindObjectsByType<AWBot>()) b.enabled = false;
        foreach (var c in all) c.SetSpawn(new Vector3(500 + c.Team.team * 10, 1, 500));
        var player = System.Linq.Enumerable.First(all, c => c.GetComponent<AWPlayer>()); var enemy = System.Linq.Enumerable.First(all, c => c.Team.team != player.Team.team);
        // Nachtlaub returns early, so the team battle, larva and lane checks below never run
        // there.
        if (scene=="Nachtlaub") { var point=Object.FindAnyObjectByType<AWControlPoint>();
            Check(point && point.arenaName=="Nachtlaub" && r.Objective(player)==point.transform && r.BotObjective(enemy)==point.transform, "both colonies target Nightleaf's Ultimate control point");
            // With the enemy one unit away the point stays neutral for a full captureSeconds. Once
            // the enemy is moved away, the same time captures it for the player, and a further
            // winSeconds wins the round.
            player.SetSpawn(point.transform.position+Vector3.up*.5f); enemy.SetSpawn(player.transform.position+Vector3.forward); point.Advance(point.captureSeconds);
            Check(point.Owner==0, "contested Ultimate point stays neutral"); enemy.SetSpawn(Vector3.one*500); point.Advance(point.captureSeconds);
            Check(point.Owner==player.Team.team && player.ultimateCharge>0, "capturing Nightleaf charges the player's ultimate"); point.Advance(point.winSeconds);
            Check(r.Winner==player.Team.team, "holding Nightleaf wins the round"); return; }
        if(AWCampaign.Current && AWCampaign.Current.RoyalEconomy) AWCampaign.Current.CheckRoyalRules(player,enemy);
        // RecordKill(1,1) is a friendly kill and must score nothing. KillLimit kills by team 1 on
        // team 2 must then win. scores[0] holds team 1's score.
        if (r.Mode == AWMatchMode.Mode.TeamBattle) { Check(r.Objective(player).GetComponent<AWCombatant>() != null, "team battle targets combatant"); int n=r.KillLimit; r.RecordKill(1,1);
            Check(r.scores[0]==0, "no friendly kill score"); for(int i=0;i<n;i++) r.RecordKill(1,2); Check(r.Winner==1 && r.scores[0]==n, "team kill victory "+n); }
        if (r.eggs != null) {
            var start = r.eggs[1].visual.position;
            // 4 units below the Harzsteg egg, Touch must not pick it up.
            if(scene=="Harzsteg") { player.SetSpawn(start-Vector3.up*4); r.Touch(player); Check(!r.Carrying(player), "Harzsteg requires climbing to the egg"); }
            // The player stands 1.5 units from the enemy larva with a cube at 0.75 units in
            // between. The collider is disabled before Destroy because destruction is deferred to
            // the end of the frame.
            player.SetSpawn(start + Vector3.forward * 1.5f); var blocker=GameObject.CreatePrimitive(PrimitiveType.Cube); blocker.transform.position=start+Vector3.forward*.75f; Physics.SyncTransforms(); r.Touch(player);
            Check(!r.Carrying(player), "solid wall blocks larva pickup"); blocker.GetComponent<Collider>().enabled=false; Object.Destroy(blocker);
            player.SetSpawn(r.eggs[1].visual.position); r.Touch(player);
            // The enemy takes the player's own larva, eggs[0]. Delivering the stolen eggs[1] at
            // home must then score nothing, and both objectives must point at the own larva or its
            // thief.
            Check(r.Carrying(player), "enemy larva picked up"); enemy.SetSpawn(r.eggs[0].visual.position); r.Touch(enemy); player.SetSpawn(r.homes[0]); r.Touch(player);
            Check(r.scores[0]==0, "own larva required at home"); Check(r.Objective(player)==r.eggs[0].visual, "carrier pursues stolen own larva");
            Check(r.BotObjective(player)==enemy.transform, "bot carrier pursues the thief directly"); r.Drop(enemy); enemy.SetSpawn(Vector3.one*500); player.SetSpawn(r.eggs[0].visual.position);
            // The check expects a score of 1 and an empty carrier after two Touch calls at the own
            // larva's spot.
            r.Touch(player); r.Touch(player); Check(r.scores[0] == 1 && !r.Carrying(player), "defender returns and delivery counts");
            // droppedAt is set 13 seconds back, one more than the 12 in the check, so a single
            // Tick(0) should send the dropped larva home.
            player.SetSpawn(r.eggs[1].visual.position); r.Touch(player); r.Drop(player); player.SetSpawn(Vector3.one*500); r.eggs[1].droppedAt=Time.time-13; r.Tick(0); Check(r.eggs[1].Home, "dropped larva returns after 12 seconds");
        }
        if (r.lanes != null) {
            var lane=r.lanes[0]; Check(r.BotObjective(player)==lane.cart, "bot targets cart instead of lane vertex");
            var runners=new AWCombatant[7]; runners[0]=player;
            // Each additional friendly pusher raises cart speed by 35%, up to five helpers.
            for(int i=0;i<runners.Length;i++) { if(i>0) runners[i]=Dummy("payload pusher",1,1,lane.cart.position); foreach(var runner in System.Linq.Enumerable.Take(runners,i+1)) runner.SetSpawn(lane.cart.position);
                // The base advance is 0.75 per 0.25 s tick. With three helpers: 0.75 × (1 + 1.05)
                // = 1.5375. The Min caps helpers at five, so i = 6 still gives 0.75 × 2.75 =
                // 2.0625.
                float before=lane.distance; r.Tick(.25f); float expected=.75f*(1+.35f*Mathf.Min(i,5)); Check(Mathf.Abs(lane.distance-before-expected)<.001f, "cart speed with "+(i+1)+" pushers"); }
            foreach(var runner in System.Linq.Enumerable.Skip(runners,1)) { runner.enabled=false; Object.Destroy(runner.gameObject); }
            // One enemy at the cart must hold its distance unchanged over half a second, even with
            // the player still there.
            enemy.SetSpawn(lane.cart.position); float contested=lane.distance; r.Tick(.5f); Check(lane.distance==contested, "enemy contests cart");
            enemy.SetSpawn(Vector3.one*500);
            if (r.Mode == AWMatchMode.Mode.Escort) {
                // At 34% and then 68% of the lane, each Tick(0) must add 75 seconds: 240 → 315 →
                // 390. At zero time the uncontested cart goes to overtime, and an enemy arriving
                // at the cart gives team 2 the win.
                r.remaining=240f; lane.distance=lane.Length*.34f; lane.cart.position=lane.Position(lane.distance); player.SetSpawn(lane.cart.position); r.Tick(0); Check(r.remaining == 315, "first checkpoint adds 75s");
                lane.distance=lane.Length*.68f; lane.cart.position=lane.Position(lane.distance); player.SetSpawn(lane.cart.position); r.Tick(0); Check(r.remaining == 390, "second checkpoint adds 75s");
                r.remaining=0; r.Tick(.01f); Check(r.Overtime, "uncontested overtime"); enemy.SetSpawn(lane.cart.position); r.Tick(0); Check(r.Winner == 2, "contested overtime ends");
            } else { lane.distance=lane.Length-.01f; lane.cart.position=lane.Position(lane.distance); player.SetSpawn(lane.cart.position); r.Tick(1); Check(r.Winner == 1, "payload finish wins"); }
        }
    }
}
