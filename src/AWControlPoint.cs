/*
 * Holds several Unity components for an insect arena match. AWControlPoint's Advance runs each
 * frame while the mode uses a control point. It sorts the AWTeam objects in its radius into none,
 * one team or contested, then moves capture progress and ownership, adds score to the owner and
 * grants the player ultimate charge while their team holds the point. OnGUI reads that state into
 * German HUD text. AWDefenseTurret and AWDungBall scan every combatant each frame for damage,
 * AWExpeditionMaps stores parallel map and mode tables, and AWFlightSound fades a looping wing
 * sound for flying species.
 */
using UnityEngine;

public sealed class AWControlPoint:MonoBehaviour
{
    private static Texture2D gameLogo;
    public string arenaName;
    public float captureSeconds=3f, winSeconds=75f, radius=5f;
    /// <summary>
    /// Indexed by team number; the loops start at 1, so slot 0 stays unused, and a team number of
    /// 16 or more would throw here.
    /// </summary>
    private readonly float[] scores=new float[16];
    private float capture;
    /// <summary>
    /// Owner 0 means the point is neutral; capturing is the team whose progress is held in capture,
    /// a fraction from 0 to 1.
    /// </summary>
    private int owner,capturing;
    private bool finished;
    internal int Owner=>owner;
    void Update(){Advance(Time.deltaTime);}
    internal void Advance(float elapsed)
    {
        if(!AWMatchMode.UsesControlPoint())return;
        if(finished)return;
        // Ends as 0 when nobody is inside, the single team number when exactly one team is inside,
        // or -1 when two teams are inside; the first clash breaks out of the loop.
        int present=0;
        foreach(AWTeam team in FindObjectsByType<AWTeam>())
        {
            AWCombatant c=team.GetComponent<AWCombatant>();
            // Objects without an AWCombatant are never skipped here, so they count as present.
            if(c && !c.IsAlive)continue;
            if(Vector3.Distance(team.transform.position,transform.position)>radius)continue;
            if(present!=0 && present!=team.team){present=-1;break;}
            present=team.team;
        }
        // When nobody stands inside (present 0), neither branch runs, so any partial capture
        // progress is frozen rather than lost.
        if(present>0 && present!=owner)
        {
            // A different team starting to capture discards the previous team's progress.
            if(capturing!=present){capturing=present;capture=0f;}
            // With captureSeconds 3 at 60 fps, each frame adds about 0.0056, so three seconds of
            // sole presence take the point; the old owner keeps its accumulated score.
            capture+=elapsed/captureSeconds;
            if(capture>=1f){owner=present;capture=0f;capturing=0;}
        }
        else if(present==-1)
        {
            // A contested point drains progress at the capture rate, floored at zero; ownership
            // itself does not change.
            capture=Mathf.Max(0f,capture-elapsed/captureSeconds);
            if(capture==0f)capturing=0;
        }
        // Scores are never reset, so with winSeconds 75 a team wins after 75 seconds of holding in
        // total, not necessarily in one stretch.
        if(owner>0)scores[owner]+=elapsed/winSeconds;
        AWPlayer player=FindAnyObjectByType<AWPlayer>();AWCombatant pc=player?player.GetComponent<AWCombatant>():null;AWTeam pt=player?player.GetComponent<AWTeam>():null;
        // The player gains 0.45 charge per second while their team owns the point.
        if(pc&&pt&&owner==pt.team)pc.GrantUltimateCharge(elapsed*.45f);
        // Setting finished makes every later Advance return early, so FinishField is reached once.
        if(owner>0&&scores[owner]>=1f){finished=true;AWColonyRound.Current?.FinishField(owner);}
    }
    private string TeamName(int team)
    {
        // In a colony round teams 1 and 2 get colony names; every other case uses the species at
        // index team minus one.
        if(AWColonyRound.Current && team>=1 && team<=2)return team==1 ? "Blaue Kolonie" : "Rote Kolonie";
        return AWClassCatalog.SpeciesName(team-1);
    }
    void OnGUI()
    {
        if(AWMatchMode.IsUltimateMode())
        {
            AWMapRules rules=FindAnyObjectByType<AWMapRules>();
            // An explicit arenaName wins; otherwise the map kind picks the label, with
            // Waldlichtung when no rules object exists.
            string arena=!string.IsNullOrEmpty(arenaName)?arenaName:(rules&&rules.kind==AWMapRules.MapKind.Desert?"Staubstadt":(rules&&rules.kind==AWMapRules.MapKind.Pond?"Teich":(rules&&rules.kind==AWMapRules.MapKind.Flight?"Blütenhimmel":"Waldlichtung")));
            AWPlayer p=FindAnyObjectByType<AWPlayer>();AWTeam pt=p?p.GetComponent<AWTeam>():null;string teams="";
            // A team is listed once it has any score, and the player's own team is always listed,
            // even at 0%.
            for(int t=1;t<scores.Length;t++)if(scores[t]>0||(pt&&pt.team==t))teams+=string.Format("{0}  {1:0}%   ",TeamName(t),scores[t]*100f);
            // If several teams reached 1, the highest-numbered one is shown as winner.
            int winner=0;for(int t=1;t<scores.Length;t++)if(scores[t]>=1f)winner=t;
            string obj=finished?TeamName(winner)+" GEWINNT":owner==0?(capturing==0?"PUNKT UMKÄMPFT":string.Format("PUNKT WIRD EINGENOMMEN  {0:0}%",capture*100f)):TeamName(owner)+" HÄLT DEN PUNKT";
            // The bar shows the owner's score, else the capture progress of a team still
            // capturing, else empty.
            float progress=owner>0?scores[owner]:(capturing>0?capture:0f);
            AWUltimateHUD.DrawObjective(arena,teams,obj,progress,finished);return;
        }
        AWMapRules ruleHud=FindAnyObjectByType<AWMapRules>();
        string message=ruleHud && ruleHud.kind==AWMapRules.MapKind.Pond?"TEICH · NUR WASSERINSEKTEN":(ruleHud && ruleHud.kind==AWMapRules.MapKind.Flight?"BLÜTENHIMMEL · NUR FLIEGENDE VÖLKER":(ruleHud && ruleHud.kind==AWMapRules.MapKind.Desert?"STAUBSTADT · NEUTRALER SKORPION":(ruleHud && ruleHud.kind==AWMapRules.MapKind.HillWar?"HÜGELKRIEG · AMEISEN GEGEN TERMITEN":"WALDLICHTUNG")));
        AWTeam team=FindAnyObjectByType<AWPlayer>()?.GetComponent<AWTeam>();
        string all="";
        for(int t=1;t<scores.Length;t++)if(scores[t]>0||(team&&team.team==t))all+=string.Format("{0} {1:0}%   ",AWClassCatalog.SpeciesName(t-1),scores[t]*100f);
        int best=0;for(int t=1;t<scores.Length;t++)if(scores[t]>=1f)best=t;
        string objective=finished?AWClassCatalog.SpeciesName(best-1)+" gewinnt!":owner==0?(capturing==0?"Punkt neutral":string.Format("Einnahme {0:0}%",capture*100f)):AWClassCatalog.SpeciesName(owner-1)+" hält den Punkt";
        // Only the part of the message before the '·' separator is passed on as the map title.
        AWUltimateHUD.DrawObjective(message.Split('·')[0].Trim(),all,objective,owner>0?scores[owner]:(capturing>0?capture:0f),finished);
    }
    void OnDrawGizmos(){Gizmos.color=owner>0?AWClassCatalog.SpeciesTint(owner-1):Color.yellow;Gizmos.DrawWireSphere(transform.position,radius);}
}
public sealed class AWDefenseTurret:MonoBehaviour
{
    public int team;float nextShot;
    /// <summary>
    /// At most once every 1.4 seconds, the nearest enemy combatant within 17 units takes 18 damage;
    /// without a target no cooldown starts, so it checks again next frame.
    /// </summary>
    void Update(){if(Time.time<nextShot)return;AWCombatant target=null;float nearest=17f;foreach(AWCombatant c in FindObjectsByType<AWCombatant>())if(c&&c.IsAlive&&c.Team&&c.Team.team!=team){float d=Vector3.Distance(transform.position,c.transform.position);if(d<nearest){nearest=d;target=c;}}if(target){target.TakeDamage(18f,team,null);nextShot=Time.time+1.4f;}}
}
public sealed class AWDungBall:MonoBehaviour
{
    /// <summary>
    /// Each combatant is damaged at most once per ball.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<AWCombatant>hit=new System.Collections.Generic.HashSet<AWCombatant>();
    private AWTankMechanics owner;AWCombatant actor;Vector3 direction;float life;
    /// <summary>
    /// The direction is flattened onto the ground plane; if forward was nearly vertical, the
    /// flattened vector is too short and the source's own forward is used.
    /// </summary>
    public void Init(AWTankMechanics tank,AWCombatant source,Vector3 forward){owner=tank;actor=source;direction=Vector3.ProjectOnPlane(forward,Vector3.up).normalized;if(direction.sqrMagnitude<.1f)direction=source.transform.forward;AWModelAsset.Spawn("Mistkugel",transform,.95f);}
    void Update()
    {
        if(!actor || !actor.IsAlive){Finish();return;}
        float distance=18f*Time.deltaTime;var start=transform.position;RaycastHit h;
        // Hitting a collider that belongs to a combatant does not stop the ball; any other
        // collider ends it.
        if(Physics.SphereCast(start,.4f,direction,out h,distance) && !h.collider.GetComponentInParent<AWCombatant>()){Finish();return;}
        transform.position+=direction*distance;life+=Time.deltaTime;
        foreach(AWCombatant target in FindObjectsByType<AWCombatant>())
        {
            if(!target.IsAlive||target.Team.team==actor.Team.team||hit.Contains(target))continue;
            // Finds the point on this frame's travel segment closest to the target's body centre,
            // 0.4 above its origin, so a target passed during a long frame is still hit.
            Vector3 p=start+direction*Mathf.Clamp(Vector3.Dot(target.transform.position+Vector3.up*.4f-start,direction),0f,distance);
            // A hit deals 55 damage and pushes the target along the roll with a small lift; the
            // fourth distinct hit ends the ball.
            if(Vector3.Distance(p,target.transform.position+Vector3.up*.4f)<1f){hit.Add(target);target.TakeDamage(55f,actor.Team.team,actor);target.Knockback(direction*10f+Vector3.up*2f);if(hit.Count>=4){Finish();return;}}
        }
        // At 18 units per second with a 2-second life, the ball travels at most 36 units.
        if(life>=2f)Finish();
    }
    /// <summary>
    /// Tells the owning tank the ball is gone before destroying it.
    /// </summary>
    private void Finish(){if(owner)owner.BallFinished(this);Destroy(gameObject);}
}
public static class AWExpeditionMaps
{
    public static readonly string[] NewIds={"Wurzelkammern","Kieselpass","Lehmbruch","Harzsteg","Mooskessel","Hofablauf","Sandwall","Kompostgrat","Gluhlichtgrund"};
    /// <summary>
    /// Read by index together with NewIds; both hold nine entries.
    /// </summary>
    public static readonly AWMatchMode.Mode[] Modes={AWMatchMode.Mode.NestSupply,AWMatchMode.Mode.Conquest,AWMatchMode.Mode.NestSupply,AWMatchMode.Mode.BroodRaid,AWMatchMode.Mode.NestSupply,AWMatchMode.Mode.TeamBattle,AWMatchMode.Mode.Conquest,AWMatchMode.Mode.Conquest,AWMatchMode.Mode.Firefly};
    /// <summary>
    /// SceneIds, Labels and Descriptions each hold 34 entries and share indices; SceneIds 14 to 22
    /// match NewIds in order.
    /// </summary>
    public static readonly string[] SceneIds={"Testarena","Teichkarte","Flugkarte","Staubstadt","Huegelkrieg","Zuckerberg","Ultimate","BrutRaub","Beutezug","Kolonie","Garten","Lichtung","Keller","Bluetenwiese","Wurzelkammern","Kieselpass","Lehmbruch","Harzsteg","Mooskessel","Hofablauf","Sandwall","Kompostgrat","Gluhlichtgrund","Eichelbruch","Tropfenrinne","Schieferhoefe","Klettenpass","Nachtlaub","Rindensprung","Pilzzisternen","Wurzelwehr","Blatthafen","Muschelufer","Zapfenforst"};
    public static readonly string[] Labels={"Waldlichtung","Teich","Blütenhimmel","Staubstadt","Hügelkrieg","Zuckerberg","Ultimate","Brut-Raub","Beutezug","Kolonie","Garten","Lichtung","Keller","Blütenwiese","Wurzelkammern","Kieselpass","Lehmbruch","Harzsteg","Mooskessel","Hofablauf","Sandwall","Kompostgrat","Glühlichtgrund","Eichelbruch","Tropfenrinne","Schieferhöfe","Klettenpass","Nachtlaub","Rindensprung","Pilzzisternen","Wurzelwehr","Blatthafen","Muschelufer","Zapfenforst"};
    public static readonly string[] Descriptions={"Offene Testarena","Wasservölker","Flugvölker","Wüste mit Skorpion","Nestkrieg","Kontrollpunkt","Kontrollpunkt mit Ultimate","Larvenraub","Raupenrennen","Kolonieaufbau","Beutezug","Teamkampf mit vier Kolonien","Eskorte","Brut-Raub der Flugvölker","Nest um Nest · Nur Bodenvölker","Eroberung · Geröll und Höhenwege","Nest um Nest · Tongänge","Brut-Raub · Nur Flugvölker","Nest um Nest · Moosmulden","Teamkampf · Pflaster und Abfluss","Eroberung · Sandwälle","Eroberung · Organische Unterstände","Glühwacht · Fünf Leuchtpunkte","Brut-Raub · Nur Bodenvölker","Eskorte · Gewundene Rinne","Nestkrieg · Schieferhöfe","Raupenrennen","Kontrollpunkt mit Ultimate","Kreedz · Kletterparcours","Nest um Nest · Pilzgewölbe","Nest um Nest · Wurzelbögen","Nest um Nest · Blattstege","Nest um Nest · Muschelbänke","Nest um Nest · Nadelgänge"};
    public static readonly AWMatchMode.Mode[] SelectableModes={AWMatchMode.Mode.FactionBattle,AWMatchMode.Mode.Ultimate,AWMatchMode.Mode.BroodRaid,AWMatchMode.Mode.Payload,AWMatchMode.Mode.Colony,AWMatchMode.Mode.TeamBattle,AWMatchMode.Mode.Escort,AWMatchMode.Mode.NestSupply,AWMatchMode.Mode.Conquest,AWMatchMode.Mode.Firefly,AWMatchMode.Mode.Kreedz};
    /// <summary>
    /// Index-aligned with SelectableModes; both hold eleven entries.
    /// </summary>
    public static readonly string[] ModeLabels={"Zuckerberg","Ultimate","Brut-Raub","Beutezug","Kolonie","Teamkampf","Eskorte","Nest um Nest","Eroberung","Glühwacht","Kreedz"};
}
public sealed class AWFlightSound:MonoBehaviour
{
    /// <summary>
    /// Maps species and role to a clip suffix; any species not listed, including 12, falls back to
    /// kaefer.
    /// </summary>
    public static string Kind(AWTeam team)
    {
        switch(team.species)
        {
            case 4:return team.role=="Damage"?"biene":"hummel";
            case 3:return team.role=="Tank"?"hornisse":"wespe";
            case 8:return team.role=="Support"?"muecke":(team.role=="Tank"?"bremse":"fliege");
            case 9:return "falter";
            case 10:return "libelle";
            default:return "kaefer";
        }
    }
    private AWCombatant actor;CharacterController controller;AudioSource source;AWMapRules map;AWPlayer player;Vector3 lastPosition;
    /// <summary>
    /// The player's own sound is 2D (spatialBlend 0), while other combatants get 3D sound with
    /// linear falloff between 1.2 and 14 units.
    /// </summary>
    void Awake(){actor=GetComponent<AWCombatant>();controller=GetComponent<CharacterController>();player=GetComponent<AWPlayer>();map=FindAnyObjectByType<AWMapRules>();source=gameObject.AddComponent<AudioSource>();source.loop=true;source.playOnAwake=false;source.volume=0;source.spatialBlend=player?0:1;source.minDistance=1.2f;source.maxDistance=14f;source.rolloffMode=AudioRolloffMode.Linear;lastPosition=transform.position;}
    void Update()
    {
        float elapsed=Time.deltaTime;
        // The minimum divisor avoids dividing by zero when a frame has zero elapsed time.
        float speed=(transform.position-lastPosition).magnitude/Mathf.Max(.001f,elapsed);lastPosition=transform.position;
        int species=actor.Team.species;
        bool flyingSpecies=species==3||species==4||species==8||species==9||species==10||species==12;
        // Zero elapsed time makes the sound inactive, so it fades out while the game is paused.
        bool active=elapsed>0 && flyingSpecies && actor.IsAlive && AWSound.Volume>0 && ((map && map.IsFlightMap) || (controller && !controller.isGrounded));
        // Loudness rises with speed from 45% when standing still to full at about 8.5 units per
        // second; the player's own wings play at roughly half the volume of others.
        float target=active?AWSound.Volume*(player?.055f:.105f)*Mathf.Clamp(.45f+speed*.065f,.45f,1f):0f;
        // Fading uses unscaled time, at 0.6 volume per second, so it still progresses when time
        // scale is zero.
        source.volume=Mathf.MoveTowards(source.volume,target,Time.unscaledDeltaTime*.6f);
        // Playback stops only after the fade has reached silence.
        if(!active){if(source.isPlaying && source.volume<=.001f)source.Stop();return;}
        AudioClip clip=AWSound.Clip("flug_"+Kind(actor.Team));if(!clip)return;
        // Pitch climbs from 0.96 to its cap of 1.09 at about 14.4 units per second.
        if(source.clip!=clip){source.Stop();source.clip=clip;}source.pitch=Mathf.Clamp(.96f+speed*.009f,.96f,1.09f);
        if(!source.isPlaying)source.Play();
    }
    void OnDisable(){if(source)source.Stop();}
}
public sealed class AWFood:MonoBehaviour{}
