/*
 * Moves one arrow or thrown projectile per frame, either by simple gravity or along a quadratic
 * curve, and tests it against screen edges, other arrows, baddies, the tower and the terrain. Init
 * picks the damage, sprite and start position and adds the arrow to main.arrowList; Update then
 * animates it, spawns trail sprites, moves it and runs DetectCollision. After the arrow stops, the
 * arrowdead counter drives ArrowRemoval, which fades the sprite and finally sets bRemove. Charged
 * hits start splash damage or an arrow rain, and these run as coroutines on main.
 */
using UnityEngine;
using System.Collections;

public class ArrowShot { 
	Main main;
	public SpriteObject soArrow;
	SpriteManager sm;
	
	//stats
	
	public float airTime;
	/// <summary>
	/// Zero while the arrow flies; once it stops, ArrowRemoval adds one per frame, so the value
	/// counts frames since impact.
	/// </summary>
	public int arrowdead=0;
	/// <summary>
	/// Counts fade frames; a nonzero value also stops new trails from spawning.
	/// </summary>
	int arrowfade=0;
	public int fps =30;
	/// <summary>
	/// Multiplied by fps to give a frame count: 4 * 30 = 120 fade frames.
	/// </summary>
	public int fadeArrowOut = 4; //seconds
	/// <summary>
	/// Also a frame count: 2 * 30 = 60 frames of rest before the fade starts.
	/// </summary>
	public int removeArrowAfter = 2; //seconds
	public int arrowDmg = 5;
	
	
	//animate
	public float grav = -0.35f; //how quickly the gravity accelerates
	/// <summary>
	/// Game time at which the next animation frame is due.
	/// </summary>
	float nextArrowAnimation=0;
	public float secBetweenArrowFrames =0.15f; //how long between animating arrows
	int arrowFrames=0;
	int currentArrowFrame=0;
	
	//create trail
	public float secBetweenTrails = 0.06f; //how long between creating trails
	float nextTrail=0;
	
	//follow path
	QuadBez qb;
	public bool bFollowPath=false;
	
	/// <summary>
	/// Whole-number position along the curve; Interp receives bezStep/200, so 200 steps cover the
	/// curve parameter from 0 to 1.
	/// </summary>
	float bezStep=0;
	float arrowSpeed;
	/// <summary>
	/// Per-shot frame compensation; its square scales the gravity added each frame.
	/// </summary>
	float fpscomp;
	float vX; //how fast the arrow goes on the X
	float vY; //how fast the arrow goes on the Y
	float groundY;
	float pY;
	public ArrowType arrowType;
	
	//detct collision
	float oldx;
	float oldy;
	float newx;
	float newy;
	float newangle;
	float fpsMod;
	
	//baddies
	public bool pandamania = false;
	public bool volleyarrow =false;
	
	/// <summary>
	/// Read at the start of Init, so the spawner must set it (and baddieType) before calling Init.
	/// </summary>
	public bool baddieShot=false;
	public BaddieType baddieType=BaddieType.none;
	public bool bRemove = false; //Flag this as destroyed
	
	public bool reverseArrow=false;
	public bool charged = false;
    public SpriteObject soStamp;
	
	Color scolor;
	
	//== volley stuff
	
	float xdiff;
	float ydiff;
	int iSteps;
	Vector3 v3;
	Vector3 v3Last;
	Vector3 newxy;
	public bool bossshot =false;
	Baddie baddie;
	int bi;
	int dgx;
	
	
		
	
	
