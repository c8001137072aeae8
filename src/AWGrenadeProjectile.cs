/*
 * Moves a grenade along a falling arc, explodes it on impact or when the fuse runs out, and
 * applies area damage. Launch builds the sphere and sets the owner, velocity, damage and radius.
 * Update adds gravity and sphere-casts along each frame's step. Explode hurts enemy combatants
 * with falloff, plus scorpions and enemy nests, and also calls AWWorkers.Strike, plays a sound and
 * spawns a flash.
 */
using UnityEngine;
/// <summary>Thrown grenade: projectile with parabolic fall that explodes on impact or when its fuse runs out.</summary>
public sealed class AWGrenadeProjectile:MonoBehaviour{
    /// <summary>
    /// life is the fuse in seconds, and exploded stops a second explosion.
    /// </summary>
    private AWCombatant owner;private Vector3 velocity;private float life=5,damage=45,radius=3.5f;private bool exploded;
    private const float Gravity=14;private static Material grenadeMat;
    public static void Launch(AWCombatant owner,Vector3 position,Vector3 velocity,float damage=45,float radius=3.5f){GameObject g=GameObject.CreatePrimitive(PrimitiveType.Sphere);g.name="Siedegranate";g.transform.position=position;g.transform.localScale=Vector3.one*.38f;
        // One glowing orange material is created on first use and shared by all grenades.
        if(!grenadeMat){grenadeMat=new Material(Shader.Find("Universal Render Pipeline/Lit"));grenadeMat.color=new Color(1,.55f,.12f);grenadeMat.EnableKeyword("_EMISSION");grenadeMat.SetColor("_EmissionColor",new Color(1,.4f,.05f)*1.5f);}
        g.GetComponent<Renderer>().sharedMaterial=grenadeMat;Object.Destroy(g.GetComponent<Collider>());AWGrenadeProjectile p=g.AddComponent<AWGrenadeProjectile>();p.owner=owner;p.velocity=velocity;p.damage=damage;p.radius=radius;}

    /// <summary>
    /// The throw direction is origin.forward turned by yawDegrees around the vertical axis. The
    /// grenade spawns 0.8 units ahead with 20 units/s forward speed plus 4 upward.
    /// </summary>
    public static void Throw(AWCombatant owner,Transform origin,float yawDegrees=0,float damage=45){Vector3 dir=Quaternion.AngleAxis(yawDegrees,Vector3.up)*origin.forward;Launch(owner,origin.position+dir*.8f,dir.normalized*20+Vector3.up*4f,damage,3.5f);}
    /// <summary>
    /// If the owner is gone, the grenade vanishes without exploding, because Explode reads
    /// owner.Team.
    /// </summary>
    private void Update(){if(!owner||exploded){Destroy(gameObject);return;}velocity+=Vector3.down*Gravity*Time.deltaTime;Vector3 step=velocity*Time.deltaTime;
        // The mask skips layer 2 and triggers are ignored. Hitting the owner or a teammate does
        // not stop the grenade, which keeps flying.
        if(step.sqrMagnitude>0&&Physics.SphereCast(transform.position,.18f,step.normalized,out RaycastHit hit,step.magnitude,~(1<<2),QueryTriggerInteraction.Ignore)){AWCombatant target=hit.collider.GetComponentInParent<AWCombatant>();if(!(target&&(target==owner||(target.Team&&owner.Team&&target.Team.team==owner.Team.team)))){transform.position=hit.point;Explode();return;}}
        transform.position+=step;life-=Time.deltaTime;if(life<=0)Explode();}
    /// <summary>
    /// Damage falls off linearly to 30% at the edge. With 45 damage and a 3.5 radius, a target at
    /// 1.75 units takes 45·(1-0.35)=29.25. Scorpions take full damage with no team check.
    /// </summary>
    private void Explode(){if(exploded)return;exploded=true;AWWorkers.Strike(transform.position,owner.Team.team,radius,1000,default);foreach(Collider col in Physics.OverlapSphere(transform.position,radius)){AWCombatant c=col.GetComponentInParent<AWCombatant>();if(c&&c.IsAlive&&c!=owner&&c.Team&&owner.Team&&c.Team.team!=owner.Team.team){float d=Vector3.Distance(c.transform.position,transform.position);c.TakeDamage(damage*(1-.7f*Mathf.Clamp01(d/radius)),owner.Team.team,owner);owner.GrantUltimateCharge(6);}AWScorpion s=col.GetComponentInParent<AWScorpion>();if(s)s.TakeDamage(damage);AWColonyNest nest=col.GetComponentInParent<AWColonyNest>();if(nest&&owner.Team&&nest.team!=owner.Team.team)nest.TakeDamage(damage,null);}AWSound.Play("explosion",transform.position,.8f);
        GameObject flash=GameObject.CreatePrimitive(PrimitiveType.Sphere);flash.name="Granatenexplosion";flash.transform.position=transform.position;flash.transform.localScale=Vector3.one*.35f;Object.Destroy(flash.GetComponent<Collider>());flash.GetComponent<Renderer>().sharedMaterial=new Material(Shader.Find("Universal Render Pipeline/Lit")){color=new Color(1,.6f,.15f,.7f)};flash.AddComponent<AWRocketBlastVisual>();Destroy(gameObject);}
}
