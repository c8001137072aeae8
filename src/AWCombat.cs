/*
 * Provides the combat-side pieces of the game: IMGUI portrait cards for selection screens, a
 * rocket with an area blast, a neutral scorpion that hunts any living combatant, the scorpion's
 * built-up look, and positional sound effects. The card methods read styles and textures from
 * static fields that only Begin fills, through Prepare, so Begin must have run at least once
 * before Footer, Button, MovementButton or Detail draw. Launch spawns a rocket that steps forward
 * each Update by sphere cast. On a hit or timeout, Explode pushes and damages what is near, plays
 * the explosion sound and spawns a self-animating blast sphere. AWSound loads clips on demand,
 * caches them by name and drops quick repeats of the same name.
 */
using UnityEngine;
using System.Collections.Generic;

public static class AWPortraitCards
{
    private static readonly Color Surface = new Color(0.013f,0.023f,0.021f), Border = new Color(0.14f,0.22f,0.18f);
    private static readonly Color Paper = new Color(0.95f,0.94f,0.87f), Muted = new Color(0.68f,0.76f,0.70f), Gold = new Color(0.96f,0.73f,0.39f);
    /// <summary>
    /// Portrait atlas layout used by Image: 10 cells per row on a 4096-pixel square texture.
    /// </summary>
    private const int Columns = 10; private const float AtlasSize = 4096f;
    private static Texture2D portraits, groundPortrait, airPortrait;
    private static GUIStyle title, category, label, footer, nameStyle, roleStyle, abilityStyle;
    /// <summary>
    /// Key labels for the ability rows in Detail, read by row index, so Detail needs at most four
    /// abilities.
    /// </summary>
    private static readonly string[] abilityKeys = {"LMB","RMB","Shift","E"};
    private static void Prepare()
    {
        // The title style doubles as the loaded flag, so resources and styles are built only once
        // per run.
        if (title != null) return;
        portraits = Resources.Load<Texture2D>("RosterPortraits");
        groundPortrait = Resources.Load<Texture2D>("MovementGround");
        airPortrait = Resources.Load<Texture2D>("MovementAir");
        title = TextStyle(32,Paper,true,TextAnchor.MiddleLeft); category = TextStyle(14,Gold,true,TextAnchor.MiddleLeft);
        label = TextStyle(19,Paper,true,TextAnchor.MiddleCenter); footer = TextStyle(15,Muted,false,TextAnchor.MiddleCenter);
        nameStyle = TextStyle(26,Paper,true,TextAnchor.MiddleLeft); roleStyle = TextStyle(17,Muted,false,TextAnchor.MiddleLeft);
        abilityStyle = TextStyle(15,Paper,false,TextAnchor.MiddleLeft);
    }
    /// <summary>
    /// Each style copies the current skin's label style, so this must run inside OnGUI; overflowing
    /// text is clipped rather than wrapped.
    /// </summary>
    private static GUIStyle TextStyle(int size,Color color,bool bold,TextAnchor align)
    { return new GUIStyle(GUI.skin.label){ alignment=align, fontSize=size, fontStyle=bold?FontStyle.Bold:FontStyle.Normal, clipping=TextClipping.Clip, normal={textColor=color} }; }
    /// <summary>
    /// Paints the full-screen background, a 1-pixel divider at 16.3% of the height, then the small
    /// context line above the large heading, both starting at x = left.
    /// </summary>
    public static void Begin(string heading,string context,float width,float height,float left)
    {
        Prepare(); Fill(new Rect(0f,0f,width,height),Surface); Fill(new Rect(0f,height*0.163f,width,1f),Border);
        AWText.Label(new Rect(left,height*0.035f,width-left,26f),context,category);
        AWText.Label(new Rect(left,height*0.074f,width-left,44f),heading,title);
    }
    public static void Footer(string hint,float width,float height) { AWText.Label(new Rect(0f,height*0.932f,width,28f),hint,footer); }
    /// <summary>
    /// Centres a grid of up to maxColumns columns in area with 10-pixel gaps, width capped at 244
    /// and height at 0.79 of width; a short last row is centred on its own count. Example: area
    /// 1000x400, count 7, maxColumns 4 gives 2 rows of 242.5x191.6 cards; index 5 sits in a row of
    /// 3, so x = area.x + 126.25 + 252.5.
    /// </summary>
    public static Rect CardRect(Rect area,int index,int count,int maxColumns)
    {
        // A count of zero or less still gives one column and one row, so the divisions below never
        // divide by zero.
        int columns=Mathf.Max(1,Mathf.Min(maxColumns,count)), rows=Mathf.Max(1,Mathf.CeilToInt(count/(float)columns));
        float width=Mathf.Min(244f,(area.width-(columns-1)*10f)/columns), height=Mathf.Min(width*0.79f,(area.height-(rows-1)*10f)/rows);
        int row=index/columns, inRow=Mathf.Min(columns,count-row*columns);
        float x=area.x+(area.width-inRow*width-(inRow-1)*10f)*0.5f+(index%columns)*(width+10f), y=area.y+(area.height-rows*height-(rows-1)*10f)*0.5f+row*(height+10f);
        return new Rect(x,y,width,height);
    }
    /// <summary>
    /// Slot 6 gives the shared id 90 for every species; other slots give six ids per species, e.g.
    /// species 2, slot 3 gives 15.
    /// </summary>
    public static int ClassId(int species,int slot) { return slot==6?90:species*6+slot; }
    public static int FactionId(int species) { return 91+species; }
    /// <summary>
    /// Draws a ground or air movement card and returns true only when it is allowed and clicked; a
    /// card that is not allowed never highlights, is dimmed over its art and shows the locked text.
    /// </summary>
    public static bool MovementButton(Rect card,bool flying,bool allowed,bool selected)
    {
        Color accent=flying?new Color(0.35f,0.71f,1f):new Color(0.66f,0.78f,0.39f);
        // Focus comes from the selected flag or mouse hover; it widens the border from 1 to 3
        // pixels and swaps its colour for the accent.
        bool focused=allowed&&(selected||card.Contains(Event.current.mousePosition)); float border=focused?3:1;
        Fill(card,focused?accent:Border);
        // The caption strip takes the bottom 28% of the inner rect, at most 72 pixels, and the
        // artwork fills the rest above it.
        Rect artRect=new Rect(card.x+border,card.y+border,card.width-border*2f,card.height-border*2f), label=new Rect(artRect.x,artRect.yMax-Mathf.Min(72f,artRect.height*0.28f),artRect.width,Mathf.Min(72f,artRect.height*0.28f));
        Rect artwork=new Rect(artRect.x,artRect.y,artRect.width,artRect.height-label.height);
        Texture2D art=flying?airPortrait:groundPortrait;
        if (art) GUI.DrawTexture(artwork,art,ScaleMode.ScaleAndCrop);
        if (!allowed) Fill(artwork,new Color(0.025f,0.035f,0.032f,0.73f));
        Fill(label,new Color(0.035f,0.06f,0.051f));
        // The two caption lines overlap slightly (top 56%, second from 49%), and Fitted shrinks
        // each text to its rect width.
        Fitted(new Rect(label.x,label.y,label.width,label.height*0.56f),(flying?"2 · ":"1 · ")+AWText.T(flying?"Luft":"Boden"),AWPortraitCards.label);
        Fitted(new Rect(label.x,label.y+label.height*0.49f,label.width,label.height*0.47f),allowed?(flying?"Flug und Höhenwechsel":"Deckung und Nahkampf"):"Auf dieser Karte gesperrt",footer);
        // The invisible button is drawn last over the whole card to catch the click, and is not
        // created at all when the card is not allowed.
        return allowed&&GUI.Button(card,GUIContent.none,GUIStyle.none);
    }
    /// <summary>
    /// Draws a portrait card with a caption and a corner badge showing the role glyph if given,
    /// otherwise the number; returns true when clicked.
    /// </summary>
    public static bool Button(Rect card,int portrait,string name,Color accent,bool selected,int number,AWUi.Glyph? role=null)
    {
        // Caption height is 23% of the card kept within 24 to 33 pixels: a 191-pixel card gets 33,
        // a 100-pixel card 24.
        bool focused=selected||card.Contains(Event.current.mousePosition); float border=focused?3f:1f; float labelHeight=Mathf.Clamp(card.height*0.23f,24f,33f);
        Fill(card,focused?accent:Border);
        Image(new Rect(card.x+border,card.y+border,card.width-border*2,card.height-border-labelHeight),portrait);
        Rect label=new Rect(card.x+border,card.yMax-labelHeight,card.width-border*2,labelHeight-border); Fill(label,new Color(0.035f,0.06f,0.051f));
        Fitted(label,name,AWPortraitCards.label);
        Rect badge=new Rect(card.x+9f,card.y+9f,30f,27f); Fill(badge,Surface);
        if (role.HasValue) AWUi.Draw(role.Value,badge.center,8.5f,accent); else Fitted(badge,number.ToString(),footer);
        return GUI.Button(card,GUIContent.none,GUIStyle.none);
    }
    /// <summary>
    /// Draws the side panel: a divider 12 pixels left of area, the portrait, an accent rule, name,
    /// role and movement, then one row per ability.
    /// </summary>
    public static void Detail(Rect area,int portrait,string name,string role,string movement,Color accent,string[] abilities)
    {
        // The portrait takes 46% of the height but is never taller than 0.58 of the panel width.
        Fill(new Rect(area.x-12f,area.y,1f,area.height),Border); float portraitHeight=Mathf.Min(area.height*0.46f,area.width*0.58f);
        Image(new Rect(area.x,area.y,area.width,portraitHeight),portrait); Fill(new Rect(area.x,area.y+portraitHeight,area.width,3f),accent);
        float y=area.y+portraitHeight; Fitted(new Rect(area.x,y+8f,area.width,32f),name,nameStyle); Fitted(new Rect(area.x,y+41f,area.width,22f),AWText.T(role)+" · "+AWText.T(movement),roleStyle);
        // Ability rows share the space below the texts less a 106-pixel margin, each kept within
        // 17 to 28 pixels; 600 pixels for 4 abilities gives 123.5, clamped to 28.
        float rowHeight=Mathf.Clamp((area.yMax-y-106f)/abilities.Length,17f,28f);
        for(int index=0;index<abilities.Length;index++)
        {
            Rect row=new Rect(area.x,y+66f+index*rowHeight,area.width,rowHeight-2f); Fill(row,new Color(0.035f,0.06f,0.051f));
            Fitted(new Rect(row.x,row.y,53f,row.height),abilityKeys[index],footer); Fitted(new Rect(row.x+57f,row.y,row.width-61f,row.height),abilities[index],abilityStyle);
        }
    }
    /// <summary>
    /// Passes the text through AWText.T and shrinks the shared style's font in proportion to fit
    /// the width minus 8 pixels, never below 10, then restores the size. Example: 200-pixel-wide
    /// text in a 108-pixel rect at size 19 gives floor(9.5) = 9, raised to 10.
    /// </summary>
    private static void Fitted(Rect rect,string text,GUIStyle style)
    {
        GUIContent content=new GUIContent(AWText.T(text)); int original=style.fontSize;
        float size=style.CalcSize(content).x;
        if (size>rect.width-8) style.fontSize=Mathf.Max(10,Mathf.FloorToInt(original*(rect.width-8f)/size));
        GUI.Label(rect,content,style); style.fontSize=original;
    }
    /// <summary>
    /// Cuts one 384x256 cell, counted from the top left, out of the atlas, cropped to rect's aspect
    /// and centred; sampling at most 380x252 skips a 2-pixel margin inside each cell.
    /// </summary>
    private static void Image(Rect rect,int index)
    {
        if (!portraits || rect.width<=0f || rect.height<=0f) return;
        // Example: a 240x120 rect (ratio 2) samples 380x190; a square rect samples 252x252.
        float ratio=rect.width/rect.height, textureWidth=Mathf.Min(380f,252f*ratio), textureHeight=Mathf.Min(252f,380f/ratio);
        // Texture coordinates start at the bottom, so y is flipped: for index 12 (row 1, column 2)
        // the region's lower edge is 1-(256+(256+h)/2)/4096.
        float x=(index%Columns*384+(384f-textureWidth)*0.5f)/AtlasSize, y=1f-(index/Columns*256+(256f+textureHeight)*0.5f)/AtlasSize;
        GUI.DrawTextureWithTexCoords(rect,portraits,new Rect(x,y,textureWidth/AtlasSize,textureHeight/AtlasSize));
    }
    /// <summary>
    /// Tints the white texture to draw a solid or translucent rectangle, then restores GUI.color so
    /// later drawing is untinted.
    /// </summary>
    private static void Fill(Rect rect,Color color) { Color old=GUI.color; GUI.color=color; GUI.DrawTexture(rect,Texture2D.whiteTexture); GUI.color=old; }
}