	/// <summary>
	/// startx or starty of -1 means "start at the panda". For baddie shots the type is forced to
	/// normal, and the sprite comes from CreateBaddieArrow and the baddie sprite manager.
	/// </summary>
	public void Init(int startx, int starty, Main csMain, float aimAngle, float pandaX, float pandaY, float fvX, float fvY, float fFPScomp, ArrowType atType, bool aimCharged){
		charged = aimCharged;
		main = csMain;
		// atType is overwritten here, so the later volley size check never matches a baddie shot.
		if(baddieShot){
			atType = ArrowType.normal;
			sm = main.smBaddies;
		}else{
			sm = main.smGameObjects;
		}
		
		arrowType = atType;
		vX = fvX;
		vY = fvY;
		currentArrowFrame =0;
		arrowFrames=0;
		arrowdead=0;
		fpscomp = fFPScomp;
		soArrow = new SpriteObject();
		soArrow.Init(main, sm);
		if(baddieShot == false){
			switch(arrowType){
				case ArrowType.normal:
					arrowDmg = main.gameLevel.GetArrowDamage(ArrowType.normal, main.gameLevel.normalLevel);
					CreateNormalArrow();
				break;
				case ArrowType.fire:
					arrowDmg = main.gameLevel.GetArrowDamage(ArrowType.fire, main.gameLevel.fireLevel);
					// Fire deals 1.5x damage in the ice land and 0.75x in lava, rounded; for
					// example, a base of 10 becomes 15 or 8. Frost below uses the reverse.
					if(main.gameLevel.gameLand == GameLand.ice){
						arrowDmg = Mathf.RoundToInt(arrowDmg*1.5f);
					}
					if(main.gameLevel.gameLand == GameLand.lava){
						arrowDmg = Mathf.RoundToInt(arrowDmg*0.75f);
					}
					soArrow.CreateSprite("arrowFire", 30,16,630,292,0,0,0);
					arrowFrames=3;
				break;
				case ArrowType.frost:
					arrowDmg = main.gameLevel.GetArrowDamage(ArrowType.frost, main.gameLevel.frostLevel);
					if(main.gameLevel.gameLand == GameLand.lava){
						arrowDmg = Mathf.RoundToInt(arrowDmg*1.5f);
					}
					if(main.gameLevel.gameLand == GameLand.ice){
						arrowDmg = Mathf.RoundToInt(arrowDmg*0.75f);
					}
					soArrow.CreateSprite("arrowFrost", 42, 16,504,292,0,0,0);
					
					arrowFrames=3;
				break;
				case ArrowType.lightning:
					arrowDmg = main.gameLevel.GetArrowDamage(ArrowType.lightning, main.gameLevel.lightningLevel);
					soArrow.CreateSprite("arrowLightning", 44, 18, 720,292,0,0,0);
					
					arrowFrames=3;
				break;
				case ArrowType.volley:
					arrowDmg = main.gameLevel.GetArrowDamage(ArrowType.normal, main.gameLevel.normalLevel);
					// 80% of normal damage. With base 5, Util.Int(4.0) gives 4.
					arrowDmg = Util.Int(arrowDmg*0.8f);
					// In pandamonium mode the reduced volley damage is doubled, or tripled once
					// volleyLevel reaches 6.
					if(main.pandaMonium){
						if(main.gameLevel.volleyLevel >= 6){
							arrowDmg = arrowDmg*3;
						}else{
							arrowDmg = arrowDmg*2;
						}
					}
					volleyarrow = true;
					CreateNormalArrow();
				break;
				case ArrowType.pandamonium:
					arrowDmg = main.gameLevel.GetArrowDamage(ArrowType.normal, main.gameLevel.normalLevel);
					CreateNormalArrow();
					// From here on the pandamonium arrow counts as normal, so the charge doubling
					// and the animation and trail skips treat it like one.
					arrowType = ArrowType.normal;
				break;
			}
		}else{
			CreateBaddieArrow();
		}
		
		// Level-6 arrows, charged player arrows and pandamonium volleys are drawn at 1.6x size.
		// Only one condition needs to hold.
		if(main.gameLevel.GetArrowLevel(arrowType) >= 6 && baddieShot == false){
				soArrow.SetSize(1.6f);
		}else if(charged && baddieShot == false){
				soArrow.SetSize(1.6f);
		}else if(atType == ArrowType.volley && main.pandaMonium){
				soArrow.SetSize(1.6f);
		}
		
		// Charging doubles damage only for normal and volley arrows, after every modifier above;
		// for example, 4 becomes 8.
		if(aimCharged && baddieShot == false){
				if(arrowType == ArrowType.normal || arrowType == ArrowType.volley ){
					arrowDmg = arrowDmg * 2;	
				}
		}
		
		// Post-increment gives each new arrow a layer above the previous overlay.
		soArrow.sprMain.drawLayer = main.gameLevel.overlayZOrder++;
		soArrow.Rotate(aimAngle, false);
		
		if(startx == -1 || starty == -1){
			// At pandamania level 5 the panda start is raised by 3.
			if(main.gameLevel.iPandamaniaLevel == 5){
				soArrow.MoveXYInt(pandaX, pandaY+3, true);
			}else{
				soArrow.MoveXYInt(pandaX, pandaY, true);
			}
		}else{
			soArrow.MoveXYInt(startx, starty, true);
		}
		
		// At pandamania level 5, shots that do not start at y 340 are moved to pandaY-10. Each
		// shot flips recoil, so the panda arms step +2 and -2 in turn.
		if(pandamania == true && main.gameLevel.iPandamaniaLevel ==5){
			if(starty != 340){
				soArrow.MoveYInt(pandaY-10, true);
			}
			main.gameLevel.recoil = !main.gameLevel.recoil;
			
			if(main.gameLevel.recoil){
				main.gameLevel.aimArrow.soPandaArms.MoveX(main.gameLevel.aimArrow.soPandaArms.trnMain.position.x+2, true);
			}else{
				main.gameLevel.aimArrow.soPandaArms.MoveX(main.gameLevel.aimArrow.soPandaArms.trnMain.position.x-2, true);
			}
		}
		
		main.arrowList.Add(this);
		
	}
	
