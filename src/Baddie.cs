using UnityEngine;
using System.Collections;

public class Baddie  {

#region PUBLIC VARIABLES
	public Main main; // points back to the Main class for easy access to variables and functions
	
	private SpriteManager smBaddies;
	public SpriteObject soBaddie; // baddie sprite object

	public float animateSpeed = .075f; // time between frame changes for walking animation
	public float walkSpeed = 20f; // how fast the baddie walks, must be divisible by walkFPS
	private int currentWalkFrame = 1; // current frame the baddie is on for animation
	public float walkFPS = 20f; // how many times per second the position of the baddie updates
	public float dotFPS = 2f; // how many times per second the dot damage is applied

	public int flyingMaxY = 250; // highest a baddie can go when flying
	public int flyingMinY = 200; // lowest a baddie can go when flying

	public int hitpoints = 30; // current amount of hitpoints
	public int maxhitpoints = 30; // maximum amount of hitpoints

	public ArrayList arrowsInMe = new ArrayList(); // all the arrows that currently are in the baddie
	public ArrayList arrowOverlays = new ArrayList(); // all the overlays that current effect the baddie

	RGBColor rgbcol = new RGBColor();

	public int gold = 2; // how much gold it is worth when killed
	public bool dead = false; // if the baddie is dead (enters death routine)
	public float size = 1; // how big baddie is 

	public ArrayList hitColors = new ArrayList(); // colors that count as a hit for this baddie (defined in Main class)
	public ArrayList breakColors = new ArrayList(); // colors that count as a shield block for this baddie (defined in Main class)
	public ArrayList bullseyeColors = new ArrayList(); // colors that count as a bullseye for this baddie (defined in Main class)
	public ArrayList luckyColors = new ArrayList(); // colors that count as a lucky hit for this baddie (defined in Main class)

	public float isFrozen = 0;
	public float isLightning = 0;
	public float onFire = 0;
	public bool flying = false;

	public float nextDotUpdate = 0f; // time of next dot check update

	public int iDetectSteps = 8; // How accurately to check hits (higher = more accurate = more performance hit)

	private float nextWalk; // timing stuff for dt stuff
	private float nextAnimate; // timing stuff for animations

	private int walkFrames; // how many frames (columns) this baddie has, needed for looping frames
	private int attackFrames;

	private bool attacking = false; // if currently attacking

	private bool hasAttack; // if has an attack
	private bool towerAttack; // attack flag, if just does damage to tower
	private float attackFrequency; // rate of attack (time per attack)
	private float nextAttack; // time of next attack

	private bool bStopWalking; // if this baddie stops walking and just attacks

	private int attackTexX; // where the attack animation texture to use starts on x
	private int attackTexY; // where the attack animation texture to use starts on y

	public bool bRemove; // if the baddie is to be removed from the screen

	private bool flyingUP = false; // if flying, keeps track of if this baddie is going up or down
	private bool flyingReverse = false; // if flying, keeps track of if this baddie is going left or right

	public float maxgreen = 1f; // max color green for red/green/blue color setup (use this for things like an sheep with red horns, when hurt fades to white)
	public float maxblue = 1f;
	public float maxred = 1f;


	private ShootArrow shoot; // class used to shoot arrows from this baddie

	public bool boss = false; // if this is a boss or not
	public BossState bossState = BossState.inGround;

	public bool overlayOn = false; // if there is an arrow overlay (frost, flame, etc) on this baddie
	
	public BaddieType baddieType;

	// working variables, kept as fields for performance
	private float afp; // attack frequency variation
	private bool debugSetPixel; // marks collision pixels on the texture when set
	private bool donehit;
	private bool gotbreak;
	private bool gotshield;
	private float spriteBoxLX;
	private float spriteBoxBY;
	private Rect spriteRect;
	private Color getcol;
	private Color setcol;
	private Vector3 newxy;
	private Texture2D tex;
	private Vector2 rScale;
	private float uvCollisionX;
	private float uvCollisionY;
	private float uvCollisionYMin;
	private int i;
	private Vector2 uvFrameCenter;
	private Vector2 dist;
	private RGBColor rgbclr;
	private int ci;
	private int texX;
	private int texY;
	public bool gotfeedback;
	private bool gotairtime;
	private bool gotlucky;
	private bool gotbullseye;
	private bool gotrunning;
	private SpriteObject soArrow;
	private bool bAlreadyOn;
	private ArrowOverlay ao;
	private int ai;
	private float xPos;
	private Color clr;
	private float percent;
	private bool bUpdateAttachedArrows;
	private bool bFound;
	public ArrowShot arrowShot;
	public ArrowShot asArrow;
	private float terrainYPos;
	private float groundYPos;
	private float yPos;
	private int stopX;
	private bool bHopping;
	private bool bSpikeOut;
	private int iFrames;
	private bool arrowWiggleState;
	private int arrowWiggleRand;
	private Vector3 overlaypos;
	private bool bSpawnLightning;

#endregion

#region INIT FUNCTIONS
	// init
	public void Init(Main csMain )
	{
		// store a reference back the Main class
		main = csMain;

		// store a reference to the background manager
		// used when updating the drawing order
		smBaddies = csMain.smBaddies;

		if (main.playMode == PlayMode.HD) {
			flyingMaxY = main.screenHeight-20; // highest a baddie can go when flying
			flyingMinY = main.screenHeight-170; // lowest a baddie can go when flying
		}
	
	}
	
	// creates the sprite for this baddie and adds it to the baddie list
	public void CreateBaddie(string sName, int width, int height, int texX, int texY, int frames)
	{
		soBaddie = new SpriteObject();
		soBaddie.Init(main,smBaddies);
		main.gameLevel.baddieZOrder -=1;
		soBaddie.CreateSprite(sName, width, height, texX, texY, 0, 10000, main.gameLevel.baddieZOrder);
		if (size != 1) soBaddie.ScaleXY(size, size);

		// starts on the far right side of the screen
		if (flying == true)	soBaddie.MoveXYInt(main.screenWidth-1+(width/2.5f), Random.Range(flyingMinY, flyingMaxY), false);
		else soBaddie.MoveXInt(main.screenWidth-1+(width/2.5f), false);

		walkFrames = frames;
		hitpoints = maxhitpoints; // reset hitpoints
		dead = false; // reset dead flag
		
		// put this baddie into the main baddieList
		main.baddieList.Add(this);

		// update the iphone drawing order since how objects overlap has changed
		smBaddies.SortDrawingOrder();
	}

	// sets up attack animations
	public void CreateAttack(int texX, int texY, int frames, float attackFrequency, bool towerAttack)
	{
		hasAttack = true;
		attackFrames = frames;
		attackTexX = texX;
		attackTexY = texY;
		this.attackFrequency = attackFrequency;
		this.towerAttack = towerAttack;

		// sets up next attack timing
		AttackSetNext();
	}	
	
#endregion

#region ATTACK
	// custom boss attacks, called from AnimateWalk when the attack animation finishes
	public void AttackMtnRider()
	{
	}

	public void AttackDnDusty()
	{
	}

	public void AttackIceAbominable()
	{
		// The yeti fires four separate throws in one attack. It then schedules the next attack
		// itself, because AnimateWalk only does that for non-bosses.
		AttackActual();
		AttackActual();
		AttackActual();
		AttackActual();

		AttackSetNext();
		
		attacking = false; // not attacking anymore when done
	}

	public void AttackRvRocky()
	{
		// The flag is cleared first so the animation loop will not replay this attack while the
		// boulder coroutine runs.
		attacking = false; // prevents a hanging attack animation
		main.StartCoroutine(rvRockyRollBoulderCR());
	}

	public void AttackLvDevilPig()
	{
		main.gameAudio.PlaySound(SoundFX.lvPigAttack);
		main.StartCoroutine(lvDevilPigAttackCR());

		// spike shield, only if not already out
		if (bSpikeOut == false) main.StartCoroutine(lvDevilPigBlockCR());
	}

	// flag to enter attacking mode
	public void Attack()
	{
		// if this baddie is a tower attacker, but doesnt stop moving to attack, dont let them attack when flung state
		if ((towerAttack==true && bStopWalking==false) || bFling == true) return;

		// if you attack, first stop walking
		if (bStopWalking == false && boss == false && towerAttack == false && flying == false)
		{
			// only stop walking when close enough to the tower
			stopX = (main.gameLevel.towerRightX + Random.Range(75,200));

			if (soBaddie.trnMain.position.x < stopX) bStopWalking = true;
		}

		attacking = true;
		
		// current frame starts at 1, and animation loop will ignore 0th baddie frame
		currentWalkFrame = 1;
	}

	// actual attack stuff, called once when the attack animation reaches its last frame
	private void AttackActual() // called from AnimateWalk
	{
		// A frozen baddie that finishes an attack animation does nothing, and the animation still
		// counts as finished.
		if (isFrozen != 0) return; // no attacking when frozen

		// plays attack sound for baddie
		PlayAttack();

		// if this baddie does tower damage, just add the damage and do nothing else
		if (towerAttack == true) main.gameLevel.TowerDamage(baddieType);
		else
		{
			//baddie arrow trajection limiter so they dont shoot straight up or down
			float maxArrowY = 200f;
			if (main.playMode == PlayMode.HD) maxArrowY = 300f;

			// create a new shootarrow class
			shoot = new ShootArrow();
			shoot.Init(main);
			shoot.baddieType = baddieType; // set this so chicken/etc can assign special defend keys

			// since this is a wacky implementation of the original shootarrow (because we need to use ShootArrow for other stuff too), set its origin point to the baddies position
			if (flying == true) shoot.Shoot(-1, -1, Random.Range(100f,220f), Random.Range(125f,maxArrowY), soBaddie, true, main.arrowType);
			else if (baddieType == BaddieType.lvLich || baddieType == BaddieType.lvLichBig) shoot.Shoot(-1, -1, Random.Range(150f,150f), Random.Range(180f,maxArrowY), soBaddie, true, main.arrowType);
			else shoot.Shoot(-1, -1, Random.Range(100f,165f), Random.Range(125f,maxArrowY), soBaddie, true, main.arrowType);
		}
	}
	