/// <summary>A rocket flying straight ahead that explodes on impact or when its lifetime runs out.</summary>
public sealed class AWRocketProjectile : MonoBehaviour
{
    /// <summary>
    /// exploded stops Explode from running twice.
    /// </summary>
    private AWCombatant owner; private Vector3 direction; private bool exploded;
    /// <summary>
    /// At 27 units per second for 4 seconds the rocket reaches about 108 units before exploding on
    /// its own.
    /// </summary>
    private float speed=27f, life=4f;
    private static Material rocketMat;
    /// <summary>
    /// Spawns a small sphere 0.8 units ahead of origin, flying along origin's forward at launch
    /// time. Its collider is removed so only its own casts decide hits, and one material is made on
    /// first use and shared by every rocket.
    /// </summary>
    public static void Launch(AWCombatant owner,Transform origin)
    {
        GameObject rocket=GameObject.CreatePrimitive(PrimitiveType.Sphere); rocket.name="Rakete";
        rocket.transform.position=origin.position+origin.forward*0.8f; rocket.transform.localScale=Vector3.one*0.32f;
        Renderer renderer=rocket.GetComponent<Renderer>();
        if (!rocketMat) { rocketMat=new Material(Shader.Find("Universal Render Pipeline/Lit")); rocketMat.color=new Color(1f,0.24f,0.045f); }
        renderer.sharedMaterial=rocketMat;
        Destroy(rocket.GetComponent<Collider>());
        AWRocketProjectile projectile=rocket.AddComponent<AWRocketProjectile>(); projectile.owner=owner; projectile.direction=origin.forward.normalized;
    }
    private void Update()
    {
        // A rocket whose owner is gone is removed without a blast.
        if (!owner||exploded) { Destroy(gameObject); return; }
        float step=speed*Time.deltaTime; RaycastHit hit;
        // Sweeps a sphere of the rocket's radius over this frame's step so it cannot jump past
        // thin colliders; triggers are ignored.
        if (Physics.SphereCast(transform.position,0.16f,direction,out hit,step,Physics.DefaultRaycastLayers,QueryTriggerInteraction.Ignore))
        {
            // Hits on the owner's colliders are flown through, so the rocket does not explode on
            // its launcher.
            if (hit.collider.GetComponentInParent<AWCombatant>()==owner) transform.position+=direction*step;
            else { transform.position=hit.point; Explode(); return; }
        }
        else transform.position+=direction*step;
        transform.rotation=Quaternion.LookRotation(direction);
        // Timing out explodes the rocket wherever it is.
        life-=Time.deltaTime; if (life<=0f) Explode();
    }
    /// <summary>
    /// Blast radius is 4.2; push and damage fall off linearly with distance from the centre.
    /// </summary>
    private void Explode()
    {
        if (exploded) return; exploded=true;
        AWWorkers.Strike(transform.position,owner.Team.team,4.2f,1000,default(Vector3));
        foreach (Collider hit in Physics.OverlapSphere(transform.position,4.2f))
        {
            AWCombatant target=hit.GetComponentInParent<AWCombatant>();
            if (target&&target.IsAlive)
            {
                // Example: a target 2.1 units away has falloff 0.5, so it is pushed with strength
                // 8 and an enemy takes 39 damage; at the centre these are 12 and 78.
                Vector3 offset=target.transform.position-transform.position; float falloff=Mathf.Clamp01(1f-offset.magnitude/4.2f);
                // Outward plus 1.25 upward throws targets up and away; a target exactly at the
                // centre has a zero outward part and goes straight up.
                Vector3 impulse=(offset.normalized+Vector3.up*1.25f).normalized*(4f+8f*falloff);
                // The owner gets the impulse through its player or bot component rather than
                // Knockback, and is never damaged because the team check excludes its own team.
                if (target==owner)
                {
                    if (target.GetComponent<AWPlayer>()) target.GetComponent<AWPlayer>().ApplyRocketImpulse(impulse);
                    if (target.GetComponent<AWBot>()) target.GetComponent<AWBot>().ApplyRocketImpulse(impulse);
                }
                else target.Knockback(impulse);
                // Teammates are still pushed above but take no damage.
                if (target.Team&&target.Team.team!=owner.Team.team) target.TakeDamage(78f*falloff,owner.Team.team,owner);
            }
            // Scorpions take a flat 110 with no falloff and no team check; nests take it only when
            // on another team.
            AWScorpion scorpion=hit.GetComponentInParent<AWScorpion>(); if (scorpion) scorpion.TakeDamage(110f);
            AWColonyNest nest=hit.GetComponentInParent<AWColonyNest>(); if (nest&&nest.team!=owner.Team.team) nest.TakeDamage(110f,null);
        }
        AWSound.Play("explosion",transform.position,1f);
        GameObject blast=GameObject.CreatePrimitive(PrimitiveType.Sphere); blast.name="Raketenexplosion";
        blast.transform.position=transform.position; blast.transform.localScale=Vector3.one*0.35f;
        Destroy(blast.GetComponent<Collider>());
        // Each blast gets its own material, because AWRocketBlastVisual changes and destroys it.
        blast.GetComponent<Renderer>().sharedMaterial=new Material(Shader.Find("Universal Render Pipeline/Lit")){color=new Color(1f,0.28f,0.035f,0.7f)};
        blast.AddComponent<AWRocketBlastVisual>();
        Destroy(gameObject);
    }
}