	/// <summary>
	/// Needs main, so it must run after Init. The arrow then takes its positions from the arc path
	/// instead of gravity, and a cursor stamp marks the target until the arrow stops.
	/// </summary>
	public void InitFollowPath (){
		qb = main.gameLevel.ArcPathCreate();
		soStamp = main.gameLevel.DrawCursorStamp();
		bFollowPath = true;	
		bezStep = 0;
	}
	
	/// <summary>
	/// Re-inits the sprite on the game-object manager whatever manager Init chose, so baddie types
	/// that use this sprite are drawn there too. Each call re-sorts that manager's drawing order.
	/// </summary>
	void CreateNormalArrow(){
		soArrow.Init(main, main.smGameObjects);
		reverseArrow = false;
		soArrow.CreateSprite("arrowNormal", 24,6,504,275,0,0,0);
		main.smGameObjects.SortDrawingOrder();
		soArrow.sprMain.SetColor(new Color(0,0,0));
	}
	
	void CreateBaddieArrow(){
		// Baddie projectiles face the other way, so Update subtracts 180 from the heading.
		reverseArrow = true;
		switch(baddieType){
			case BaddieType.mtnHunchy:
				soArrow.CreateSprite("spearHunchy", 50,8,580,479,0,0,3);
			break;
			case BaddieType.mtnBatty:
				CreateNormalArrow();
			break;
			case BaddieType.dnBigRed:
				soArrow.CreateSprite("swordThrow", 22,44,424,312,0,0,3);
			break;
			case BaddieType.dnVulture:
			    soArrow.CreateSprite("spearVulture", 20,6,579,479,0,0,3);
			break;
			case BaddieType.iceSnowman:
				soArrow.CreateSprite("spearVulture", 26,28,834,1,0,0,3);
			break;
			case BaddieType.iceSnowmanBig:
				soArrow.CreateSprite("spearVulture", 26,28,834,1,0,0,3);
			break;
			case BaddieType.iceAbominable:
				soArrow.CreateSprite("spearVulture", 120,14,577,461,0,0,3);
			break;
			case BaddieType.rvBatty:
				CreateNormalArrow();
			break;
			case BaddieType.rvRocky:
				CreateNormalArrow();
			break;
			case BaddieType.lvLich:
				soArrow.CreateSprite("spearVulture", 18,18,833,0,0,0,3);
			break;
			case BaddieType.lvLichBig:
				soArrow.CreateSprite("spearVulture", 26,24,833,27,0,0,3);
			break;
			case BaddieType.lvDevilPig:
				soArrow.CreateSprite("spearVulture", 70,74,576,406,0,0,3);
			break;
			case BaddieType.lvDevilBat:
				soArrow.CreateSprite("batFireBall", 38,14,844,63,0,0,3);
			break;
		}
	}
	
