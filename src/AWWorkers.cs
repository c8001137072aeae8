/*
 * Gives ant, termite, bee and wasp combatants a swarm of worker models that circle their owner or
 * the nearest enemy within 5 units and bite it every 0.8 seconds. The worker list is the shared
 * state: Hit and the static Strike remove entries and push the hatch timer 5 seconds out, and
 * Update refills one worker at a time up to Maximum. Update clears the swarm when it is disabled,
 * ineligible or dead. SpeedFactor is a separate movement multiplier for ants and termites.
 */
using UnityEngine;
using System.Collections.Generic;

// Ameisen, Termiten, Bienen und Wespen führen Arbeiterinnen mit sich: bei Bots zwei, sonst vier.
// Sie umkreisen ihren Träger, beißen nahe Feinde und schlüpfen nach Verlusten wieder nach.
public sealed class AWWorkers : MonoBehaviour {
	/// <summary>
	/// Global switch; turning it off empties every swarm on its next Update.
	/// </summary>
	public static bool Enabled = true;
	readonly List<Transform> workers = new List<Transform>();
	AWCombatant owner;
	/// <summary>
	/// Time at which the next missing worker may hatch.
	/// </summary>
	float hatch;
	/// <summary>
	/// Time at which the swarm may bite again.
	/// </summary>
	float bite;
	public int Count { get { return workers.Count; } }
	public bool Eligible { get { return owner&&owner.Team&&(owner.Team.species==AWSpecies.Ants||owner.Team.species==AWSpecies.Termites||owner.Team.species==AWSpecies.Bees||owner.Team.species==AWSpecies.Wasps); } }
	public bool Flying { get { return owner.Team.species==AWSpecies.Bees||owner.Team.species==AWSpecies.Wasps; } }
	public int Maximum { get { return GetComponent<AWBot>() ? 2 : 4; } }
	void Awake(){owner=GetComponent<AWCombatant>();}
	void Start(){if(Enabled&&Eligible){for(int i=0;i<Maximum;i++)Hatch();hatch=Time.time+5;}}
	void Hatch(){var w=AWModelAsset.Spawn(Flying?(owner.Team.species==AWSpecies.Wasps?"WespeEigen":"BieneEigen"):(owner.Team.species==AWSpecies.Termites?"TermiteEigen":"AmeiseEigen"),null,.28f);w.name=$"Arbeiterin · {owner.Team.team}";w.position=transform.position+Vector3.up*.15f;workers.Add(w);}
	void OnDestroy(){Clear();}
	void Clear(){
		foreach(var worker in workers)if(worker)Destroy(worker.gameObject);
		workers.Clear();
	}
	// Ein Treffer nimmt bis zu so viele Arbeiterinnen weg; die nächste schlüpft erst nach fünf Sekunden.
	public int Hit(int maximum){
		int taken=Mathf.Min(maximum,workers.Count);
		// Removes the oldest workers first.
		for(int i=0;i<taken;i++){Destroy(workers[0].gameObject);workers.RemoveAt(0);}
		hatch=Time.time+5; return taken;
	}
	// Entfernt fremde Arbeiterinnen im Radius; mit Richtung nur die, die davor liegen.
	public static int Strike(Vector3 center,int enemyOf,float radius,int maximum=1000,Vector3 forward=default){
		int taken=0;
		foreach(var group in Object.FindObjectsByType<AWWorkers>()){
			// Groups owned by team enemyOf are skipped, so only workers of other teams are
			// removed.
			if(!group.owner||group.owner.Team.team==enemyOf)continue;
			// Walks backwards so RemoveAt does not shift unvisited workers.
			for(int i=group.workers.Count-1;i>=0;i--){
				var worker=group.workers[i];
				var toSelf=worker.position-center;
				if(toSelf.magnitude>radius)continue;
				// With a direction given, workers more than about 78° off it are spared; the
				// default zero vector disables this check.
				if(forward.sqrMagnitude>.1f&&Vector3.Dot(toSelf.normalized,forward)<.2f)continue;
				Object.Destroy(worker.gameObject); group.workers.RemoveAt(i);
				group.hatch=Time.time+5;
				if(++taken>=maximum)return taken;
			}
		}
		return taken;
	}
	void Update(){
		if(!Enabled || !Eligible || !owner.IsAlive){if(Count>0)Clear();return;}
		if(Count<Maximum&&Time.time>=hatch){Hatch();hatch=Time.time+5;}
		// Sie kreisen um ihren Träger oder um einen nahen Feind.
		AWCombatant foe=null;float near=5;
		// Finds the closest living combatant of another team within 5 units.
		foreach(var other in Object.FindObjectsByType<AWCombatant>())if(other.IsAlive&&other.Team.team!=owner.Team.team){
			float d=Vector3.Distance(other.transform.position,transform.position);if(d<near){near=d;foe=other;}
		}
		for(int i=0;i<Count;i++){
			// Workers orbit at 3 rad/s, spaced 2.4 rad apart in phase.
			var w=workers[i]; float a=Time.time*3+i*2.4f;
			// Orbit radius is .65 around a foe and 1.1 around the owner, and flyers bob around
			// height 1.
			var offset=new Vector3(Mathf.Cos(a),Flying?1+Mathf.Sin(a*2)*.4f:.15f,Mathf.Sin(a))*(foe?.65f:1.1f);
			var goal=(foe?foe.transform.position:transform.position)+offset;
			var look=goal-w.position; if(look.sqrMagnitude>.001f)w.rotation=Quaternion.LookRotation(look);
			w.position=Vector3.MoveTowards(w.position,goal,7*Time.deltaTime);
		}
		if(foe&&Time.time>=bite){
			bite=Time.time+.8f;
			foreach(var w in workers)if(Vector3.Distance(w.position,foe.transform.position)<1.8f){
				RaycastHit blocked;
				// A worker whose line of sight hits something other than the foe does not bite
				// this round.
				if(Physics.Linecast(w.position+Vector3.up*.2f,foe.transform.position+Vector3.up*.4f,out blocked)&&blocked.collider.GetComponentInParent<AWCombatant>()!=foe)continue;
				foe.TakeDamage(3,owner.Team.team,owner);
			}
		}
	}
	public static float SpeedFactor(AWCombatant c){
		if(c.Team.species!=AWSpecies.Ants&&c.Team.species!=AWSpecies.Termites)return 1;
		// Ants and termites get 1.12, or 1.12 × 1.15 ≈ 1.29 while on their team's road.
		return 1.12f * (AWAntRoad.OnRoad(c.Team.team,c.transform.position)?1.15f:1f);
	}
}