/// <summary>
/// Animates the blast sphere made by Explode; its material must belong to this object alone, since
/// it is faded and destroyed here.
/// </summary>
public sealed class AWRocketBlastVisual : MonoBehaviour
{
    private float age;
    private void Update()
    {
        age+=Time.deltaTime;
        // Grows from 0.35 to 5.2 and fades to transparent over 0.28 s. It is destroyed just after,
        // at 0.3 s, with its own material.
        transform.localScale=Vector3.one*Mathf.Lerp(0.35f,5.2f,age/0.28f);
        Renderer renderer=GetComponent<Renderer>();
        if (renderer) { Color color=renderer.sharedMaterial.color; color.a=Mathf.Clamp01(1f-age/0.28f); renderer.sharedMaterial.color=color; }
        if (age>0.3f) { if (renderer) Destroy(renderer.sharedMaterial); Destroy(gameObject); }
    }
}

/// <summary>A neutral scorpion that chases and attacks the nearest combatant of any team and respawns after death.</summary>
[RequireComponent(typeof(CharacterController))]
public sealed class AWScorpion : MonoBehaviour
{
    /// <summary>
    /// 1440 is also the health Respawn restores.
    /// </summary>
    public float health=1440f, speed=5.5f, attackDamage=40f, stingDamage=80f;
    /// <summary>
    /// vertical carries falling speed between frames, since CharacterController.Move applies no
    /// gravity itself.
    /// </summary>
    private CharacterController controller; private float nextClaw, nextSting, vertical; private Vector3 spawnPosition;
    private void Awake() { controller=GetComponent<CharacterController>(); spawnPosition=transform.position; }
    /// <summary>
    /// Each frame targets the nearest active, living combatant that has a team, turns toward it on
    /// the ground plane and walks until within 2.7 units, then attacks.
    /// </summary>
    private void Update()
    {
        if (health<=0f) return;
        AWCombatant target=null; float nearest=float.MaxValue;
        // Scans every combatant in the scene each frame; with none eligible the scorpion stands
        // still.
        foreach (AWCombatant combatant in FindObjectsByType<AWCombatant>())
        {
            if (!combatant||!combatant.isActiveAndEnabled||!combatant.IsAlive||!combatant.Team) continue;
            float distance=Vector3.Distance(transform.position,combatant.transform.position);
            if (distance<nearest) { nearest=distance; target=combatant; }
        }
        if (!target) return;
        Vector3 toTarget=target.transform.position-transform.position; toTarget.y=0f;
        // Slerping at rate 4 per second makes it lag a circling target; the guard skips a zero
        // direction when the target is straight above or below.
        if (toTarget.sqrMagnitude>0.01f) transform.rotation=Quaternion.Slerp(transform.rotation,Quaternion.LookRotation(toTarget),4f*Time.deltaTime);
        if (nearest>2.7f)
        {
            // Gravity builds only while airborne and resets once grounded, and is updated only
            // while walking.
            vertical=controller.isGrounded?0f:vertical+Physics.gravity.y*Time.deltaTime;
            controller.Move((toTarget.normalized*speed+Vector3.up*vertical)*Time.deltaTime);
            return;
        }
        // Claw and sting run on separate 1.2 s and 5 s timers, so arriving with both elapsed lands
        // 120 damage in one frame; team 0 and no attacker are passed.
        if (Time.time>=nextClaw) { target.TakeDamage(attackDamage,0,null); nextClaw=Time.time+1.2f; }
        if (Time.time>=nextSting) { target.TakeDamage(stingDamage,0,null); nextSting=Time.time+5f; }
    }
    /// <summary>
    /// Damage after death is ignored; reaching zero disables movement and every child renderer and
    /// schedules Respawn in 30 seconds.
    /// </summary>
    public void TakeDamage(float amount)
    {
        if (health<=0f) return;
        health=Mathf.Max(0f,health-amount);
        if (health<=0f)
        {
            controller.enabled=false;
            foreach (Renderer renderer in GetComponentsInChildren<Renderer>()) renderer.enabled=false;
            Invoke("Respawn",30f);
        }
    }
    private void Respawn()
    {
        // Clearing both timers lets it attack as soon as it reaches a target again.
        transform.position=spawnPosition; health=1440f; nextClaw=nextSting=0f;
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>()) renderer.enabled=true;
        controller.enabled=true;
    }
    private void OnGUI()
    {
        // Without a main camera the point stays at zero and the label is skipped. z>0 keeps labels
        // behind the camera hidden, and a dead scorpion shows none.
        Vector3 screen=Camera.main?Camera.main.WorldToScreenPoint(transform.position+Vector3.up*2.4f):Vector3.zero;
        if (screen.z>0f&&health>0f)
        {
            GUI.color=new Color(0.95f,0.55f,0.12f);
            AWText.Label(new Rect(screen.x-100f,Screen.height-screen.y,200f,22f),string.Format("NEUTRALER SKORPION  {0:0} LP",health));
            GUI.color=Color.white;
        }
    }
}