	/// <summary>
	/// Takes the arrow out of the shared list and frees its sprites. soArrow is null afterwards,
	/// which the running BreakArrowCR checks.
	/// </summary>
	public void Destroy(){
		main.arrowList.Remove(this);
		if(soStamp != null){
			soStamp.DestroySprite();
			soStamp = null;
		}
		soArrow.DestroySprite();
		soArrow = null;
	}
	
	/// <summary>
	/// Returns true once the arrow has stopped, and the caller then skips movement. After 60 frames
	/// the colour loses 0.02 per channel per frame, so a full-alpha sprite reaches zero alpha in 50
	/// frames. bRemove is set at frame 120 of the fade. Out-of-bounds (10000) and tower (1000)
	/// values skip the wait and begin fading at once.
	/// </summary>
	bool ArrowRemoval(){
		if(arrowdead > (removeArrowAfter * fps)){
			//these arrows are removed right away instead of fading out
				if(baddieType == BaddieType.lvLich || baddieType == BaddieType.lvLichBig  || baddieType == BaddieType.lvDevilBat){
					soArrow.Hide();
					bRemove = true;	
				}
			if(arrowfade < (fadeArrowOut * fps)){
				scolor = soArrow.sprMain.color;
				scolor.a -=0.02f;
				scolor.r -=0.02f;
				scolor.g -=0.02f;
				scolor.b -=0.02f;
				soArrow.sprMain.SetColor(scolor);
				
				arrowfade ++;
				
				
			}else{
				bRemove = true;
				
			}
		}
		
		if(arrowdead > 0 ){
			arrowdead++;
			return true;
		}
		
		return false;
	}
	
	
	/// <summary>
	/// Order matters: animation and trails run even for a stopped arrow, the removal check comes
	/// before any movement, and Transform is applied even when a collision held the position.
	/// </summary>
	public void Update(){
		if(bRemove) return;
		AnimateArrow();
		// Trails are skipped in pandamonium mode and whenever the frame rate is 30 or lower.
		if(!main.pandaMonium &&  main.currentFPS >30){
			AddArrowTrail();
		}
		if(ArrowRemoval()){
			if(soStamp != null){
                soStamp.DestroySprite();
                soStamp = null;
            }
            return; //no need for collision detction or movement
        }
			
		oldx = soArrow.trnMain.position.x;
		oldy = soArrow.trnMain.position.y;
		
		if(!bFollowPath){
			// grav is negative, so vY grows each frame and the arrow falls faster. With fpscomp 1,
			// vY goes 0 → 0.35 → 0.70, and y drops by vY.
			vY = vY-(grav*(fpscomp*fpscomp));
			
			
			newx = soArrow.trnMain.position.x+vX;
			newy = soArrow.trnMain.position.y + -vY;
		}else{
			//follow Quad Path
			
				while(true){
					
					// Advances the curve one step at a time until the new point is at least 13
					// units from the last one. The arrow therefore covers about 13 units of the
					// arc each frame, whatever the curve's parameter spacing.
					bezStep = bezStep + 1f;
					v3 = qb.Interp(bezStep/200);
					if(Vector3.Distance(v3Last, v3) >= 13){
						break;
					}
				}
				
				newx = v3.x;
				newy = v3.y;
				v3Last = v3;
			
		}
		
		xdiff = newx -oldx;
        ydiff = newy - oldy;
        // iSteps is the larger of the two axis moves this frame, truncated to an integer. It is
        // the sub-step count passed to the baddie check, so a move under one unit gives zero, and
        // the divisor (at least 1) when walking down to the ground.
        iSteps = Util.Int(Mathf.Max(Mathf.Abs(xdiff), Mathf.Abs(ydiff)));
        // Heading of this frame's move, in degrees, used to point the sprite.
        newangle = Mathf.Atan2(newy-oldy, newx-oldx)*Mathf.Rad2Deg;

		if(!DetectCollision()){

			// These projectile types spin to a random angle each frame instead of following their
			// heading.
			if(baddieType == BaddieType.dnBigRed || baddieType == BaddieType.iceSnowman ||  baddieType == BaddieType.iceSnowmanBig ||  baddieType == BaddieType.lvLich || baddieType == BaddieType.lvLichBig){
				soArrow.Rotate(UnityEngine.Random.Range(0, 359),false);
			}else if(reverseArrow){
				soArrow.Rotate(newangle-180,false);
    		
			}else{
				soArrow.Rotate(newangle,false);
			}
			
			soArrow.MoveXY(newx,newy, false);
		}
		
		soArrow.sprMain.Transform();
		
	}
	