	// sets up the nextAttack variable that determines how often you attack
	// called when the attack is set up and after each attack
	private void AttackSetNext()
	{
		// 50% variety in attacks
		afp = attackFrequency*.50f;
		// The next attack lands randomly within ±50% of attackFrequency. For example, 4 s gives a
		// delay between 2 s and 6 s from now.
		nextAttack = main.time + Random.Range(attackFrequency-afp, attackFrequency+afp);
	}
#endregion

#region AUDIO
	private void PlayAttack()
	{
		switch(baddieType)
		{
			case BaddieType.mtnSnake: main.gameAudio.PlaySound(SoundFX.snakeAttack); break;
			case BaddieType.mtnKnight: main.gameAudio.PlaySound((SoundFX)Random.Range((int)SoundFX.grunt1, (int)SoundFX.grunt3+1)); break;
			case BaddieType.mtnKnightBig: main.gameAudio.PlaySound((SoundFX)Random.Range((int)SoundFX.grunt1, (int)SoundFX.grunt3+1)); break;
			case BaddieType.mtnHunchy: main.gameAudio.PlaySound(SoundFX.spearThrow); break;
			case BaddieType.mtnBatty: main.gameAudio.PlaySound(SoundFX.spearThrow); break;
				
			case BaddieType.dnSandChick: main.gameAudio.PlaySound(SoundFX.dnSandChickAttack); break;
			case BaddieType.dnBigRed: main.gameAudio.PlaySound(SoundFX.dnBigRedAttack); break;
			case BaddieType.dnMummy: main.gameAudio.PlaySound(SoundFX.dnMummyAttack); break;
			case BaddieType.dnVulture: main.gameAudio.PlaySound(SoundFX.dnVultureThrow); break;

			case BaddieType.iceAbominable: main.gameAudio.PlaySound(SoundFX.iceYettiAttack); break;
			case BaddieType.iceSnowman:
			case BaddieType.iceSnowmanBig: main.gameAudio.PlaySound(SoundFX.iceSnowmanAttack); break;
			case BaddieType.iceFox: main.gameAudio.PlaySound(SoundFX.iceFoxAttack); break;
			case BaddieType.icePenguin: main.gameAudio.PlaySound(SoundFX.icePenguinAttack); break;

			case BaddieType.rvBatty: main.gameAudio.PlaySound(SoundFX.dnVultureThrow); break;
			case BaddieType.rvCyclops:
			case BaddieType.rvCyclopsBig: main.gameAudio.PlaySound(SoundFX.rvCyclopsAttack); break;
			case BaddieType.rvPebbles: main.gameAudio.PlaySound(SoundFX.rvPebblesAttack); break;

			case BaddieType.lvLich:
			case BaddieType.lvLichBig: 
			case BaddieType.lvDevilBat: main.gameAudio.PlaySound(SoundFX.lvLichAttack); break;
			case BaddieType.lvDevil: main.gameAudio.PlaySound(SoundFX.lvDevilAttack); break;
		}
	}
	
	private void PlayHit()
	{
		switch(baddieType)
		{
			case BaddieType.mtnKnight: 
			case BaddieType.mtnHunchy: 
			case BaddieType.mtnKnightBig: 
				// The int Random.Range excludes its upper bound, so +1 lets Hurt3 be picked too.
				main.gameAudio.PlaySound((SoundFX)Random.Range((int)SoundFX.grunt1, (int)SoundFX.grunt3+1), .5f); 
				break;
			case BaddieType.mtnSnake: main.gameAudio.PlaySound(SoundFX.snakeHit); break;
			case BaddieType.mtnBatty: main.gameAudio.PlaySound(SoundFX.battyHit); break;
			case BaddieType.mtnRider: main.gameAudio.PlaySound(SoundFX.bossSheepHit); break;

			case BaddieType.dnSandChick: 
			case BaddieType.dnBigRed: 
				main.gameAudio.PlaySound(SoundFX.dnSandChickHurt); 
				break;
			case BaddieType.dnMummy: main.gameAudio.PlaySound(SoundFX.dnMummyHurt); break;
			case BaddieType.dnVulture: main.gameAudio.PlaySound((SoundFX)Random.Range((int)SoundFX.dnVultureHurt, (int)SoundFX.dnVultureHurt2+1)); break;
			case BaddieType.dnDusty: main.gameAudio.PlaySound(SoundFX.dnDustyHurt); break;

			case BaddieType.iceSnowman:
			case BaddieType.iceSnowmanBig: main.gameAudio.PlaySound(SoundFX.iceSnowmanHurt); break;
			case BaddieType.iceFox: main.gameAudio.PlaySound(SoundFX.iceFoxHurt); break;
			case BaddieType.icePenguin: main.gameAudio.PlaySound(SoundFX.icePenguinHurt); break;
			case BaddieType.iceAbominable: main.gameAudio.PlaySound(SoundFX.iceYettiHurt); break;

			case BaddieType.rvPebbles: main.gameAudio.PlaySound(SoundFX.rvPebblesHurt); break;
			case BaddieType.rvCyclops:
			case BaddieType.rvCyclopsBig: main.gameAudio.PlaySound(SoundFX.rvCyclopsHurt); break;
			case BaddieType.rvBatty: main.gameAudio.PlaySound(SoundFX.rvBatHurt); break;
			case BaddieType.rvRocky: main.gameAudio.PlaySound(SoundFX.rvRockyHurt); break;

			case BaddieType.lvDevilBat: main.gameAudio.PlaySound(SoundFX.lvBatHurt); break;
			case BaddieType.lvDevil: main.gameAudio.PlaySound(SoundFX.lvDevilHurt); break;
			case BaddieType.lvLich:
			case BaddieType.lvLichBig: main.gameAudio.PlaySound(SoundFX.lvLichHurt); break;
			case BaddieType.lvDevilPig: main.gameAudio.PlaySound(SoundFX.lvPigHurt); break;
		}
	}
	
	private void PlayShieldHit()
	{
		switch(baddieType)
		{
			case BaddieType.dnDusty: main.gameAudio.PlaySound(SoundFX.dnDustyAttack); break;
			case BaddieType.iceAbominable: main.gameAudio.PlaySound(SoundFX.iceYettiBreak); break;
			case BaddieType.rvRocky: main.gameAudio.PlaySound(SoundFX.rvRockyBreak); break;
			case BaddieType.lvDevilPig: main.gameAudio.PlaySound(SoundFX.lvPigBreak); break;
			default: main.gameAudio.PlaySound(SoundFX.shieldHit); break;
		}
	}
#endregion

