/*
 * Draws the in-match heads-up display with immediate-mode GUI: a player panel with class, role and
 * segmented health, a row of ability cards, an objective banner with a progress bar, and a
 * centered message line. DrawPlayer, DrawObjective and DrawMessage each place their elements using
 * AWUi's width and height, drawing between AWUi.Begin and AWUi.End. A second group of private
 * helpers uses its own lazily built styles and a cached ring texture for an ultimate-charge gauge.
 * Card packs its state into one float: positive means seconds left, negative means charge percent,
 * and zero means ready.
 */
using System;
using UnityEngine;

public static class AWUltimateHUD {
	/// <summary>
	/// Built together by EnsureStyles, so a non-null title means all five exist.
	/// </summary>
	static GUIStyle title, small, label, value, center;
	static Texture2D ringTexture;
	/// <summary>
	/// Starts at -1, outside 0..100, so it cannot match a real percent before the first ring
	/// exists.
	/// </summary>
	static int ringPercent = -1;
	static void EnsureStyles() {
		// The styles copy GUI.skin.label, which Unity only allows inside OnGUI, so they are built
		// on first use rather than in a static initializer.
		if(title != null) return;
		title = new GUIStyle(GUI.skin.label){fontSize=12, fontStyle=FontStyle.Bold, alignment=TextAnchor.MiddleLeft, normal={textColor=new Color(.68f,.85f,.91f)}};
		small = new GUIStyle(GUI.skin.label){fontSize=10, alignment=TextAnchor.MiddleLeft, normal={textColor=new Color(.74f,.80f,.83f)}};
		label = new GUIStyle(GUI.skin.label){fontSize=14, fontStyle=FontStyle.Bold, alignment=TextAnchor.MiddleLeft, normal={textColor=Color.white}};
		value = new GUIStyle(GUI.skin.label){fontSize=27, fontStyle=FontStyle.Bold, alignment=TextAnchor.MiddleLeft, normal={textColor=Color.white}};
		center = new GUIStyle(GUI.skin.label){fontSize=16, fontStyle=FontStyle.Bold, alignment=TextAnchor.MiddleCenter, normal={textColor=Color.white}};
	}
	static float Begin() {
		EnsureStyles();
		// Scales the GUI against a 900-unit-tall layout: 1080 gives 1.2, 600 would give .67 and is
		// raised to .8, and 2160 is capped at 2.
		float scale = Mathf.Clamp(Screen.height / 900f, .8f, 2f);
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * scale);
		return scale;
	}
	static void Panel(Rect r, Color color) {
		// Restores the previous tint so later draws are not coloured by this one.
		var old=GUI.color; GUI.color=color; GUI.DrawTexture(r,Texture2D.whiteTexture); GUI.color=old;
	}
	static void Text(Rect r,string text,GUIStyle style) { AWText.Label(r,text,style); }
	static void Bar(Rect r,float amount,Color color) {
		Panel(r,new Color(.035f,.055f,.07f,.92f));
		amount=Mathf.Clamp01(amount);
		// Fill is inset 2 units on each side, so amount .5 on a 104-wide bar fills 50 units.
		if(amount>0f) Panel(new Rect(r.x+2,r.y+2,Mathf.Max(0,(r.width-4)*amount),r.height-4),color);
	}
	public static void DrawPlayer(AWCombatant player, bool ultimate = true) {
		AWTeam t=player.Team;
		// A missing or destroyed team draws nothing, and returning before AWUi.Begin means no End
		// is needed.
		if(!t) return;
		AWUi.Begin();
		float w=AWUi.W,h=AWUi.H;
		Color role=AWUi.RoleColor(t.role);
		Rect panel=new Rect(20,h-112,318,76);
		AWUi.Panel(panel,true);
		Vector2 c=new Vector2(panel.x+40,panel.y+38);
		AWUi.Hexagon(c,27,role,2);
		AWUi.Hexagon(c,21,new Color(role.r,role.g,role.b,.45f),1);
		AWUi.Draw(AWUi.RoleGlyph(t.role),c,10,role);
		AWUi.Text(new Rect(panel.x+78,panel.y+7,230,22),t.ClassName,17,AWUi.Bright,TextAnchor.MiddleLeft);
		// Any role not listed falls through to "Schaden".
		string roleName=t.role=="Tank"?(t.shieldTank?"Schildtank":"Tank"):t.role=="Support"?"Unterstützung":t.role=="Rocket"?"Raketenwerfer":t.role=="Grenade"?"Granatwerfer":"Schaden";
		AWUi.Text(new Rect(panel.x+78,panel.y+27,230,16),AWText.T(roleName)+" / "+AWText.T(t.FactionName),12,AWUi.Sky,TextAnchor.MiddleLeft);
		// A zero max health reads as empty rather than dividing by zero.
		float p=player.maxHealth>0?Mathf.Clamp01(player.health/player.maxHealth):0;
		Color fill=p>.55f?AWUi.Good:p>.25f?AWUi.Warn:AWUi.Bad;
		float seg=14,gap=2.5f;
		for(int s=0;s<14;s++){
			// Each of the 14 segments covers 1/14 of health, and amt is how much of this one is
			// filled: at p=.6, (.6-s/14)*14 gives 8.4, so segments 0 to 7 are full and segment 8
			// is 40% filled.
			float lo=s/14f, amt=Mathf.Clamp01((p-lo)*14);
			Rect bar=new Rect(panel.x+78+s*(seg+gap),panel.y+47,seg,6);
			AWUi.Fill(bar,new Color(.20f,.27f,.26f,.95f));
			if(amt>0) AWUi.Fill(new Rect(bar.x,bar.y,seg*amt,bar.height),fill);
		}
		// Rounds up, so 0.3 remaining health still shows as 1.
		AWUi.Text(new Rect(panel.x+78,panel.y+56,230,16),Mathf.CeilToInt(player.health)+" / "+Mathf.CeilToInt(player.maxHealth)+" LP",11,AWUi.Dim,TextAnchor.MiddleLeft);
		Rect hints=new Rect(20,h-30,318,20);
		AWUi.Fill(hints,AWUi.Deep);
		AWUi.Text(hints,"F1 Modus · F3 Klasse · F4 Karte · Esc Optionen",11,AWUi.Bright,TextAnchor.MiddleCenter);
		const float cardW=86,cardH=46,cardGap=6;
		// Cards are laid out right to left from the right edge, each step moving 92 units left.
		float x=w-20-cardW,y=h-112;
		// Without the ultimate card, the remaining cards shift one slot to the right.
		if(ultimate) {
			bool ready=player.ultimateCharge>=100;
			// Charge below 100 is passed negated so Card prints it as a percent instead of
			// seconds; clamping to 99 keeps 100 % exclusive to the ready state, and to .01 keeps
			// an empty charge from reading as the ready 0.
			Card(x,y,cardW,cardH,AWUi.Glyph.Burst,"Q","ULTIMATE",ready?0:-Mathf.Clamp(player.ultimateCharge,.01f,99),ready?AWUi.Gold:AWUi.Dim);
			x-=cardW+cardGap;
		}
		Card(x,y,cardW,cardH,t.role=="Support"?AWUi.Glyph.Heal:AWUi.Glyph.Dash,"E",AbilityTwo(t),player.Ability2Left,AWUi.Gold);
		x-=cardW+cardGap;
		Card(x,y,cardW,cardH,t.role=="Tank"?AWUi.Glyph.Shield:t.role=="Support"?AWUi.Glyph.Heal:AWUi.Glyph.Dash,"Shift",AbilityOne(t),player.Ability1Left,AWUi.Gold);
		x-=cardW+cardGap;
		bool alt=t.role=="Support"||t.role=="Grenade";
		// Support and Grenade show their volley timer here, Tank passes 0 so the card always shows
		// its glyph, and others share the attack timer with LMB.
		Card(x,y,cardW,cardH,t.role=="Support"?AWUi.Glyph.Heal:t.role=="Tank"?AWUi.Glyph.Shield:AWUi.Glyph.Target,"RMB",t.role=="Support"?"HEILUNG":t.role=="Tank"?"PANZERUNG":t.role=="Grenade"?"STREUWURF":"ANGRIFF",alt?player.VolleyLeft:t.role=="Tank"?0:player.AttackLeft,AWUi.Gold);
		x-=cardW+cardGap;
		Card(x,y,cardW,cardH,t.role=="Rocket"||t.role=="Grenade"?AWUi.Glyph.Burst:AWUi.Glyph.Jaw,"LMB",t.role=="Rocket"?"RAKETE":t.role=="Grenade"?"GRANATE":"ANGRIFF",player.AttackLeft,AWUi.Gold);
		AWUi.End();
	}
	/// <summary>
	/// Values between 0 and .05 show the glyph but keep the not-ready colours; only exactly 0
	/// counts as ready.
	/// </summary>
	static void Card(float x,float y,float w,float h,AWUi.Glyph glyph,string key,string name,float left,Color tint){
		bool ready=left==0;
		AWUi.Fill(new Rect(x,y,w,h),ready?new Color(.16f,.15f,.11f,.93f):AWUi.Ink);
		AWUi.Fill(new Rect(x,y+h-1,w,1),ready?tint:AWUi.Line);
		if(left>.05f)AWUi.Text(new Rect(x,y,w,h),$"{left:0.0}",19,AWUi.Bright,TextAnchor.MiddleCenter,true);
		else if(left<0)AWUi.Text(new Rect(x,y,w,h),$"{-left:0}%",17,AWUi.Bright,TextAnchor.MiddleCenter,true);
		else AWUi.Draw(glyph,new Vector2(x+w*.5f,y+h*.5f),11,tint);
		AWUi.Fill(new Rect(x+w*.5f-22,y+h+3,44,16),AWUi.Deep);
		AWUi.Text(new Rect(x+w*.5f-22,y+h+3,44,16),key,11,AWUi.Sky,TextAnchor.MiddleCenter);
		AWUi.Fill(new Rect(x,y+h+22,w,18),AWUi.Deep);
		var style=AWUi.Style(10,TextAnchor.MiddleCenter,AWUi.Bright);
		// Sentence-cases the translated name, so "ULTIMATE" becomes "Ultimate"; an empty result is
		// left alone.
		var phrase=AWText.T(name); if(phrase.Length>0) phrase=char.ToUpper(phrase[0])+phrase.Substring(1).ToLowerInvariant();
		GUI.Label(new Rect(x,y+h+22,w,18),phrase,style);
	}
	/// <summary>
	/// Support and any unlisted role get "HEILIMPULS".
	/// </summary>
	static string AbilityOne(AWTeam team) { return team.role=="Rocket"?"SCHUB":team.role=="Grenade"?"SPRENGSPRUNG":team.role=="Damage"?"STACHEL":team.role=="Tank"?(team.shieldTank?"SCHILDWALL":"PANZERUNG"):"HEILIMPULS"; }
	/// <summary>
	/// Damage, Grenade, plain tanks and unlisted roles all get "STURMSPRUNG".
	/// </summary>
	static string AbilityTwo(AWTeam team) { return team.role=="Rocket"?"RAKETENSPRUNG":team.role=="Support"?"NEKTARWELLE":team.role=="Tank"&&team.shieldTank?"GRUPPENSCHILD":"STURMSPRUNG"; }
	/// <summary>
	/// Uses the styles from EnsureStyles, so it must run after Begin.
	/// </summary>
	static void AbilityCard(Rect r,string key,string heading,string name,bool ready){
		Panel(r,new Color(.025f,.045f,.065f,.90f));
		Panel(new Rect(r.x,r.y+r.height-3,r.width,3),new Color(.22f,.43f,.50f,1));
		Text(new Rect(r.x+8,r.y+6,r.width-16,14),heading,title);
		Text(new Rect(r.x+8,r.y+23,r.width-16,24),key,label);
		Text(new Rect(r.x+8,r.y+48,r.width-16,15),name,small);
	}
	static void DrawUltimate(Rect r,float charge){
		bool ready=charge>=100;
		// Rounds for display and for the texture cache key: a charge of 42.4 draws a 42% ring.
		int percent=Mathf.Clamp(Mathf.RoundToInt(charge),0,100);
		Panel(r,new Color(.025f,.045f,.065f,.92f));
		// The ring sits 24 units above the panel top, so it overhangs the panel.
		var ring=new Rect(r.x+31,r.y-24,48,48);
		// The texture is rebuilt only when the rounded percent changes, and the old one is
		// destroyed first because Unity textures are not garbage collected.
		if(!ringTexture||ringPercent!=percent){ if(ringTexture)UnityEngine.Object.Destroy(ringTexture); ringTexture=MakeRing(percent); ringPercent=percent; }
		GUI.DrawTexture(ring,ringTexture,ScaleMode.StretchToFill,true);
		Text(new Rect(ring.x,ring.y+11,ring.width,25),"Q",center);
		Text(new Rect(r.x+5,r.y+29,r.width-10,19),ready?"BEREIT":percent+"%  GELADEN",new GUIStyle(center){fontSize=10,normal={textColor=ready?new Color(1,.72f,.22f):Color.white}});
		Text(new Rect(r.x+5,r.y+49,r.width-10,17),"ULTIMATE",title);
		if(ready)Panel(new Rect(r.x,r.y+r.height-3,r.width,3),new Color(1,.62f,.14f));
	}
	static Texture2D MakeRing(int percent){
		const int size=96;
		// HideAndDontSave keeps the texture out of scene saves and asset unloading, so it lives
		// until DrawUltimate destroys it.
		var tex=new Texture2D(size,size,TextureFormat.RGBA32,false,true){filterMode=FilterMode.Bilinear,hideFlags=HideFlags.HideAndDontSave};
		// Radii are in texture pixels, and angle maps percent to degrees: 25% gives 90°.
		float center=(size-1)*.5f,outer=44.16f,inner=33.6f,angle=percent*3.6f;
		for(int y=0;y<size;y++)for(int x=0;x<size;x++){
			float dx=x-center,dy=y-center;
			float d=Mathf.Sqrt(dx*dx+dy*dy);
			Color pixel=Color.clear;
			if(d<=outer&&d>=inner){
				// Atan2(dx,dy) measures from the top of the ring toward the right, so the arc
				// starts at twelve o'clock and fills clockwise; at 90° the top-right quarter is
				// filled.
				float a=Mathf.Repeat(Mathf.Atan2(dx,dy)*Mathf.Rad2Deg,360);
				pixel=a<=angle?new Color(1f,.57f,.12f,1):new Color(.24f,.34f,.38f,.95f);
			}
			tex.SetPixel(x,y,pixel);
		}
		// Uploads to the GPU and drops the CPU copy, so the texture cannot be read afterwards.
		tex.Apply(false,true);
		return tex;
	}
	public static void DrawObjective(string mapName,string standings,string status,float progress,bool won){
		AWUi.Begin();
		float W=AWUi.W;
		// Caps the banner at 520 units and keeps 20-unit margins on narrow screens, centered
		// horizontally.
		float width=Mathf.Min(520,W-40), x=(W-width)*.5f, top=14;
		Rect map=new Rect((W-190)*.5f,top,190,22); AWUi.Fill(map,AWUi.Deep);
		AWUi.Text(map,mapName,12,AWUi.Bright,TextAnchor.MiddleCenter);
		Rect mode=new Rect(x,top+26,width,30); AWUi.Panel(mode,true);
		AWUi.Text(mode,status,15,won?AWUi.Gold:AWUi.Bright,TextAnchor.MiddleCenter,true);
		AWUi.Fill(new Rect(x,top+58,width,4),new Color(.20f,.27f,.26f,.95f));
		AWUi.Fill(new Rect(x,top+58,width*Mathf.Clamp01(progress),4),won?AWUi.Gold:AWUi.Sky);
		// The standings row is only drawn when there is text for it.
		if(!string.IsNullOrEmpty(standings)) { Rect sub=new Rect(x+40,top+66,width-80,20); AWUi.Fill(sub,AWUi.Deep); AWUi.Text(sub,standings.Trim(),11,AWUi.Dim,TextAnchor.MiddleCenter); }
		AWUi.End();
	}
	/// <summary>
	/// Sizes the box to the text plus 36 units, at least 220 and at most the screen width minus 80:
	/// text 300 units wide gives a 336-unit box.
	/// </summary>
	public static void DrawMessage(string message){if(string.IsNullOrEmpty(message))return;AWUi.Begin();string text=AWText.T(message);float width=Mathf.Min(AWUi.W-80,Mathf.Max(220,AWUi.Style(14,TextAnchor.MiddleCenter,AWUi.Bright).CalcSize(new GUIContent(text)).x+36));Rect rect=new Rect((AWUi.W-width)*.5f,132,width,26);AWUi.Panel(rect,true);GUI.Label(rect,text,AWUi.Style(14,TextAnchor.MiddleCenter,AWUi.Bright));AWUi.End();}
}
