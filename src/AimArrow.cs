/*
 * Drives the player's aim: it owns the panda body, arms and legs sprites plus three aim-arrow
 * sprites, turns pointer input into a launch angle and power, and fires a ShootArrow on release.
 * Init must run first to build the sprites, and SetHeights then places them on the tower. Aim
 * fills fAng and fPow, and OnMouseUp uses them to fire and then resets. Flags pick one of three
 * modes: drag distance (default), hold time (bAlternatePower) or fixed full power
 * (bAlternatePower2). Charging feedback runs as coroutines on Main that stop on bCharging or
 * sprite visibility.
 */
using UnityEngine;
using System.Collections;

public class AimArrow
{
    private Main				main;
    public Vector3				xyDown;
    public float				xyTime;
    public float				fPow;
    public float				fAng;
    public float				pAng;
    public bool					bAiming;
    public SpriteObject			soPanda;
    public SpriteObject			soPandaLegs;
    public SpriteObject			soPandaArms;
    public SpriteObject			soAimArrow;
    public SpriteObject			soAimArrow2;
    public SpriteObject			soAimArrowLast;
    private SpriteManager		smGameObjects;
    /// <summary>
    /// Upper bound for fPow; Init raises it to 300 in HD play mode. At the default scale a
    /// full-power arrow is 200 × .008 = 1.6 times its sprite width.
    /// </summary>
    public int					maxPower = 200;
    private float               aimLengthScale = .008f;
    private bool                bStartedAiming;
    public int                  towerHeight;
    public int                  xOffset;
    public int                  yOffset;
    public bool                 hidden;
    public bool                 bAlternatePower;
    public bool                 bAlternatePower2;
    public bool                 bCharging;
    private ShootArrow            shoot;
    private ArrowType           atTemp;

    public void Init(Main csMain)
    {
        this.main				= csMain;
        this.smGameObjects		= this.main.smGameObjects;
        if (main.playMode == PlayMode.HD)
        {
            this.maxPower = 300;
        }

        this.soPanda			= new SpriteObject();
        this.soPanda.Init(this.main, this.smGameObjects);
        this.soPanda.CreateSprite("panda",	32, 40, 755, 165, 0, 0, 2);

        this.soPandaArms		= new SpriteObject();
        this.soPandaArms.Init(this.main, this.smGameObjects);
        this.soPandaArms.CreateSprite("pandaArms",	80, 46, 505, 335, 0, 0, 10);

        this.soPandaLegs		= new SpriteObject();
        this.soPandaLegs.Init(this.main, this.smGameObjects);
        this.soPandaLegs.CreateSprite("pandaLegs",	32, 16, 755, 149, 0, 0, 3);

        this.soAimArrow			= new SpriteObject();
        this.soAimArrow.Init(this.main, this.smGameObjects);
        this.soAimArrow.CreateSprite("aimArrow", 128, 24, 504, 310, 0, 0, 1);
        this.soAimArrow.Hide();

        this.soAimArrow2 = new SpriteObject();
        this.soAimArrow2.Init(this.main, this.smGameObjects);
        this.soAimArrow2.CreateSprite("aimArrow2", 128, 24, 504, 310, 0, 0, 5);
        // Tints the charge layer orange (1, .7, 0) while keeping the first arrow's alpha.
        Color clr = this.soAimArrow.sprMain.color;
        clr.r = 1.0f;
        clr.g = .7f;
        clr.b = 0.0f;
        this.soAimArrow2.sprMain.SetColor(clr);
        this.soAimArrow2.Hide();
        this.smGameObjects.SortDrawingOrder();

        this.soAimArrowLast = new SpriteObject();
        this.soAimArrowLast.Init(this.main, this.smGameObjects);
        this.soAimArrowLast.CreateSprite("aimArrowLast", 128, 24, 504, 310, 0, 0, 0);
        this.soAimArrowLast.Hide();
    }

    public void HideAimArrow()
    {
        this.hidden	= true;
        this.soAimArrow.Hide();
        this.soAimArrow2.Hide();
        this.soAimArrowLast.Hide();
        this.bAiming = false;
        this.main.gameLevel.aimcharged = false;
    }

    public void ShowAimArrow()
    {
        this.hidden	= false;
        // Only the panda parts are shown here; Aim shows the arrow sprites when an aim begins.
        this.soPanda.Show();
        this.soPandaArms.Show();
        this.soPandaLegs.Show();
    }

    public void HidePanda()
    {
        this.soPanda.Hide();
        this.soPandaArms.Hide();
        this.soPandaLegs.Hide();
    }