	// detect a hit on the baddie, called from the ArrowShot Update function (since that movesthe arrows only when any necessary)
	public Vector3 DetectCollision(Vector2 xy, float velX, float velY, float grav, int iSteps, ArrowShot arrow)
	{
		// what classifies a shot, visually
		gotfeedback = false;
		gotairtime = false;
		gotbullseye = false;
		gotlucky = false;
		gotrunning = false;

		iDetectSteps = iSteps;

		// variables for collider detection
		// finds the left and bottom of the collider based on position, width, and local scale
		spriteBoxLX = soBaddie.trnMain.position.x-soBaddie.sprMain.width/2f*soBaddie.trnMain.localScale.x;
		spriteBoxBY = soBaddie.trnMain.position.y-soBaddie.sprMain.height/2f*soBaddie.trnMain.localScale.y;

		// the current collider rectangle for this frame
		spriteRect = new Rect(spriteBoxLX, spriteBoxBY, soBaddie.sprMain.width*soBaddie.trnMain.localScale.x, soBaddie.sprMain.height*soBaddie.trnMain.localScale.y);

		// attacking requires a different spot on the spritesheet because of the diff animation, otherwise use the sprites stored location
		if (attacking == true)
		{
		  	texX = attackTexX;
		  	texY = attackTexY;
		}
		else
		{
		  	texX = soBaddie.texX;
		  	texY = soBaddie.texY;
		}
		
		// the arrows position is within the collider of this baddie
		if (spriteRect.Contains(xy))
		{
			// gets uv collision pixel starting position
			tex = (Texture2D)soBaddie.sprMain.manager.material.GetTexture("_MainTex");
		  	rScale = new Vector2(1/soBaddie.trnMain.localScale.x, 1/soBaddie.trnMain.localScale.y);
		  	uvCollisionX = 0f; // reset for this baddie
		  	uvCollisionY = 0f;
			uvCollisionYMin = 0f;
			// Converts the world offset from the sprite centre into texture pixels by dividing out
			// the scale, then shifts by the current frame's column. For example, width 64, an
			// arrow 12 world units left at scale 2, and frame 3 with texWidth 64 give 32 - 6 + 128
			// = 154. When xy.x is exactly on the centre, neither branch runs and the value stays
			// 0.
			if (xy.x < soBaddie.trnMain.position.x) uvCollisionX = soBaddie.sprMain.width/2 - Mathf.Abs(soBaddie.trnMain.position.x-xy.x) * rScale.x + (currentWalkFrame-1)*soBaddie.texWidth;
			if (xy.x > soBaddie.trnMain.position.x) uvCollisionX = soBaddie.sprMain.width/2 + Mathf.Abs(soBaddie.trnMain.position.x-xy.x) * rScale.x + (currentWalkFrame-1)*soBaddie.texWidth;
			// Screen y grows upward while the sheet row is measured downward, so an arrow below
			// the centre moves further down the frame.
			if (xy.y < soBaddie.trnMain.position.y) uvCollisionY = soBaddie.sprMain.height/2 + Mathf.Abs(soBaddie.trnMain.position.y-xy.y)*rScale.y;
			if (xy.y > soBaddie.trnMain.position.y) uvCollisionY = soBaddie.sprMain.height/2 - Mathf.Abs(soBaddie.trnMain.position.y-xy.y)*rScale.y;
			uvCollisionX += texX;
			// GetPixel counts rows from the bottom of the texture, so the row is flipped against
			// tex.height. Non-boss sheets also subtract one frame height because their texY marks
			// the other edge of the frame.
			if (boss) uvCollisionY = tex.height - uvCollisionY - texY;
			else uvCollisionY = tex.height - uvCollisionY - texY - soBaddie.texHeight;

			// The walk may go at most half a frame height below the first sampled row before it
			// gives up.
			uvCollisionYMin = uvCollisionY - soBaddie.sprMain.height/2;


			// goes backwards along velocity until it finds a non-empty pixel, only checks the number of iDetectSteps (higher = detection sooner)
			for (i = 0; i < iDetectSteps; i++)
			{
		  		donehit = false;
		  		gotbreak = false;
		  		gotshield = false;
		  		getcol = tex.GetPixel(Util.Int(uvCollisionX), Util.Int(uvCollisionY));

			  	// With debugSetPixel set, even transparent pixels are classified so that every
			  	// sample gets painted.
			  	if (getcol.a != 0 || debugSetPixel==true)
			  	{
			  	  // Copies the pixel into an RGBColor so it can be compared with the colour lists
			  	  // through IsEqualTo.
			  	  rgbcol.SetColorFloat(getcol.r,getcol.g,getcol.b,getcol.a); // done this wayto be able to compare double float and int colors

				  // it is a break color, do break
			  	  for (ci = 0; ci < breakColors.Count; ci++)
				  {
					rgbclr = (RGBColor)breakColors[ci];
			      	if (rgbclr.IsEqualTo(rgbcol)) // colors match
			      	{
						// play block sound
						PlayShieldHit();

			      		gotbreak = true;
			      		setcol = Color.green;
			      		donehit = true;
						break;
			      	}
				}

				// bullseyes
			  	if (donehit == false)
			  	{
				  for (ci = 0; ci < bullseyeColors.Count; ci++)
				  {
					rgbclr = (RGBColor)bullseyeColors[ci];
					if (rgbclr.IsEqualTo(rgbcol)) // colors match
					{
						// play hit sound
						PlayHit();
				  		gotbullseye = true;
						// This counter is only reset by a non-bullseye hit or by reaching five, so
						// it counts consecutive bullseyes.
						main.gameLevel.bullseyes++;
				  		setcol = Color.white;
						donehit = true;
				  		break;
					}

				  }
			  	}

				// lucky hits
			  	if (donehit == false)
			  	{
				  for (ci = 0; ci < luckyColors.Count; ci++)
				  {
					rgbclr = (RGBColor)luckyColors[ci];
					if (rgbclr.IsEqualTo(rgbcol)) // colors match
					{
						  // play hit sound
						 PlayHit();
				  		gotlucky = true;
				  		setcol = Color.white;
						donehit = true;
				  		break;
					}
				  }
			  	}
			  
				// hits
			  	if (donehit == false)
			  	{
				  for (ci = 0; ci < hitColors.Count; ci++)
				  {
					rgbclr = (RGBColor)hitColors[ci];
					if (rgbclr.IsEqualTo(rgbcol)) // colors match
					{
						// play hit sound
						PlayHit();
				  		setcol = Color.white;
						donehit = true;
				  		break;
					}

				  }
			  	}

			  	// if none of the colors hit, then its probably an outline, so ignore it but mark as yellow for debugging
			  	if (donehit == false)
			  	{
			  	  setcol = Color.yellow;
			  	}

			  	if (debugSetPixel==true)
			  	{
			  	  // mark pixel colored based on collision flag
			  	  tex.SetPixel(Util.Int(uvCollisionX), Util.Int(uvCollisionY), setcol);
				  // Uploads each marked pixel to the GPU at once. This costs a lot and only runs
				  // in debug mode.
				  tex.Apply(false);
			  	}

				// if we found a hit, deal with it and return
				if (donehit == true) // found hit, break
				{
					// can feedback if arrow was in air for 1 second before hitting (finally got him)
					if (main.time - arrowShot.airTime > 1f && gotbreak==false) gotairtime = true;
					// A running hit needs a fast, still-walking ground enemy that is not a boss,
					// not frozen and still more than 300 units from the left edge.
					if (walkSpeed >= 60 && bStopWalking == false) // fast walkers count as a running hit
					{
						if(soBaddie.trnMain.position.x > 300f && flying == false && boss == false && isFrozen == 0f)
						{ 
							gotrunning = true;			        
			      		}  
					}

					// if there was something to show visially on this hit, create the arrow feedback
					if (gotairtime || gotbullseye || gotlucky || gotrunning) gotfeedback = true;

					// Only one bonus type is scored per hit, in this order: block, airtime,
					// bullseye, running, lucky. Pandamania arrows skip all of them.
					if (gotbreak==true && boss == false && arrow.pandamania == false) // blocked
					{
						// Floating feedback is skipped below 25 fps, but the combo and score
						// changes below still apply.
						if (main.currentFPS > 25f) main.gameLevel.gameFeedback.ShowFeedback(FeedbackType.blocked, new Vector2(soBaddie.trnMain.position.x, soBaddie.trnMain.position.y));

						// A shield hit costs 2 combo. The totals feed the end-of-level stats.
						main.gameLevel.combo = main.gameLevel.combo - 2; // if you hit a shield, lose your combo
						main.gameLevel.totalshieldhits++;
					}

					else if (gotairtime==true && arrow.pandamania == false) // airtime
					{
						// Airtime scores at most once per second of Time.time. For example, two
						// airtime hits 0.4 s apart give +9 only for the first.
						if (Time.time > main.gameLevel.lastAirtime) 
						{ 
							main.gameLevel.lastAirtime = Time.time + 1f;
							
							if (main.currentFPS > 25f) main.gameLevel.gameFeedback.ShowFeedback(FeedbackType.airtime, new Vector2(soBaddie.trnMain.position.x, soBaddie.trnMain.position.y));

							main.gameLevel.combo = main.gameLevel.combo + 9;
							main.gameLevel.totalairtimes++;
						}
					}
					else if (gotbullseye==true && arrow.pandamania == false) // bullseye
					{
						if (main.currentFPS > 25f) main.gameLevel.gameFeedback.ShowFeedback(FeedbackType.bullseye, new Vector2(soBaddie.trnMain.position.x, soBaddie.trnMain.position.y));
						
						main.gameLevel.combo = main.gameLevel.combo + 4;
						main.gameLevel.totalbullseye++;
						
						// Three bullseyes in a row pay 30 gold, but only while the running
						// goldBonus is under 300.
						if (main.gameLevel.bullseyes == 3 && main.gameLevel.goldBonus < 300) // gold for 3 bullseyes in a row (with no misses)
						{ 
							main.gameLevel.gold = main.gameLevel.gold + 30;
							main.gameLevel.goldBonus = main.gameLevel.goldBonus + 30;
							
							// Gold bonuses are queued so that only one banner shows at a time.
							// Another is shown only when none is on screen.
							main.gameLevel.goldbonuses.Add(FeedbackType.bullsx3); // queue this up for a moment to pause for player when it happens
                        if ((!main.gameLevel.goldbonusonscreen) && (main.gameLevel.goldbonuses.Count >0))
                            {
                                main.gameLevel.goldbonusonscreen = true;
                                main.gameLevel.gameFeedback.ShowFeedback(main.gameLevel.goldbonuses[0],new Vector2(0f,0f));
                                main.gameLevel.goldbonuses.Remove(main.gameLevel.goldbonuses[0]);
                            }
						}
						
						// The fifth bullseye in a row pays 150 gold, again under the 300 cap. The
						// streak is then reset either way, so the next bonus needs another 3.
						if (main.gameLevel.bullseyes == 5)
						{
							if (main.gameLevel.goldBonus < 300)
							{
								main.gameLevel.gold = main.gameLevel.gold + 150; // gold only if you dont already have some coming to you
								main.gameLevel.goldBonus = main.gameLevel.goldBonus + 150;
								
								main.gameLevel.goldbonuses.Add(FeedbackType.bullsx5);
                            if ((!main.gameLevel.goldbonusonscreen) && (main.gameLevel.goldbonuses.Count >0))
                                {
                                    main.gameLevel.goldbonusonscreen = true;
                                    main.gameLevel.gameFeedback.ShowFeedback(main.gameLevel.goldbonuses[0],new Vector2(0f,0f));
                                    main.gameLevel.goldbonuses.Remove(main.gameLevel.goldbonuses[0]);
                                }
							}
							
							main.gameLevel.bullseyes = 0;
						}
					}
					else if (gotrunning==true && arrow.pandamania == false) // running
					{
						if (main.currentFPS > 25f) main.gameLevel.gameFeedback.ShowFeedback(FeedbackType.running, new Vector2(soBaddie.trnMain.position.x, soBaddie.trnMain.position.y));

						main.gameLevel.combo = main.gameLevel.combo + 1;
						main.gameLevel.totalrunning++;
					}
					else if (gotlucky==true && arrow.pandamania == false) // lucky
					{
						if (main.currentFPS > 25f) main.gameLevel.gameFeedback.ShowFeedback(FeedbackType.lucky, new Vector2(soBaddie.trnMain.position.x, soBaddie.trnMain.position.y));

						main.gameLevel.combo = main.gameLevel.combo + 1;
					}
					
					// if you didnt hit a bullseye, dont let count go any higher
					if (gotbullseye==false) main.gameLevel.bullseyes = 0;
					
					// update the combo visual
					main.gameLevel.UpdateCombo();



					// z carries the hit kind back to the caller: 0 for a hit, 666 for a block.
					newxy.z=0;
					if (gotbreak) newxy.z = 666;
					if (gotshield) newxy.z = 777;
					
					// UV coordinates to world coordinates
					// replace the y back to 0 based
					if (boss == false) uvCollisionY = uvCollisionY + soBaddie.texHeight;
					uvCollisionX = uvCollisionX - texX;

					// compare the UV difference to the current animation frames center
					uvFrameCenter.x = (currentWalkFrame-1)*soBaddie.texWidth+soBaddie.sprMain.width/2;
					uvFrameCenter.y = tex.height - texY-soBaddie.sprMain.height/2;
					dist.x = Mathf.Abs(uvCollisionX - uvFrameCenter.x);
					dist.y = Mathf.Abs(uvCollisionY - uvFrameCenter.y);
					
					// update hit depending on position of hit
					if (uvCollisionX < uvFrameCenter.x) newxy.x = soBaddie.trnMain.position.x-dist.x*soBaddie.trnMain.localScale.x;
					if (uvCollisionX > uvFrameCenter.x) newxy.x = soBaddie.trnMain.position.x+dist.x*soBaddie.trnMain.localScale.x;
					if (uvCollisionY < uvFrameCenter.y) newxy.y = soBaddie.trnMain.position.y-dist.y*soBaddie.trnMain.localScale.y;
					if (uvCollisionY > uvFrameCenter.y) newxy.y = soBaddie.trnMain.position.y+dist.y*soBaddie.trnMain.localScale.y;

					return newxy;
			  	}
			  	
				}
			  	
			  	// keep iterating x and y backwards from the arrows position, stop when i = the detection step
			  	uvCollisionX += velX/iDetectSteps;
			  	uvCollisionY -= (velY/iDetectSteps - grav/iDetectSteps);

			  	// if its past the proportions of the current animation frame, leave because it looks weird otherwise
			  	if (uvCollisionX > currentWalkFrame*soBaddie.texWidth+texX || uvCollisionY < uvCollisionYMin) break;
			  
			}

			
		}

		// Only x is cleared. y and z keep stale values, so callers must test x alone.
		newxy.x = 0; // if it doesnt get here it wasnt a collision, so return an x of 0 so this is checked elsewhere
		return newxy;
	}
	
#region HIT

	// called when the baddie gets hit, decreases hitpoints
	public void TakeDamage(int arrowDmg)
	{
		hitpoints -= arrowDmg;
		
		if (boss == false) SetBaddieColor();
		else UpdateBossHPBar();
		
		if (hitpoints <= 0) DeathRotateAndShrink();
	}

