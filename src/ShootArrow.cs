/*
 * Turns an aim angle and power into arrow projectiles. The Fire overloads run FireCR as a
 * coroutine on main. FireCR works out how many arrows to release from the arrow type, volley level
 * and pandamania settings. It then calls Shoot once per arrow, 0.05 seconds apart, and stops early
 * when the level ends. Shoot randomizes and clamps the power, splits it into x and y velocity with
 * frame-rate compensation, and starts a new ArrowShot.
 */
using UnityEngine;
using System.Collections;

public class ShootArrow
{
	private	Main		main;

	/// <summary>
	/// Shoot divides incoming power by this first, so a power of 160 becomes 10 before inaccuracy
	/// and clamping.
	/// </summary>
	public int			subduePower = 16;
	public float		inaccuracy;
	public int			minimumPower;
	public int			maxPower = 200;
	/// <summary>
	/// Shoot multiplies velocity by this over 30, so 40 gives about 1.33 and 31 about 1.03.
	/// </summary>
	public float		arrowFPSCompensate;
	public BaddieType	baddieType;
	public bool			bFollowPath = false;
	
	/// <summary>
	/// When pandamaniaLevel is above 3, any pass other than 1 switches the fan to the upward spread
	/// from -68 degrees.
	/// </summary>
	public int pandamaniaPass = 1;

	/// <summary>
	/// True from before the first arrow until the loop finishes or breaks on level end.
	/// </summary>
	public bool shooting;

	// stored here to limit garbage collecting
	private float xScale;
	private float yScale;
	private	float vX;
	private	float vY;
	private float fpscomp;
	
	public void Init(Main csMain)
	{
		main = csMain;
		
		if(main.bFastDevice)
			arrowFPSCompensate = 40f;
		else
			arrowFPSCompensate = 31.0f;
	}

	public void Fire(int startx, int starty, float aimAngle, float aimPower, SpriteObject soPanda, ArrowType atType, int pandamaniaLevel)
	{		
		main.StartCoroutine(FireCR(startx, starty, aimAngle, aimPower, soPanda, atType, pandamaniaLevel));
	}
	
	/// <summary>
	/// Passing -1 means no start point was given; Shoot checks startx against -1 to set the
	/// pandamania flag and to pick the sound.
	/// </summary>
	public void Fire(float aimAngle, float aimPower, SpriteObject soPanda, ArrowType atType, int pandamaniaLevel)
	{		
		main.StartCoroutine(FireCR(-1, -1, aimAngle, aimPower, soPanda, atType, pandamaniaLevel));
	}
	
	public void Fire(float aimAngle, float aimPower, SpriteObject soPanda, int pandamaniaLevel)
	{
		Fire(aimAngle, aimPower, soPanda, main.arrowType, pandamaniaLevel);
	}


	IEnumerator FireCR(int startx, int starty, float aimAngle, float aimPower, SpriteObject soPanda, ArrowType atType, int pandamaniaLevel)
	{
		float vang = aimAngle;
		int arrows = 1;		
		if(atType==ArrowType.volley)
		{
			// Volley count is volleyLevel + 1, except that level 6 gives 12; a charged aim triples
			// it, so level 2 charged gives 9.
			arrows = main.gameLevel.volleyLevel + 1;
			if(main.gameLevel.volleyLevel == 6)
			{
				arrows = 12;
			}
			if(main.gameLevel.aimcharged)
			{
				arrows *= 3;
			}
		}
		
		if(atType==ArrowType.pandamonium)
		{
			main.pandaMonium = true;
			
			// Pandamonium takes on the current arrow type, falling back to pandamonium only for
			// the normal arrow.
			atType = main.arrowType;
			if(atType == ArrowType.normal)
				atType = ArrowType.pandamonium;
		
			arrows = main.gameLevel.iPandamaniaArrows;
		}
		
		shooting = true;

		for(int i=0; i<arrows; i++)
		{
			if(main.gameLevel.levelEnd)
			{
				break;
			}
			if(atType==ArrowType.volley)
			{
				// Each volley arrow is 2 degrees above the one before, so the third arrow (i = 2)
				// flies at aimAngle + 4.
				vang = aimAngle + (i*2);
			}
			if(pandamaniaLevel > 0)
			{
				// For pandamaniaLevel above zero the aim is fixed; the fan spreads 38 degrees downward
				// from 90, or 120 upward from -68.
				if(pandamaniaLevel <= 3 || pandamaniaPass == 1)
					aimAngle = 90f ;
				else
					aimAngle = -68f;
				
				// With 10 arrows at a low level, vang steps by 3.8 degrees, from 90 down to 55.8.
				if(pandamaniaLevel <= 3 || pandamaniaPass == 1)
					vang = aimAngle - (i*(38.0f/arrows));
				else
					vang = aimAngle + (i*(120.0f/arrows));
			}
			
			Shoot(startx, starty, vang, aimPower, soPanda, false, atType);
			
			if(arrows > 1)
			{
				main.gameLevel.aimArrow.RotatePanda(vang);
			}

			yield return new WaitForSeconds(0.05f);
			if(main.gameLevel.levelEnd)
			{
				break;
			}
		}
		shooting = false;
	}

	
	public void Shoot(int startx, int starty, float aimAngle, float aimPower, SpriteObject soChar, bool baddieShot, ArrowType atType)
	{		
		aimPower = aimPower / subduePower;
			
		aimPower = Random.Range(aimPower-inaccuracy, aimPower+inaccuracy);

		
		if(aimPower < minimumPower)
			aimPower = minimumPower;
		
		if(aimPower > maxPower)
			aimPower = maxPower;
		
		// Adding 90 makes an aimAngle of 0 give xScale 1 and yScale 0, a purely horizontal shot.
		xScale = Mathf.Sin((aimAngle + 90.0f) * Mathf.Deg2Rad);
		yScale = Mathf.Cos((aimAngle + 90.0f) * Mathf.Deg2Rad);
		vX = aimPower * xScale;
		vY = aimPower * yScale;
				
		fpscomp = 1.0f / (30.0f/arrowFPSCompensate);
		
		vX = vX * fpscomp;
		vY = vY * fpscomp;
		
		ArrowShot a = new ArrowShot();
		a.baddieShot = baddieShot;
		a.baddieType = baddieType;
		
		if(main.pandaMonium || startx != -1)
		{
			a.pandamania = true;
		}
		
		if(baddieType == BaddieType.iceAbominable || baddieType == BaddieType.rvPebbles)
			a.bossshot = true;
		
		
		// The gunshot sound plays only for player shots at pandamania level 5 with no given start
		// point.
		if( main.pandaMonium == true && baddieShot == false && main.gameLevel.iPandamaniaLevel == 5 && startx == -1)
			main.gameAudio.PlaySound(SoundFX.gunshot);
		else
			main.gameAudio.PlaySound(SoundFX.shootBow);
		if(baddieType == BaddieType.mtnBatty)
			a.Init(startx, starty, main, aimAngle, soChar.trnMain.position.x, soChar.trnMain.position.y-10, vX, vY, fpscomp, atType, main.gameLevel.aimcharged);
		else
			a.Init(startx, starty, main, aimAngle, soChar.trnMain.position.x, soChar.trnMain.position.y, vX, vY, fpscomp, atType, main.gameLevel.aimcharged);
		// Only player shots use up the charged aim; baddie shots leave it set.
		if(!baddieShot)
		{
			main.gameLevel.aimcharged = false;
		}
		a.airTime = main.time;
	}
}
