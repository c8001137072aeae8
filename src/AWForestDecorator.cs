/*
 * Turns the active scene into a large forest landscape once, but only in the scene named
 * "Testarena" with an AWMapRules set to AbsoluteWeapon. It first removes the old clearing and tree
 * objects, then builds a hilly mesh with a painted ground texture and scatters trees, bushes,
 * rocks and leaf pads over it. Height is the shared rule: the mesh, every prop and every moved bot
 * take their y from it, so they all sit on the same surface. A seeded random source keeps the
 * layout the same each run.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
/// <summary>Makes the test arena a large walkable forest landscape and disperses its enemy squads.</summary>
public sealed class AWForestDecorator:MonoBehaviour{
    /// <summary>
    /// The flag is set only after both scene checks pass, so a rejected call leaves it false.
    /// </summary>
    private static bool applied;[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    private static void DecorateForest(){Scene s=SceneManager.GetActiveScene();if(applied||s.name!="Testarena")return;var rules=Object.FindAnyObjectByType<AWMapRules>();if(!rules||rules.kind!=AWMapRules.MapKind.AbsoluteWeapon)return;applied=true;GameObject root=new("Waldlandschaft · großes Spielfeld");ReplaceGround();var material=Material("Waldboden mit Pfaden",Color.white);material.mainTexture=MakeGroundTexture();CreateTerrain(root.transform,material);
        // Trees draw from the seeded random source before the ground details do, so changing the
        // tree count or its calls moves every bush and rock too.
        var bark=Material("Rinde",new Color(.22f,.12f,.075f));var leafDark=Material("Tiefes Waldgrün",new Color(.12f,.25f,.07f));var leafLight=Material("Moosgrün",new Color(.20f,.34f,.09f));var sun=Material("Lichtgrün",new Color(.31f,.40f,.13f));var fern=Material("Farn",new Color(.12f,.31f,.11f));var stone=Material("Waldstein",new Color(.34f,.35f,.31f));var earth=Material("Lauberde",new Color(.30f,.22f,.13f));System.Random random=new(7319);RemoveOldForestProps();CreateTrees(root.transform,random,bark,leafDark,leafLight,sun);CreateGroundDetails(root.transform,random,fern,leafLight,sun,stone,earth);SpreadBots();}
    private static void RemoveOldForestProps(){GameObject old=GameObject.Find("Wald-Unterholz");if(old)Object.Destroy(old);}

    /// <summary>
    /// Object.Destroy takes effect at the end of the frame, so the removed objects still exist
    /// while the new ones are built in this call.
    /// </summary>
    private static void ReplaceGround(){GameObject old=GameObject.Find("Waldlichtung");if(old)Object.Destroy(old);foreach(Transform t in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))if(t.name=="Baumstamm"||t.name=="Baumkrone")Object.Destroy(t.gameObject);}
    /// <summary>
    /// The field spans -112 to 112, which is 224 units. 129 vertices per side give 128 cells of
    /// 1.75 units each, and the literal 128f in CreateTerrain is Resolution-1.
    /// </summary>
    private const float HalfSize=112;private const int Resolution=129;
    /// <summary>
    /// Each cell holds two triangles wound a,c,b and b,c,d so they face upward. The UVs lay the
    /// texture once across the field, as it maps the whole field. The MeshCollider makes the hills
    /// walkable.
    /// </summary>
    private static void CreateTerrain(Transform root,Material material){Mesh mesh=new(){name="Waldhügel · Gelände",indexFormat=UnityEngine.Rendering.IndexFormat.UInt32};Vector3[] v=new Vector3[Resolution*Resolution];Vector2[] uv=new Vector2[v.Length];int[] tris=new int[(Resolution-1)*(Resolution-1)*6];int n=0;for(int z=0;z<Resolution;z++)for(int x=0;x<Resolution;x++){float px=Mathf.Lerp(-HalfSize,HalfSize,x/128f),pz=Mathf.Lerp(-HalfSize,HalfSize,z/128f);int i=z*Resolution+x;v[i]=new(px,Height(px,pz),pz);uv[i]=new(x/128f,z/128f);if(x<128&&z<128){int a=i,b=i+1,c=i+Resolution,d=c+1;tris[n++]=a;tris[n++]=c;tris[n++]=b;tris[n++]=b;tris[n++]=c;tris[n++]=d;}}mesh.vertices=v;mesh.uv=uv;mesh.triangles=tris;mesh.RecalculateNormals();mesh.RecalculateBounds();GameObject ground=new("Waldhügel · Laufbare Landschaft");ground.transform.SetParent(root,false);ground.AddComponent<MeshFilter>().sharedMesh=mesh;ground.AddComponent<MeshRenderer>().sharedMaterial=material;ground.AddComponent<MeshCollider>().sharedMesh=mesh;}
    /// <summary>
    /// rise is 0 within 25 units of the centre and 1 beyond 95, so the middle stays flat at height
    /// 0. Two Perlin layers give broad swells of about ±4 and fine bumps of about ±0.65. Dips are
    /// clamped at -0.5. At radius 60, rise is smoothstep(0.5)=0.5, so half the rolling value is
    /// used.
    /// </summary>
    private static float Height(float x,float z){float radius=Mathf.Sqrt(x*x+z*z),rise=Mathf.SmoothStep(0,1,Mathf.InverseLerp(25,95,radius));float rolling=(Mathf.PerlinNoise((x+240)*.018f,(z+150)*.018f)-.5f)*8+(Mathf.PerlinNoise((x+37)*.07f,(z+83)*.07f)-.5f)*1.3f;return rise*Mathf.Max(-.5f,rolling);}
    /// <summary>
    /// Each pixel maps back to a world position across the same 224-unit field, so the texture
    /// lines up with the terrain UVs. Beyond 16 units there are eight paths, one every 45° with a
    /// slight wobble. gap is the arc distance to the nearest path, and trail goes from 0 (dirt) to
    /// 1 (grass) as gap goes from about 0.46 to 3.4 units. rockyEdge keeps everything within 14
    /// units as dirt.
    /// </summary>
    private static Texture2D MakeGroundTexture(){Texture2D texture=new(512,512,TextureFormat.RGB24,false,true){name="Waldwiese · Gras, Erde und Pfade",wrapMode=TextureWrapMode.Repeat,filterMode=FilterMode.Bilinear};Color[] pixels=new Color[512*512];for(int y=0;y<512;y++)for(int x=0;x<512;x++){float wx=(x/511f*2-1)*HalfSize,wz=(y/511f*2-1)*HalfSize;float noise=Mathf.PerlinNoise((wx+300)*.08f,(wz-400)*.08f)*.18f+Mathf.PerlinNoise((wx-70)*.025f,(wz+90)*.025f)*.30f;float distance=Mathf.Sqrt(wx*wx+wz*wz),trail=1;if(distance>16){float angle=Mathf.Atan2(wz,wx);for(int q=0;q<8;q++){float trailAngle=q*Mathf.PI/4f+.10f*Mathf.Sin(distance*.035f+q*Mathf.PI/4f);float gap=Mathf.Abs(Mathf.DeltaAngle(angle*Mathf.Rad2Deg,trailAngle*Mathf.Rad2Deg))*Mathf.Deg2Rad*distance;trail=Mathf.Min(trail,Mathf.SmoothStep(0,1,Mathf.InverseLerp(.12f,.9f,gap/3.8f)));}}float rockyEdge=Mathf.SmoothStep(0,1,Mathf.InverseLerp(14,21,distance));trail=Mathf.Min(trail,rockyEdge);Color grass=Color.Lerp(new Color(.12f,.20f,.075f),new Color(.32f,.40f,.14f),Mathf.Clamp01(noise));Color dirt=Color.Lerp(new Color(.22f,.15f,.085f),new Color(.39f,.29f,.16f),Mathf.Clamp01(noise+.18f));float detail=Mathf.PerlinNoise(wx*.8f,wz*.8f)*.07f-.035f;grass+=Color.gray*detail;dirt+=Color.gray*detail;pixels[y*512+x]=Color.Lerp(dirt,grass,trail);}texture.SetPixels(pixels);texture.Apply(false,true);return texture;}

    /// <summary>
    /// A Unity cylinder is 2 units tall, so a y scale of 0.43h gives a trunk 0.86h long, centred at
    /// 0.43h so its base sits on the ground. Trunks keep their collider.
    /// </summary>
    private static void CreateTrees(Transform root,System.Random random,Material bark,Material leafDark,Material leafLight,Material leafYellow){for(int n=0;n<76;n++){Vector2 p=Ring(random,32,106);float height=Range(random,7,13),ground=Height(p.x,p.y);GameObject trunk=GameObject.CreatePrimitive(PrimitiveType.Cylinder);trunk.name="Waldbuche · Stamm";trunk.transform.SetParent(root,false);trunk.transform.position=new(p.x,ground+height*.43f,p.y);trunk.transform.localScale=new(Range(random,.5f,.95f),height*.43f,Range(random,.5f,.95f));trunk.GetComponent<Renderer>().sharedMaterial=bark;
            // Yaws are 2.094 rad (about 120°) apart, plus a random offset of up to 1 rad.
            for(int branch=0;branch<3;branch++){float yaw=branch*2.094f+(float)random.NextDouble();GameObject limb=GameObject.CreatePrimitive(PrimitiveType.Cylinder);limb.name="Waldbuche · Ast";limb.transform.SetParent(root,false);limb.transform.position=trunk.transform.position+Vector3.up*height*.27f;limb.transform.localScale=new(.17f,height*.18f,.17f);limb.transform.rotation=Quaternion.Euler(Range(random,-28,28),yaw*Mathf.Rad2Deg,Range(random,28,58));limb.GetComponent<Renderer>().sharedMaterial=bark;Object.Destroy(limb.GetComponent<Collider>());}
            // Blob 0 sits at the crown centre and the others lie on a ring of 0.28·radius. Blobs 0
            // and 3 use leafYellow, 2 and 4 use leafLight, and 1 and 5 use leafDark.
            Vector3 crown=new(p.x,ground+height*.82f,p.y);float radius=Range(random,3.5f,6.2f);for(int blob=0;blob<6;blob++){float a=blob*Mathf.PI/3f,r=blob==0?0:radius*.28f;Sphere(root,"Blattkrone · dichtes Laub",crown+new Vector3(Mathf.Cos(a)*r,Range(random,-.3f,.9f),Mathf.Sin(a)*r),new(radius*Range(random,.53f,.72f),height*Range(random,.20f,.29f),radius*Range(random,.52f,.72f)),blob%3==0?leafYellow:(blob%2==0?leafLight:leafDark));}
        }}

    /// <summary>
    /// Every third bush uses leafYellow and also gets a taller young-beech sphere offset beside it.
    /// </summary>
    private static void CreateGroundDetails(Transform root,System.Random random,Material fern,Material leafLight,Material leafYellow,Material stone,Material earth){for(int b=0;b<170;b++){Vector2 p=Ring(random,19,105);float ground=Height(p.x,p.y),size=Range(random,.55f,1.5f);Sphere(root,"Waldgebüsch",new Vector3(p.x,ground+size*.25f,p.y),new(size*1.5f,size*.7f,size*1.3f),b%3==0?leafYellow:fern);if(b%3==0)Sphere(root,"Junge Buche",new(p.x+size*.45f,ground+size*.48f,p.y-size*.3f),new(size*.75f,size*1.3f,size*.72f),leafLight);}
        // Every third rock gets a flat leaf pad 0.06 tall, placed 0.04 above the ground.
        for(int t=0;t<145;t++){Vector2 p=Ring(random,18,108);float ground=Height(p.x,p.y),size=Range(random,.25f,1.1f);Sphere(root,"Moosiger Fels",new(p.x,ground+size*.2f,p.y),new(size*Range(random,1,1.8f),size*.55f,size*Range(random,1,1.6f)),stone).transform.rotation=Quaternion.Euler(Range(random,-12,12),Range(random,0,360),Range(random,-12,12));if(t%3==0)Sphere(root,"Laubpolster",new(p.x+size*.5f,ground+.04f,p.y-size*.25f),new(size*1.7f,.06f,size),earth);}}

    /// <summary>
    /// Each bot moves to 25 units from the centre along its current horizontal direction. A bot at
    /// (3,·,4) goes to (15,·,20). Height is 0 at radius 25, so y becomes 0.42. A bot exactly at the
    /// centre normalizes to zero and stays put.
    /// </summary>
    private static void SpreadBots(){foreach(AWBot bot in Object.FindObjectsByType<AWBot>(FindObjectsSortMode.None)){Vector3 p=bot.transform.position;Vector2 direction=new Vector2(p.x,p.z).normalized;if(direction.sqrMagnitude>.1f){Vector2 spread=RingOffset(direction,25);bot.transform.position=new(spread.x,Height(spread.x,spread.y)+.42f,spread.y);}}}
    /// <summary>
    /// Taking the square root of a uniform value between min² and max² spreads points evenly by
    /// area across the ring, instead of crowding them near the inner edge.
    /// </summary>
    private static Vector2 Ring(System.Random r,float min,float max){float a=(float)r.NextDouble()*Mathf.PI*2,d=Mathf.Sqrt(min*min+(float)r.NextDouble()*(max*max-min*min));return new(Mathf.Cos(a)*d,Mathf.Sin(a)*d);}
    private static Vector2 RingOffset(Vector2 direction,float radius){return direction.normalized*radius;}
    private static float Range(System.Random r,float a,float b)=>a+(float)r.NextDouble()*(b-a);
    private static Material Material(string name,Color color){Material m=new(Shader.Find("Universal Render Pipeline/Lit"));m.name=name;m.color=color;m.SetFloat("_Smoothness",.12f);return m;}
    /// <summary>
    /// The collider is removed, so leaves, bushes and rocks do not block movement.
    /// </summary>
    private static GameObject Sphere(Transform parent,string name,Vector3 pos,Vector3 scale,Material mat){GameObject s=GameObject.CreatePrimitive(PrimitiveType.Sphere);s.name=name;s.transform.SetParent(parent,false);s.transform.position=pos;s.transform.localScale=scale;s.GetComponent<Renderer>().sharedMaterial=mat;Object.Destroy(s.GetComponent<Collider>());return s;}
}