	// take damage from an arrow, and attachs arrow tracker to baddie
	public void Hit(int arrowDmg, ArrowShot asArrow)
	{
		// Elemental arrows set arrowdead to 1000 so they are removed. Their effect lives on as an
		// overlay and a timer instead.
		soArrow = asArrow.soArrow;
		
		// easy way to add stacking/dot overlays and damage
		bAlreadyOn = false;
		
		
		switch(asArrow.arrowType)
		{
			// frost/fire are a DOT update on frame/overall attack
			case ArrowType.fire:
				asArrow.arrowdead = 1000; // remove these
				// Fire and frost stack by adding duration. For example, a second fire arrow adds
				// another full duration to what remains. Lightning adds jump counts instead and
				// never sets bAlreadyOn.
				if (onFire > 0) bAlreadyOn = true; // already an overlay, just add to onFire value (longer/longer attack
				onFire += main.gameLevel.GetDPSTotalDuration(ArrowType.fire, main.gameLevel.fireLevel);
				break;
			case ArrowType.frost:
				asArrow.arrowdead = 1000; // remove these
				if (isFrozen > 0) bAlreadyOn = true; // already an overlay, just add to isFrozen value (longer/longer attack
				isFrozen += main.gameLevel.GetDPSTotalDuration(ArrowType.frost, main.gameLevel.frostLevel); // adds to setting to see HOW long to be frozen
				break;

			case ArrowType.lightning:
				asArrow.arrowdead = 1000; // remove these
				isLightning += main.gameLevel.GetArrowNumberHits(ArrowType.lightning, main.gameLevel.lightningLevel); // how many times to jump
				break;
		} 


		// sets up desired overlays to effect this arrow;
		if (bAlreadyOn)
		{
			// if already has an overlay, refresh the info but remove the current overlay (they all run simultaneously)
			for (ai = 0; ai < arrowOverlays.Count; ai++)
			{
				ao = (ArrowOverlay)arrowOverlays[ai];
				if (ao.arrowType == asArrow.arrowType)
				{
					arrowOverlays.Remove(ao);
					ao.Destroy();
					break; // found one, done
				}
				}
		}

		if (asArrow.arrowType == ArrowType.frost && boss == true) SetBossIceColor(); // boss is tinted bluish with frost

		OverlayCreate(asArrow.arrowType);

		// requried to attach arrow to baddie, since volley uses it for damage calculations
		if (asArrow.charged==false) soArrow.trnMain.parent = soBaddie.trnMain;

		// associates this arrow with this baddie
		arrowsInMe.Add(asArrow);

		// make baddie move back due to being hit
		KnockBack();

		// subtract damage
		TakeDamage(arrowDmg);

	}
	
#endregion



	// death of baddie
	public void DeathRotateAndShrink()
	{		
		// Volley and damage over time can call this several times in one frame. Only the first
		// call pays gold and starts the death effect.
		if (dead) return; // goes through multiple damage for volley, so have 'damage' flag
			
		dead = true; // main thing, makes it go through baddie functions but exclude others
		// Gold is worked out here, before the animation, while the baddie is still in the active
		// lists.
		int gld = main.gameLevel.BaddieDeath(this); // call baddie death function to give gold/feedback and remove the baddie from the active baddie lists

		// death fx via coroutine
		main.StartCoroutine(DeathRotateAndShrinkCR(gld));
	}
	
	// drawn out death so frame timing doesnt matter
	IEnumerator DeathRotateAndShrinkCR(int gld)
	{
		// remove any overlays
		isFrozen = 0;
		onFire = 0;
		isLightning = 0;
		OverlayRemove();

		Vector3 vxy = soBaddie.trnMain.position;

		// boss, kill all
		if (main.gameLevel.bossLevel == true && boss==true)
		{
			// first remove all in the wave
			main.gameLevel.baddieQueue.Clear();

			// now kill all actives, dont need to wait for them
			for (int i = 0; i < main.baddieList.Count; i++)
			{
				Baddie b = (Baddie)main.baddieList[i];
				b.hitpoints = 0;
				b.DeathRotateAndShrink();
			}
		}

		// Each step turns the sprite 20° and shrinks it by 0.03. From scale 1 it reaches 0 in
		// about 34 steps, roughly 0.5 s at 0.015 s per step.
		for (int rotation = 0; rotation < 100; rotation++)
		{	
			if (bRemove==true) break; // stop when the baddie has been removed
			if (soBaddie==null)
			{
				Debug.LogWarning("OOPS, shouldnt happen, but soBaddie == null)");
				break;
			}

			soBaddie.trnMain.Rotate(new Vector3(0,0,-20));
			if (soBaddie.trnMain.localScale.x > 0) soBaddie.trnMain.localScale = new Vector3(soBaddie.trnMain.localScale.x-.03f, soBaddie.trnMain.localScale.y-.03f, soBaddie.trnMain.localScale.z-.03f);
			else break; // maths to 0 out at once doesnt stop, so have to add this too
			soBaddie.sprMain.Transform();

			// make the currently attacked arrows follow
			UpdateAttachedArrows();

			yield return new WaitForSeconds(.015f);
		}

		// show hit minus gold as feedback
		main.gameLevel.gfDamage = new GameFeedback();
		main.gameLevel.gfDamage.Init(main);

		// dont show if this is a boss death showdown
		if (main.gameLevel.levelEnd==false) main.gameLevel.gfDamage.ShowGold(gld, vxy);

		// the attached arrows are not removed here, they shrink and rotate along with the parent

		bRemove = true; // remove from game

		main.gameLevel.CheckEndNear(); // see what to do after a death
	}

	// makes the baddie move back after being hit
	// and theres extra code to abort the attack and let it resume walking
	private void KnockBack()
	{
		// Frozen baddies are neither pushed nor flashed.
		if (isFrozen > 0) return; // cant knock back while frozen, looks weird
		
		if (boss==true) main.StartCoroutine(BossFlashRedCR());
		else
		{
			xPos = soBaddie.trnMain.position.x;
			// Baddies still off the right edge are not pushed further off. Otherwise the push is
			// 10 units, clamped to screenWidth-1.
			if (xPos > main.screenWidth-1) return; // dont knock back if past the right edge of the screen
			xPos += 10;
			if (xPos > main.screenWidth-1) xPos = main.screenWidth-1;
			if (flying == true) soBaddie.MoveXInt(xPos, true);
			else soBaddie.MoveXYInt(xPos, GetGroundHeight(Util.Int(xPos), soBaddie), true);

			// attacking stops when hit, and just flings back (if not down at the tower)
			if (bStopWalking == true)
			{
				// A melee baddie that was stopped is knocked back into walking mode, unless it is
				// within 60 units of the left edge.
				if (soBaddie.trnMain.position.x > 60) // still near tower
				{
					bStopWalking = false; // stops attacking, and resumes walking
				}
			}
		}
	}

	//HIT BOSS (not dead yet, flash him red to indicate damage)
	IEnumerator BossFlashRedCR()
	{
		// turn boss red
		clr = soBaddie.sprMain.color;
		clr.r = 1f;
		clr.g = 0.3f;
		clr.b = 0.3f;
		soBaddie.sprMain.SetColor(clr);
		
		yield return new WaitForSeconds(.15f);
		
		// back to normal color
		clr.r = 1f;
		clr.g = 1f;
		clr.b = 1f;
		soBaddie.sprMain.SetColor(clr);
	}
	
	// tints the baddie by its remaining hitpoints, keeping its max red/green/blue
	private void SetBaddieColor()
	{
		if (debugSetPixel==true) return; // no color change when in debug mode
		
		// The tint fades green and blue with remaining health while red stays at maxred. For
		// example, 15 of 30 hp with maxgreen 1 gives green 0.5.
		percent = (float)hitpoints/(float)maxhitpoints;

		// required for knight to keep his metal knight color, and not go totally white
		clr = soBaddie.sprMain.color;
		clr.r = maxred;
		clr.g = percent*maxgreen;
		clr.b = percent*maxblue;
		soBaddie.sprMain.SetColor(clr);
	}

	// change to soft blue for ice
	private void SetBossIceColor()
	{
		if (debugSetPixel==true) return; // no color change when in debug mode
		clr = soBaddie.sprMain.color;
		clr.r = 0.4f;
		clr.g = 0.4f;
		clr.b = 1f;
		soBaddie.sprMain.SetColor(clr);
	}

	//main Update called from GameLevel every frame
	public void Update()
	{
		// dont update if dead
		if (dead || bRemove==true) return;
			
		// do attacking if its time
		if (hasAttack && attacking==false)
		{

		// Bosses with their own attack logic ignore the timer here. Their walk routines start
		// attacks themselves.
		if (main.time > nextAttack) 
			{
			switch(baddieType) // custom attack behavior per baddie
			{
				case BaddieType.mtnRider:
					break;
				case BaddieType.dnDusty:
					break;
				case BaddieType.iceAbominable:
					// The yeti must be stopped before Attack(), or the non-boss branch there would
					// not apply and it would keep moving during the throw.
					bStopWalking = true; // so it doesnt walk backwards during attack
					Attack();
					break;					
				case BaddieType.rvRocky:
					break;
				case BaddieType.lvDevilPig:
					break;
    				default: // normal walk & attack behavior
					Attack();
					break;
			}
		}
		}
		

		// DOT updates (frostbite/flamable)
		if (main.time > nextDotUpdate)
		{
			// (100/dotFPS)/100 equals 1/dotFPS. For example, dotFPS 2 gives a tick every 0.5 s.
			nextDotUpdate = main.time + (100f/dotFPS)/100f;
			DOTApply();
		}

		// tells arrows if the sprite object was moved and they need to also move
		bUpdateAttachedArrows = false;

		// walking
		if (main.time > nextWalk)
		{
			bUpdateAttachedArrows = true;
			// Same as above with walkFPS. For example, walkFPS 20 gives a step every 0.05 s, and
			// walkSpeed 20 moves 1 unit per step, so 20 units per second.
			nextWalk = main.time + (100f/walkFPS)/100f;
			switch(baddieType) // custom walk behavior per baddie
			{
				case BaddieType.mtnRider:
					WalkMtnRider();
					break;
				case BaddieType.dnDusty:
					WalkDnDusty();
					break;
				case BaddieType.iceAbominable:
					WalkIceAbominable();
					break;					
				case BaddieType.rvRocky:
					WalkRvRocky();
					break;
				case BaddieType.lvDevilPig:
					WalkLvDevilPig();
					break;
				case BaddieType.lvSpikeShield:
					break;
    				default: Walk(); break;
			}
		}

		// animation update (need separate timing update since the baddies walk maxspeed is animation dependant, but animation is separate from walk rate)
		if (main.time > nextAnimate) 
		{
			bUpdateAttachedArrows = true;
			// Animation has its own timer, so frame rate and walk rate can be tuned separately.
			nextAnimate = main.time + animateSpeed;
			AnimateWalk();
		}
		
		// update arrows if ness.
		if (bUpdateAttachedArrows == true) UpdateAttachedArrows();
			
		// feedback overlays (frost, fire, etc) make sure they match the baddies position
		OverlayAnimate();
		// Removal runs after animation so overlays flagged this frame are destroyed before the
		// next one.
		OverlayRemove(); // checks if different feedback overlays should be removed
	}
	
