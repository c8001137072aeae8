using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A computer-controlled fighter. It bites enemies in reach, attacks the enemy nest it was sent
/// to, closes in on enemies a few units away, and otherwise walks the ground route to its goal,
/// or flies straight at it.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public sealed class AWBot : MonoBehaviour
{
    public Transform target;
    CharacterController controller;
    AWCombatant fighter;
    AWTeam team;
    Vector3 externalVelocity, routedTo;
    float vertical, nextRoute;
    List<Vector3> route = new List<Vector3>();
    int step;

    void Start()
    {
        controller = GetComponent<CharacterController>();
        fighter = GetComponent<AWCombatant>();
        team = GetComponent<AWTeam>();
    }
    /// <summary>
    /// As for the player: the impulse goes into the decaying outside velocity, and its upward part
    /// raises the fall speed to at least 55 % of it.
    /// </summary>
    public void ApplyRocketImpulse(Vector3 impulse) { externalVelocity += impulse; if (impulse.y > 0) vertical = Mathf.Max(vertical, impulse.y * .55f); }

    void Update()
    {
        if (!fighter || !fighter.IsAlive || !team) return;
        var round = AWColonyRound.Current;
        Transform goal = round ? round.BotObjective(fighter) : target;
        // While it bites it takes no step, but it still falls and is carried by its knockback.
        var enemy = NearestEnemy(fighter.attackRange);
        if (enemy) { Face(enemy.transform.position - transform.position); fighter.TryAttackTarget(enemy); Move(null); return; }
        var nest = goal ? goal.GetComponent<AWColonyNest>() : null;
        if (nest && nest.team != team.team && !nest.IsDestroyed && Vector3.Distance(transform.position, nest.transform.position) <= fighter.attackRange)
        { Face(nest.transform.position - transform.position); fighter.TryAttackNest(nest); Move(null); return; }
        // An enemy a few units away is closed in on first; a bot carrying an egg keeps to its way home.
        var near = fighter.Carrying ? null : NearestEnemy(Chase);
        Move(near ? near.transform : goal);
    }
    /// <summary>How near an enemy must be for the bot to leave its way and close in on it: well inside a control point's radius of 5.</summary>
    const float Chase = 4f;
    AWCombatant NearestEnemy(float nearest)
    {
        AWCombatant best = null;
        foreach (var c in FindObjectsByType<AWCombatant>())
        {
            if (c == fighter || !c.isActiveAndEnabled || !c.IsAlive || !c.Team || c.Team.team == team.team) continue;
            float d = Vector3.Distance(transform.position, c.transform.position);
            if (d <= nearest && fighter.ClearMeleePath(c.transform)) { nearest = d; best = c; }
        }
        return best;
    }
    /// <summary>
    /// Speed by role as AWPlayer sets it, times the species, expedition and worker factors; no
    /// steps while rooted or immobile. Walkers follow the ground route, asked again every 1.5 s
    /// and when the goal has moved 3 units.
    /// </summary>
    void Move(Transform goal)
    {
        float speed = (team.dungBeetle ? 4.2f : team.shieldTank ? 4.5f : team.role == "Rocket" ? 4.8f : team.role == "Grenade" ? 4.4f : team.role == "Tank" ? 4.5f : team.role == "Support" ? 5.5f : 6f)
            * AWClassCatalog.Speed(team.species) * fighter.ExpeditionSpeed * AWWorkers.SpeedFactor(fighter) * (fighter.Carrying ? .7f : 1f);
        bool held = fighter.Immobile || Time.time < fighter.RootUntil;
        if (held) { externalVelocity = Vector3.zero; vertical = 0f; }
        bool flies = AWClassCatalog.Flies(team.species, AWClassCatalog.Slot(team));
        Vector3 heading = Vector3.zero;
        if (goal && !held)
        {
            Vector3 aim = goal.position;
            if (!flies && AWNavigation.Current)
            {
                if (Time.time >= nextRoute || (goal.position - routedTo).sqrMagnitude > 9f)
                { route = AWNavigation.Current.Route(transform.position, goal.position); step = 0; routedTo = goal.position; nextRoute = Time.time + 1.5f; }
                while (step < route.Count && Flat(route[step] - transform.position).sqrMagnitude < .36f) step++;
                if (step < route.Count) aim = route[step];
            }
            var toward = flies ? aim - transform.position : Flat(aim - transform.position);
            // It stops close to its goal.
            if ((flies ? goal.position - transform.position : Flat(goal.position - transform.position)).sqrMagnitude > 1.5f * 1.5f) heading = toward.normalized;
        }
        if (heading.sqrMagnitude > 0) Face(heading);
        if (flies) controller.Move((heading * speed + externalVelocity) * Time.deltaTime);
        else
        {
            if (controller.isGrounded && vertical < 0f) vertical = -1f;
            vertical += Physics.gravity.y * Time.deltaTime;
            controller.Move((heading * speed + Vector3.up * vertical + externalVelocity) * Time.deltaTime);
        }
        externalVelocity = Vector3.MoveTowards(externalVelocity, Vector3.zero, 10f * Time.deltaTime);
    }
    static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);
    void Face(Vector3 direction) { direction.y = 0; if (direction.sqrMagnitude > .0001f) transform.rotation = Quaternion.LookRotation(direction); }
}
