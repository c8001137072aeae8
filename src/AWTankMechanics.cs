/*
 * Gives tank combatants two species-specific mechanics: a dung beetle that carries a
 * damage-absorbing ball it can throw or bash with, and a door ant that entrenches facing a locked
 * direction. Damage code calls Absorb for the tank itself and the static Cover for allies
 * sheltered behind an entrenched door. Update keeps entrenchment consistent, rolls the carried
 * ball model, heals near home and shoves enemies out of the door's body. Throw hands the ball to
 * an AWDungBall, which reports back through BallFinished.
 */
using UnityEngine;

public sealed class AWTankMechanics : MonoBehaviour
{
	const float BallRecoverySeconds = 25f;
	AWCombatant actor;
	public bool IsDung => actor && actor.Team && actor.Team.dungBeetle && actor.Team.species == (int)WormSpecies.DungBeetle; // Coprinae
	public bool IsDoor => actor && actor.Team && actor.Team.species == AWSpecies.Ants && actor.Team.role == "Tank" && !actor.Team.shieldTank; // Myrmicinae
	public bool Entrenched { get; private set; }
	public Vector3 Facing { get; private set; }
	public float BallReadyAt { get; private set; }
	AWDungBall thrownBall;
	Transform ball;
	Vector3 lastPosition;
	float secondaryReady;
	/// <summary>
	/// True while the thrown ball component exists; Unity's object truth test also turns false once
	/// it is destroyed.
	/// </summary>
	public bool BallFlying => thrownBall;
	/// <summary>
	/// The ball is carried only by a live dung beetle with no ball in flight, once the 25-second
	/// recovery since the last throw has passed.
	/// </summary>
	public bool HasBall => IsDung && actor.IsAlive && !BallFlying && Time.time >= BallReadyAt;

	void Awake()
	{
		actor = GetComponent<AWCombatant>();
		lastPosition = transform.position;
	}

	public void ResetState()
	{
		Entrenched = false;
		thrownBall = null;
		BallReadyAt = 0f;
	}

	public void Toggle()
	{
		if (IsDoor && actor.IsAlive && !actor.Carrying)
		{
			Entrenched = !Entrenched;
			Facing = transform.forward;
		}
	}

	public float Absorb(float amount, AWCombatant source)
	{
		// A carried ball lets a quarter through, so 40 damage becomes 10.
		if (HasBall) return amount * 0.25f;
		if (IsDoor && source)
		{
			var toSource = (source.transform.position - transform.position).normalized;
			var facing = Entrenched ? Facing : transform.forward;
			// A dot of at least 0.2 puts the attacker within about 78 degrees of the facing;
			// entrenched keeps 15 % (100 becomes 15), otherwise 70 %.
			if (Vector3.Dot(toSource, facing) >= 0.2f) amount *= Entrenched ? 0.15f : 0.7f;
		}
		return amount;
	}

	public static float Cover(AWCombatant victim, AWCombatant source, float amount)
	{
		if (!source) return amount;
		// The first living, entrenched teammate door other than the victim that shields it halves
		// the damage, so doors do not stack.
		foreach (var door in Object.FindObjectsByType<AWTankMechanics>())
		{
			if (!door.Entrenched || !door.actor.IsAlive || door.actor == victim || door.actor.Team.team != victim.Team.team) continue;
			var offset = victim.transform.position - door.transform.position;
			bool behind = Vector3.Dot(offset, door.Facing) < 0f;
			bool centred = Mathf.Abs(Vector3.Dot(offset, Vector3.Cross(Vector3.up, door.Facing))) < 1.8f;
			bool sourceInFront = Vector3.Dot((source.transform.position - door.transform.position), door.Facing) > 0f;
			// The victim must be within 4 units, behind the door, under 1.8 units off its centre
			// line, with the attacker on the door's front side.
			if (offset.magnitude < 4f && behind && centred && sourceInFront) return amount * 0.5f;
		}
		return amount;
	}

	public bool Throw(Transform origin)
	{
		if (!HasBall) return false;
		// Recovery starts at the throw, so the 25 seconds run while the ball rolls; HasBall also
		// waits until the ball is gone.
		BallReadyAt = Time.time + BallRecoverySeconds;
		var instance = new GameObject("Geschleuderte Mistkugel");
		instance.transform.position = transform.position + Vector3.up * 0.55f + origin.forward;
		thrownBall = instance.AddComponent<AWDungBall>();
		thrownBall.Init(this, actor, origin.forward);
		AWSound.Play("wurf", transform.position, 1f);
		return true;
	}