	// since variable trails of arrows are attached to the moving baddies, their positions have to be updated afterwards separately
	// this is based if a boolean bUpdateAttachedArrows is true in the Update function
	private void UpdateAttachedArrows()
	{
		// first, remove arrows marked for removal (done in here for simplicity, since a baddie updates the arrows its being hit by)
		// resets numerous times through single array, so get around that with a flag
		bFound = false;
		// Removing from an ArrayList shifts later entries. The scan therefore restarts after every
		// removal until a full pass removes nothing.
		while (true)
		{
			bFound = false;
			for (ai = 0; ai < arrowsInMe.Count; ai++)
			{
				arrowShot = (ArrowShot)arrowsInMe[ai];
				if (arrowShot.bRemove)
				{
					arrowsInMe.Remove(arrowShot);
					bFound = true; // go through while loop again
					break; // go through for loop again
				}
			}
			
			// couldnt find anymore so exit
			if (!bFound) break; 
		}


		for (ai = 0; ai < arrowsInMe.Count; ai++)
		{
			asArrow = (ArrowShot)arrowsInMe[ai];
			if (asArrow.bRemove) continue; // skip this one if it was marked for removal
						
			asArrow.soArrow.sprMain.Transform();
		}
	}
	
	
#region WALK
	// works out the ground height under the baddie, shared between the walks
	private void WalkAll()
	{
		if (dead) return;
	  	if (attacking) return;
		if (bStopWalking) return;
		
		// Beyond the right edge, the height of the last terrain column is used, so an off-screen x
		// never indexes past the end of terrainHeights.
		if (soBaddie.trnMain.position.x > main.screenWidth - 1) terrainYPos = main.terrainHeights[main.screenWidth - 1]; // to avoid a little ways offscren going negative crash
		else terrainYPos = main.terrainHeights[Util.Int(soBaddie.trnMain.position.x)];
		// The sprite's centre sits half its scaled height above the terrain. The scale uses x,
		// which matches y because ScaleXY sets both. The -2 puts the feet on the dirt.
		groundYPos = terrainYPos + soBaddie.sprMain.height/2*soBaddie.trnMain.localScale.x-2; //-2 to make standardize all hits being on the dirt instead of the grass
	}

	// default walk behavior if non specified
	private void Walk()
	{
		int aheadOf = 0; // offset ahead of the baddie used to look up the terrain height
	  	if (dead) return;
	  	if (attacking) return;
		if (bStopWalking) return;
		
		if (soBaddie.trnMain.position.x + aheadOf > main.screenWidth - 1) terrainYPos = main.terrainHeights[main.screenWidth - 1]; // to avoid a little ways offscren going negative crash
		else terrainYPos = main.terrainHeights[Util.Int(soBaddie.trnMain.position.x + aheadOf)];
		groundYPos = terrainYPos + soBaddie.sprMain.height/2*soBaddie.trnMain.localScale.x-2; //-2 to make standardize all hits being on dirt instead of grass

		if (flying == false)
		{
			
			// Ground walkers stop at a random 1 to 9 units past towerRightX, so neighbours don't
			// line up exactly.
			if (soBaddie.trnMain.position.x < main.gameLevel.towerRightX+Random.Range(1, 10))
			{
				bStopWalking = true; // reached the tower, stop walking
				return;
			}

			// Frozen ground baddies do not move. Hopping ones move three times as far per step and
			// leave y to the hop coroutine.
			if (isFrozen == 0 && bHopping == false) soBaddie.MoveXYInt(soBaddie.trnMain.position.x + -(walkSpeed / walkFPS), groundYPos, true);
			if (isFrozen == 0 && bHopping == true) soBaddie.MoveXInt(soBaddie.trnMain.position.x + -(walkSpeed*3 / walkFPS), true); // faster for hop
		}
		else // flying walk
		{
			// frozen flyers drop down to the ground
			if (isFrozen > 0)
			{
				// A frozen flyer drops 20 units per walk step until it reaches the ground,
				// drifting right by 3 steps' worth each time.
				yPos = soBaddie.trnMain.localPosition.y-20;
				yPos = Mathf.Max(yPos, groundYPos);
				if (yPos != groundYPos) soBaddie.MoveXYInt(soBaddie.trnMain.position.x + (walkSpeed / walkFPS)*3, yPos, true);
				else soBaddie.MoveXYInt(soBaddie.trnMain.position.x, yPos, true); // dont walk left or right when at floor

				// update overlay, so it goes down as the baddie goes down as well
				for (ai = 0; ai < arrowOverlays.Count; ai++)
				{
					ao = (ArrowOverlay)arrowOverlays[ai];
					if (ao.arrowType == ArrowType.frost)
					{
						ao.so.sprMain.Transform();
					}
				}
			}
			else
			{
				// go up and down the map
				if (flyingUP == true) yPos = soBaddie.trnMain.localPosition.y+1;
				else yPos = soBaddie.trnMain.localPosition.y-1;
				
				// no going down slopes with groundYPos
				yPos = Mathf.Max(yPos, groundYPos);
				if (yPos <= groundYPos) flyingUP = true;

				
				if (flyingReverse == true)
				{
					// Subtracting a negative moves right. Reversed flyers head back until they
					// pass the right edge, then turn toward the tower again.
					soBaddie.MoveXYInt(soBaddie.trnMain.position.x - -(walkSpeed / walkFPS), yPos, true);
					if (soBaddie.trnMain.position.x > main.screenWidth) flyingReverse = false; // come back
				}
				else
				{
					soBaddie.MoveXYInt(soBaddie.trnMain.position.x + -(walkSpeed / walkFPS), yPos, true);
					if (soBaddie.trnMain.position.x < main.gameLevel.towerRightX+Random.Range(1, 10)) flyingReverse = true; // go back right
	            	}

	            	// flyers can change directions randomly from world 2 on
				if (flying == true && Random.Range(0, 50) == 0 && main.gameLevel.gameLand >= GameLand.ice) flyingReverse = !flyingReverse;

				// flyers can switch up/down randomly from world 2 on
				if (flying == true && Random.Range(0, 50) == 0 && main.gameLevel.gameLand >= GameLand.ice) flyingUP = !flyingUP;

				// These limits are checked last, so they override a random flip that would carry
				// the flyer past its band.
				if (soBaddie.trnMain.localPosition.y >= flyingMaxY) flyingUP = false;
	            		if (soBaddie.trnMain.localPosition.y <= flyingMinY) flyingUP = true;
			}

            	}
            	
             // About 1 walk step in 25 may start a hop, but never within 150 units of the left
             // edge and never while a hop is running.
             if (baddieType == BaddieType.rvPebbles && Random.Range(0, 25) == 0)   // checks 1 in 25 times
            {
                if (soBaddie.trnMain.position.x > 150f && bHopping == false)  // dont hop too close to the tower
                     {
                         main.StartCoroutine(HopCR(groundYPos));
                     }
                
            }

	}
	
	// hop up and back down to the ground
	IEnumerator HopCR(float gnd)
	{
	  // While bHopping is set, Walk moves only x and this coroutine owns y.
	  bHopping = true;
	  
	  // Rise rate is 1 to 5 per step, so the peak is at most 9×5 = 45 above the ground.
	  int iRisePer = Random.Range (1, 6);
        for (int iStep = 0; iStep < 20; iStep++)
        {
            if (iStep < 10)
            {
                if(soBaddie != null) soBaddie.MoveYInt(((groundYPos+(iStep*iRisePer))),true); // go up
                yield return new WaitForSeconds(.015f);
            }
            else
            {
                if(soBaddie != null)
                {
 		  	        // The descent stops stepping once within 3 units of the ground, so the
 		  	        // remaining loop iterations pass without waiting.
 		  	        if(soBaddie.trnMain.position.y-3 > groundYPos)
		  	        {
		  	            soBaddie.MoveYInt(((soBaddie.trnMain.position.y-(iRisePer))),true); // come back down
		  	            yield return new WaitForSeconds(.015f);
		  	        }
                }
                  
            }
        }
        
	  bHopping = false;
	}

	private void WalkMtnRider()
	{
		UpdateBossHPBar();
		
		if (walkSpeed > 0) // still moving toward the tower
		{
			xPos = soBaddie.trnMain.position.x + -(walkSpeed / walkFPS);
			soBaddie.MoveXYInt(Util.Int(xPos), GetGroundHeight(Util.Int(xPos), soBaddie), true);
		}
		
		// small chance to start a charge, or always charge when close
         int gallopRand = Random.Range(1, 60);
		if (attacking == false)
		{
		  	// The rider charges from below x 375: always below 225, otherwise with a 1 in 59
		  	// chance per step. A charge sets walkSpeed to 180.
		  	if (soBaddie.trnMain.position.x < (375f))
			{
				if (soBaddie.trnMain.position.x < (225f) || gallopRand == 1)
				{
					main.gameAudio.PlaySound(SoundFX.gallop);
					attacking = true;
					walkSpeed = 180f;
				}
			}
		}
		
		// crashed into the tower
		if (attacking)
		{
			// Setting walkSpeed to 0 makes this branch run once per crash. The recoil coroutine
			// restores speed and clears attacking.
			if (soBaddie.trnMain.position.x < 125f && walkSpeed > 0f) // sound and recoil only once
			{
				main.gameAudio.PlaySound(SoundFX.towerAxeHit);

				main.gameLevel.TowerDamage(baddieType);

				walkSpeed = 0f;

				main.StartCoroutine(MtnRiderRecoilCR());
			}
		}
	}
	
	// fling the manrider in the air, after a collision, turns off attacking at end
	IEnumerator MtnRiderRecoilCR()
	{
		// up starts at 16 and falls by 1 per step, giving an arc. It is pinned to 0 if the next
		// move would go below the ground. 36 steps at +9 push the rider 324 units right.
		int up = 16;
		int rot = 0;
		for (int x = 0; x < 36; x++)
		{
			if (soBaddie==null) yield break; // game ended

			up--;
			WalkAll(); // does com stuff like figure the terrain underneath them
			if (soBaddie.trnMain.position.y+up < GetGroundHeight(Util.Int(soBaddie.trnMain.position.x), soBaddie)) up = 0;
			
			// move in an arc up into the sky while spinning around like in a hammer toss
			// move them slightly to the right so its different than baddies simply running into tower
			soBaddie.MoveXYInt(soBaddie.trnMain.position.x+9, soBaddie.trnMain.position.y+up, true);

			rot -= 10;
			soBaddie.Rotate(rot, true);

			yield return new WaitForSeconds(.015f);
		}

		walkSpeed = 20f; // back up to normal speed
		attacking = false; // attacking in here
	}


	// Dunesylvania behavior