/// <summary>Builds the scorpion's look: an optional scaled model plus a segmented tail with a venom sting.</summary>
public static class AWScorpionVisual
{
    /// <summary>
    /// Each call makes a new material, shared only among parts Build hands it to.
    /// </summary>
    private static Material Mat(Color color) { return new Material(Shader.Find("Universal Render Pipeline/Lit")){color=color}; }
    /// <summary>
    /// Places a primitive in parent's local space and removes its collider at once, so parts add no
    /// colliders of their own.
    /// </summary>
    private static GameObject Part(Transform parent,PrimitiveType shape,string name,Vector3 pos,Vector3 scale,Material mat)
    {
        GameObject part=GameObject.CreatePrimitive(shape); part.name=name;
        part.transform.SetParent(parent,false); part.transform.localPosition=pos; part.transform.localScale=scale;
        Collider collider=part.GetComponent<Collider>(); if (collider) Object.DestroyImmediate(collider);
        part.GetComponent<Renderer>().sharedMaterial=mat;
        return part;
    }
    /// <summary>
    /// Builds a four-sided pyramid in a unit cube: apex at top centre, square base at y = -0.5, and
    /// a base-centre vertex closing the base with four triangles.
    /// </summary>
    private static GameObject Cone(Transform parent,string name,Vector3 pos,Vector3 scale,Material mat)
    {
        GameObject cone=new GameObject(name);
        cone.transform.SetParent(parent,false); cone.transform.localPosition=pos; cone.transform.localScale=scale;
        Mesh mesh=new Mesh();
        mesh.vertices=new[]{new Vector3(0f,0.5f,0f),new Vector3(-0.5f,-0.5f,-0.5f),new Vector3(0.5f,-0.5f,-0.5f),new Vector3(0.5f,-0.5f,0.5f),new Vector3(-0.5f,-0.5f,0.5f),new Vector3(0f,-0.5f,0f)};
        mesh.triangles=new[]{0,2,1,0,3,2,0,4,3,0,1,4,5,1,2,5,2,3,5,3,4,5,4,1};
        mesh.RecalculateNormals();
        cone.AddComponent<MeshFilter>().sharedMesh=mesh; cone.AddComponent<MeshRenderer>().sharedMaterial=mat;
        return cone;
    }
    /// <summary>
    /// Adds the optional model scaled to 1.7 units tall, then always the tail: a root sphere, five
    /// capsule segments with a sphere at each joint, and a cone sting.
    /// </summary>
    public static void Build(GameObject root,GameObject modelPrefab)
    {
        if (modelPrefab)
        {
            GameObject model=Object.Instantiate(modelPrefab,root.transform); model.name="Scorpion GLB";
            // Bounds come from the eight corners of each renderer's world bounds, taken into the
            // model's local space, so child offsets and rotations count.
            Bounds bounds=default(Bounds); bool found=false;
            foreach (Renderer renderer in model.GetComponentsInChildren<Renderer>())
            {
                Bounds world=renderer.bounds;
                for (int x=-1;x<=1;x+=2) for (int y=-1;y<=1;y+=2) for (int z=-1;z<=1;z+=2)
                {
                    Vector3 corner=model.transform.InverseTransformPoint(world.center+Vector3.Scale(world.extents,new Vector3(x,y,z)));
                    if (!found) { bounds=new Bounds(corner,Vector3.zero); found=true; } else bounds.Encapsulate(corner);
                }
            }
            if (found)
            {
                // The 0.001 floor avoids dividing by zero for a flat model. Example: a model 0.85
                // tall centred at 0.4 gets scale 2 and y = 0.15 - 0.8 = -0.65, putting its centre
                // 0.15 above root.
                float scale=1.7f/Mathf.Max(bounds.size.y,0.001f);
                model.transform.localScale=Vector3.one*scale;
                model.transform.localPosition=Vector3.up*(0.15f-bounds.center.y*scale);
            }
        }
        Material dark=Mat(new Color(0.16f,0.085f,0.035f)), main=Mat(new Color(0.78f,0.35f,0.07f)), accent=Mat(new Color(0.98f,0.6f,0.12f));
        Part(root.transform,PrimitiveType.Sphere,"Skorpion-Schwanzwurzel",new Vector3(0f,0.78f,-0.35f),new Vector3(0.34f,0.35f,0.38f),dark);
        // Joints run back, up, then forward over the body; each segment spans a joint and the one
        // before, starting from the tail root.
        Vector3[] joints={new Vector3(0f,0.88f,-0.58f),new Vector3(0f,1.08f,-0.74f),new Vector3(0f,1.34f,-0.62f),new Vector3(0f,1.54f,-0.38f),new Vector3(0f,1.52f,-0.1f)};
        Vector3 previous=new Vector3(0f,0.78f,-0.35f);
        for (int index=0;index<joints.Length;index++)
        {
            Vector3 segment=joints[index]-previous;
            // Each capsule is centred between its joints and turned from up onto the segment; a
            // unit capsule is 2 tall, so scale 0.72·d makes it about 1.44·d long, overlapping both
            // joints. Colours alternate, starting with main.
            Part(root.transform,PrimitiveType.Capsule,"Skorpion-Schwanzsegment",(joints[index]+previous)*0.5f,new Vector3(0.16f,segment.magnitude*0.72f,0.16f),index%2==0?main:dark).transform.localRotation=Quaternion.FromToRotation(Vector3.up,segment.normalized);
            Part(root.transform,PrimitiveType.Sphere,"Stachel-Gelenk",joints[index],new Vector3(0.22f,0.18f,0.22f),accent);
            previous=joints[index];
        }
        // The sting points from the last joint forward and down to tip, with the cone centred
        // halfway along that line.
        Vector3 tip=new Vector3(0f,1.25f,0.08f), stingDirection=(tip-joints[joints.Length-1]).normalized;
        Cone(root.transform,"Giftstachel",(tip+joints[joints.Length-1])*0.5f,new Vector3(0.18f,0.48f,0.18f),Mat(new Color(0.08f,0.055f,0.035f))).transform.localRotation=Quaternion.FromToRotation(Vector3.up,stingDirection);
    }
}