	void AnimateArrow(){
		if(arrowType == ArrowType.normal || arrowType == ArrowType.volley){
			return;	
		}
		// Cycles through the strip of frames every secBetweenArrowFrames; each frame sits one
		// sprite width to the right. Fire with 3 frames uses x = 630, 660 and 690, then wraps to
		// 0.
		if(main.time >= nextArrowAnimation){
			nextArrowAnimation = main.time+secBetweenArrowFrames;
			switch(arrowType){
				case ArrowType.fire:
					soArrow.ChangeFrame(630+(30*currentArrowFrame),292);
				break;
				case ArrowType.frost:
					soArrow.ChangeFrame(504+(42*currentArrowFrame),292);
				break;
				case ArrowType.lightning:
					soArrow.ChangeFrame(720+(44*currentArrowFrame),292);
				break;
				
			}
			
			currentArrowFrame++;
			if(currentArrowFrame > arrowFrames-1){
				currentArrowFrame=0;	
			}
		}
	}
	void AddArrowTrail(){
		if(arrowType == ArrowType.normal || arrowType == ArrowType.volley || pandamania){
			return;	
		}
		
		if(arrowfade > 0)
			return;
		
		
		// New trails appear every 0.06 s in flight. Once the arrow has stopped, the gap becomes
		// 0.06 * 3 = 0.18 s.
		if(main.time >nextTrail){
			nextTrail = main.time+secBetweenTrails;
			if(arrowdead >0){
				nextTrail = nextTrail+(secBetweenTrails*2);
			}
		
			main.StartCoroutine(AddArrowTrailCR());
		}
	}
	/// <summary>
	/// Each trail lives 25 steps of 0.05 s, about 1.25 s. It grows by 0.08 scale per step and loses
	/// 0.05 per colour channel per step. Fire trails rise 4, frost trails sink 4, and lightning
	/// trails jitter their rotation; the sprite is then destroyed.
	/// </summary>
	IEnumerator AddArrowTrailCR(){
		SpriteObject soTrail = new SpriteObject();
		soTrail.Init(main, sm);
		
		switch(arrowType){
		case ArrowType.fire:
			soTrail.CreateSprite("fireTrail", 16,14,527,275,0,0,2);
		break;
		case ArrowType.frost:
			soTrail.CreateSprite("frostTrail", 12,14,542,275,0,0,2);
		break;
		case ArrowType.lightning:
			soTrail.CreateSprite("lightningTrail", 16,14,554,275,0,0,2);
		break;
		}
		
		soTrail.MoveXYInt(soArrow.trnMain.position.x,  soArrow.trnMain.position.y, false);
		soTrail.Rotate(UnityEngine.Random.Range(1,360),false);
		
		Color clr = soTrail.sprMain.color;
		
		for(int i=0; i<25; i++){
			soTrail.ScaleXY(soTrail.trnMain.localScale.x+0.08f, soTrail.trnMain.localScale.y+0.08f );
						
			
			switch(arrowType){
				case ArrowType.fire:
					soTrail.MoveYInt(soTrail.trnMain.position.y +4,false);
				break;
				case ArrowType.frost:
					soTrail.MoveYInt(soTrail.trnMain.position.y -4,false);
				break;
				case ArrowType.lightning:
					soTrail.Rotate(UnityEngine.Random.Range(-90,90),false);
				break;
				
			}
			
			clr.r -=0.05f;
			clr.g -=0.05f;
			clr.b -=0.05f;
			clr.a -=0.05f;
			
						
			soTrail.sprMain.SetColor(clr);
			
			soTrail.sprMain.Transform();
			
			yield return new WaitForSeconds(0.05f);
			
		}
		
		soTrail.DestroySprite();
		soTrail =null;
		
	}
	