	private void WalkDnDusty()
	{
		UpdateBossHPBar();
		
		xPos = soBaddie.trnMain.position.x + -(walkSpeed / walkFPS);
		soBaddie.MoveXYInt(Util.Int(xPos), GetGroundHeight(Util.Int(xPos), soBaddie), true);

		// going between 225 and 425, reverse walk if goes past or this is a flinged object
		int dustBackupRand = Random.Range(1, 50);
		// Dusty paces between x 225 and 425, reversing at either edge. He also turns at random, or
		// always while attacking, as long as he is left of 420.
		if ((soBaddie.trnMain.position.x < 225 && walkSpeed > 0) || (soBaddie.trnMain.position.x > 425 && walkSpeed < 0)) walkSpeed = -walkSpeed; // go back other direction
		else if (dustBackupRand == 1 || attacking == true) // 1 in 49 chance to switch directions, or always when attacking
		{
			if (soBaddie.trnMain.position.x < 420) walkSpeed = -walkSpeed; // keeps him within the full attack range
		}
		
		// 1 in 44 chance to attack
		dustBackupRand = Random.Range(1, 45);
		// A 1 in 44 chance per walk step to spawn a minion while left of 420.
		if (dustBackupRand == 1 && attacking == false)
		{
			if (soBaddie.trnMain.position.x < 420) // keeps him within the full attack range
			{
				attacking = true;
				main.StartCoroutine(DnDustySpawnBaddieCR());
			}
		}
	}
	
	/// <summary>
	/// While set, Attack() returns at once, so a flung baddie cannot start an attack mid-air.
	/// </summary>
	bool bFling = false;	//sentry bool to exclude attack functions while in coroutine
	int iRand;
	
	// flings this baddie in a tiny arc
	public IEnumerator flingCR()
	{
		// Stopping the walk hands movement to this coroutine until it lands or finishes.
		bStopWalking = true;

		bFling = true;

		int up = 16;
		int iTotalRotation = 0;
		// The drift per step is -3 to 2, because the int range excludes 3. It is forced to 0 near
		// the tower so the baddie is never flung past x 125.
		int iDrift = Random.Range(-3,3);
		int iRotPer = -20; // rotate in degrees
		for (int x = 0; x < 100; x++) // while in the air
		{
			if (soBaddie==null) // game ended
			{
				attacking = false;
				break;
			}

			up--;
		
			// hit the ground if down to it
			float terYPos = 0f;
			if (soBaddie.trnMain.position.x > main.screenWidth - 1) terYPos = main.terrainHeights[main.screenWidth - 1]; // to avoid a little ways offscren going negative crash
			else terYPos = main.terrainHeights[Util.Int(soBaddie.trnMain.position.x)];
			terYPos = terYPos + soBaddie.sprMain.height/2*soBaddie.trnMain.localScale.x-2; //-2 to make standardize all hits being on the dirt instead of the grass

			// in the air and fling, stop down y pos
			if (up == -2)
			{
				// Flying types stop falling two steps after the peak and fly on from there instead
				// of landing.
				if (baddieType == BaddieType.dnVulture || baddieType == BaddieType.rvBatty  || baddieType == BaddieType.lvDevilBat)
				{
					up = 0;
					bStopWalking = false; // resume moving, slowly
				}
			}
		
			if (soBaddie.trnMain.position.y+up < terYPos)  // hit the ground
			{
				up = 0;

				bStopWalking = false; // resume moving, slowly
			}
			else
			{
				if (soBaddie.trnMain.position.x + iDrift < 125f) iDrift = 0;
				soBaddie.MoveXYInt(soBaddie.trnMain.position.x+iDrift, soBaddie.trnMain.position.y+up, true);
			}

			// rotate upside down
			if (iTotalRotation > -740)
			{
				soBaddie.Rotate(iTotalRotation, true);
				iTotalRotation += iRotPer;
			}

			// Fast devices wait longer per step, so the arc takes more real time there.
			if (main.bFastDevice)
				yield return new WaitForSeconds(.03f); // slow down these baddies a bit
			else
				yield return new WaitForSeconds(.015f); // slow down these baddies a bit
		}

		bStopWalking = false; // resume moving, slowly
		bFling = false;
	}

	// spawn an random baddie when attacking
	IEnumerator DnDustySpawnBaddieCR() // set attacking = false after 70% of the flight
	{
		main.gameAudio.PlaySound(SoundFX.dnDustyAttack);

		// random new baddie
		BaddieType bt = BaddieType.dnDusty;
		// The int range 1..5 gives 1 to 4, so one of the four desert types is always picked.
		switch(Random.Range(1, 5))
		{
			case 1: bt = BaddieType.dnMummy; break;
			case 2: bt = BaddieType.dnVulture; break;
			case 3: bt = BaddieType.dnSandChick; break;
			case 4: bt = BaddieType.dnBigRed; break;
		}

		// create
		Baddie spawn = main.gameLevel.BaddiesAddSingle(bt);


		spawn.soBaddie.MoveXY(soBaddie.trnMain.position.x, soBaddie.trnMain.position.y, true);		
		// The spawn is held in place so its own Walk does not fight the arc below.
		spawn.bStopWalking = true; // so it doesnt walk backwards during attack

		int up = 16;
		int iTotalRotation = 0;
		int iDrift = Random.Range(-4,7);
		int iRotPer = -20; // rotate in degrees
		for (int x = 0; x < 100; x++) // while in the air
		{
			// hit the ground if down to it
			if (x == 70) attacking = false;
			if (spawn.soBaddie==null) // game ended
			{
				attacking = false;
				break;
			}
			up--;
			float terYPos = 0f;
			if (spawn.soBaddie.trnMain.position.x > main.screenWidth - 1) terYPos = main.terrainHeights[main.screenWidth - 1]; // to avoid a little ways offscren going negative crash
			else terYPos = main.terrainHeights[Util.Int(spawn.soBaddie.trnMain.position.x)];
			terYPos = terYPos + spawn.soBaddie.sprMain.height/2*spawn.soBaddie.trnMain.localScale.x-2; //-2 to make standardize all hits being on the dirt instead of the grass

			// in the air and fling, stop down y pos
			if (up == -2)
			{
				if (spawn.baddieType == BaddieType.dnVulture)
				{
					up = 0;
					spawn.bStopWalking = false; // resume moving, slowly
				}
			}
		
			if (spawn.soBaddie.trnMain.position.y+up < terYPos)  // hit the ground
			{
				up = 0;
				spawn.bStopWalking = false; // resume moving, slowly
			}
			else
			{
				if (spawn.soBaddie.trnMain.position.x + iDrift < 125f) iDrift = 0;
				spawn.soBaddie.MoveXYInt(spawn.soBaddie.trnMain.position.x+iDrift, spawn.soBaddie.trnMain.position.y+up, true);
			}

			// rotate upside down
			if (iTotalRotation > -740)
			{
				spawn.soBaddie.Rotate(iTotalRotation, true);
				iTotalRotation += iRotPer;
			}

			if (main.bFastDevice)
				yield return new WaitForSeconds(.03f); // slow down these baddies a bit
			else
				yield return new WaitForSeconds(.015f); // slow down these baddies a bit


		}
		
		spawn.bStopWalking = false; // resume moving, slowly

		// wait until out of being Frozen to resume movement (try again 0.15 seconds at a time
		while (isFrozen > 0) yield return new WaitForSeconds(.15f);
	}

//ICE behavior
	private void WalkIceAbominable()
	{
		UpdateBossHPBar();
		
		xPos = soBaddie.trnMain.position.x + -(walkSpeed / walkFPS);
		if(attacking == false && bStopWalking == false)
		{
			soBaddie.MoveXYInt(Util.Int(xPos), GetGroundHeight(Util.Int(xPos), soBaddie), true);
		}	
		if(bStopWalking == true && attacking == false)
		{
			soBaddie.MoveXYInt(soBaddie.trnMain.position.x +(10), GetGroundHeight(Util.Int(soBaddie.trnMain.position.x+10), soBaddie), true);
			// After its throw, the yeti backs off 10 units per step until it reaches a random x
			// from 420 to 474, then walks in again. Below x 180 it stops and attacks.
			if(soBaddie.trnMain.position.x >= Random.Range(420,475))
			{
				bStopWalking = false;
			}
		}
		if(soBaddie.trnMain.position.x < 180)
		{
			bStopWalking = true;
			attacking = true;
		}
	}

	//Red Rock
	private void WalkRvRocky()
	{
		UpdateBossHPBar();

		// periodically go in and out of ground
		iRand = Random.Range(1, 50);
		// A 1 in 49 chance per walk step to surface, or to go under once a boulder is done.
		if (iRand == 1) // 1 in 49
		{
			if (bossState == BossState.inGround || bossState == BossState.done) // attack/rolling happens when emerging back out to surface
			{
				main.StartCoroutine(rvRockyInOutGroundCR());
			}
		}

		if (bossState == BossState.rolling || bossState == BossState.done)
		{
			xPos = soBaddie.trnMain.position.x + -(walkSpeed / walkFPS);
			// While rolling and after a boulder, Rocky walks left to x 200, then the in/out coroutine is started.
			if(soBaddie.trnMain.position.x > 200)
			{
				soBaddie.MoveXYInt(Util.Int(xPos), GetGroundHeight(Util.Int(xPos), soBaddie), true);
			}
			else
			{
				main.StartCoroutine(rvRockyInOutGroundCR());
			}
		}
	}

	IEnumerator rvRockyInOutGroundCR()
	{
		SpriteObject soDirt = new SpriteObject();
		soDirt.Init(main,smBaddies);
		soDirt.CreateSprite("dirt",146, 160,877,628,-200,-200,10);

		//emerge from ground
		if (bossState == BossState.inGround)
		{
			main.gameAudio.PlaySound(SoundFX.rvRockyEmerge);
			bossState = BossState.emergingGround;

			int emergeX = Random.Range(225,475);

			soDirt.MoveXYInt(emergeX, GetGroundHeight(emergeX, soBaddie) - 20, true);

			// The visible height of the sprite grows 4 texture rows per step for 40 steps, to 160,
			// so Rocky rises out of the dirt.
			soBaddie.ChangeUVMap(146, 0, 0, 627);
			soBaddie.MoveXYInt(emergeX, GetGroundHeight(emergeX, soBaddie) - 5, true);

			for (int i = 0; i < 40; i++)
			{
				if (soBaddie==null) yield break;

				soBaddie.ChangeUVMap(146, i*4, 0, 627);

				soBaddie.MoveXYInt(emergeX, GetGroundHeight(emergeX, soBaddie) - 5, true);

				yield return new WaitForSeconds(.015f);
			}

			bossState = BossState.rolling;
			attacking = true;
		}

		// or go back in
		else if (bossState == BossState.done)
		{
			main.gameAudio.PlaySound(SoundFX.rvRockyEmerge);
			bossState = BossState.emergingGround;
			soDirt.MoveXY(soBaddie.trnMain.position.x, GetGroundHeight(Util.Int(soBaddie.trnMain.position.x), soBaddie)-20, true);

			for (int i = 40; i > 0; i--)
			{
				if (soBaddie==null) yield break;

				soBaddie.ChangeUVMap(146, i*4, 0, 627);
				soBaddie.MoveXYInt(soBaddie.trnMain.position.x, GetGroundHeight(Util.Int(soBaddie.trnMain.position.x), soBaddie)-5, true);

				yield return new WaitForSeconds(.015f);
			}

			// He is parked off-screen, with the full 160-row frame restored for the next
			// emergence.
			soBaddie.MoveXYInt(-300, -300, true); // put him elsewhere so he doesnt drag the dirt cloud
			soBaddie.ChangeUVMap(146, 160, 0, 627);
			bossState = BossState.inGround;
		}

		// fade out the dirt
		for (int a = 0; a < 10; a++)
		{
			if (soDirt==null) yield break;

			clr = soDirt.sprMain.color;
			// The dirt alpha goes from 1.0 down to 0.1 over 10 steps, then the sprite is
			// destroyed.
			clr.a = (100f-a*10f)/100f;
			soDirt.sprMain.SetColor(clr);

			yield return new WaitForSeconds(0.01f);
		}
		soDirt.DestroySprite();
	}