    public void SetColors()
    {
        switch (this.main.gameLevel.gameLand)
        {
            default:
                this.soAimArrowLast.RemoveColor(1, 0.8f);
                break;

            case GameLand.lava:
                this.soAimArrowLast.RemoveColor(.5f, .5f);
                break;
        }
    }

    public void SetAimColor()
    {
        this.soAimArrow.sprMain.SetColor(new Color(0f, 1f, 0f));
    }

    public void OnChargingDone()
    {
        this.SetAimColor();
    }

    public bool Aim(Vector3 xy)
    {
        if (this.hidden)
        {
            return false;
        }

        // Reset on each call, so Aim returns true only on the call that begins an aim.
        this.bStartedAiming = false;
        if (this.bAlternatePower2)
        {
            // Full-power mode: the origin is the arrow's own position, power is always maxPower,
            // and the shorter .006 scale stays in effect for later calls too.
            this.xyDown	= this.soAimArrow.trnMain.position;
            this.aimLengthScale = .006f;
            this.fPow = this.maxPower;
        }
        else if (this.bAlternatePower)
        {
            // Hold mode: power is milliseconds held, e.g. 0.15 s gives 150, with a floor of 25.
            // With xyTime 0 it equals Time.time × 1000 and is clamped to maxPower below.
            this.fPow = (Time.time - this.xyTime) * 1000;
            if (this.fPow < 25)
            {
                this.fPow = 25;
            }
        }
        else
        { 
            // Drag mode: power is twice the pointer distance from xyDown. A drag under 12.5 units
            // (power < 25) does not start an aim; once aiming, smaller values pass through without
            // a floor.
            this.fPow = Vector3.Distance(this.xyDown, xy) * 2;

        	if (this.fPow < 25)
	        {
                if (!this.bAiming)
                {
    		        return this.bStartedAiming;
                }
            }
        }

        // First call of an aim: records the start time on the level (except in full-power mode),
        // marks charging, shows the arrow outside hold mode and starts the matching charge
        // coroutine.
        if (!this.bAiming)
        {
            if (!this.bAlternatePower2)
            {
                this.main.gameLevel.aimtime = this.main.time;
            }
            this.bCharging = true;
            this.bStartedAiming = true;
            this.SetAimColor();
            this.bAiming = true;
            if (!bAlternatePower)
            {
                this.soAimArrow.Show();
            }
            
            if (!this.bAlternatePower2)
            {
                if (!bAlternatePower)
                {
                    this.soAimArrow2.Show();
                    this.main.StartCoroutine(this.aimchargecolorCR());
                }
                if (bAlternatePower)
                {
                    this.main.StartCoroutine(this.aimchargecolorCR2());
                }
            }
        }
        
        this.fAng = Mathf.Atan2(xy.y - this.xyDown.y, xy.x - this.xyDown.x) * (180/ Mathf.PI);

        if (this.fPow > this.maxPower)
        {
            this.fPow = this.maxPower;
        }

        // Reverse aim: angles in the right half are pushed to ±90, then 180 is added so the arrow
        // points away from the pointer; a drag toward 135° fires at 315°, and one toward 45°
        // becomes 90 then 270.
        if (this.main.bReverseAim)
        {
        	if (this.fAng > 0 && this.fAng < 90)
	        {
        		this.fAng = 90;
            }
            if (this.fAng < 0 && this.fAng > -90)
            {
        		this.fAng = -90;
            }
            this.fAng = this.fAng + 180;
        }
        else
        {
        	// Normal aim keeps the angle within -90..90, the right-facing half.
        	if (this.fAng < -90)
	        {
        		this.fAng = -90;
            }

        	if (this.fAng > 90)
	        {
        		this.fAng = 90;
            }
        }

        this.soAimArrow.ScaleX(this.fPow * this.aimLengthScale);
        this.soAimArrow.Rotate(this.fAng, false);
        if (!this.soAimArrow2.hidden)
        {
            this.soAimArrow2.ScaleX(this.fPow * this.aimLengthScale);
            this.soAimArrow2.Rotate(this.fAng, false);
        }
        
        this.pAng = this.fAng;

        this.RotatePanda(this.pAng);
        // The arm frame reflects power: below 100, 100 to 149, and 150 or more each pick a
        // different frame.
        if (this.fPow < 100)
        {
            this.soPandaArms.ChangeFrame(587, 335);
        }
        else if (this.fPow >= 100 && this.fPow < 150)
        {
            this.soPandaArms.ChangeFrame(669, 335);
        }
        else if (this.fPow >= 150)
        {
            this.soPandaArms.ChangeFrame(751, 335);
        }

        if (this.main.gameLevel.btnPandamania != null)
        {
            if (!this.bAlternatePower2)
            {
                this.main.gameLevel.btnPandamania.OnMouseUp(new Vector2(-100, -100));
            }
        }

        return this.bStartedAiming;
    }