	//detect collision?
	
	bool DetectCollision(){
		
		//check if out of bounds:
		if(soArrow.trnMain.position.x < 0 || soArrow.trnMain.position.x > main.screenWidth){	
			
			// Parks the sprite 100 units past the right edge. arrowfade = 1 also stops trails, and
			// BaddieMiss is reported for player arrows.
			soArrow.MoveXInt(main.screenWidth+100,false); //totally free of the level a
			arrowdead = 10000; //so no more collision checks
			arrowfade = 1;
			if(baddieShot == false){
				main.gameLevel.BaddieMiss(this);	
			}
			return true;
		}
		
		// Baddie shots test only the tower. Player shots test enemy projectiles, then baddies, and
		// both test the ground last.
		if(baddieShot){
			//check collision with tower
			if(DetectTowerCollision()){
				return true;	
			}
		}else{
			//shot with other arrows
			if(DetectArrowCollision()){
				return true;	
			}
			
			//check collision with baddies
			if(DetectBaddieCollision()){
				return true;	
			}	
		}
		
		//shot with the ground
		if(DetectGroundCollision()){
			if(baddieShot == false){
				main.gameLevel.BaddieMiss(this);	
			}
			return true;	
		}
			
		return false;
	}
	
	/// <summary>
	/// Uses a 15-unit box on each axis against live, non-boss baddie projectiles. A hit starts that
	/// projectile's removal counter and breaks it; combo and feedback are added only above 30 fps
	/// outside pandamonium. It returns false even on a hit, so this arrow keeps flying and goes on
	/// to check baddies and the ground.
	/// </summary>
	bool DetectArrowCollision(){
		ArrowShot arrow;
		for(int i=0; i < main.arrowList.Count; i++){
			arrow = (ArrowShot)main.arrowList[i];
		
			if(arrow.baddieShot && arrow.arrowdead <=0 && !arrow.bossshot){
				
				if(Mathf.Abs(soArrow.trnMain.position.x - arrow.soArrow.trnMain.position.x) <15){
						if(Mathf.Abs(soArrow.trnMain.position.y - arrow.soArrow.trnMain.position.y) <15){
							//found a collision
							arrow.arrowdead =1;
							
							arrow.BreakArrow();
							if(main.currentFPS > 30 && !main.pandaMonium && !pandamania){
								main.gameLevel.combo +=2;
								main.gameLevel.gameFeedback.ShowFeedback(FeedbackType.shotdown, new Vector2(soArrow.trnMain.position.x,  soArrow.trnMain.position.y+70));
							}
							main.gameLevel.totalshotdown ++;
							
							return false;
						}		
						
					}
				
			}
		}
		return false;
	}
	
	bool DetectTowerCollision(){
		if(main.gameLevel.DetectTowerCollision(new Vector2(soArrow.trnMain.position.x,  soArrow.trnMain.position.y))){
			main.gameLevel.TowerDamage(baddieType);
			// Above the 60-frame threshold, so the projectile fades from the next frame.
			arrowdead =1000;
			return true;
		
		}
		return false;
	}
	
	bool DetectBaddieCollision(){
		
		// Teleporting bosses and dead or removed baddies are skipped. Each remaining baddie is
		// handed this arrow and the sub-step count; a returned x above 0 means it was hit.
		for(bi=0;bi< main.baddieList.Count; bi ++){
			baddie = (Baddie)main.baddieList[bi];
			if(baddie.bossState == BossState.teleporting){
				continue;	
			}
			if(baddie.dead || baddie.bRemove ){
				continue;	
			}
			
			baddie.arrowShot = this;
			
			newxy = baddie.DetectCollision(new Vector2(soArrow.trnMain.position.x,  soArrow.trnMain.position.y), vX, vY, grav, iSteps, this);
			if(newxy.x > 0){
				
				//FOUND A COLLISION - WHOO!
				if(charged){
					if(arrowType == ArrowType.fire || arrowType == ArrowType.frost || arrowType == ArrowType.lightning){
						DoSplashDamage(baddie);
					}
				}
				
				if(charged && arrowType == ArrowType.normal){
					main.StartCoroutine(DoArrowRainCR(soArrow));
				}
				
				
					
				soArrow.MoveXYInt(newxy.x, newxy.y, false);
				
				// A returned z of 666 or 777 moves the arrow to the contact point without dealing
				// damage; 666 also makes it break and fall.
				if(newxy.z != 666 && newxy.z != 777){
					baddie.Hit(arrowDmg, this);
					main.gameLevel.BaddieHit(baddie, arrowDmg, this);
					
				}
				
				if(newxy.z == 666){
					BreakArrow();
				}
				
				arrowdead ++;
				return true;
				
			}
		}
		
		return false;
	}
	