	// rolling boulder
	IEnumerator rvRockyRollBoulderCR()
	{
		main.gameAudio.PlaySound(SoundFX.rvRockyAttack);

		bossState = BossState.rolling;
		SpriteObject soRock = new SpriteObject();
		soRock.Init(main,smBaddies);
		soRock.CreateSprite("Boulder",53, 50,590,414,-200,-200,0);

		int rot = 0;

		// start the boulder just in front of the boss
		soRock.MoveXY(soBaddie.trnMain.position.x-50, GetGroundHeight(Util.Int(soBaddie.trnMain.position.x-50), soBaddie)-80, true);
		soRock.zorder = 100000;
		soRock.sprMain.SetDrawLayer(100000);

		// roll across to the left
		while (soRock.trnMain.position.x > 125)
		{
			if (soRock==null) yield break; // game ended

			soRock.MoveXY(soRock.trnMain.position.x-5, GetGroundHeight(Util.Int(soRock.trnMain.position.x-5), soBaddie)-80, true);
			soRock.Rotate(rot, true);
			rot += 20;

			yield return new WaitForSeconds(.015f);
		}

		main.gameLevel.TowerDamage(baddieType);
		soRock.DestroySprite();
		bossState = BossState.done;
	}
	
	
	// gets the height of this point on the map to walk on
	public int GetGroundHeight(int x, SpriteObject soB)
	{
		float terYPos;
		// Any x outside the screen, on either side, uses the last terrain column, so the array
		// index stays in range.
		if (x > main.screenWidth - 1 || x < 0) terYPos = main.terrainHeights[main.screenWidth - 1]; // to avoid a little ways offscren going negative crash
		else terYPos = main.terrainHeights[x];
		terYPos = terYPos + soB.sprMain.height/2*soB.trnMain.localScale.x-2; //-2 to make standardize all hits being on the dirt instead of the grass

		// custom 'offsets' per baddie so they look like they are standing on the ground and not floating
		switch(baddieType)
		{
			// Boss sprites are lowered 12 units so they look grounded.
			case BaddieType.mtnRider: terYPos = terYPos - 12; break;
			case BaddieType.dnDusty: terYPos = terYPos - 12; break;
			case BaddieType.iceAbominable: terYPos = terYPos - 12; break;
			case BaddieType.rvRocky: terYPos = terYPos - 12; break;
			case BaddieType.lvDevilPig: terYPos = terYPos - 12; break;
		}

		return Util.Int(terYPos);
	}

// Devil Pig (LV Level)
	// basically just switch from walk/attack mode
	private void WalkLvDevilPig()
	{
		UpdateBossHPBar();
		
		// While teleporting, the coroutine owns position and fade.
		if (bossState == BossState.teleporting) return;

		// 1 in 59 chance to go throw boulder
		iRand = Random.Range(1, 60);
		// A 1 in 59 chance per walk step to throw a boulder, when left of 450 and not frozen.
		if (iRand == 1 && attacking == false)
		{
			if (soBaddie.trnMain.position.x < 450 && isFrozen == 0)
			{
				attacking = true;
				currentWalkFrame = 1;
			}
		}

		if (attacking == false && bSpikeOut == false)
		{
			// 1 in 199 chance to teleport
			iRand = Random.Range(1, 200);
			if (iRand == 1)
			{
				if (soBaddie.trnMain.position.x < 470)
				{
					main.StartCoroutine(lvDevilPigTeleportCR());
					return;
				}
			}

			xPos = soBaddie.trnMain.position.x + -(walkSpeed / walkFPS);
			if(soBaddie.trnMain.position.x > 250)
			{
				soBaddie.MoveXYInt(Util.Int(xPos), GetGroundHeight(Util.Int(xPos), soBaddie), true);
			}
			else
			{
				main.StartCoroutine(lvDevilPigTeleportCR());
			}
		}

	}



	// throw boulder
	private IEnumerator lvDevilPigAttackCR()
	{
		SpriteObject soRock = new SpriteObject();
		soRock.Init(main,smBaddies);
		soRock.CreateSprite("Boulder",68, 68,578,408,100,100,0);

		int iRot = 10;

		// put the boulder at the top
		soRock.MoveXY(Random.Range(250,280), Random.Range(320,400), true);
		soRock.zorder = 100000;
		soRock.sprMain.SetDrawLayer(100000);

		// fall down to the left
		while (soRock.trnMain.position.y > GetGroundHeight(100, soRock)-20)
		{
			if (soRock==null) yield break; // game ended

 			soRock.MoveXYInt(soRock.trnMain.position.x-5, soRock.trnMain.position.y-8, true);
			soRock.Rotate(iRot, true);
			iRot += 10;

			yield return new WaitForSeconds(.015f);
		}

		main.gameLevel.TowerDamage(baddieType);
		soRock.DestroySprite();
		attacking = false;
	}

	// spike shield pops out of the ground in front of the boss
	private IEnumerator lvDevilPigBlockCR()
	{
		bSpikeOut = true;
		Baddie spike = main.gameLevel.BaddiesAddSingle(BaddieType.lvSpikeShield);
		// The spike is placed 70 units in front of the pig and grows 4 rows per step for 50 steps,
		// up to 200. It stays 0.8 s, then shrinks back.
		int x = Util.Int(soBaddie.trnMain.position.x - 70);

		spike.soBaddie.ChangeUVMap(64, 0, 576, 207);

		spike.soBaddie.MoveXYInt(x, GetGroundHeight(x, spike.soBaddie) - 15, true);

		// pop out
		for (int i = 0; i < 50; i++)
		{
			if(spike==null) yield break;
			if(spike.soBaddie==null) yield break;

			spike.soBaddie.ChangeUVMap(64, i*4, 576, 207);
			spike.soBaddie.MoveXYInt(x, GetGroundHeight(x, spike.soBaddie) - 15, true);

			yield return new WaitForSeconds(.015f);
		}

		yield return new WaitForSeconds(0.8f);

		// pop in
		for (int i = 50; i > 0; i--)
		{
			if(spike==null) yield break;
			if(spike.soBaddie==null) yield break;

			spike.soBaddie.ChangeUVMap(64, i*4, 576, 207);
			spike.soBaddie.MoveXYInt(x, GetGroundHeight(x, spike.soBaddie) - 15, true);

			yield return new WaitForSeconds(.015f);
		}

		if(spike.soBaddie!=null)spike.soBaddie.DestroySprite();
		if(spike!=null)spike.Destroy();

		bSpikeOut = false;
	}

	// teleport away
	private IEnumerator lvDevilPigTeleportCR()
	{
		bossState = BossState.teleporting;

		clr = soBaddie.sprMain.color;
		Color clrHPBar = soBossHPBack.sprMain.color;

		// Boss and HP bar fade together over 11 steps of 0.03 s, with alpha going from 1.0 to 0.0.
		// The pig then reappears at a random x from 350 up to screenWidth.
		for (int i = 0; i <= 10; i++)
		{
			if(soBaddie==null) yield break;
			if(soBossHPBack==null) yield break;
			if(soBossHPOverlay==null) yield break;

			clr.a = (100 - i*10)/100f;
			clrHPBar.a = (100 - i*10)/100f;

			soBaddie.sprMain.SetColor(clr);
			soBossHPBack.sprMain.SetColor(clrHPBar);
			soBossHPOverlay.sprMain.SetColor(clrHPBar);

			yield return new WaitForSeconds(0.03f);
		}

		int x = Random.Range(350, main.screenWidth);
		soBaddie.MoveXYInt(x, GetGroundHeight(x, soBaddie) - 12, true);

		yield return new WaitForSeconds(0.5f);

		clr = soBaddie.sprMain.color;
		clrHPBar = soBossHPBack.sprMain.color;
		for (int i = 0; i <= 10; i++)
		{
			if(soBaddie==null) yield break;
			if(soBossHPBack==null) yield break;
			if(soBossHPOverlay==null) yield break;

			clr.a = (i*10)/100f;
			clrHPBar.a = (i*10)/100f;
			
			soBaddie.sprMain.SetColor(clr);
			soBossHPBack.sprMain.SetColor(clrHPBar);
			soBossHPOverlay.sprMain.SetColor(clrHPBar);

			yield return new WaitForSeconds(0.03f);
		}

		bossState = BossState.done;
	}

#endregion
	
#region FRAME ANIMATION

