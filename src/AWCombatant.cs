/*
 * Tracks one fighter's health, upgrades, cooldowns and timed states, and resolves its attacks,
 * abilities, ultimate, damage, death and respawn. Attacks and abilities branch on the AWTeam role
 * string and on AWTankMechanics flags. They find targets by scanning every AWCombatant,
 * AWScorpion, AWColonyNest or AWColonyPlant on each call, and they hit other fighters through
 * TakeDamage. TakeDamage scales the amount, feeds growth and ultimate charge, and at zero health
 * calls Die, which schedules Respawn through Invoke. Most timed states are absolute Time.time
 * deadlines compared against the current time. Awake caches sibling components and adds missing
 * ones, and RefreshFaction must be called after the AWTeam changes so the stats are recomputed.
 */
using System.Linq;
using UnityEngine;

public sealed class AWCombatant : MonoBehaviour
{
    /// <summary>
    /// Multiplies the role's base health, so a Support's 90 becomes 157.5 maximum health before any
    /// health upgrades.
    /// </summary>
    const float CombatHealthScale = 1.75f;
    public float maxHealth = 100, health = 100;
    /// <summary>
    /// UpgradeTokens are earned in GainGrowth, one per 150 growth, and spent one at a time in
    /// Upgrade.
    /// </summary>
    public int Pouch, UpgradeTokens;
    /// <summary>
    /// These are Time.time deadlines; ExpeditionSpeed reads SpeedUntil and SlowUntil.
    /// </summary>
    public float SpeedUntil, SlowUntil, RootUntil;
    /// <summary>
    /// travelUntil is when the current tunnel trip ends, and travelReady is the earliest time
    /// another trip may start.
    /// </summary>
    float growth, travelUntil, travelReady;
    Vector3 tunnelExit;
    public bool IsAlive { get; private set; } = true;
    /// <summary>
    /// Under RoyalEconomy, tokens buy these two one-time perks instead of stat levels, indexed by
    /// attribute 0 and 1.
    /// </summary>
    public readonly bool[] ColonyPerks = new bool[2];
    /// <summary>
    /// Upgrade levels: index 0 adds 12 maximum health, 1 adds 5.5% expedition speed, 2 cuts
    /// incoming damage by 6.5% down to a 54% floor, and 3 adds 7% to damage dealt.
    /// </summary>
    readonly int[] upgrades = new int[4];
    public float attackRange = 2.5f, attackCooldown = 0.8f;
    float nextAttack;
    float lastDamageTime = -99;
    float guardedUntil;
    float shieldedUntil;
    float nextAbility1, nextAbility2, nextVolley;
    public bool IsBuilder => team && team.role == "Support";
    public bool InTunnel { get; private set; }
    /// <summary>
    /// The factors multiply together. With two speed levels and an active speed buff the result is
    /// 1.11 * 1.4 = 1.554, and an active slow takes it to about 0.90.
    /// </summary>
    public float ExpeditionSpeed => (1 + .055f * upgrades[1]) * (Time.time < SpeedUntil ? 1.4f : 1) * (Time.time < SlowUntil ? .58f : 1);
    public void GainGrowth(float amount)
    {
        // Under the royal economy no growth accumulates, so no tokens are earned this way.
        if (AWCampaign.Current && AWCampaign.Current.RoyalEconomy) return;
        growth += amount;
        // The loop turns a large gain into several tokens; 320 growth gives 2 tokens and leaves
        // 20.
        while (growth >= 150) { growth -= 150; UpgradeTokens++; }
    }
    public void Upgrade(int attribute)
    {
        // The range check uses all four stat slots, even in royal mode, where the next check
        // narrows it to the two perks.
        if (UpgradeTokens <= 0 || attribute < 0 || attribute >= upgrades.Length) return;
        if (AWCampaign.Current && AWCampaign.Current.RoyalEconomy)
        {
            // Each perk can be bought only once; attribute 2 or 3, or an owned perk, returns
            // without spending a token.
            if (attribute >= ColonyPerks.Length || ColonyPerks[attribute]) return;
            ColonyPerks[attribute] = true; UpgradeTokens--; return;
        }
        UpgradeTokens--;
        upgrades[attribute]++;
        // Current health rises by the same 12 as the maximum, so the new capacity arrives filled.
        if (attribute == 0) { maxHealth += 12; health += 12; }
    }
    public void BeginTunnel(Vector3 exit)
    {
        // Tunnelling is refused while dead, already travelling, carrying, or before the 7-second
        // reuse window has passed.
        if (!IsAlive || InTunnel || Carrying || Time.time < travelReady) return;
        // The trip lasts 1.2 s and the 7 s cooldown starts at entry, so the next trip is possible
        // 5.8 s after arrival.
        InTunnel = true; travelUntil = Time.time + 1.2f; travelReady = Time.time + 7f; tunnelExit = exit;
        // Movement and visuals stay off until Update reaches travelUntil, teleports to tunnelExit
        // and turns them back on.
        if (controller) controller.enabled = false;
        foreach (var r in GetComponentsInChildren<Renderer>()) r.enabled = false;
    }
    public float AttackLeft => Mathf.Max(0, nextAttack - Time.time);
    public float Ability1Left => Mathf.Max(0, nextAbility1 - Time.time);
    public float Ability2Left => Mathf.Max(0, nextAbility2 - Time.time);
    public float VolleyLeft => Mathf.Max(0, nextVolley - Time.time);
    public int kills { get; private set; }
    float hasteUntil;
    public bool HasHaste => Time.time < hasteUntil;
    /// <summary>
    /// Haste shortens every cooldown routed through here by 30%; the 5 s ability becomes 3.5 s.
    /// </summary>
    float Cd(float seconds) => Time.time < hasteUntil ? seconds * .7f : seconds;
    bool IsDamageRole => team && (team.role == "Damage" || team.role == "Rocket" || team.role == "Grenade");
    /// <summary>
    /// The first matching rule wins: the dung beetle check comes before shieldTank, which comes
    /// before the role string. No team gives 100, and roles not listed, such as Rocket and Grenade,
    /// get 95.
    /// </summary>
    static float BaseRoleHealth(AWTeam t)
    {
        if (!t) return 100;
        if (t.dungBeetle && t.species == (int)WormSpecies.DungBeetle) return 230;
        if (t.shieldTank) return 150;
        return t.role == "Tank" ? (t.species == (int)WormSpecies.Scorpion ? 280 : 170) :
            t.role == "Support" ? 90 : t.role == "Damage" ? 100 : 95;
    }
    void ApplyRoleStats()
    {
        // Keeps the health fraction across a role change; 50 of 100 becomes 87.5 of a new 175.
        float share = maxHealth > 0 ? health / maxHealth : 1;
        maxHealth = BaseRoleHealth(team) * CombatHealthScale + upgrades[0] * 12;
        // A living fighter keeps at least 1 health, so recomputing stats can never kill it.
        health = Mathf.Clamp(maxHealth * share, IsAlive ? 1 : 0, maxHealth);
    }
    public Vector3 SpawnPosition => spawnPosition;
    public AWTankMechanics Tank { get; private set; }
    public bool Immobile => Tank && Tank.Entrenched;
    Vector3 spawnPosition;
    Quaternion spawnRotation;
    CharacterController controller;
    AWPlayer player;
    AWBot bot;
    AWTeam team;
    public AWTeam Team => team;
    float messageUntil;
    public float ultimateCharge { get; private set; }
    public void RefreshFaction()
    {
        team = GetComponent<AWTeam>();
        ApplyRoleStats();
        // Call this after the AWTeam component's fields change; it recomputes health and resets
        // the tank state.
        if (Tank) Tank.ResetState();
    }
    void Awake()
    {
        // Respawn returns here unless SetSpawn later replaces this value or a campaign picks a
        // spawn.
        spawnPosition = transform.position;
        spawnRotation = transform.rotation;
        controller = GetComponent<CharacterController>();
        player = GetComponent<AWPlayer>();
        bot = GetComponent<AWBot>();
        team = GetComponent<AWTeam>();
        ApplyRoleStats();
        Tank = GetComponent<AWTankMechanics>();
        // Every combatant gets tank mechanics, even for non-tank roles; the role checks inside
        // those mechanics decide whether they act.
        if (!Tank) Tank = gameObject.AddComponent<AWTankMechanics>();
        if (!GetComponent<AWWorkers>()) gameObject.AddComponent<AWWorkers>();
        if (!GetComponent<AWFlightSound>()) gameObject.AddComponent<AWFlightSound>();
    }
    void Update()
    {
        // The teleport happens while the controller is still disabled, and the controller is
        // re-enabled afterwards so it does not override the new position.
        if (InTunnel && Time.time >= travelUntil)
        {
            transform.position = tunnelExit;
            if (controller) controller.enabled = true;
            foreach (var r in GetComponentsInChildren<Renderer>()) r.enabled = true;
            InTunnel = false;
        }
        // Support passive regeneration gives 6 health per second once 3 s have passed without
        // damage; lastDamageTime starting at -99 lets it work from the start.
        if (IsAlive && team && team.role == "Support" && health < maxHealth && Time.time - lastDamageTime > 3)
            health = Mathf.Min(maxHealth, health + 6 * Time.deltaTime);
    }
    public void Knockback(Vector3 impulse)
    {
        // Tanks take half knockback from others; self-propulsion calls Impulse directly and is not
        // halved.
        if (team && team.role == "Tank") impulse *= .5f;
        Impulse(impulse);
    }
    void Impulse(Vector3 impulse)
    {
        // Entrenched tanks ignore every impulse, including their own ability jumps.
        if (Immobile) return;
        // If both components exist, the player receives the impulse rather than the bot.
        if (player) player.ApplyRocketImpulse(impulse);
        else if (bot) bot.ApplyRocketImpulse(impulse);
    }
    public void SetSpawn(Vector3 p)
    {
        spawnPosition = p;
        // The CharacterController is disabled around the move, since an enabled controller can
        // overwrite a direct transform change.
        if (controller) controller.enabled = false;
        transform.position = p;
        if (controller) controller.enabled = true;
    }
    public bool Carrying => AWColonyRound.Current && AWColonyRound.Current.Carrying(this);
    void OnKill()
    {
        kills++;
        if (!IsDamageRole) return;
        // Only Damage, Rocket and Grenade roles get the 5 s haste on a kill, and Die clears it.
        hasteUntil = Time.time + 5; ShowMessage("Jagdfieber: 5 s kürzere Abklingzeiten");
    }
    public bool TryAttack(Transform origin)
    {
        if (!IsAlive || InTunnel || Time.time < nextAttack || !origin || !team) return false;
        // The cooldown is spent before any branch runs, so a swing that hits nothing still waits
        // it out.
        nextAttack = Time.time + Cd(attackCooldown);
        // If the dung throw returns false, control falls through to the role branches below.
        if (Tank && Tank.IsDung && Tank.Throw(origin)) return true;
        if (team.role == "Rocket")
        {
            AWRocketProjectile.Launch(this, origin);
            AWSound.Play("wurf", transform.position);
            ShowMessage("Rakete abgefeuert · Explosion schleudert dich hoch"); return true;
        }
        if (team.role == "Grenade")
        {
            // Grenade throws replace the cooldown with 1.1 s, which haste cuts to 0.77 s.
            nextAttack = Time.time + Cd(1.1f);
            AWGrenadeProjectile.Throw(this, origin, 0, 45); AWSound.Play("wurf", transform.position);
            ShowMessage("Siedegranate geworfen · platzt beim Aufprall"); return true;
        }
        // Workers are struck on every melee swing, before and regardless of the combatant target
        // search.
        AWWorkers.Strike(origin.position, team.team, attackRange, 2, origin.forward);
        // Base melee damage is 10 for a dung tank, 32 for Damage, 22 for Tank and 14 for every
        // other role.
        float damage = (Tank && Tank.IsDung) ? 10 : team.role == "Damage" ? 32 : team.role == "Tank" ? 22 : 14;
        AWCombatant enemy = null;
        float enemyDistance = float.MaxValue;
        // An enemy must be within range of a point 0.35 above its pivot, within the facing cone
        // (dot at least 0.25, about 75 degrees off forward) and reachable by a clear path; the
        // nearest such enemy wins.
        foreach (var candidate in FindObjectsByType<AWCombatant>())
        {
            if (candidate == this || !candidate.isActiveAndEnabled || !candidate.IsAlive || !candidate.team || candidate.team.team == team.team) continue;
            Vector3 delta = candidate.transform.position + Vector3.up * .35f - origin.position;
            float distance = delta.magnitude;
            if (distance > attackRange) continue;
            if (Vector3.Dot(origin.forward, delta.normalized) < .25f || !ClearMeleePath(candidate.transform)) continue;
            if (distance < enemyDistance) { enemyDistance = distance; enemy = candidate; }
        }
        // With no fighter in reach, the fallbacks are tried in order: scorpion, then nest, then
        // plant. The first category that yields a target returns.
        if (!enemy)
        {
            AWScorpion nearestScorpion = null;
            // Starting at attackRange keeps the search in reach; scorpions need no clear path,
            // only the facing cone.
            float nearest = attackRange;
            foreach (var scorpion in FindObjectsByType<AWScorpion>())
            {
                Vector3 delta = scorpion.transform.position + Vector3.up * .5f - origin.position;
                float distance = delta.magnitude;
                if (distance > nearest || Vector3.Dot(origin.forward, delta.normalized) <= .25f) continue;
                nearest = distance; nearestScorpion = scorpion;
            }
            if (nearestScorpion) { nearestScorpion.TakeDamage(damage); GrantUltimateCharge(10); ShowMessage("Treffer am Skorpion"); return true; }

            AWColonyNest nest = null;
            float nestDistance = attackRange;
            foreach (var candidate in FindObjectsByType<AWColonyNest>())
            {
                if (!candidate || candidate.team == team.team || candidate.IsDestroyed) continue;
                // Distance is measured from this fighter's position while the cone uses origin,
                // and a nest must be strictly closer than the range.
                float distance = Vector3.Distance(transform.position, candidate.transform.position);
                if (!ClearMeleePath(candidate.transform) || distance >= nestDistance ||
                    Vector3.Dot(origin.forward, (candidate.transform.position - origin.position).normalized) <= .2f) continue;
                nestDistance = distance; nest = candidate;
            }
            // Nests and plants get the attack upgrade bonus here, while hits on combatants get it
            // inside TakeDamage.
            if (nest) { nest.TakeDamage(damage * (1 + .07f * upgrades[3]), this); GrantUltimateCharge(8); ShowMessage("Nestkern angegriffen"); return true; }
            // This takes the first qualifying plant in enumeration order, not the nearest.
            foreach (var plant in FindObjectsByType<AWColonyPlant>())
            {
                Vector3 delta = plant.transform.position - origin.position;
                if (plant.team != team.team && !plant.IsDestroyed && delta.magnitude <= attackRange &&
                    Vector3.Dot(origin.forward, delta.normalized) >= .2f && ClearMeleePath(plant.transform))
                { plant.TakeDamage(damage * (1 + .07f * upgrades[3])); ShowMessage("Bau getroffen"); return true; }
            }
            // Returns false, but the cooldown set earlier stays spent.
            ShowMessage("Kein Gegner in Reichweite"); return false;
        }
        enemy.TakeDamage(damage, team.team, this);
        AWSound.Play("biss", transform.position);
        GrantUltimateCharge(10);
        ShowMessage($"Treffer: {damage:0} Schaden");
        return true;
    }
    public bool ClearMeleePath(Transform target)
    {
        // Casts between points 0.45 above both pivots. Hits on this fighter, on the target's
        // hierarchy or on any combatant are ignored, so only other non-trigger colliders block the
        // path.
        Vector3 from = transform.position + Vector3.up * .45f;
        Vector3 to = target.position + Vector3.up * .45f;
        foreach (var hit in Physics.RaycastAll(from, (to - from).normalized, Vector3.Distance(from, to), Physics.AllLayers, QueryTriggerInteraction.Ignore))
        {
            if (!hit.transform.IsChildOf(transform) && !hit.transform.IsChildOf(target) &&
                !hit.collider.GetComponentInParent<AWCombatant>())
                return false;
        }
        return true;
    }
    public bool TryAttackTarget(AWCombatant target)
    {
        // Takes a known target, checks range and path from this fighter's own position, and uses
        // no facing cone.
        if (!IsAlive || !target || !target.IsAlive || Time.time < nextAttack || !team || target.team.team == team.team)
            return false;
        if (Vector3.Distance(transform.position, target.transform.position) > attackRange || !ClearMeleePath(target.transform)) return false;
        // Dung tanks go through TryAttack with their own transform as origin, which re-checks the
        // cooldown and sets it.
        if (Tank && Tank.IsDung) return TryAttack(transform);
        nextAttack = Time.time + Cd(attackCooldown);
        AWWorkers.Strike(transform.position, team.team, attackRange, 2, transform.forward);
        // Roles other than Tank and Support deal 28 here, against 32 for Damage in TryAttack.
        target.TakeDamage(team.role == "Tank" ? 22 : team.role == "Support" ? 14 : 28, team.team, this);
        AWSound.Play("biss", transform.position);
        GrantUltimateCharge(8);
        return true;
    }
    public bool TryAttackNest(AWColonyNest nest)
    {
        if (!nest || nest.team == team.team || nest.IsDestroyed || !ClearMeleePath(nest.transform) || Time.time < nextAttack || Vector3.Distance(transform.position, nest.transform.position) > attackRange) return false;
        // This cooldown is not routed through Cd, so haste does not shorten nest attacks.
        nextAttack = Time.time + attackCooldown;
        nest.TakeDamage(team.role == "Tank" ? 18 : 26, this);
        GrantUltimateCharge(5);
        return true;
    }
    public void UseAbility()
    {
        if (Carrying || !IsAlive) return;
        if (Time.time < nextAbility1)
        {
            // The remaining time is formatted with no decimals.
            ShowMessage($"Fähigkeit lädt · {nextAbility1 - Time.time:0} s");
            return;
        }
        // The cooldown is committed before the branches, so the ram and dung dash below also spend
        // it.
        nextAbility1 = Time.time + Cd(5);
        // Entrenched tanks ram instead, before any role branch.
        if (Tank && Tank.Entrenched) { Tank.Ram(); return; }
        if (Tank && Tank.IsDung) { Impulse(transform.forward * 9); return; }
        AWSound.Play(team.role == "Support" ? "heilen" : team.role == "Tank" ? "schild" : "faehigkeit", transform.position);
        if (team.role == "Rocket")
        {
            Impulse(transform.forward * 4 + Vector3.up * 9);
            ShowMessage("Raketenstart: Aufwärtsschub"); return;
        }
        if (team.role == "Grenade")
        {
            Impulse(-transform.forward * 6 + Vector3.up * 10);
            // The blast hits enemies within 3.5 of this fighter's position for 30 each.
            foreach (var c in FindObjectsByType<AWCombatant>())
                if (c && c.IsAlive && c.Team && c.Team.team != team.team && Vector3.Distance(transform.position, c.transform.position) < 3.5f)
                    c.TakeDamage(30, team.team, this);
            ShowMessage("Sprengsprung"); return;
        }
        if (team.role == "Damage")
        {
            var target = FindNearestEnemy(3.8f);
            if (target) { target.TakeDamage(55, team.team, this); ShowMessage("Stachelstoß: 55 Schaden"); }
            else ShowMessage("Stachelstoß: kein Gegner nah genug");
            return;
        }
        // The shield-tank branch must come before the plain Tank branch, which would otherwise
        // catch it.
        if (team.role == "Tank" && team.shieldTank)
        {
            int shielded = 0;
            foreach (var ally in FindObjectsByType<AWCombatant>())
                if (ally && ally.IsAlive && ally.Team && ally.Team.team == team.team && Vector3.Distance(transform.position, ally.transform.position) <= 9)
                { ally.GrantShield(4); shielded++; }
            ShowMessage($"Schildwall: {shielded} Verbündete geschützt");
            return;
        }
        if (team.role == "Tank")
        {
            guardedUntil = Time.time + 3; ShowMessage("Panzerung aktiv: 3 Sekunden");
            return;
        }

        // Support and any role not handled above land here: heal 35 on the nearest hurt ally
        // within 5, which is this fighter itself whenever it is hurt.
        var hurt = FindNearestAllyNeedingHelp(5);
        if (hurt) { hurt.health = Mathf.Min(hurt.maxHealth, hurt.health + 35); hurt.ShowMessage("35 Lebenspunkte geheilt"); ShowMessage("Pflege erfolgreich"); }
        else ShowMessage("Keine Kolonie in Heilreichweite");
    }
    public void TrySecondaryAttack(Transform origin)
    {
        if (Carrying || !IsAlive) return;
        if (!team || !origin) return;
        if (Tank && Tank.IsDoor) { Tank.Toggle(); return; }
        if (Tank && Tank.IsDung) { Tank.Bash(); return; }
        if (team.role == "Support")
        {
            var hurt = FindNearestAllyNeedingHelp(8);
            // The target search runs first, and the cooldown is spent only when someone is
            // actually healed.
            if (Time.time < nextVolley) { ShowMessage($"Sekundärheilung lädt · {nextVolley - Time.time:0} s"); return; }
            if (hurt)
            {
                nextVolley = Time.time + Cd(1.5f);
                // The heal is capped at missing health; an ally missing 10 gets 10, and the healer
                // gains 2 charge.
                float amount = Mathf.Min(28, hurt.maxHealth - hurt.health);
                hurt.health += amount;
                GrantUltimateCharge(amount * .2f);
                AWSound.Play("heilen", hurt.transform.position, .7f);
                ShowMessage("Sekundärheilung");
            }
            else ShowMessage("Niemand braucht Heilung");
            return;
        }
        if (team.role == "Tank") { guardedUntil = Time.time + 1.5f; ShowMessage("Frontpanzerung aktiv"); return; }
        if (team.role == "Grenade")
        {
            if (Time.time < nextVolley) { ShowMessage($"Streuwurf lädt · {nextVolley - Time.time:0} s"); return; }
            nextVolley = Time.time + Cd(7);
            // Three throws with offsets of -12, 0 and 12, each passing 38.
            foreach (float a in new[] { -12f, 0f, 12f }) AWGrenadeProjectile.Throw(this, origin, a, 38);
            ShowMessage("Streuwurf: drei Siedegranaten");
            return;
        }
        // Roles without a special secondary attack, such as Damage and Rocket, repeat the primary
        // attack.
        TryAttack(origin);
    }
    public void UseAbility2(Transform origin)
    {
        // Immobile fighters cannot use ability 2 at all, whereas ability 1 turns into a ram for
        // them.
        if (Carrying || !IsAlive || Immobile) return;
        if (Time.time < nextAbility2) { ShowMessage("Fähigkeit 2 lädt"); return; }
        nextAbility2 = Time.time + Cd(8);
        AWSound.Play(team.role == "Support" ? "heilen" : team.role == "Tank" && team.shieldTank ? "schild" : "faehigkeit", transform.position);
        if (team.role == "Rocket") { Impulse(transform.forward * 2.5f + Vector3.up * 12); ShowMessage("Raketen-Sprung"); return; }
        if (team.role == "Support")
        {
            int healed = 0;
            foreach (var ally in FindObjectsByType<AWCombatant>())
                if (ally && ally.IsAlive && ally.Team && ally.Team.team == team.team && Vector3.Distance(transform.position, ally.transform.position) < 7)
                {
                    // Up to 45 health per ally within 7, this fighter included, because the loop
                    // also finds itself.
                    float healedAmount = Mathf.Min(45, ally.maxHealth - ally.health);
                    ally.health += healedAmount;
                    // The charge goes to the healed ally rather than the healer, and only allies
                    // who gained health are counted.
                    if (healedAmount > 0) { ally.GrantUltimateCharge(healedAmount * .2f); healed++; }
                }
            ShowMessage($"Nektarwelle · {healed} Verbündete geheilt");
            return;
        }
        if (team.role == "Tank" && team.shieldTank)
        {
            foreach (var ally in FindObjectsByType<AWCombatant>())
                if (ally && ally.IsAlive && ally.Team && ally.Team.team == team.team && Vector3.Distance(transform.position, ally.transform.position) < 11) ally.GrantShield(5);
            ShowMessage("Gruppenschild aktiv"); return;
        }
        // Any role not handled above, including Damage, Grenade and a plain Tank, gets a forward
        // leap.
        Impulse(transform.forward * 7 + Vector3.up * 3);
        ShowMessage("Sturmsprung");
    }
    public void ActivateUltimate()
    {
        if (Carrying || !IsAlive) return;
        // The mode check comes first, so outside Ultimate mode the charge is never reported.
        if (!AWMatchMode.IsUltimateMode()) { ShowMessage("Ultimates gibt es nur im Modus Ultimate"); return; }
        if (ultimateCharge < 100) { ShowMessage($"Ultimativ {ultimateCharge:0}% geladen"); return; }
        // The whole bar is spent before the role branch, whatever that branch does.
        ultimateCharge = 0;
        AWSound.Play("ultimate", transform.position);
        if (team.role == "Grenade")
        {
            Vector3 target = transform.position + transform.forward * 10;
            // Twelve grenades fall on a point 10 ahead, scattered within radius 4, starting at
            // heights from 12 to 39.5 so they arrive in sequence.
            for (int i = 0; i < 12; i++)
            {
                Vector2 offset = Random.insideUnitCircle * 4;
                AWGrenadeProjectile.Launch(this, target + new Vector3(offset.x, 12 + i * 2.5f, offset.y), Vector3.down * 4, 40, 3.2f);
            }
            ShowMessage("ULTIMATE · Granatenhagel");
            return;
        }
        if (team.role == "Support")
        {
            foreach (var ally in FindObjectsByType<AWCombatant>())
                if (ally && ally.IsAlive && ally.Team && ally.Team.team == team.team && Vector3.Distance(transform.position, ally.transform.position) < 14)
                {
                    ally.health = Mathf.Min(ally.maxHealth, ally.health + 100);
                    ally.GrantShield(4);
                }
            ShowMessage("ULTIMATE · Königinnenruf: Heilung und Schutz");
            return;
        }
        if (team.role == "Tank")
        {
            foreach (var ally in FindObjectsByType<AWCombatant>())
                if (ally && ally.IsAlive && ally.Team && ally.Team.team == team.team && Vector3.Distance(transform.position, ally.transform.position) < 15)
                    ally.GrantShield(7);
            ShowMessage("ULTIMATE · Schwarmwall");
            return;
        }
        // Damage, Rocket and any other role deal an area blast within 10: 145 for Rocket, 95
        // otherwise, plus knockback, which Knockback halves for tanks.
        int hits = 0;
        foreach (var c in FindObjectsByType<AWCombatant>())
            if (c && c.IsAlive && c.Team && c.Team.team != team.team && Vector3.Distance(transform.position, c.transform.position) < 10)
            {
                c.TakeDamage(team.role == "Rocket" ? 145 : 95, team.team, this);
                Vector3 direction = (c.transform.position - transform.position).normalized;
                c.Knockback(direction * 7 + Vector3.up * 6);
                hits++;
            }
        Impulse(Vector3.up * (team.role == "Rocket" ? 17 : 6));
        foreach (var scorpion in FindObjectsByType<AWScorpion>())
            if (Vector3.Distance(transform.position, scorpion.transform.position) < 10) scorpion.TakeDamage(150);
        ShowMessage($"ULTIMATE · {hits} Gegner getroffen");
    }
    public void GrantUltimateCharge(float amount)
    { if (AWMatchMode.IsUltimateMode()) ultimateCharge = Mathf.Clamp(ultimateCharge + amount, 0, 100); }
    public void ResetUltimateCharge() => ultimateCharge = 0;
    /// <summary>
    /// Returns the nearest living enemy strictly inside the radius, measured from this fighter's
    /// position, with no cone or path check.
    /// </summary>
    AWCombatant FindNearestEnemy(float radius)
    {
        AWCombatant best = null; float bestDistance = radius;
        foreach (var c in FindObjectsByType<AWCombatant>())
            if (c != this && c.isActiveAndEnabled && c.IsAlive && c.team && c.team.team != team.team)
            {
                float d = Vector3.Distance(transform.position, c.transform.position);
                if (d < bestDistance) { bestDistance = d; best = c; }
            }
        return best;
    }
    AWCombatant FindNearestAllyNeedingHelp(float radius)
    {
        // When hurt, this fighter is seeded at distance 0, and the strict comparison means no ally
        // can replace it.
        AWCombatant best = health < maxHealth ? this : null;
        float bestDistance = best ? 0 : radius;
        foreach (var c in FindObjectsByType<AWCombatant>())
            if (c && c.isActiveAndEnabled && c.IsAlive && c.team && c.team.team == team.team && c.health < c.maxHealth)
            {
                float d = Vector3.Distance(transform.position, c.transform.position);
                if (d < bestDistance) { bestDistance = d; best = c; }
            }
        return best;
    }
    public void TakeDamage(float amount, int sourceTeam, AWCombatant source = null)
    {
        // Damage is ignored from the own team, while dead or tunnelling, and once the colony round
        // has a winner.
        if (sourceTeam == team.team || !IsAlive || InTunnel || (AWColonyRound.Current && AWColonyRound.Current.Winner != 0)) return;
        float before = health;
        // Defense floors at 0.54 from the seventh level on. Two defense levels against one attack
        // level turn 32 into 32 * 0.87 * 1.07, about 29.8.
        amount *= Mathf.Max(.54f, 1 - .065f * upgrades[2]) * (source ? 1 + .07f * source.upgrades[3] : 1);
        amount = AWTankMechanics.Cover(this, source, amount);
        if (AWCampaign.Current && AWCampaign.Current.EscortProtection(this)) amount *= .8f;
        if (Tank) amount = Tank.Absorb(amount, source);
        // Guard and shield each leave 35% of the damage and stack to 12.25% when both are active.
        float taken = Time.time < guardedUntil ? amount * .35f : amount;
        if (Time.time < shieldedUntil) taken *= .35f;
        health = Mathf.Max(0, health - taken);
        lastDamageTime = Time.time;
        // Growth equals the health actually lost plus 60 on a kill; a 30 hit on 10 remaining
        // health gives 70.
        if (source) source.GainGrowth(before - health + (health <= 0 ? 60 : 0));
        // The victim also gains charge; tanks gain 5 plus 40% of the damage taken.
        GrantUltimateCharge(team.role == "Tank" ? 5 + taken * .4f : 5);
        AWSound.Play("treffer", transform.position, player ? 1 : .6f);
        ShowMessage($"Lebenspunkte: {health:0}");
        if (health <= 0)
        {
            // Kill credit and the round's kill record need a source; otherwise the fighter just
            // dies.
            if (source) { source.OnKill(); AWColonyRound.Current?.RecordKill(sourceTeam, team.team); }
            Die();
        }
    }
    void GrantShield(float seconds)
    {
        if (!IsAlive) return;
        // The later deadline wins, so a shorter grant never cuts an active shield.
        shieldedUntil = Mathf.Max(shieldedUntil, Time.time + seconds);
        // Each call adds its own visual sphere, so overlapping grants show several spheres until
        // each one expires.
        var shield = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        shield.name = "Schutzschild";
        shield.transform.SetParent(transform, false);
        shield.transform.localPosition = new Vector3(0, .65f, 0);
        shield.transform.localScale = new Vector3(1.5f, 2.1f, 1.5f);
        // The collider is removed so the sphere does not block movement or the raycasts in
        // ClearMeleePath.
        var collider = shield.GetComponent<Collider>(); if (collider) Destroy(collider);
        var renderer = shield.GetComponent<Renderer>();
        var material = new Material(Shader.Find("Universal Render Pipeline/Lit"));
        material.color = new Color(.15f, .72f, 1, .25f);
        // These settings switch the URP Lit material to transparent rendering.
        material.SetFloat("_Surface", 1); material.SetInt("_SrcBlend", 5); material.SetInt("_DstBlend", 10);
        material.SetInt("_ZWrite", 0); material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT"); material.renderQueue = 3000;
        renderer.sharedMaterial = material;
        // The material is created per call, so it is destroyed along with the sphere.
        Destroy(shield, seconds); Destroy(material, seconds);
    }
    void Die()
    {
        // Anything carried is dropped before IsAlive turns false.
        AWColonyRound.Current?.Drop(this);
        IsAlive = false;
        if (controller) controller.enabled = false;
        if (bot) bot.enabled = false;
        foreach (var r in GetComponentsInChildren<Renderer>())
            if (r.transform != transform) r.enabled = false;
        AWSound.Play("tod", transform.position);
        hasteUntil = 0;
        var campaign = AWCampaign.Current;
        // Campaigns with waves use their hatch delay; otherwise respawn follows after 4 s.
        float delay = campaign && campaign.UsesWaves ? campaign.HatchDelay : 4;
        ShowMessage($"Besiegt · nächstes Gelege in {delay:0}s");
        Invoke(nameof(Respawn), delay);
    }
    void Respawn()
    {
        var campaign = AWCampaign.Current;
        // While the campaign forbids hatching, this retries every HatchDelay, and it stops
        // retrying once the round has a winner.
        if (campaign && !campaign.CanHatch(team.team))
        {
            if (AWColonyRound.Current.Winner == 0) Invoke(nameof(Respawn), campaign.HatchDelay);
            return;
        }
        // A campaign may choose the spawn point and is given the stored spawnPosition to work
        // from.
        transform.SetPositionAndRotation(campaign ? campaign.SpawnFor(team.team, spawnPosition) : spawnPosition, spawnRotation);
        // Respawn restores full health but keeps ultimate charge, kills and upgrades.
        health = maxHealth; IsAlive = true;
        if (Tank) Tank.ResetState();
        foreach (var r in GetComponentsInChildren<Renderer>())
            if (r.transform != transform) r.enabled = true;
        if (controller) controller.enabled = true;
        if (player) player.enabled = true;
        if (bot) bot.enabled = true;
        AWSound.Play("schluepfen", transform.position, .6f);
        ShowMessage("Zurück im Spiel");
    }
    string message = "";
    /// <summary>
    /// Each message shows for 2 s, and a newer one replaces it at once.
    /// </summary>
    void ShowMessage(string text) { message = text; messageUntil = Time.time + 2; }
    void OnGUI()
    {
        // The HUD is drawn only for combatants with a player component and a team, and not while
        // IsKreedz is set.
        if (!team || !player || player.IsKreedz) return;
        AWUltimateHUD.DrawPlayer(this, AWMatchMode.IsUltimateMode());
        if (Time.time < messageUntil) AWUltimateHUD.DrawMessage(message);
    }
}