	void DoSplashDamage(Baddie baddiehit){
		
		main.StartCoroutine(ChargeFlashCR());
		
		Baddie baddie;
		
		float dist = 0;
		// Reach is measured along x only: (1 + level/5) * 50, so level 5 gives 100. Level 6 gives
		// 110 * 1.5 = 165.
		dist = (1 + main.gameLevel.GetArrowLevel()/5f)*50;
		
		if(main.gameLevel.GetArrowLevel() >=6) {
			dist *=1.5f;
		}
		
		int arrowX = Util.Int(soArrow.trnMain.position.x);
		
		for(int i=0; i<main.baddieList.Count; i++){
				if(main.gameLevel.levelEnd){
					break;
				}
			
			baddie = (Baddie)main.baddieList[i];
			if(Mathf.Abs(baddie.soBaddie.trnMain.position.x - arrowX)<dist){
				//hit this as well
				
				int splashDmg =0;
					// Only lightning passes its own damage to neighbours; fire and frost pass 0.
					// The baddie hit directly is not hit again, but every non-boss in range, that
					// one included, is flung. With baddiehit null (a ground hit), every baddie in
					// range is hit.
					if(arrowType == ArrowType.lightning){
						splashDmg = arrowDmg;
				}
				if(baddie != baddiehit){
					baddie.Hit(splashDmg, this);
				}
				if(baddie.boss == false){
					main.StartCoroutine(baddie.flingCR());
				}
			}
		}
	}
	
	/// <summary>
	/// The arrow count follows the arrow level, for example 20 at level 3, with 5 for levels
	/// outside 1–6. Each arrow starts at y 340 at a random x within dist of the impact. With level
	/// 3, dist is 80, so x = 400 gives 320 to 481.
	/// </summary>
	IEnumerator  DoArrowRainCR(SpriteObject so){
		int numArrows =5;
		switch(main.gameLevel.GetArrowLevel()){
			case 1:
				numArrows =10;
			break;
			case 2:
				numArrows =15;
			break;
			case 3:
				numArrows =20;
			break;
			case 4:
				numArrows =30;
			break;
			case 5:
				numArrows =40;
			break;
			case 6:
				numArrows =60;
			break;
		}
		float dist = 0;
		dist = (1 + main.gameLevel.GetArrowLevel()/5f)*50;
	
		int arrowX = Util.Int(so.trnMain.position.x);
		
		ShootArrow sa = new ShootArrow();
		sa.Init(main);
		
		for(int i=0; i<numArrows;i++){
			main.gameAudio.PlaySound(SoundFX.arrowrain);
			
			int x = Util.Int(UnityEngine.Random.Range(arrowX-dist,arrowX+dist+1));
			sa.Fire(x,340,-90,100,main.gameLevel.aimArrow.soPanda,ArrowType.normal,0);
			yield return new WaitForSeconds(0.01f);
		}
		
	}
	