/// <summary>Positional sound effects. Falls back to silence if a local clip is missing.</summary>
public static class AWSound
{
    /// <summary>
    /// Global multiplier; zero or less mutes every Play call.
    /// </summary>
    public static float Volume=0.7f;
    public static int Played { get; private set; }
    /// <summary>
    /// Caches clips by name, null included, so a missing clip is looked up only once.
    /// </summary>
    private static readonly Dictionary<string,AudioClip> clips=new Dictionary<string,AudioClip>();
    private static readonly Dictionary<string,float> lastPlayed=new Dictionary<string,float>();
    public static void Play(string name,Vector3 position,float volume=1f)
    {
        if (Volume<=0f||!Application.isPlaying) return;
        // Repeats of a name within 0.06 s of unscaled time are dropped even while time scale is
        // zero; the time is recorded before the clip check, so a missing clip still throttles.
        float last; if (lastPlayed.TryGetValue(name,out last)&&Time.unscaledTime-last<0.06f) return;
        lastPlayed[name]=Time.unscaledTime;
        AudioClip clip=Clip(name); if (!clip) return;
        // Each sound gets its own temporary object at the position, destroyed 0.2 s after the clip
        // ends.
        GameObject holder=new GameObject("Ton "+name); holder.transform.position=position;
        AudioSource source=holder.AddComponent<AudioSource>();
        // Fully 3D, linear rolloff from 2 to 38 units, with pitch varied by up to 6% either way so
        // repeats differ; at Volume 0.7 a volume of 1 plays at 0.7.
        source.clip=clip; source.volume=Mathf.Clamp01(volume*Volume); source.spatialBlend=1f;
        source.rolloffMode=AudioRolloffMode.Linear; source.minDistance=2f; source.maxDistance=38f;
        source.pitch=Random.Range(0.94f,1.06f); source.Play(); Played++;
        Object.Destroy(holder,clip.length+0.2f);
    }
    public static AudioClip Clip(string name)
    {
        AudioClip clip; if (clips.TryGetValue(name,out clip)) return clip;
        // Loads from the AntWarsSounds folder under Resources.
        clip=Resources.Load<AudioClip>("AntWarsSounds/"+name); clips[name]=clip;
        return clip;
    }
}