	// advances the walk or attack animation frame, and triggers attacks when the attack animation finishes
	private void AnimateWalk()
	{
		// Frozen non-bosses keep their current frame. Bosses keep animating while frozen.
		if (isFrozen > 0 && boss == false) return; // stop animating while the baddie is an ice cube
		
		if (baddieType == BaddieType.rvRocky && bossState == BossState.emergingGround)
		{
			// While Rocky is emerging, he is held on the first attack frame and the counter stays
			// at 1.
			soBaddie.ChangeFrame(attackTexX + soBaddie.screenWidth*0, attackTexY);
			currentWalkFrame = 1;
			return;
		}
		else if (bStopWalking == true && attacking == false) // stopped walking, but not attacking ATM, switch visually
		{
			soBaddie.ChangeFrame(soBaddie.texX + soBaddie.screenWidth*(currentWalkFrame-1), soBaddie.texY);
			return;
		}
		else if (attacking == true) // attacking, but bStopWalking doesnt have to be true since other baddies can attack and keep walking
	    {
			soBaddie.ChangeFrame(attackTexX + soBaddie.screenWidth*(currentWalkFrame-1), attackTexY);
		}
		else if(bSpikeOut == false) // regular walking
		{
			soBaddie.ChangeFrame(soBaddie.texX + soBaddie.screenWidth*(currentWalkFrame-1), soBaddie.texY);
		}

		// The penguin fires at the start of its attack animation instead of at the end, then is
		// removed when the animation ends.
		if (attacking == true && currentWalkFrame == 1 && baddieType == BaddieType.icePenguin) AttackActual(); // special case for penguin, attack first then explode (skip attacking below)

		currentWalkFrame++; // go to next animation frame
		
		// attack and walk animations have their own frame counts
		if (attacking == true) iFrames = attackFrames;
		else iFrames = walkFrames;
		// currentWalkFrame runs from 1 to iFrames and wraps to 1. The attack fires on that wrap
		// for regular baddies.
		if (currentWalkFrame > iFrames)
		{
			currentWalkFrame = 1;
			if (attacking == true && boss == false && baddieType != BaddieType.icePenguin) AttackActual(); // does ACTUAL attack, fire arrow or dowse tower in damage

			// regular baddies stop attacking after reaching the last attack frame
			if (attacking == true && boss == false)
			{
			if (baddieType == BaddieType.icePenguin) // special death
			{
				dead = true;
				bRemove = true;
			}
				
				AttackSetNext(); // sets up attacking variable to resume attacking up againn
				attacking = false;
			}

			// Bosses keep attacking set after the wrap, and their own attack routine takes over
			// from here.
			if (attacking == true && baddieType == BaddieType.iceAbominable)
			{
				AttackIceAbominable();
			}

			if (attacking == true && baddieType == BaddieType.rvRocky)
			{
				AttackRvRocky();
			}
			
			if (attacking == true && baddieType == BaddieType.lvDevilPig)
			{
				AttackLvDevilPig();
			}
		}
	}
	
#endregion


#region ARROW FEEDBACK: DOT damage, frost freeze, fire burns, ETC

// wiggle the arrows inside the baddie randomly
	private void WiggleArrow()
	{
		if (arrowsInMe.Count == 0) return;
		if (isFrozen > 0) return;
		
		for (ai = 0; ai < arrowsInMe.Count; ai++)
		{
			asArrow = (ArrowShot)arrowsInMe[ai];
			if (asArrow.bRemove) continue;
			// The int range 1..3 gives 1 or 2, so each arrow wiggles half the time. The direction
			// alternates with each call.
			if (Random.Range(1, 3) != 1) continue; // 1 in 2 chance a particular arrow wiggles
			
			if (arrowWiggleState == true) asArrow.soArrow.trnMain.Rotate(new Vector3(0,0,arrowWiggleRand));
			else asArrow.soArrow.trnMain.Rotate(new Vector3(0,0,-arrowWiggleRand));
		}

		if (arrowWiggleState == true) arrowWiggleRand = Random.Range(10, 20);
		arrowWiggleState = !arrowWiggleState;
	}


	// shows the dot damage number
	private void ShowDotDamage(int damage)
	{
		
		main.gameLevel.gfDamage = new GameFeedback();
		main.gameLevel.gfDamage.Init(main);
		main.gameLevel.gfDamage.ShowDamage(damage, soBaddie.trnMain.position);
	}

	// frost bite/onfire from arrows
	private void DOTApply()
	{
		int damage;
		if (onFire > 0)
		{
			// Each tick takes 0.5 from the timer. With dotFPS 2 that is 1 per second, so onFire
			// and isFrozen count seconds only at that rate.
			onFire-= .5f;
			damage = main.gameLevel.GetDPSDamagePerInterval(ArrowType.fire, main.gameLevel.fireLevel);
			// Fire does 1.5× damage on ice land, for example 4 becomes 6, and 1 less on lava.
			// Frost below is the reverse.
			if (main.gameLevel.gameLand == GameLand.ice) damage = Mathf.RoundToInt(damage*1.5f);
			if (main.gameLevel.gameLand == GameLand.lava) damage = damage-1;
			TakeDamage(damage);
			ShowDotDamage(damage); // show the damage above baddies head when damage is occuring
		}

		if (isFrozen > 0)
		{
			isFrozen-= .5f;
			damage = main.gameLevel.GetDPSDamagePerInterval(ArrowType.frost, main.gameLevel.frostLevel);
			if (main.gameLevel.gameLand == GameLand.lava) damage = Mathf.RoundToInt(damage*1.5f);
			if (main.gameLevel.gameLand == GameLand.ice) damage = damage-1;
			TakeDamage(damage);
			// The number is shown only when the base frost damage is positive, so a frost level
			// with 0 damage freezes without showing a number.
			if (main.gameLevel.GetDPSDamagePerInterval(ArrowType.frost, main.gameLevel.frostLevel) > 0) ShowDotDamage(damage); // show the damage above baddies head when damage is occuring

			if (boss && isFrozen <= 0) soBaddie.ResetColor(); // reset boss to normal color once thaw finished
		}
		else
		{
			// A timer that went to or below 0 is clamped to 0 on the next tick. Checks elsewhere
			// compare against exactly 0.
			isFrozen = 0f; // keep it from going below 0
		}

	}

	// gets called when arrow hits baddie
	private void OverlayCreate(ArrowType arrowType)
	{
		// no overlays for these
		if (arrowType == ArrowType.normal || arrowType == ArrowType.volley) return;
		
		overlaypos = soBaddie.trnMain.position;
		ao = new ArrowOverlay();
		ao.Init(main);
		ao.CreateOverlay(arrowType, overlaypos, soBaddie);
		arrowOverlays.Add(ao);
		overlayOn = true;
		
		// reorder the main baddie so these overlays go behind
		main.gameLevel.baddieOverlayZOrder += 1;
		soBaddie.sprMain.drawLayer = main.gameLevel.baddieOverlayZOrder;

		// update phone drawing order
		smBaddies.SortDrawingOrder();
	}
	
	// makes sure overlays stay with sprites, and updates any animations (lightning bolt bouncing zig zag)
	private void OverlayAnimate()
	{
		if (arrowOverlays.Count == 0) return;
		
		for (ai = 0; ai < arrowOverlays.Count; ai++)
		{
			ao = (ArrowOverlay)arrowOverlays[ai];
			
			// dont show an ice overlay if its a boss
			if (boss == true && ao.arrowType == ArrowType.frost) ao.so.Hide();
			else ao.Animate();
		}
	}
	
	private void OverlayRemove()
	{
		if (arrowOverlays.Count == 0) return;
		for (ai = 0; ai < arrowOverlays.Count; ai++)
		{
			ao = (ArrowOverlay)arrowOverlays[ai];
			switch(ao.arrowType)
			{
				case ArrowType.frost:
					// Frost and fire overlays fade only when their timer is exactly 0. Lightning
					// fades every frame and ends itself.
					if (isFrozen == 0) ao.FadeOut();
					break;
				case ArrowType.fire:
				if (onFire == 0)
				    {
					ao.FadeOut();
				    }
					break;
				case ArrowType.lightning: ao.FadeOut();
					break;
			}
		}
		
		// remove the feedback overlays that are flagged to remove
		bFound = false;
		bSpawnLightning = false;
		while(true)
		{
			bFound = false;
			for (ai = 0; ai < arrowOverlays.Count; ai++)
			{
				ao = (ArrowOverlay)arrowOverlays[ai];
				if (ao.bRemove)
				{
					// When a lightning overlay finishes while jumps remain, one more jump is
					// queued. It is spawned after the loop so the list is not changed mid-scan.
					if (ao.arrowType == ArrowType.lightning && isLightning > 0) bSpawnLightning = true;

					arrowOverlays.Remove(ao);
					ao.Destroy();
					bFound = true;
					break;
				}
			}

			if (!bFound) break;
		}

		if (bSpawnLightning == true && dead == false) // done out here for removal issue
		{
			// Each finished bolt uses up one jump. For example, 3 jumps give the first bolt plus
			// two more, each one dealing lightning damage again.
			isLightning -= 1; // how many times to jump
			if (isLightning > 0)
			{
				OverlayCreate(ArrowType.lightning);
				TakeDamage(main.gameLevel.GetArrowDamage(ArrowType.lightning, main.gameLevel.lightningLevel));
			}
		}
	}

#endregion


//BOSS

	// boss decorations
	SpriteObject soBossHPBack; // back bar of red
	SpriteObject soBossHPOverlay; // front bar of green

	// create these when the boss is created
	public void CreateBossHPBar()
	{
		soBossHPBack = new SpriteObject();
		soBossHPBack.Init(main,main.smUI);
		soBossHPBack.CreateSprite("BossHPBack",84, 10 ,312,64, 
                                          Util.Int(soBaddie.trnMain.position.x), Util.Int(soBaddie.trnMain.position.y-80), 1);

		soBossHPOverlay = new SpriteObject();
		soBossHPOverlay.Init(main,main.smUI);
		soBossHPOverlay.CreateSprite("BossHPOverlay",84, 10, 312,54, 
                                             Util.Int(soBaddie.trnMain.position.x), Util.Int(soBaddie.trnMain.position.y-80), 2);
		soBossHPOverlay.zorder = 100;
		soBossHPOverlay.sprMain.SetDrawLayer(100);
	}
	
	// updates the health bar when the boss gets hurt
	public void UpdateBossHPBar()
	{
		// The bars may already be gone while the baddie still updates, so the method returns early
		// then.
		if (soBossHPBack == null && soBossHPOverlay == null) return; // removing all hp bars before baddie so watch out

		float maxWidth = 84f;
		// The bar width follows remaining health. For example, 15 of 30 hp gives 42 of 84 pixels,
		// and the bar is clamped at 0 once health goes negative.
		float barWidth = (float)hitpoints/(float)maxhitpoints*maxWidth;
		
		if (barWidth < 0) barWidth = 0;
		
		soBossHPBack.MoveXY(soBaddie.trnMain.position.x, soBaddie.trnMain.position.y+80, true); // works for any texture
		// The shrunk bar is shifted left by half the lost width, (84-42)/2 = 21 in the example
		// above, so its left edge stays fixed.
		soBossHPOverlay.MoveXY(soBaddie.trnMain.position.x-((maxWidth-barWidth)/2) + 2, soBaddie.trnMain.position.y+79, true);
		soBossHPOverlay.ChangeUVMap(Util.Int(barWidth), soBossHPOverlay.screenHeight, 312, 54);
		
	}

	// removes the baddie, its overlays and attached arrows, and the boss hp bars
	public void Destroy()
	{
		// removes any lingering overlays
		for (ai = 0; ai < arrowOverlays.Count; ai++)
		{
			ao = (ArrowOverlay)arrowOverlays[ai];
			ao.Destroy();
		}
		arrowOverlays.Clear();
		
		// remove attached arrows
		for (ai = 0; ai < arrowsInMe.Count; ai++)
		{
			asArrow = (ArrowShot)arrowsInMe[ai];
			if (!asArrow.bRemove)
			{
				// Arrows are unparented before the sprite is destroyed, so they are not taken with
				// it. Their own update then removes them.
				asArrow.soArrow.trnMain.parent = null; // detach parent
				asArrow.bRemove = true; // will remove itself in next update
			}
		}
		arrowsInMe.Clear();
		
		// The baddie leaves the main list before its sprite is destroyed, and soBaddie is then
		// nulled. Running coroutines check for that null to stop.
		main.baddieList.Remove(this);
		soBaddie.DestroySprite();
		soBaddie = null;

        if (boss)
        {
            // remove hp bars
            soBossHPBack.DestroySprite();
            soBossHPOverlay.DestroySprite();
            soBossHPBack = null;
            soBossHPOverlay = null;

        }
	}

}