	/// <summary>
	/// Creation coordinates are measured from the top, hence screenHeight minus y. i/2 is integer
	/// division, so the size steps through 0,0,1,1,…,4, while alpha drops 0.1 every 0.03 s.
	/// </summary>
	IEnumerator ChargeFlashCR(){
		SpriteObject so = new SpriteObject();
		so.Init(main,main.smGameObjects);
		switch(arrowType){
			case ArrowType.fire:
				so.CreateSprite("flash",70,80,150,107,Util.Int(soArrow.trnMain.position.x-35), main.screenHeight-Util.Int(soArrow.trnMain.position.y-40),10);
				main.gameAudio.PlaySound(SoundFX.fireHit);
			break;
			case ArrowType.frost:
				so.CreateSprite("flash",72,77,293,108,Util.Int(soArrow.trnMain.position.x-36), main.screenHeight-Util.Int(soArrow.trnMain.position.y-36),10);
				main.gameAudio.PlaySound(SoundFX.iceHit);
			break;
			case ArrowType.lightning:
				so.CreateSprite("flash",72,95,508,0,Util.Int(soArrow.trnMain.position.x-36), main.screenHeight-Util.Int(soArrow.trnMain.position.y-88),10);
				main.gameAudio.PlaySound(SoundFX.thunderHit);
			break;
		}
		
		for(int i=0; i<10; i++){
			so.SetSize(i/2);
			Color clr = so.sprMain.color;
			clr.a-=0.1f;
			so.sprMain.SetColor(clr);
			yield return new WaitForSeconds(0.03f);
		}
		
		so.DestroySprite();
		
	}
	
	bool DetectGroundCollision(){
		
		// Clamped so it always indexes terrainHeights within 0 to screenWidth-1.
		dgx = Util.Int(soArrow.trnMain.position.x);
		if(dgx<0){
			 dgx = 0;
		}
		if(dgx > main.screenWidth-1){
			dgx = main.screenWidth-1;
		}
		
		
		groundY = main.terrainHeights[dgx];
		
	
		// Tests where the next step would land, then walks the sprite forward in 1/iSteps slices
		// until it is at or below the ground. With vX 12, vY 8 and iSteps 12, each slice moves 1
		// right and about 0.67 down.
		if((soArrow.trnMain.position.y + -vY) <= groundY){
			//did we hit the ground?
			pY = soArrow.trnMain.position.y;
			while(pY > groundY){
				soArrow.MoveXYInt((soArrow.trnMain.position.x + vX/Mathf.Max(iSteps, 1)),(soArrow.trnMain.position.y - vY/Mathf.Max(iSteps, 1)), false);
				pY = soArrow.trnMain.position.y;
			}
			
			arrowdead = 1;
			
				// These projectile types are pushed off-screen on landing, matching their instant
				// removal in ArrowRemoval.
				if(baddieType == BaddieType.lvDevilBat || baddieType == BaddieType.lvLich || baddieType == BaddieType.lvLichBig){
					soArrow.MoveX(-100,true);
				}
				
				if(charged && !baddieShot){
					if(arrowType == ArrowType.fire || arrowType == ArrowType.frost || arrowType == ArrowType.lightning){
						// Detached from any parent so the splash and rain read the arrow's world
						// position.
						soArrow.trnMain.parent = null;
						DoSplashDamage(null);
					}
				}
				if(charged && !baddieShot && arrowType == ArrowType.normal){
					soArrow.trnMain.parent = null;
					main.StartCoroutine(DoArrowRainCR(soArrow));
				}
				
					
			return true;
		}
		
		return false;
	}
	
	void BreakArrow(){
		main.StartCoroutine(BreakArrowCR());
	}
	
	/// <summary>
	/// Over up to 30 ticks of 0.033 s, the arrow spins 20 degrees and drops 6 per tick while it is
	/// at or above terrain-7. The loop stops early if the arrow was destroyed or the level ended.
	/// </summary>
	IEnumerator BreakArrowCR(){
		int fx = Util.Int(soArrow.trnMain.position.x);
		if(fx > main.screenWidth-1){
			fx = main.screenWidth-1;
		}
		if(fx <0){
			fx = 0;	
		}
		float terrain =main.terrainHeights[fx];
		
		//FALLING
		soArrow.trnMain.parent = null;
		for(int i=0; i < 30; i++){
			if(soArrow == null || main.gameLevel.levelEnd){
				
				break;
			}
		
			
			//rotate down
			soArrow.trnMain.Rotate(new Vector3(0,0,20) );
			
			//fall down
			if(soArrow.trnMain.position.y >= terrain - 7){
				soArrow.MoveYInt(soArrow.trnMain.position.y - 6,false);
			}else{
				break;	
			}
			
			soArrow.sprMain.Transform();
			yield return new WaitForSeconds(0.033f);
		}
		
	}
	
	
	
}