    /// <summary>
    /// Turns the panda toward the pointer without charging, measuring from the aim arrow's position
    /// and clamping to -90..90, and keeps the aim arrow hidden; while paused only the hide happens.
    /// </summary>
    public void FollowMouse(Vector3 xy)
    {
        if (this.main.gameLevel.paused)
        {
            if (!this.soAimArrow.hidden)
            {
                this.soAimArrow.Hide();
            }
            return;
        }

        this.xyDown	= this.soAimArrow.trnMain.position;
        this.fAng = Mathf.Atan2(xy.y - this.xyDown.y, xy.x - this.xyDown.x) * (180 / Mathf.PI);
        
    	if (this.fAng < -90)
        {
    		this.fAng = -90;
        }

    	if (this.fAng > 90)
        {
    		this.fAng = 90;
        }

        this.pAng = this.fAng;
        this.RotatePanda(this.pAng);
        if (!this.soAimArrow.hidden)
        {
            this.soAimArrow.Hide();
        }
    }

    /// <summary>
    /// Begins a hold aim from the arms' position. Full power sets xyTime to 0, so Aim's elapsed
    /// time already exceeds maxPower once play time passes 0.2 s (0.3 s in HD).
    /// </summary>
    public void StartAlternateAim(Vector3 xy, bool bFullPower)
    {
        if (bFullPower)
        {
            this.xyTime = 0;
        }
        else
        {
            this.xyTime	= Time.time;
        }

        this.xyDown	= this.soPandaArms.trnMain.position;
        this.Aim(xy);
    }
    
    public void StartCharging()
    {
        // Prevents a second aimchargecolorCR while a charge runs; OnMouseUp clears bCharging.
        if (this.bCharging) return;
        this.bCharging = true;
        this.main.gameLevel.aimtime = this.main.time;
        this.soAimArrow2.Show();
        this.main.StartCoroutine(this.aimchargecolorCR());
    }

    /// <summary>
    /// Fades in the charge layer over up to 49 steps (i = 80..128): alpha goes from .02 to 1.0 in
    /// .02 steps while the UV window slides from x 552 to 504. Each step waits aimchargetime / 53;
    /// hiding the layer ends it early.
    /// </summary>
    private IEnumerator aimchargecolorCR()
    {
        Color clr = this.soAimArrow2.sprMain.color;
        clr.a = .02f;
        this.soAimArrow2.sprMain.SetColor(clr);
        for (int i = 80; i <= 128; i++)
        {
            if (this.soAimArrow2.hidden)
            {
                break;
            }

            clr = this.soAimArrow2.sprMain.color;
            clr.a += .02f;
            this.soAimArrow2.sprMain.SetColor(clr);
            this.soAimArrow2.ChangeUVMap(128, 24, 632 - i, 310);

            yield return new WaitForSeconds(
                (this.main.gameLevel.aimchargetime) / 53f
              );
        }
    }

    /// <summary>
    /// Hold-mode feedback on the level cursor: each of up to 49 steps lowers green by .01 and blue
    /// by .02 and grows the scale by .01, accumulated from the scale read at start. Stops when the
    /// cursor hides or bCharging is cleared.
    /// </summary>
    private IEnumerator aimchargecolorCR2()
    {
        SpriteObject so = this.main.gameLevel.soCursor;
        Color clr = so.sprMain.color;
        Vector3 v3 = so.trnMain.localScale;
        for (int i = 80; i <= 128; i++)
        {
            if (so.hidden || !this.bCharging)
            {
                break;
            }

            clr = so.sprMain.color;
            clr.g -= .01f;
            clr.b -= .02f;
            so.sprMain.SetColor(clr);

            v3.x += .01f;
            v3.y += .01f;
            so.trnMain.localScale = v3;

            yield return new WaitForSeconds(
                (this.main.gameLevel.aimchargetime) / 48f
              );
        }
    }

    /// <summary>
    /// Arms follow the full angle (4° less at Pandamania level 5); the body turns only outside a
    /// -35..10° dead zone: -60 gives -25, 50 gives 40, 0 gives 0.
    /// </summary>
    public void RotatePanda(float pAng)
    {
        if (main.gameLevel.iPandamaniaLevel == 5)
        {
            this.soPandaArms.Rotate(pAng - 4, true);
        }
        else
        {
            this.soPandaArms.Rotate(pAng, true);
        }
        
        if (pAng < -35)
        {
            this.soPanda.Rotate(pAng + 35, true);
        }
        else if (pAng > 10)
        {
            this.soPanda.Rotate(pAng - 10, true);
        }
        else
        {
            this.soPanda.Rotate(0, true);
        }
    }

