/*
 * Runs the objective layer of a colony round for four match modes: capture points, supply routes,
 * nests and planted structures, and, in a royal variant of nest supply, queens, brood chambers and
 * carriers. Setup must run first, because it stores the owning round, builds the level's sites and
 * takes a one-time snapshot of all combatants. Advance is then fed time steps: it resolves who
 * holds each point, moves supply carriers, applies point services, scores the mode and ticks
 * plants. InputFor and OnGUI share per-team state with it: stock, the timed signal line, the open
 * panel and the royal brood records. Per-team arrays have three slots so teams 1 and 2 index them
 * directly, and slot 0 stands for neutral.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class AWCampaign : MonoBehaviour
{
    /// <summary>
    /// Price of the second nest or brood chamber. It is also the pouch limit for builders who have
    /// the carrying perk.
    /// </summary>
    public const int OutpostCost=30;
    /// <summary>
    /// QueenHealth is both the queen's starting health and the divisor that turns her health into a
    /// percentage score. StockLimit caps team stock each time food or a service adds to it.
    /// </summary>
    const float QueenHealth=720;const float InteractionRange=3.3f;const int FoodLoad=10;const int StockLimit=90;
    /// <summary>
    /// figures is filled once in Setup, so combatants created later are never scanned for capture,
    /// blocking, services or plants.
    /// </summary>
    AWCombatant[] figures; AWColonyRound round; AWPlayer player;List<Point> points=new List<Point>();List<AWColonyNest> nests=new List<AWColonyNest>();
    /// <summary>
    /// signal and signalUntil keep one timed message per team. progress holds each team's win
    /// meter: seconds held in Firefly, 0 to 100 in Territory and Conquest.
    /// </summary>
    List<AWColonyPlant> plants=new List<AWColonyPlant>();HashSet<string>seen=new HashSet<string>();string[]signal=new string[3];float[]signalUntil=new float[3],nestWarning=new float[3],progress=new float[3];float start;
    /// <summary>
    /// panel selects the open menu: 0 none, 1 build, 2 colony calls, 3 upgrades. Each team may
    /// build one outpost, tracked in built. tunnels is read in pairs, so index i leads to i^1.
    /// </summary>
    int[]stock=new int[3];bool[]built=new bool[3];bool showMap=true;int panel;Vector3[] tunnels;
    /// <summary>
    /// brood slot 0 is null because teams start at 1. milestones[team,0] marks the first food
    /// delivery and milestones[team,1] a finished brood chamber; each grants upgrade tokens once.
    /// </summary>
    Brood[] brood={null,new Brood(),new Brood()};bool[,]milestones=new bool[3,2];List<Transform> droppedFood=new List<Transform>();Transform[] outpostGoals=new Transform[3];
    /// <summary>
    /// Seven calls, matching the seven number keys InputFor accepts while panel 2 is open.
    /// </summary>
    static readonly string[]Calls={"Hilfe","Verstärkung","Sammeln","Nest angreifen","Verteidigen","Rückzug","Heilerin benötigt"};
    /// <summary>
    /// Plants, Price and PlantColor share the plant kind index 0 to 3 that Build and TickPlant use.
    /// </summary>
    static readonly string[]Plants={"Heilpflanze","Beerenstrauch","Fangwurzel","Sporenpilz"};
    /// <summary>
    /// Indexed by a point's service value 0 to 4 for the HUD label. Index 0 is the empty string,
    /// used for plain capture points.
    /// </summary>
    static readonly string[]Jobs={"","Schlüpfort","Heilung","Futter","Geschütz"};
    static readonly int[]Price={20,15,18,24};
    /// <summary>
    /// Index 0 is the neutral tint and indices 1 and 2 are the team tints. An unowned point (owner
    /// 0) therefore shows neutral.
    /// </summary>
    static readonly Color[]Colors={new Color(.67f,.61f,.43f),new Color(.25f,.69f,.95f),new Color(.99f,.37f,.24f)};
    static readonly Color[]PlantColor={new Color(.29f,.66f,.20f),new Color(.58f,.21f,.46f),new Color(.44f,.28f,.11f),new Color(.67f,.53f,.22f)};
    /// <summary>
    /// Set in Setup and cleared in OnDestroy, but only when this instance is still the current one.
    /// </summary>
    public static AWCampaign Current{get;private set;}
    public static bool IsMode(AWMatchMode.Mode mode){return mode==AWMatchMode.Mode.Territory||mode==AWMatchMode.Mode.Firefly||mode==AWMatchMode.Mode.NestSupply||mode==AWMatchMode.Mode.Conquest;}
    bool Supply{get{return round.Mode==AWMatchMode.Mode.NestSupply;}}bool Firefly{get{return round.Mode==AWMatchMode.Mode.Firefly;}}
    /// <summary>
    /// HatchDelay is the time to the first 10-second boundary at or after elapsed+3. Elapsed 5
    /// gives ceil(0.8)*10-5 = 5, and elapsed 8 gives 20-8 = 12. The result is always at least 3 and
    /// below 13.
    /// </summary>
    bool Conquest{get{return round.Mode==AWMatchMode.Mode.Conquest;}}bool Economy{get{return Supply||Conquest;}}public float HatchDelay{get{float elapsed=Time.time-start;return Mathf.Ceil((elapsed+3)/10)*10-elapsed;}}
    public bool UsesWaves{get{return Economy;}}
    /// <summary>
    /// Creates the mode's sites in a fixed order. Point letters and the needs indices used below
    /// depend on that order.
    /// </summary>
    public void Setup(AWColonyRound owner)
    {
        round=owner;start=Time.time;Current=this;figures=FindObjectsByType<AWCombatant>();player=FindAnyObjectByType<AWPlayer>();
        if(Supply)
        {
            // Home nests must exist before SetUpBrood, which takes each team's first nest as its
            // brood chamber.
            for(int team=1;team<=2;team++)AddNest(team,round.homes[team-1],1600);
            if(RoyalEconomy)for(int team=1;team<=2;team++)SetUpBrood(team);
            // Royal rounds take the supply sites from the round. Otherwise fixed positions are
            // used and then mirrored through the origin for the other side.
            Vector3 first=round.royalEconomy?round.supplySites[0]:new Vector3(-30,0,-12),second=round.royalEconomy?round.supplySites[1]:new Vector3(-30,0,12);
            // Creation order makes indices 0 = first, 1 = second, 2 = -second and 3 = -first.
            // Point B is locked until its holder owns A, and C is locked until its holder owns D.
            // C names index 3 before that point exists; the index is only read later, in Advance.
            Site(first);Site(second).needs=0;Site(-second).needs=3;Site(-first);
        }
        else if(Firefly)
        {
            // Five lit sites. Firefly is won only by holding all of them at once.
            Vector3[]sites={new Vector3(-25,0,-12),new Vector3(-13,0,14),Vector3.zero,new Vector3(13,0,-14),new Vector3(25,0,12)};
            foreach(Vector3 p in sites)
            {
                Site(p);Light glow=new GameObject("Leuchtpunkt").AddComponent<Light>();glow.type=LightType.Point;glow.transform.position=p+Vector3.up*1.1f;glow.color=new Color(.77f,.97f,.30f);glow.intensity=2.1f;glow.range=5;
            }
        }
        else if(Conquest)
        {
            // Creates seven points: a central heal point (service 2) and, mirrored on each side, a
            // spawn point (1), a stock point (3) and a turret point (4).
            Site(Vector3.zero).service=2;foreach(int side in new[]{-1,1}){Site(new Vector3(side*28,0,0)).service=1;Site(new Vector3(side*19,0,side*12)).service=3;Site(new Vector3(side*12,0,-side*16)).service=4;}
        }
        else if(round.Mode==AWMatchMode.Mode.Territory)
        {
            // Three plain points. Territory scores a team that owns at least two of them.
            Site(Vector3.zero).service=0;Site(new Vector3(0,0,15)).service=0;Site(new Vector3(0,0,-15)).service=0;
        }
        // Tunnel pairs are 0↔1 and 2↔3, so the entrance at (-40,-10) leads to (40,-10) across the
        // map.
        tunnels=new[]{new Vector3(-40,.30f,-10),new Vector3(40,.30f,-10),new Vector3(-40,.30f,10),new Vector3(40,.30f,10)};
        foreach(Vector3 p in tunnels)Marker("Grabgang · T",PrimitiveType.Cylinder,p-Vector3.up*.24f,new Vector3(1.2f,.05f,1.2f),new Color(.16f,.09f,.055f),false,false);
    }
    void OnDestroy(){if(Current==this)Current=null;}
    /// <summary>
    /// Builds a tinted primitive marker. ring swaps in the objective ring mesh. Non-solid markers
    /// lose their collider, so they neither block movement nor stop raycasts.
    /// </summary>
    static Transform Marker(string name,PrimitiveType type,Vector3 p,Vector3 scale,Color tint,bool solid=false,bool ring=false)
    {
        GameObject o=GameObject.CreatePrimitive(type);o.name=name;o.transform.position=p;o.transform.localScale=scale;if(ring)o.GetComponent<MeshFilter>().sharedMesh=AWObjectiveSurface.Ring;AWObjectiveSurface.Apply(o.GetComponent<Renderer>(),tint);if(!solid)o.GetComponent<Collider>().enabled=false;return o.transform;
    }
    /// <summary>
    /// Points are lettered by creation index, 'A' plus the current count.
    /// </summary>
    Point Site(Vector3 pos,int service=0)
    {
        Point p=new Point(){marker=Marker("Punkt "+(char)('A'+points.Count),PrimitiveType.Cylinder,pos+Vector3.up*.09f,new Vector3(2.3f,.07f,2.3f),Colors[0],false,true),service=service};
        points.Add(p);return p;
    }
    void AddNest(int team,Vector3 pos,float health)
    {
        // The nest body is pushed 1.8 units along x depending on team. spawn keeps the unshifted
        // position, which supply routes and SpawnFor use.
        AWColonyNest n=Marker("Nest",PrimitiveType.Sphere,pos+new Vector3(team==1?-1.8f:1.8f,1.2f,0),new Vector3(3.5f,2.3f,3.1f),Colors[team],true,false).gameObject.AddComponent<AWColonyNest>();
        n.team=team;n.spawn=pos;n.health=n.capacity=health;nests.Add(n);
    }
    /// <summary>
    /// Without the royal variant the outpost site sits on the centre line at 55% of the home's x.
    /// With it, team 1 uses the round's growth chamber and team 2 gets that position with x and z
    /// negated.
    /// </summary>
    Vector3 SiteForOutpost(int team)
    {
        if(!round.royalEconomy)return new Vector3(round.homes[team-1].x*.55f,.1f,0);
        Vector3 chamber=round.growthChamber;return team==1?chamber:new Vector3(-chamber.x,chamber.y,-chamber.z);
    }
    /// <summary>
    /// A combatant counts for objectives only if it exists, is alive, has a team and is not inside
    /// a tunnel.
    /// </summary>
    static bool Active(AWCombatant c){return c&&c.IsAlive&&!c.InTunnel&&c.Team!=null;}
    /// <summary>
    /// Returns at once after a win, on a non-positive step or in other modes. The brood update can
    /// end the round itself, so the winner is checked again before the points are processed.
    /// </summary>
    public void Advance(float dt)
    {
        if(round.Winner!=0||dt<=0||!IsMode(round.Mode))return;
        if(RoyalEconomy)AdvanceBrood(dt);
        if(round.Winner!=0)return;
        int[]owned=new int[3];
        foreach(Point p in points)
        {
            // occupier becomes -1 as soon as active figures of two teams stand within 3.8 units.
            // The point is then marked contested and its capture progress is left unchanged.
            int occupier=0;foreach(AWCombatant c in figures)if(Active(c)&&Vector3.Distance(c.transform.position,p.marker.position)<=3.8f)
                {if(occupier!=0&&occupier!=c.Team.team){occupier=-1;break;}occupier=c.Team.team;}
            // A locked point cannot be taken until the occupier owns the point named by needs. The
            // gate only stops capture; it does not take the point from its current owner.
            p.contested=occupier==-1;if(occupier>0&&p.needs>=0&&points[p.needs].owner!=occupier)occupier=0;
            // Progress grows by dt/4, so one team takes a point after 4 uninterrupted seconds. A
            // new captor restarts progress from 0, and on success any detour, carrier, timers and
            // route target are reset before the new owner's colour is applied.
            if(occupier>0&&occupier!=p.owner)
            {
                if(p.captor!=occupier){p.captor=occupier;p.capture=0;}
                p.capture+=dt/4;if(p.capture>=1)
                {ResetAlternate(p);if(RoyalEconomy&&p.workerTarget){p.workerTarget.gameObject.SetActive(false);UnityEngine.Object.Destroy(p.workerTarget.gameObject);p.workerTarget=null;p.worker=null;p.workerReturn=0;}p.owner=occupier;p.capture=p.travel=p.clock=0;p.destination=null;AWObjectiveSurface.Apply(p.marker.GetComponent<Renderer>(),Colors[occupier]);}
            }
            else if(occupier>=0)p.capture=Mathf.Max(0,p.capture-dt/4);if(p.owner>0)owned[p.owner]++;
            // Supply routes run for every point, including unowned ones, so SupplyRoute can hide
            // carriers and lines once a point loses its owner.
            if(Supply)SupplyRoute(p,dt);
            // Services work only while their point is owned and not contested.
            if(Conquest&&p.owner>0&&!p.contested)Service(p,dt);
        }
        if(Supply)
        {
            // Plain nest supply ends when a team has no undestroyed nest left. In the royal
            // variant this check is skipped and the queens decide the round instead.
            for(int team=1;!RoyalEconomy&&team<=2;team++)if(!nests.Any(n=>n.team==team&&!n.IsDestroyed)){round.FinishField(3-team);return;}
        }
        else if(Firefly)
        {
            // Firefly fills a team's meter only while it owns every point, none is contested and
            // no capture is in progress. The meter resets to 0 at any break, and the score is the
            // whole seconds held, up to 12.
            for(int team=1;team<=2;team++){bool all=owned[team]==points.Count&&points.All(p=>!p.contested&&p.capture==0);
            progress[team]=all?Mathf.Min(12,progress[team]+dt):0;round.scores[team-1]=Mathf.FloorToInt(progress[team]);if(progress[team]>=12){round.FinishField(team);return;}}
        }
        else
        {
            // Territory and Conquest share the round timer. Conquest scores the team owning more
            // points; Territory scores any team owning at least two.
            round.remaining=Mathf.Max(0,round.remaining-dt);
            for(int team=1;team<=2;team++)
            {
                // The meter rises by 2 per second, so 50 seconds of control reach 100 and win.
                if(Conquest?owned[team]>owned[3-team]:owned[team]>=2){progress[team]=Mathf.Min(100,progress[team]+dt*2);round.scores[team-1]=Mathf.FloorToInt(progress[team]);if(progress[team]>=100){round.FinishField(team);return;}}
            }
            // When time runs out the higher meter wins. On a tie nothing is finished and play
            // continues.
            if(round.remaining<=0&&progress[1]!=progress[2])round.FinishField(progress[1]>progress[2]?1:2);
        }
        // Plants are ticked after scoring. Destroyed or removed plants stay in the list but are
        // skipped here.
        foreach(AWColonyPlant p in plants)if(p&&!p.IsDestroyed)TickPlant(p,dt);
    }
    /// <summary>
    /// Moves a point's food carrier back and forth between the point and the owner's nearest
    /// finished nest. It delivers food at the far end, detects hostiles blocking the route and
    /// draws the route line.
    /// </summary>
    void SupplyRoute(Point p,float dt)
    {
        // A goal exists only when the point is owned, its prerequisite is held by the same team,
        // and that team has a nest that is not destroyed and not still under construction.
        AWColonyNest goal=p.owner>0&&(p.needs<0||points[p.needs].owner==p.owner)?nests.Where(n=>n.team==p.owner&&!n.IsDestroyed&&n.buildLeft<=0).OrderBy(n=>(n.transform.position-p.marker.position).sqrMagnitude).FirstOrDefault():null;
        // Without a goal the carrier and line are hidden, any detour is dropped, and the point
        // shows as blocked if it is owned.
        if(!goal){if(p.worker)p.worker.gameObject.SetActive(false);if(p.line)p.line.enabled=false;if(p.destination)ResetAlternate(p);p.destination=null;p.blocked=p.owner>0;return;}
        if(p.destination!=goal)
        {
            // The route is rebuilt only when the goal nest changes. A route with fewer than two
            // points means no path, and the point is then marked blocked.
            Vector3 end=goal.spawn+Vector3.up*.22f;p.route=TransportPath(p.marker.position+Vector3.up*.12f,end);
            if(p.route.Count<2){p.blocked=true;if(p.line)p.line.enabled=false;if(p.worker)p.worker.gameObject.SetActive(false);return;}
            // In the royal variant a longer alternate route is prepared along with each new main
            // route.
            ResetAlternate(p);if(RoyalEconomy)PrepareAlternate(p,end);p.destination=goal;p.travel=0;
            if(!p.line){GameObject line=new GameObject("Futterstraße");p.line=line.AddComponent<LineRenderer>();p.line.material=new Material(Shader.Find("Sprites/Default"));p.line.widthMultiplier=.065f;}
            // In the royal variant the carrier is a 45-health worker target that enemies can
            // destroy. Otherwise it is only a model under an empty object.
            if(!p.worker){string model=p.owner==1?"AmeiseEigen":"TermiteEigen";if(RoyalEconomy){p.workerTarget=Target("Sammlerin",end,p.owner,45,AWColonyNest.Kind.Worker,model,.48f);p.worker=p.workerTarget.transform;}else{p.worker=new GameObject("Sammlerin").transform;AWModelAsset.Spawn(model,p.worker,.48f);}}
        }
        if(RoyalEconomy)AdvanceAlternate(p,dt);
        // travel measures distance over a full round trip of 2×total. With total 10, travel 14 is
        // on the way back at distance 6 from the point.
        var route=p.detour?p.alternate:p.route;float total=PathLength(route);if(total<=.01f)return;
        bool forward=p.travel<total;float progress=forward?p.travel:2*total-p.travel;Vector3 f,pos=Along(route,progress,out f);
        // While a built detour has mouths, the carrier is underground between 30% and 72% of the
        // route, where the mouths sit. There it is hidden and hostiles are not checked.
        bool pauseBelow=p.mouths.Count>0&&progress>total*.30f&&progress<total*.72f;bool wasBlocked=p.blocked;
        // After a carrier is intercepted, workerReturn counts down, and the route stays blocked
        // until it reaches 0.
        p.workerReturn=Mathf.Max(0,p.workerReturn-dt);p.blocked=p.workerReturn>0;
        if(!pauseBelow)
        {
            foreach(AWCombatant hostile in figures)if(Active(hostile)&&hostile.Team.team!=p.owner)
            {
                Vector3 hostilePoint=hostile.transform.position+Vector3.up*.35f;
                for(int i=1;i<route.Count&&!p.blocked;i++)
                {
                    // Each hostile is tested against the closest point of every route segment. In
                    // the royal variant the carrier's own position is used instead, so only
                    // hostiles near the carrier block.
                    Vector3 start=route[i-1],edge=route[i]-start;float along=Mathf.Clamp01(Vector3.Dot(hostilePoint-start,edge)/Mathf.Max(.001f,edge.sqrMagnitude));Vector3 routePoint=(RoyalEconomy?pos:start+edge*along)+Vector3.up*.33f;RaycastHit wall;
                    // The 9 is a squared distance, so only hostiles within 3 units count. They
                    // block the route unless a linecast hits something between that is neither a
                    // combatant nor a nest, a wall that hides the route from them.
                    if((routePoint-hostilePoint).sqrMagnitude<=9&&!(Physics.Linecast(hostilePoint,routePoint,out wall)&&!wall.collider.GetComponentInParent<AWCombatant>()&&!wall.collider.GetComponentInParent<AWColonyNest>()))
                    {p.blocked=true;if(!wasBlocked)Signal(p.owner,"Nachschubstraße unterbrochen",routePoint);}
                }
                // One blocking hostile is enough, so the scan stops.
                if(p.blocked)break;
            }
        }
        if(!p.blocked)
        {
            // The carrier moves 5.5 units per second, or 80% of that while detour mouths exist.
            p.travel+=dt*5.5f*(p.mouths.Count>0?.8f:1);
            // Food is credited only on the tick that finishes the outbound leg. The next tick sees
            // forward as false, so each round trip delivers once.
            if(forward&&p.travel>=total)ArriveFood(p.owner,FoodLoad);
            p.travel%=2*total;
        }
        // The carrier is placed at the progress computed before this tick's movement, and it is
        // shown only when it is above ground and not waiting to return.
        p.worker.position=Along(route,progress,out f);p.worker.gameObject.SetActive(!pauseBelow&&p.workerReturn<=0);
        // A destroyed worker target is restored once its return timer has run out.
        if(p.workerTarget&&p.workerReturn<=0&&p.workerTarget.IsDestroyed)p.workerTarget.ResetTarget();
        // Facing is flattened to the ground plane and reversed on the return leg.
        f.y=0;if(f.sqrMagnitude>.01f)p.worker.rotation=Quaternion.LookRotation(forward?f:-f);
        // The line turns orange while the route is blocked and otherwise shows the owner's colour.
        p.line.enabled=true;p.line.positionCount=route.Count;p.line.SetPositions(route.ToArray());Color tint=p.blocked?new Color(1,.61f,.26f):Colors[p.owner];p.line.startColor=p.line.endColor=tint;
    }
    /// <summary>
    /// Applies a Conquest point's effect. clock is shared between the stock tick and the turret
    /// shot. Service 1 does nothing here and is used by SpawnFor.
    /// </summary>
    void Service(Point p,float dt)
    {
        // A stock point adds 5 stock every 6 seconds, up to StockLimit.
        p.clock-=dt;if(p.service==3&&p.clock<=0){stock[p.owner]=Mathf.Min(StockLimit,stock[p.owner]+5);p.clock=6;}
        // A heal point restores 13 health per second to owners within 5 units. A turret deals 12
        // damage, then sets the clock to 1.5 seconds, so it hits at most one enemy per shot.
        foreach(AWCombatant c in figures)if(Active(c)&&Vector3.Distance(c.transform.position,p.marker.position)<=5)
        {if(p.service==2&&c.Team.team==p.owner)c.health=Mathf.Min(c.maxHealth,c.health+13*dt);if(p.service==4&&c.Team.team!=p.owner&&p.clock<=0){c.TakeDamage(12,p.owner,null);p.clock=1.5f;}}
    }
    /// <summary>
    /// Conquest teams respawn at their first owned, uncontested spawn point. Otherwise they use the
    /// brood chamber (royal) or first living nest, offset 2.8 units along x by team, or the
    /// fallback when none exists.
    /// </summary>
    public Vector3 SpawnFor(int team,Vector3 fallback)
    {
        if(Conquest){Point site=points.FirstOrDefault(p=>p.service==1&&p.owner==team&&!p.contested);if(site!=null)return site.marker.position+Vector3.up*.5f;}
        AWColonyNest n=RoyalEconomy?brood[team].chamber:nests.FirstOrDefault(x=>x.team==team&&!x.IsDestroyed);if(!n)return fallback;
        return n.transform.position+new Vector3(team==1?2.8f:-2.8f,-.7f,0);
    }
    /// <summary>
    /// Chooses a movement target for a combatant. It can return null in plain nest supply when the
    /// enemy has no living nest left.
    /// </summary>
    public Transform Goal(AWCombatant c)
    {
        int team=c.Team.team;
        if(Supply)
        {
            // Royal bots follow RoyalGoal's role target. When that is only the enemy queen,
            // capturable points take priority.
            if(RoyalEconomy&&c.GetComponent<AWBot>()){Transform role=RoyalGoal(c);if(role!=brood[3-team].queen.transform)return role;}
            // Candidate points are those not owned by the team whose prerequisite, if any, the
            // team holds. The nearest one is chosen.
            Point objective=points.Where(p=>p.owner!=team&&(p.needs<0||points[p.needs].owner==team)).OrderBy(p=>(p.marker.position-c.transform.position).sqrMagnitude).FirstOrDefault();
            if(objective!=null)return objective.marker;
            return RoyalEconomy?brood[3-team].queen.transform:nests.FirstOrDefault(n=>n.team!=team&&!n.IsDestroyed)?.transform;
        }
        // Own points carry a 490 penalty on squared distance. An own point 5 units away scores
        // 515, so a neutral point 20 units away (400) wins.
        return points.OrderBy(p=>(p.marker.position-c.transform.position).sqrMagnitude+(p.owner==team?490:0)).First().marker;
    }
    /// <summary>
    /// Names the area around a position for signal text: home yards within 11 units, points within
    /// 6, then bands of |z| beyond 17, beyond 6, or the middle.
    /// </summary>
    string Place(Vector3 at)
    {
        if(Vector3.Distance(at,round.homes[0])<11)return"Blauer Nesthof";
        if(Vector3.Distance(at,round.homes[1])<11)return"Roter Nesthof";
        for(int i=0;i<points.Count;i++)if(Vector3.Distance(at,points[i].marker.position)<6)return"Punkt "+(char)('A'+i);
        if(Mathf.Abs(at.z)>17)return"Äußerer Höhenweg";return Mathf.Abs(at.z)>6?"Seitengang":"Hauptweg";
    }
    /// <summary>
    /// A new signal replaces the team's current one and shows for 5 seconds.
    /// </summary>
    void Signal(int team,string message,Vector3 at){signal[team]=message+" · "+Place(at);signalUntil[team]=Time.time+5;}
    /// <summary>
    /// Royal non-nest targets are handled by RoyalTargetHit. Other nest hits warn the owner at most
    /// once every 5 seconds.
    /// </summary>
    public void NestHit(AWColonyNest nest)
    {
        if(RoyalEconomy&&nest.kind!=AWColonyNest.Kind.Nest){RoyalTargetHit(nest);return;}
        if(RoyalEconomy&&nest.IsDestroyed){Signal(nest.team,"Brutkammer zerstört",nest.transform.position);return;}
        if(Time.time<nestWarning[nest.team])return;nestWarning[nest.team]=Time.time+5;Signal(nest.team,"Nest wird angegriffen",nest.transform.position);
    }
    /// <summary>
    /// Handles one actor's keys. It returns true while a menu is open or the actor is in a tunnel,
    /// telling the caller to skip normal control.
    /// </summary>
    public bool InputFor(AWCombatant actor)
    {
        if(!Active(actor)||round.Winner!=0)return false;
        if(Input.GetKeyDown(KeyCode.V))showMap=!showMap;
        if(Input.GetKeyDown(KeyCode.C))panel=panel==2?0:2;
        if(Input.GetKeyDown(KeyCode.U))panel=panel==3?0:3;
        if(Economy&&Input.GetKeyDown(KeyCode.G))
        {
            int t=actor.Team.team;
            // G builds the outpost when standing within 3.8 units of its unbuilt site in nest
            // supply. Otherwise it toggles the build panel.
            if(Supply&&!built[t]&&Vector3.Distance(actor.transform.position,SiteForOutpost(t))<3.8f)TryOutpost(actor);else panel=panel==1?0:1;
        }
        if(panel!=0)
        {
            if(Input.GetKeyDown(KeyCode.Escape)){panel=0;return true;}
            // Panel 2 takes keys 1 to 7 and the others take 1 to 4. Any choice closes the panel,
            // and the menu still consumes the frame.
            for(int i=0;i<(panel==2?7:4);i++)if(Input.GetKeyDown(KeyCode.Alpha1+i)){if(panel==1)Build(actor,i);else if(panel==2)Signal(actor.Team.team,Calls[i],actor.transform.position);else actor.Upgrade(i);panel=0;break;}
            return true;
        }
        // T moves the actor to the paired tunnel exit, 0.4 units up.
        if(Input.GetKeyDown(KeyCode.T))for(int i=0;i<tunnels.Length;i++)if(Vector3.Distance(actor.transform.position,tunnels[i])<2.1f){actor.BeginTunnel(tunnels[i^1]+Vector3.up*.4f);break;}
        if(Economy&&Input.GetKeyDown(KeyCode.J))
        {
            // In the royal variant, food pickup, delivery and rerouting come first, and J falls
            // back to a stock transfer only when none of them applies.
            if(!RoyalEconomy||!SupplyAction(actor))Transfer(actor);
        }
        if(Input.GetKeyDown(KeyCode.H))
        {
            // H escorts the queen when possible, otherwise it repairs or gives a hint.
            if(!RoyalEconomy||!SendQueen(actor))Helps(actor,true);
        }
        // Called every frame without the action flag, so hints for the actor's surroundings appear
        // once each.
        Helps(actor,false);
        return actor.InTunnel;
    }
    /// <summary>
    /// Builds the single outpost nest with 650 health. The royal variant needs a builder and turns
    /// the nest into a brood chamber under construction, shrunk until it is finished.
    /// </summary>
    bool TryOutpost(AWCombatant actor)
    {
        int team=actor.Team.team;if(built[team]||Vector3.Distance(actor.transform.position,SiteForOutpost(team))>=3.8f)return false;
        if(RoyalEconomy&&!actor.IsBuilder){Signal(team,"Eine Arbeiterin kann die Brutkammer bauen.",actor.transform.position);return false;}
        // Stock and the actor's pouch together must cover the cost. Pay takes from the pouch
        // first.
        if(stock[team]+actor.Pouch<OutpostCost){Signal(team,"30 Vorrat fehlen für das Nebennest",actor.transform.position);return false;}
        Pay(actor,OutpostCost);built[team]=true;AddNest(team,SiteForOutpost(team),650);
        if(RoyalEconomy){AWColonyNest chamber=nests[nests.Count-1];chamber.buildLeft=actor.ColonyPerks[1]?3:6;chamber.transform.localScale*=.68f;Signal(team,"Brutkammer im Bau",chamber.transform.position);}return true;
    }
    /// <summary>
    /// Takes as much as possible from the pouch and the rest from team stock. Cost 30 with a pouch
    /// of 12 leaves the pouch at 0 and takes 18 from stock. Callers check the combined total first.
    /// </summary>
    void Pay(AWCombatant a,int amount){int from=Mathf.Min(amount,a.Pouch);a.Pouch-=from;stock[a.Team.team]-=amount-from;}
    /// <summary>
    /// A full pouch hands up to 5 to the first teammate within 3 units. Otherwise, near the spawn,
    /// it withdraws up to min(5, 15−pouch, stock): pouch 12 with stock 40 takes 3.
    /// </summary>
    void Transfer(AWCombatant a)
    {
        int team=a.Team.team;
        if(a.Pouch>0)
        {
            AWCombatant receiver=figures.FirstOrDefault(c=>c!=a&&Active(c)&&c.Team.team==team&&Vector3.Distance(c.transform.position,a.transform.position)<3);
            if(receiver){int amount=Mathf.Min(5,a.Pouch);a.Pouch-=amount;receiver.Pouch+=amount;Signal(team,amount+" Vorrat übergeben",a.transform.position);return;}
        }
        if(Vector3.Distance(a.transform.position,SpawnFor(team,round.homes[team-1]))<4){int taken=Mathf.Min(new[]{5,15-a.Pouch,stock[team]});stock[team]-=taken;a.Pouch+=taken;}
    }
    void Helps(AWCombatant a,bool action)
    {
        int team=a.Team.team;
        // Repairs cost 5 and restore 90 health. A nest within 3 units is preferred over a plant.
        if(Economy&&action&&stock[team]+a.Pouch>=5)
        {
            AWColonyNest nest=nests.FirstOrDefault(n=>n.team==team&&!n.IsDestroyed&&n.health<n.capacity&&Vector3.Distance(n.transform.position,a.transform.position)<3);
            if(nest){nest.health=Mathf.Min(nest.capacity,nest.health+90);Pay(a,5);Signal(team,"Nest repariert",nest.transform.position);return;}
            AWColonyPlant plant=plants.FirstOrDefault(p=>p&&!p.IsDestroyed&&p.team==team&&p.health<p.capacity&&Vector3.Distance(p.transform.position,a.transform.position)<3);
            if(plant){plant.health=Mathf.Min(plant.capacity,plant.health+90);Pay(a,5);Signal(team,"Bau repariert",plant.transform.position);return;}
        }
        // Standing near a point gives either the prerequisite to hold or a hint to stay in the
        // ring. Near a tunnel it gives the tunnel hint.
        Point blocked=points.FirstOrDefault(p=>Vector3.Distance(a.transform.position,p.marker.position)<4);string help=blocked!=null?(blocked.needs>=0?"Freischalten: Quelle "+(char)('A'+blocked.needs)+" halten":"Im Ring bleiben, um den Punkt einzunehmen"):tunnels.Any(t=>Vector3.Distance(t,a.transform.position)<3)?"T · Grabgang benutzen":string.Empty;
        // seen.Add returns false for repeated text, so passive hints show only the first time.
        // Pressing H shows them again.
        if(!string.IsNullOrEmpty(help)&&(action||seen.Add(help))){Signal(team,help,a.transform.position);return;}
        if(action)Signal(team,"G bauen · J Vorrat · U verbessern · V Karte",a.transform.position);
    }
    /// <summary>
    /// Plants go 1.8 units ahead of the actor. Each team may have at most 8 living plants, spaced
    /// at least 1.3 units apart.
    /// </summary>
    void Build(AWCombatant actor,int kind)
    {
        int team=actor.Team.team;int price=Price[kind];Vector3 pos=actor.transform.position+actor.transform.forward*1.8f;
        if(stock[team]+actor.Pouch<price||plants.Count(p=>p&&!p.IsDestroyed&&p.team==team)>=8||
            plants.Any(p=>p&&!p.IsDestroyed&&Vector3.Distance(p.transform.position,pos)<1.3f))return;
        // The ray must find ground within 2 units below a point 0.7 units up, with a normal whose
        // y is at least 0.7, which rules out slopes steeper than about 45 degrees.
        RaycastHit h;if(!Physics.Raycast(pos+Vector3.up*.7f,Vector3.down,out h,2)||h.normal.y<.7f)return;
        AWColonyPlant p=Marker(Plants[kind],PrimitiveType.Sphere,h.point+Vector3.up*.42f,new Vector3(.9f,.85f,.9f),PlantColor[kind],true,false).gameObject.AddComponent<AWColonyPlant>();
        p.team=team;p.kind=kind;p.builder=actor;plants.Add(p);Pay(actor,price);
    }
    /// <summary>
    /// Applies a plant's effect to active figures within 3.6 units. Kind 0 heals friends, kind 1
    /// gives speed, kind 2 roots enemies, kind 3 slows and damages enemies.
    /// </summary>
    void TickPlant(AWColonyPlant plant,float dt)
    {
        plant.cooldown-=dt;
        foreach(AWCombatant c in figures)if(Active(c)&&Vector3.Distance(c.transform.position,plant.transform.position)<=3.6f)
        {
            bool friendly=c.Team.team==plant.team;
            if(plant.kind==0&&friendly)c.health=Mathf.Min(c.maxHealth,c.health+12*dt);
            // Kinds 1 and 2 reset the cooldown inside the loop, so only the first figure in range
            // is affected per cooldown.
            if(plant.kind==1&&friendly&&plant.cooldown<=0){c.SpeedUntil=Time.time+10;plant.cooldown=12;}
            if(plant.kind==2&&!friendly&&plant.cooldown<=0){c.RootUntil=Time.time+1.05f;plant.cooldown=4;}
            // Kind 3 slows every enemy in range each tick. Because its cooldown is only reset
            // after the loop, every enemy in range takes damage on a ready tick.
            if(plant.kind==3&&!friendly){c.SlowUntil=Time.time+.36f;if(plant.cooldown<=0)c.TakeDamage(8,plant.team,plant.builder);}
        }
        if(plant.kind==3&&plant.cooldown<=0)plant.cooldown=.8f;
        if(plant.kind!=0)return;
        // Healing plants also restore 8 health per second to their team's nests and other plants
        // within 4 units.
        foreach(AWColonyNest n in nests)if(n.team==plant.team&&!n.IsDestroyed&&Vector3.Distance(n.transform.position,plant.transform.position)<4)n.health=Mathf.Min(n.capacity,n.health+8*dt);
        foreach(AWColonyPlant p in plants)if(p&&p!=plant&&p.team==plant.team&&!p.IsDestroyed&&Vector3.Distance(p.transform.position,plant.transform.position)<4)p.health=Mathf.Min(p.capacity,p.health+8*dt);
    }
    void OnGUI()
    {
        // Draws nothing without a player or while a menu is open. All team-specific text uses the
        // local player's team.
        if(!player||player.InMenu)return;AWCombatant actor=player.GetComponent<AWCombatant>();int t=actor.Team.team;float w=Mathf.Min(Screen.width-24,700);float x=(Screen.width-w)/2;
        string content=Firefly?"Alle fünf Leuchtpunkte 12 Sekunden halten · "+round.scores[0]+" / "+round.scores[1]+" s":
            (Supply?"Vorrat "+stock[t]+" · Beutel "+actor.Pouch+" · G Bauen":round.scores[0]+" : "+round.scores[1]+"  ·  "+round.remaining.ToString("0")+" s")+(Conquest?" · Vorrat "+stock[t]:"");
        if(IsMode(round.Mode)){AWText.Box(new Rect(x,14,w,38),round.Winner>0?"Kolonie "+round.Winner+" gewinnt · F1 Modus":round.ModeName+"   ·   "+content);
        // Each point's state label follows a fixed priority: contested, blocked, capture
        // percentage, owner, locked, neutral.
        for(int i=0;i<points.Count;i++){Point p=points[i];string state=p.contested?"umkämpft":(p.blocked?"blockiert":(p.capture>0?p.capture.ToString("P0"):(p.owner>0?"Kolonie "+p.owner:(p.needs>=0&&points[p.needs].owner!=t?"gesperrt":"neutral"))));Color save=GUI.color;GUI.color=Colors[p.owner];AWText.Box(new Rect(x+i*w/points.Count,54,w/points.Count-2,44),(char)('A'+i)+" "+Jobs[p.service]+"\n"+state);GUI.color=save;}}
        if(RoyalEconomy){string status=brood[t].destination?"Königin unterwegs · Schlüpfen pausiert":(CanHatch(t)?"H · Königin zur fertigen Brutkammer eskortieren":"Brutkammer verloren · Schlüpfen pausiert");AWText.Box(new Rect(x,130,w,23),status);AWText.Box(new Rect(x,155,w,23),actor.IsBuilder?"J an der Futterquelle · Transportweg ändern":"J · verlorenes Futter bergen");AWText.Label(new Rect(x,180,w,22),"Königinnen "+round.scores[0]+" % : "+round.scores[1]+" %");}
        if(signalUntil[t]>Time.time)AWText.Box(new Rect(x,102,w,25),signal[t]);
        if(actor.UpgradeTokens>0)AWText.Box(new Rect(18,Screen.height-38,155,24),"U · "+actor.UpgradeTokens+" Verbesserungen");
        if(showMap)
        {
            // The minimap's half extents come from the distance between the homes, with minimums
            // of 28 and 24. That keeps short maps from being over-magnified.
            Rect box=new Rect(Screen.width-229,140,211,126);AWText.Box(box,"ÜBERSICHT · V");float halfX=Mathf.Max(28,Mathf.Abs(round.homes[1].x-round.homes[0].x)*.59f),halfZ=Mathf.Max(24,halfX*.56f);Vector3 centre=(round.homes[0]+round.homes[1])*.5f;
            // Clamps world x and z to ±1 of the half extents and maps them to ±96 and ±46 pixels
            // around the box centre, shifted 8 pixels down. z is negated so that +z points up.
            Vector2 Project(Vector3 pos){return new Vector2(box.center.x+Mathf.Clamp((pos.x-centre.x)/halfX,-1,1)*96,box.center.y+8-Mathf.Clamp((pos.z-centre.z)/halfZ,-1,1)*46);}
            void Plot(Vector3 p,string label){Vector2 at=Project(p);AWText.Label(new Rect(at.x-8,at.y-9,40,22),label);}
            for(int i=0;i<points.Count;i++)Plot(points[i].marker.position,((char)('A'+i)).ToString());if(RoyalEconomy){Plot(brood[1].queen.transform.position,"Blau");Plot(brood[2].queen.transform.position,"Rot");}else{Plot(round.homes[0],"Blau");Plot(round.homes[1],"Rot");}
            // The facing arrow uses the same z flip. side is forward rotated 90 degrees, giving
            // the arrow's two barbs.
            foreach(Vector3 p in tunnels)Plot(p,"·");Vector2 me=Project(actor.transform.position);Vector2 forward=new Vector2(actor.transform.forward.x,-actor.transform.forward.z).normalized,side=new Vector2(-forward.y,forward.x);
            AWUi.Stroke(me,me+forward*15+side*6,AWUi.Bright,1);AWUi.Stroke(me,me+forward*15-side*6,AWUi.Bright,1);Plot(actor.transform.position,"·");
        }
        // The upgrade list in the royal variant depends on whether the actor is a builder.
        if(panel==0)return;string[] lines=panel==1?Plants.Select((p,i)=>p+" · "+Price[i]).ToArray():panel==2?Calls:RoyalEconomy?actor.IsBuilder?new[]{"Tragkraft · Beutel fasst 30 Futter","Bautempo · Bauzeit halbiert"}:new[]{"Eskortenschutz · 20 % weniger Schaden","Belagerung · 25 % Schaden gegen Bauten und Königin"}:new[]{"Ausdauer · +12 Leben","Tempo · +5,5 %","Rüstung · −6,5 % Schaden","Stärke · +7 % Schaden"};float bx=Screen.width/2-215,by=Screen.height/2-120;AWText.Box(new Rect(bx,by,430,65+25*lines.Length),panel==1?"BAUEN":panel==2?"KOLONIERUF":"VERBESSERUNG");for(int i=0;i<lines.Length;i++)AWText.Label(new Rect(bx+28,by+36+i*25,380,24),(i+1)+"   "+lines[i]);
    }
    /// <summary>
    /// The royal variant applies only to nest supply, either in the scene named below or when the
    /// round's royalEconomy flag is set.
    /// </summary>
    public bool RoyalEconomy{get{return round&&UsesRoyalRules(round.GetComponent<AWMatchMode>());}}
    public static bool UsesRoyalRules(AWMatchMode mode)
    {
        return mode&&mode.mode==AWMatchMode.Mode.NestSupply&&(mode.gameObject.scene.name=="Wurzelkammern"||mode.TryGetComponent(out AWColonyRound round)&&round.royalEconomy);
    }
    /// <summary>
    /// The queen sits 1.15 units from the chamber's spawn along z, on opposite sides for the two
    /// teams.
    /// </summary>
    static Vector3 QueenPosition(AWColonyNest chamber){return chamber.spawn+new Vector3(0,.12f,chamber.team==1?1.15f:-1.15f);}
    void SetUpBrood(int team)
    {
        // Must run after the home nests exist. The first matching nest becomes the brood chamber.
        Brood state=brood[team];state.chamber=nests.First(n=>n.team==team);
        state.queen=Target("Königin",QueenPosition(state.chamber),team,QueenHealth,AWColonyNest.Kind.Queen,team==1?"AmeiseEigen":"TermiteEigen",1.55f);
        // A flat ring shows the site where this team can build its brood chamber.
        outpostGoals[team]=Marker("Brutkammer",PrimitiveType.Cylinder,SiteForOutpost(team),new Vector3(2.45f,.035f,2.45f),Colors[team],false,true);
    }
    /// <summary>
    /// Creates a non-solid, destructible sphere target. When a model is given, the sphere's
    /// renderer is hidden and the model shows instead.
    /// </summary>
    AWColonyNest Target(string name,Vector3 at,int team,float health,AWColonyNest.Kind kind,string model=null,float size=1)
    {
        Transform o=Marker(name,PrimitiveType.Sphere,at,new Vector3(size,size*.62f,size),Colors[team],false,false);
        AWColonyNest n=o.gameObject.AddComponent<AWColonyNest>();n.team=team;n.health=n.capacity=health;n.kind=kind;
        if(model!=null){AWModelAsset.Spawn(model,o,size);o.GetComponent<Renderer>().enabled=false;}
        return n;
    }
    /// <summary>
    /// Outside the royal variant hatching is always allowed. Inside it the queen must be alive, not
    /// travelling, and sitting in an undestroyed chamber.
    /// </summary>
    public bool CanHatch(int team)
    {
        if(!RoyalEconomy)return true;
        Brood state=brood[team];return state.queen&&!state.queen.IsDestroyed&&!state.destination&&state.chamber&&!state.chamber.IsDestroyed;
    }
    bool SendQueen(AWCombatant actor)
    {
        // An escort starts only when the queen is not already travelling, is alive, and is within
        // InteractionRange with a clear melee path from the actor.
        int team=actor.Team.team;Brood state=brood[team];if(state.destination||state.queen.IsDestroyed||Vector3.Distance(actor.transform.position,state.queen.transform.position)>InteractionRange||!actor.ClearMeleePath(state.queen.transform))return false;
        // The target is another finished, undestroyed nest of the same team, normally the built
        // brood chamber.
        AWColonyNest next=nests.FirstOrDefault(n=>n.team==team&&n!=state.chamber&&!n.IsDestroyed&&n.buildLeft<=0);
        if(!next)return false;var route=TransportPath(state.queen.transform.position,QueenPosition(next));if(route.Count<2)return false;
        state.route=route;state.step=1;state.destination=next;Signal(team,"Königin auf dem Weg · Eskorte benötigt",state.queen.transform.position);return true;
    }
    /// <summary>
    /// Ticks brood chamber construction, queen scores and queen movement, and ends the round when a
    /// queen is destroyed.
    /// </summary>
    void AdvanceBrood(float dt)
    {
        foreach(AWColonyNest nest in nests)if(!nest.IsDestroyed&&nest.buildLeft>0)
        {
            nest.buildLeft=Mathf.Max(0,nest.buildLeft-dt);
            // A finished chamber regains full nest size and grants the second upgrade milestone.
            if(nest.buildLeft<=0){nest.transform.localScale=new Vector3(3.5f,2.3f,3.1f);UnlockGrowth(nest.team,1);Signal(nest.team,"Brutkammer bereit · H bei der Königin",nest.transform.position);}
        }
        for(int team=1;team<=2;team++)
        {
            // The score is the queen's health as a whole percentage of QueenHealth.
            Brood state=brood[team];round.scores[team-1]=Mathf.FloorToInt(100*state.queen.health/QueenHealth);if(state.queen.IsDestroyed){round.FinishField(3-team);return;}
            if(state.destination)
            {
                Transform body=state.queen.transform;
                // If the target chamber is destroyed during the walk, the queen turns back to her
                // previous chamber.
                if(state.destination.IsDestroyed&&state.destination!=state.chamber){state.destination=state.chamber;state.route=TransportPath(body.position,QueenPosition(state.chamber));state.step=1;}
                if(state.step>=state.route.Count){state.destination=null;continue;}
                // The queen moves only while a living teammate is within 5 units (squared distance
                // 25) with a clear melee path to her.
                if(!figures.Any(c=>Active(c)&&c.Team.team==team&&(c.transform.position-body.position).sqrMagnitude<25&&c.ClearMeleePath(body)))continue;
                Vector3 next=state.route[state.step],dir=Vector3.ProjectOnPlane(next-body.position,Vector3.up);
                if(dir.sqrMagnitude>.0025f)body.rotation=Quaternion.LookRotation(dir);
                // She walks 2.7 units per second toward the next waypoint. Each reached waypoint
                // advances step, and the last one makes the destination her chamber.
                body.position=Vector3.MoveTowards(body.position,next,2.7f*dt);
                if((body.position-next).sqrMagnitude<=.0001f&&++state.step==state.route.Count){state.chamber=state.destination;state.destination=null;if(CanHatch(team))Signal(team,"Königin angekommen · Brut schlüpft hier",body.position);}
            }
        }
        // Food that expired after its 18-second lifetime is dropped from the list.
        droppedFood.RemoveAll(food=>!food);
    }
    void UnlockGrowth(int team,int milestone)
    {
        // Each milestone pays out once per team, giving one token to every snapshot combatant on
        // that team.
        if(milestones[team,milestone])return;milestones[team,milestone]=true;
        foreach(AWCombatant c in figures)if(c&&c.Team.team==team)c.UpgradeTokens++;
    }
    void ArriveFood(int team,int amount)
    {
        // Delivered food is capped at StockLimit. In the royal variant the first delivery also
        // unlocks the first milestone.
        stock[team]=Mathf.Min(StockLimit,stock[team]+amount);
        if(RoyalEconomy&&!milestones[team,0]){UnlockGrowth(team,0);Signal(team,"Kolonie entwickelt sich · U für deine Wahl",round.homes[team-1]);}
    }
    static float PathLength(List<Vector3> route)
    {float total=0;for(int i=1;i<route.Count;i++)total+=Vector3.Distance(route[i-1],route[i]);return total;}
    /// <summary>
    /// Walks the segments until distance fits. Past the end the last segment's Lerp is clamped, so
    /// the result is the final point. An empty route returns Vector3.zero facing forward.
    /// </summary>
    static Vector3 Along(List<Vector3> route,float distance,out Vector3 forward)
    {
        forward=Vector3.forward;
        for(int i=1;i<route.Count;i++)
        {
            forward=route[i]-route[i-1];float length=forward.magnitude;
            if(distance<=length||i==route.Count-1)return Vector3.Lerp(route[i-1],route[i],distance/Mathf.Max(length,.001f));
            distance-=length;
        }
        return route.Count>0?route[0]:Vector3.zero;
    }
    /// <summary>
    /// Uses the navigation route when one is available. Otherwise a straight line is allowed only
    /// when a ray 0.55 units up hits nothing but combatants and nests. An empty list means no path.
    /// </summary>
    static List<Vector3> TransportPath(Vector3 origin,Vector3 end)
    {
        var route=AWNavigation.Current?AWNavigation.Current.Route(origin,end):new List<Vector3>();
        if(route.Count==0)
        {
            Vector3 a=origin+Vector3.up*.55f,b=end+Vector3.up*.55f;
            if(Physics.RaycastAll(a,(b-a).normalized,Vector3.Distance(a,b)).Any(hit=>!hit.collider.GetComponentInParent<AWCombatant>()&&!hit.collider.GetComponentInParent<AWColonyNest>()))return route;
        }
        // Both endpoints are added around the navigation waypoints or the straight line.
        route.Insert(0,origin);route.Add(end);return route;
    }
    /// <summary>
    /// Tries bends through the map's midpoint in x at z = ±21 (own side first) and then 27 on the
    /// point's side. It keeps the first joined path more than 2.4 units longer than the direct
    /// route; if none qualifies, alternate stays empty.
    /// </summary>
    void PrepareAlternate(Point point,Vector3 end)
    {
        point.alternate.Clear();Vector3 from=point.marker.position;float direct=PathLength(point.route);float side=from.z<0?-1:1;
        foreach(float z in new[]{side*21,-side*21,side*27})
        {
            Vector3 bend=new Vector3((from.x+end.x)*.5f,.2f,z);List<Vector3> first=TransportPath(from,bend),second=TransportPath(bend,end);
            // The second leg's first point duplicates the bend, so it is removed before joining.
            if(first.Count<2||second.Count<2)continue;second.RemoveAt(0);first.AddRange(second);
            if(PathLength(first)>direct+2.4f){point.alternate=first;return;}
        }
    }
    /// <summary>
    /// Destroys the detour mouths and returns to the main route. travel is zeroed only when a
    /// detour was active, since it was measured along the other path.
    /// </summary>
    void ResetAlternate(Point point)
    {
        foreach(AWColonyNest mouth in point.mouths)if(mouth){mouth.gameObject.SetActive(false);UnityEngine.Object.Destroy(mouth.gameObject);}
        point.mouths.Clear();if(point.detour)point.travel=0;point.detour=false;point.routeBuild=0;
    }
    /// <summary>
    /// Counts down detour construction. On completion the carrier switches to the detour and two
    /// 110-health mouths are placed at 30% and 72% of its length.
    /// </summary>
    void AdvanceAlternate(Point point,float dt)
    {
        if(point.routeBuild<=0)return;
        point.routeBuild=Mathf.Max(0,point.routeBuild-dt);if(point.routeBuild>0)return;
        point.detour=true;point.travel=0;float total=PathLength(point.alternate);
        foreach(float at in new[]{.30f,.72f})
        {
            Vector3 forward;AWColonyNest mouth=Target("Transportgang",Along(point.alternate,total*at,out forward)+Vector3.up*.24f,point.owner,110,AWColonyNest.Kind.Transport,null,1.35f);
            point.mouths.Add(mouth);
        }
        Signal(point.owner,"Transportgang bereit",point.marker.position);
    }
    /// <summary>
    /// Handles J in the royal variant, in this order: pick up dropped food, deliver the pouch to an
    /// own nest, then (builders only) toggle the detour of an owned point in reach. It returns
    /// false only when nothing applies.
    /// </summary>
    bool SupplyAction(AWCombatant actor)
    {
        int team=actor.Team.team;bool InReach(Transform target)=>target&&Vector3.Distance(actor.transform.position,target.position)<InteractionRange&&actor.ClearMeleePath(target);
        Transform food=droppedFood.FirstOrDefault(InReach);
        if(food)
        {
            // The pouch limit is 15, or OutpostCost for builders with the first perk. A pouch of
            // 10 with limit 15 refuses, because 10+10 exceeds 15.
            int limit=actor.IsBuilder&&actor.ColonyPerks[0]?OutpostCost:15;
            if(actor.Pouch+FoodLoad>limit){Signal(team,"Der Futterbeutel ist voll.",actor.transform.position);return true;}
            actor.Pouch+=FoodLoad;droppedFood.Remove(food);UnityEngine.Object.Destroy(food.gameObject);
            Signal(team,"Futter geborgen · J am Nest zum Abliefern",actor.transform.position);return true;
        }
        if(actor.Pouch>0&&nests.Any(n=>n.team==team&&!n.IsDestroyed&&InReach(n.transform)))
        {
            ArriveFood(team,actor.Pouch);actor.Pouch=0;Signal(team,"Futter abgeliefert.",actor.transform.position);return true;
        }
        if(!actor.IsBuilder)return false;
        Point affected=points.FirstOrDefault(p=>p.owner==team&&InReach(p.marker));
        if(affected==null)return false;
        if(affected.alternate.Count<2){Signal(team,"Kein gedeckter Umweg verfügbar.",actor.transform.position);return true;}
        if(affected.routeBuild>0)return true;
        // Team 2 must build its detour, taking 3 or 6 seconds. Team 1 switches at once, and a
        // second use on an active detour switches back.
        if(team==2&&!affected.detour){affected.routeBuild=actor.ColonyPerks[1]?3:6;Signal(team,"Transportgang im Bau",affected.marker.position);}
        else if(affected.detour){ResetAlternate(affected);}
        else
        {affected.detour=true;affected.travel=0;Signal(team,"Futterstraße auf den Außenweg verlegt",affected.marker.position);}
        return true;
    }
    public float DamageToNest(AWColonyNest target,float damage,AWCombatant actor)
    {
        if(!RoyalEconomy)return damage;
        // A queen resting in her living chamber takes 55% damage: 100 becomes 55. A non-builder
        // with the second perk then multiplies by 1.25 against everything except workers, so 55
        // becomes 68.75.
        if(target.kind==AWColonyNest.Kind.Queen&&CanHatch(target.team))damage*=.55f;
        if(actor&&!actor.IsBuilder&&actor.ColonyPerks[1]&&target.kind!=AWColonyNest.Kind.Worker)damage*=1.25f;
        return damage;
    }
    public void RoyalTargetHit(AWColonyNest target)
    {
        // A destroyed queen sets her team's score to 0 and gives the win to the other team. Hits
        // on a living queen warn at most once every 5 seconds.
        if(target.kind==AWColonyNest.Kind.Queen)
        {
            if(target.IsDestroyed){round.scores[target.team-1]=0;round.FinishField(3-target.team);return;}
            if(Time.time>=nestWarning[target.team])
            {nestWarning[target.team]=Time.time+5;Signal(target.team,"Königin wird angegriffen",target.transform.position);}
            return;
        }
        if(!target.IsDestroyed)return;
        foreach(Point point in points)
        {
            if(point.workerTarget==target)
            {
                // A carrier destroyed before reaching the nest was still loaded, so it drops food
                // that disappears after 18 seconds.
                if(point.travel<PathLength(point.detour?point.alternate:point.route))
                {
                    Transform food=Marker("Futter",PrimitiveType.Sphere,target.transform.position+Vector3.up*.2f,new Vector3(.42f,.42f,.42f),new Color(.90f,.60f,.13f),false,false);
                    droppedFood.Add(food);UnityEngine.Object.Destroy(food.gameObject,18);
                }
                // The carrier restarts from the point after a 5-second wait.
                point.workerReturn=5;point.travel=0;Signal(target.team,"Sammlerin abgefangen",point.marker.position);return;
            }
            // Losing either mouth removes the whole detour.
            if(point.mouths.Contains(target)){ResetAlternate(point);Signal(target.team,"Transportgang zerstört · Futterstraße offen",point.marker.position);return;}
        }
    }
    public bool EscortProtection(AWCombatant actor)
    {return RoyalEconomy&&!actor.IsBuilder&&actor.ColonyPerks[0]&&brood[actor.Team.team].destination&&Vector3.Distance(actor.transform.position,brood[actor.Team.team].queen.transform.position)<5;}
    /// <summary>
    /// Picks role targets for bots: spend upgrade tokens, have builders build the chamber or
    /// reroute blocked routes, have tanks escort the queen, and otherwise attack the enemy queen.
    /// </summary>
    Transform RoyalGoal(AWCombatant actor)
    {
        int team=actor.Team.team;Brood state=brood[team];
        if(actor.GetComponent<AWBot>())
        {
            if(actor.UpgradeTokens>0)actor.Upgrade(actor.ColonyPerks[1]?0:1);
            if(actor.IsBuilder)
            {
                Point route=points.FirstOrDefault(p=>p.owner==team&&p.blocked&&!p.detour&&p.routeBuild<=0&&p.alternate.Count>1);
                // The chamber's site is returned as the target whether or not TryOutpost succeeded
                // on this call.
                if(!built[team]&&stock[team]+actor.Pouch>=OutpostCost){TryOutpost(actor);return outpostGoals[team];}
                if(route!=null){SupplyAction(actor);return route.marker;}
            }
            // A tank escorts when the queen is travelling, cannot hatch, or has a large built
            // chamber to move to. Team 1 requires the queen to be below half of QueenHealth as
            // well.
            if(actor.Team.role=="Tank"&&(state.destination||!CanHatch(team)||built[team]&&state.chamber.capacity>650&&(team==2||state.queen.health<360))){SendQueen(actor);return state.queen.transform;}
        }
        return brood[3-team].queen.transform;
    }
    internal static void Check(bool result,string label){AWParityChecks.Check(result,label);}
    /// <summary>
    /// Runs a scripted check of the royal rules against live state. Each step relies on what
    /// earlier steps did, so the order of steps and the time steps fed to Advance must be kept as
    /// they are.
    /// </summary>
    internal void CheckRoyalRules(AWCombatant player,AWCombatant enemy)
    {
        Brood blue=brood[1],red=brood[2];Point near=points[0],far=points[points.Count-1];
        Check(CanHatch(1)&&CanHatch(2)&&player.Team.species==AWSpecies.Ants&&enemy.Team.species==AWSpecies.Termites,"royal economy starts with two living chambers and fixed species");
        // Expects the 0.55 queen shield: 100 damage removes 55 health.
        float before=blue.queen.health;blue.queen.TakeDamage(100,enemy);Check(Mathf.Approximately(blue.queen.health,before-55),"occupied chamber shields the queen");
        player.Team.role="Support";player.SetSpawn(near.marker.position+Vector3.up*.5f);Advance(4.1f);
        Check(near.owner==1&&near.workerTarget&&near.route.Count>=2&&near.alternate.Count>=2,"captured source has a carrier and a distinct route");
        near.travel=0;SupplyRoute(near,0);near.workerTarget.TakeDamage(50,enemy);
        Check(droppedFood.Count==1&&near.workerReturn==5,"intercepted loaded forager leaves food and returns later");
        enemy.SetSpawn(droppedFood[0].position+Vector3.up*.25f);Check(SupplyAction(enemy)&&enemy.Pouch==FoodLoad&&droppedFood.Count==0,"opposing colony can take the food");
        enemy.SetSpawn(red.chamber.transform.position);Check(SupplyAction(enemy)&&enemy.Pouch==0&&stock[2]==FoodLoad,"recovered food credits the receiving colony");
        enemy.SetSpawn(Vector3.one*510);
        Check(SupplyAction(player)&&near.detour&&near.routeBuild==0,"ant builders reroute immediately");
        // Runs Advance in quarter-second steps until stock reaches OutpostCost, with a cap of 700
        // steps.
        for(int i=0;i<700&&stock[1]<OutpostCost;i++)Advance(.25f);
        Check(stock[1]==OutpostCost&&figures.Where(c=>c.Team.team==1).All(c=>c.UpgradeTokens==1),"first real delivery grants one choice to every teammate");
        player.Upgrade(1);player.SetSpawn(SiteForOutpost(1)+Vector3.up*.5f);
        Check(TryOutpost(player)&&stock[1]==0&&nests[nests.Count-1].buildLeft==3,"build perk halves duration and chamber charges once");
        AWColonyNest chamber=nests[nests.Count-1];Advance(3.1f);Check(chamber.buildLeft==0&&player.UpgradeTokens==1,"the completed chamber grants a second choice");
        player.SetSpawn(blue.queen.transform.position+Vector3.up*.4f);Check(SendQueen(player)&&!CanHatch(1),"escort command pauses hatching");
        Vector3 waiting=blue.queen.transform.position;player.SetSpawn(Vector3.one*500);Advance(.25f);Check(blue.queen.transform.position==waiting,"a queen waits until she has an escort");
        for(int i=0;i<250&&blue.destination;i++){player.SetSpawn(blue.queen.transform.position+Vector3.up*.4f);Advance(.25f);}
        Check(blue.chamber==chamber&&CanHatch(1),"an escorted queen enables hatching at the new chamber");
        enemy.Team.role="Support";enemy.SetSpawn(far.marker.position+Vector3.up*.4f);Advance(4.1f);
        Check(SupplyAction(enemy)&&!far.detour&&far.routeBuild>0,"termite detour needs construction");Advance(6.1f);
        Check(far.detour&&far.mouths.Count==2,"two entrances protect the termite route");far.mouths[0].TakeDamage(150,player);
        Check(!far.detour&&far.mouths.Count==0,"destroyed entrance exposes delivery again");
        chamber.TakeDamage(2000,enemy);Check(!CanHatch(1)&&round.Winner==0,"chamber loss stops spawning while the queen lives");
        blue.queen.TakeDamage(2000,enemy);Check(round.Winner==2,"queen defeat ends the round");
    }
    /// <summary>
    /// needs is a point index that must be held before capture, and -1 means none. travel is the
    /// carrier's round-trip distance. clock times services, routeBuild times detour construction,
    /// and workerReturn times the carrier's return.
    /// </summary>
    class Point{public Transform marker,worker;public LineRenderer line;public int owner,captor,service;public float capture,travel,clock;public bool contested,blocked;public AWColonyNest destination,workerTarget;public float routeBuild,workerReturn;public bool detour;
        public List<Vector3> route=new List<Vector3>(),alternate=new List<Vector3>();public readonly List<AWColonyNest> mouths=new List<AWColonyNest>();public int needs=-1;}
    /// <summary>
    /// step is the index of the next waypoint on route. destination is set only while the queen is
    /// travelling.
    /// </summary>
    sealed class Brood{public AWColonyNest queen,chamber,destination;public List<Vector3> route;public int step;}
}