	public void BallFinished(AWDungBall ball)
	{
		// Only the tracked ball clears the slot, so an older ball cannot reset a newer throw.
		if (thrownBall == ball) thrownBall = null;
	}

	public void Bash()
	{
		// Needs the carried ball and a 2-second cooldown; hits at most 2 enemies within 3 units
		// for 30 each.
		if (!HasBall || Time.time < secondaryReady) return;
		secondaryReady = Time.time + 2f;
		HitForward(2, 30f, 3f, transform.forward);
	}

	public void Ram()
	{
		if (!Entrenched) return;
		HitForward(20, 25f, 3f, Facing);
	}

	void HitForward(int max, float damage, float range, Vector3 forward)
	{
		int hit = 0;
		foreach (var target in Object.FindObjectsByType<AWCombatant>())
		{
			if (!target.IsAlive || target.Team.team == actor.Team.team) continue;
			var offset = target.transform.position - transform.position;
			// Targets must be nearer than range and within about 78 degrees of forward; hits
			// follow FindObjectsByType order until max is reached.
			if (offset.magnitude >= range || Vector3.Dot(offset.normalized, forward) <= 0.2f) continue;
			target.TakeDamage(damage, actor.Team.team, actor);
			target.Knockback(forward * 10f + Vector3.up * 2f);
			if (++hit >= max) break;
		}
	}

	void Update()
	{
		// Clearing entrenchment on death or loss of the door role keeps Cover limited to living
		// doors.
		if (!actor.IsAlive || !IsDoor) Entrenched = false;
		if (HasBall)
		{
			if (!ball) ball = AWModelAsset.Spawn("Mistkugel", transform, 0.95f);
			ball.gameObject.SetActive(true);
			ball.localPosition = new Vector3(0f, 0.55f, 1.05f);
			var travel = transform.position - lastPosition;
			// The turn angle is distance over the 0.475 radius: moving 0.475 units turns the ball
			// about 57 degrees around the axis across the motion.
			if (travel.sqrMagnitude > 0.00001f)
				ball.Rotate(Vector3.Cross(Vector3.up, travel).normalized, travel.magnitude / (0.95f * 0.5f) * Mathf.Rad2Deg, Space.World);
		}
		else if (ball) ball.gameObject.SetActive(false);
		lastPosition = transform.position;
		if (!Entrenched) return;
		transform.rotation = Quaternion.LookRotation(Facing);
		var round = AWColonyRound.Current;
		var home = round ? round.homes[actor.Team.team - 1] : actor.SpawnPosition;
		// Within 5 units of home (from the current round, else the spawn point) health regenerates
		// at 6 per second up to maxHealth.
		if (Vector3.Distance(transform.position, home) < 5f) actor.health = Mathf.Min(actor.maxHealth, actor.health + 6f * Time.deltaTime);
		foreach (var enemy in Object.FindObjectsByType<AWCombatant>())
		{
			if (enemy == actor || !enemy.IsAlive || enemy.Team.team == actor.Team.team) continue;
			var offset = enemy.transform.position - transform.position;
			float forward = Vector3.Dot(offset, Facing), side = Vector3.Dot(offset, Vector3.Cross(Vector3.up, Facing));
			// Only enemies inside the door's body box (under 1.3 high, 1.8 sideways, 0.85 along
			// Facing) are moved.
			if (Mathf.Abs(offset.y) >= 1.3f || Mathf.Abs(side) >= 1.8f || Mathf.Abs(forward) >= 0.85f) continue;
			// The enemy ends 0.9 in front along Facing: at 0.3 it moves 0.6, at -0.5 it moves 1.4
			// through to the front.
			var move = Facing * (0.9f - forward);
			var controller = enemy.GetComponent<CharacterController>();
			if (controller && controller.enabled) controller.Move(move);
			else enemy.transform.position += move;
		}
	}

	void OnGUI()
	{
		if (!actor.GetComponent<AWPlayer>()) return;
		if (IsDung)
			AWText.Box(new Rect(Screen.width / 2 - 180, Screen.height - 185, 360, 28),
				HasBall ? "Mistkugel · 75 % Schutz · LMB schleudern · RMB Stoß" : "Ohne Schutz · " + (BallFlying ? "rollt" : Mathf.Max(0f, BallReadyAt - Time.time).ToString("0.0") + " s"));
		if (IsDoor)
			AWText.Box(new Rect(Screen.width / 2 - 180, Screen.height - 185, 360, 28),
				Entrenched ? "VERSCHANZT · Shift Kopframme · RMB lösen" : "Türsteherin · RMB verschanzen · Frontschutz 30 %");
	}
}