    public void ResetPandaStance()
    {
		this.soPanda.Rotate(0, true);
		this.soPandaArms.Rotate(0, true);
		this.soPandaLegs.Rotate(0, true);
		this.bAiming	= false;
        this.soAimArrowLast.Hide();
        this.soAimArrow.Hide();
        this.soAimArrow2.Hide();
    }

    /// <summary>
    /// Body goes to x 48 + xOffset, y height + 70 + yOffset; arms 4 below, legs 1 right and 17
    /// below. The arrows read the arms' position, so they must be placed after the arms.
    /// </summary>
    public void SetHeights(int iTowerHeight, int ixOffset, int iyOffset)
    {
        this.towerHeight = iTowerHeight;
        this.xOffset = ixOffset;
        this.yOffset = iyOffset;
        this.soPanda.MoveXYInt(48 + this.xOffset, iTowerHeight + 70 + this.yOffset, true);
        this.soPandaArms.MoveXYInt(this.soPanda.trnMain.position.x, 
                                    this.soPanda.trnMain.position.y - 4, true);
        this.soPandaLegs.MoveXYInt(this.soPanda.trnMain.position.x + 1, 
                                    this.soPanda.trnMain.position.y - 17, true);
        this.soAimArrow.MoveXYInt(this.soPandaArms.trnMain.position.x, 
                                    this.soPandaArms.trnMain.position.y, true);
        this.soAimArrow2.MoveXYInt(this.soPandaArms.trnMain.position.x, 
                                    this.soPandaArms.trnMain.position.y, true);
        this.soAimArrowLast.MoveXYInt(this.soPandaArms.trnMain.position.x, 
                                    this.soPandaArms.trnMain.position.y, true);
        this.soAimArrow.Hide();
        this.soAimArrow2.Hide();
        this.soPanda.IncreaseMouseRect(-.1f);
    }
    
    public void HideLastShot()
    {
        soAimArrowLast.Hide();
    }

    /// <summary>
    /// Returns true only if a shot was fired.
    /// </summary>
    public bool OnMouseUp(Vector3 xy)
    {
		bool	bLaunched = false;
        // Cleared before the hidden check so aimchargecolorCR2 stops and StartCharging can run
        // again after every release.
        this.bCharging = false;
        if (this.hidden)
        {
			return	bLaunched;
        }
        
        // Fires only when the current arrow kind is not charging: special arrows check the first
        // arrow-bar button, normal arrows check main.ArrowCharging.
        if (
             (
                (this.main.arrowType != ArrowType.normal && 
                    !this.main.gameLevel.arrowBar.btnArrows[0].charging)
             ||
                (this.main.arrowType == ArrowType.normal && 
                    !this.main.ArrowCharging)
             )
        )
        {
	        if (this.bAiming)
	        {
                atTemp = this.main.arrowType;
                // A special arrow whose button is ready but with main.ArrowCharging set fires and
                // recharges as a normal arrow.
                if (this.main.arrowType != ArrowType.normal && this.main.ArrowCharging)
                {
                    atTemp = ArrowType.normal;
                }

                this.main.startShot = Time.time;
                // During the hand tutorial no ShootArrow is created, yet the bar still recharges
                // and the last-shot arrow is updated.
                if (!this.main.gameLevel.bHandTutorial)
                {
                    this.shoot = new ShootArrow();
                    this.shoot.Init(this.main);
                    this.shoot.Fire(-1, -1, this.fAng, this.fPow, this.soPanda, 
                                        atTemp, 0);
                }
				this.main.gameLevel.arrowBar.Recharge(atTemp);
                this.soAimArrowLast.ScaleX(this.fPow * this.aimLengthScale);
                this.soAimArrowLast.Rotate(this.fAng, true);
                bLaunched = true;
				if (bAlternatePower)
				{
		            this.soPandaArms.ChangeFrame(833, 335);
				}
            }
        }

        // Cleanup runs whether or not a shot fired; the last-shot arrow is shown only outside hold
        // mode.
        this.bAiming	= false;
        this.soAimArrow.Hide();
        this.soAimArrow2.Hide();
		if (!bAlternatePower)
		{
            this.soPandaArms.ChangeFrame(833, 335);
		}

        if (bAlternatePower)
        {
            this.soAimArrowLast.Hide();
        }
        else
        {
            this.soAimArrowLast.Show();
        }
		return	bLaunched;
    }
}
