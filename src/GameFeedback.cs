/*
 * Spawns short-lived on-screen feedback: floating damage and gold numbers, and award banners that
 * play sounds and unlock achievements. It also provides coroutines that fade, pulse or slide
 * sprites. Because the class is not a MonoBehaviour, every coroutine runs on main. Several
 * coroutines keep their loop counters and working values in instance fields (letters, si, fi,
 * clrFadeout, i, fStepX, fStepY), so concurrent runs share them. Gold banners queued in
 * gameLevel.goldbonuses are chained: when one finishes fading, AnimateFeedbackCR shows and
 * dequeues the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameFeedback 
{
    public Main main;
	public string bonustext;
	public int bonusamount;
	/// <summary>
	/// Steps of a normal FadeOutCR; a slow one runs 100.
	/// </summary>
	int fadeSteps=10;
	/// <summary>
	/// Number of equal increments used by both AnimateXY coroutines.
	/// </summary>
	int moveSteps=10;
	SpriteManager smGameObjects;
	FeedbackType fbType;
	Color clrFadeout;
	int fi;
	List<SpriteObject> letters;
	int si;
	SpriteObject soLetter;
	ShootArrow shoot;
	int i;
	float fStepX,fStepY;

	//link to main and other needed scripts
	public void Init(Main csMain)
	{
	    main=csMain;
		smGameObjects=main.smGameObjects;
	}

	public void ShowDamage(int damage,Vector2 xy)
	{
        // Damage and gold numbers are skipped entirely when the frame rate is 30 or below.
        if (main.currentFPS > 30)
        {
            main.StartCoroutine(ShowDamageCR(damage, xy, false));
        }
	}
	
	public void ShowGold(int gold,Vector2 xy)
	{
        if (main.currentFPS > 30)
        {
            main.StartCoroutine(ShowDamageCR(gold, xy, true));
        }
	}

	public IEnumerator FadeOutCR(SpriteObject so,bool slow,bool cleanup)
	{
		clrFadeout=so.sprMain.color;
		fi=0;
		int steps=fadeSteps;
		
		if(slow)
		{
			steps=100;
		}
		
		while(fi<steps)
		{
			// Each step lowers alpha by 1/steps every 0.02 s: a normal fade of 10 steps takes
			// about 0.2 s, and a slow one of 100 steps about 2 s. The closing set to 0 absorbs
			// float rounding.
			clrFadeout.a-=(1.0f/(float)steps);
			so.sprMain.SetColor(clrFadeout);
			yield return new WaitForSeconds(0.02f);		
			fi+=1;
		}
		clrFadeout.a=0;
		so.sprMain.SetColor(clrFadeout);
		
		if(cleanup)
		{
			so.DestroySprite();
		}
		
		yield return true;
	}

	IEnumerator ShowDamageCR(int damage,Vector2 xy,bool gold)
	{
		letters=new List<SpriteObject>();
		Color clr;
		
		if(gold)
		{
			clr=new Color(1,1,0);
		}
		else
		{
			clr=new Color(1,0,0);
		}
			
		// The number is placed 15 left of xy.x, and y is converted as screenHeight - y - 25,
		// moving from a top-origin to a bottom-origin position.
		main.gameLevel.bitmapFont.RenderStringSprites(damage.ToString(),Util.Int(xy.x-15),Util.Int(main.screenHeight-xy.y-25),clr, letters);
		
		int i=0;
		// Twenty passes raise each letter by 2, waiting 0.015 s per letter, so a three-digit
		// number rises 40 units over about 0.9 s.
		while(i<20)
		{
			si=0;
			while(si<letters.Count)
			{
				soLetter=letters[si];
				soLetter.MoveY(soLetter.trnMain.position.y+2,true);
				yield return new WaitForSeconds(0.015f);
				si+=1;
			}
			i+=1;
		}
		

		si=0;
		while(si<letters.Count)
		{
			soLetter=letters[si];
			// Letters fade one after another, each wait covering the whole previous fade. cleanup
			// is false, so all of them are destroyed together afterwards.
			yield return main.StartCoroutine(FadeOutCR(soLetter,false,false));
			si+=1;
		}
		
		si=0;
		while(si<letters.Count)
		{
			soLetter=letters[si];
			soLetter.DestroySprite();
			si+=1;
		}
		
		letters.Clear();
		letters=null;
		
		yield return true;
	}

	public void ShowFeedback(FeedbackType ft,Vector2 xy)
	{
		SpriteObject spr=new SpriteObject();
		
		if(ft==FeedbackType.pandaMonium5x)
		{
			// pandaMonium5x draws on the UI sprite manager; every other type draws on the
			// game-object manager, which is the only one re-sorted below.
			spr.Init(main,main.smUI);
		}
		else
		{
			spr.Init(main,smGameObjects);
		}
		fbType=ft;
		
		switch(ft)
		{
		case FeedbackType.nice:
			spr.CreateSprite("fb_"+ft.ToString(),110,54,579,0,0,0,50);
			break;
		case FeedbackType.great:
			spr.CreateSprite("fb_"+ft.ToString(),110,54,689,0,0,0,50);
			break;
		case FeedbackType.excellent:
			spr.CreateSprite("fb_"+ft.ToString(),176,56,799,0,0,0,50);
			break;
		case FeedbackType.bullseye:
			main.gameAudio.PlaySound(SoundFX.bullseye);
			spr.CreateSprite("fb_"+ft.ToString(),76,44,586,56,0,0,50);
			main.OF_UnlockAchievement(Main.Achievements.Bullseye, 100.0F); 
			break;
		case FeedbackType.airtime:
			main.gameAudio.PlaySound(SoundFX.airtime);
			spr.CreateSprite("fb_"+ft.ToString(),90,44,664,56,0,0,50);
			main.OF_UnlockAchievement(Main.Achievements.AirTime, 100.0F); 
			break;
		case FeedbackType.blocked:
			spr.CreateSprite("fb_"+ft.ToString(),90,44,761,56,0,0,50);
			break;
		case FeedbackType.running:
			main.gameAudio.PlaySound(SoundFX.running);
			spr.CreateSprite("fb_"+ft.ToString(),90,44,847,56,0,0,50);
            main.OF_UnlockAchievement(Main.Achievements.Running, 100.0F); 
			break;
		case FeedbackType.lucky:
			main.gameAudio.PlaySound(SoundFX.lucky);
			spr.CreateSprite("fb_"+ft.ToString(),66,52,939,56,0,0,50);
            main.OF_UnlockAchievement(Main.Achievements.LuckyShot, 100.0F); 
			break;
		case FeedbackType.shotdown:
			main.gameAudio.PlaySound(SoundFX.airtime);
			spr.CreateSprite("fb_"+ft.ToString(),90,48,588,108,0,0,50);
            main.OF_UnlockAchievement(Main.Achievements.ShotDown, 100.0F); 
			break;
		case FeedbackType.hit30:
			main.gameAudio.PlaySound(SoundFX.buy,1);
			spr.CreateSprite("fb_"+ft.ToString(),78,56,583,159,200,50,50);
			main.OF_UnlockAchievement(Main.Achievements.HitCombo30, 100.0F); 
			break;
		case FeedbackType.hit50:
			main.gameAudio.PlaySound(SoundFX.buy,1);
			spr.CreateSprite("fb_"+ft.ToString(),78,56,583,215,200,50,50);
			main.OF_UnlockAchievement(Main.Achievements.HitCombo50, 100.0F); 
			break;
		case FeedbackType.hit80:
			main.gameAudio.PlaySound(SoundFX.buy,1);
			spr.CreateSprite("fb_"+ft.ToString(),78,60,661,153,200,50,50);
            main.OF_UnlockAchievement(Main.Achievements.HitCombo80, 100.0F); 
			break;
		case FeedbackType.hit100:
			main.gameAudio.PlaySound(SoundFX.buy,1);
			spr.CreateSprite("fb_"+ft.ToString(),88,60,661,214,200,50,50);
            main.OF_UnlockAchievement(Main.Achievements.HitCombo100, 100.0F); 
			break;
		case FeedbackType.hit150:
			main.gameAudio.PlaySound(SoundFX.buy,1);
			spr.CreateSprite("fb_"+ft.ToString(),84,92,800,814,200,50,50);
            main.OF_UnlockAchievement(Main.Achievements.HitCombo150, 100.0F); 
			break;
		case FeedbackType.bullsx3:
			main.gameAudio.PlaySound(SoundFX.buy,1);
			spr.CreateSprite("fb_"+ft.ToString(),110,46,896,114,200,50,50);
            main.OF_UnlockAchievement(Main.Achievements.Bullseye3x, 100.0F); 
			break;
		case FeedbackType.bullsx5:
			main.gameAudio.PlaySound(SoundFX.buy,1);
			spr.CreateSprite("fb_"+ft.ToString(),120,70,749,206,200,50,50);
			main.OF_UnlockAchievement(Main.Achievements.Bullseye5x, 100.0F); 
			break;
		case FeedbackType.pandaMonium:
			main.gameAudio.PlaySound(SoundFX.choir);
			spr.CreateSprite("fb_"+ft.ToString(),492,92,494,385,0,0,50);
            main.OF_UnlockAchievement(Main.Achievements.PandaMania, 100.0F); 
			break;
		case FeedbackType.pandaMonium5x:
			main.gameAudio.PlaySound(SoundFX.pandamania5x);
			spr.CreateSprite("fb_"+ft.ToString(),244,198,522,0,0,0,50);
			main.OF_UnlockAchievement(Main.Achievements.PandaMania5x, 100.0F); 
			break;
		default:
			if(main.bSound)
			{
				// This branch checks bSound itself because PlayAudioClip, unlike PlaySound, does
				// not. The choir plays slightly higher, at pitch 1.1.
				main.gameAudio.PlayAudioClip(SoundFX.choir,1.0f,1.1f);
			}
			spr.CreateSprite("fb_"+ft.ToString(),180,62,580,227,304,33,50);
			break;
		}
		
		// Relies on enum order: only types declared before hit30 are placed relative to xy. For
		// example, y=150 is above 120, so the banner goes to y=100; shotdown always uses an offset
		// of 15. The two pandaMonium types then override the position with fixed coordinates.
		if(ft<FeedbackType.hit30)
		{
			if(ft==FeedbackType.shotdown)
			{
				spr.MoveXYInt(xy.x,xy.y-15,true);
			}
			else if(xy.y>120)
			{
				spr.MoveXYInt(xy.x,xy.y-50,true);
			}
			else
			{
				spr.MoveXYInt(xy.x,xy.y-20,true);
			}
			
			if(ft==FeedbackType.pandaMonium)
			{
				spr.MoveXYInt(240,190,true);				
			}

			if(ft==FeedbackType.pandaMonium5x)
			{
				spr.MoveXYInt(240,160,true);				
			}
		}
		
		if(main.playMode==PlayMode.HD)
		{
			// In HD mode, the fixed-position banners are shifted by (240,160) from wherever they
			// currently sit.
			if((ft>=FeedbackType.hit30) || (ft==FeedbackType.pandaMonium) || (ft==FeedbackType.pandaMonium5x))
			{
				spr.MoveXYInt(spr.trnMain.position.x+240,spr.trnMain.position.y+160,true);
			}
		}
		
		
		smGameObjects.SortDrawingOrder();

        main.StartCoroutine_Auto(AnimateFeedbackCR(spr, fbType, null, null));				
	}

	public IEnumerator AnimateFeedbackCR(SpriteObject so,FeedbackType ft,BitmapFont txtBonus1,BitmapFont txtBonus2)
	{
		// Types declared after excellent first pulse twice, using 4 growth steps.
		if(ft>FeedbackType.excellent)
		{
			yield return main.StartCoroutine(PulsateCR(so,4,2,false,false));
		}
		
		Color clr=so.sprMain.color;
        int i = 0;

        // 25 fade steps of 0.02 s take about 0.5 s; pandaMonium5x uses 75 steps, about 1.5 s.
        int steps = 25;
        if (ft == FeedbackType.pandaMonium5x)
        {
            steps = 75;
        }
        float stepSize = 1f / steps;

        while (i < steps)
		{
            clr.a -= stepSize;
			so.sprMain.SetColor(clr);
			yield return new WaitForSeconds(0.02f);		
			i+=1;
		}
		clr.a=0;
		so.sprMain.SetColor(clr);
		so.DestroySprite();
		
		if(ft>=FeedbackType.hit30)
		{
			//show next gold bonus
			main.gameLevel.goldbonusonscreen=false;
			// Clears the on-screen flag, then, if gold bonuses are queued, shows the first at
			// (0,0) and removes it. Types from hit30 on ignore xy, so the position does not
			// matter.
			if(main.gameLevel.goldbonuses.Count>0)
			{
				main.gameLevel.goldbonusonscreen=true;
				ShowFeedback(main.gameLevel.goldbonuses[0],new Vector2(0,0));
				main.gameLevel.goldbonuses.Remove(main.gameLevel.goldbonuses[0]);
			}
		}
	}

	public void Pulsate(SpriteObject so,int steps,int repeat,bool slow,bool cleanup)
	{
		main.StartCoroutine(PulsateCR(so,steps,repeat,slow,cleanup));
	}
	
	public IEnumerator PulsateCR(SpriteObject so,int steps,int repeat,bool slow,bool cleanup)
	{
		int i=0;
		int j=0;
		float wtime=0.02f;
		
		if(slow)
		{
			wtime=0.05f;
		}
		
		while(j<repeat)
		{
			i=0;
			while(i<steps)
			{
				// A null or hidden sprite ends the pulse early; a hidden one is hidden again
				// afterwards.
				if(so==null){break;}
				if(so.hidden){break;}
				// Growth is cumulative: with 4 steps the size rises by 0, 2, 4 and 6 (12 in
				// total). The shrink loop takes the same amounts back, and ResetSize then clears
				// any drift.
				so.SetSizeXY(so.sprMain.width+(i*2),so.sprMain.height+(i*2));
				i+=1;
				yield return new WaitForSeconds(wtime);
			}
			i=0;
			while(i<steps)
			{
				if(so==null){break;}
				if(so.hidden){break;}
				so.SetSizeXY(so.sprMain.width-(i*2),so.sprMain.height-(i*2));
				i+=1;
				yield return new WaitForSeconds(wtime);
			}
			
			if(so==null){break;}
			so.ResetSize();
			
			if(so.hidden){break;}
			j+=1;
		}
		
		if(so!=null && so.hidden)
		{
			so.Hide();
		}
		
		if(cleanup && so!=null)
		{
			so.DestroySprite();
			so=null;
		}
	}
	
	public IEnumerator AnimateXYCR(SpriteObject so,float xFrom,float yFrom,float xTo,float yTo)
	{
		so.MoveXY(xFrom,yFrom,true);
		yield return new WaitForSeconds(0.1f); //wait for screen to draw
		
		// Moving from (0,0) to (100,50) with 10 steps gives increments of (10,5) every 0.02 s.
		// MoveXYInt afterwards snaps to the exact target to remove accumulated float error.
		fStepX=(xTo-xFrom)/moveSteps;
		fStepY=(yTo-yFrom)/moveSteps;
		
		i=0;
		while(i<moveSteps)
		{
			if(so==null){break;}
			so.MoveXY(so.trnMain.position.x+fStepX,so.trnMain.position.y+fStepY,true);
			yield return new WaitForSeconds(0.02f);
			i+=1;
		}
		
		if(so!=null)
		{
			so.MoveXYInt(xTo,yTo,true);
			
			yield return new WaitForSeconds(0.1f);//wait for last sprite to draw
			if(so.hidden)
			{
				so.Show();
				so.Hide();
			}
		}
	}
	
	public IEnumerator AnimateXYCRwithAim(SpriteObject so,float xFrom,float yFrom,float xTo,float yTo,float yOff)
	{
		so.MoveXY(xFrom,yFrom,true);
		yield return new WaitForSeconds(0.1f); //wait for screen to draw
		
		fStepX=(xTo-xFrom)/moveSteps;
		fStepY=(yTo-yFrom)/moveSteps;
		
		i=0;
		while(i<moveSteps)
		{
            // Stops moving once the hand tutorial is no longer active and may be skipped; the
            // sprite then jumps straight to the target below.
            if (!main.gameLevel.bHandTutorial && main.gameLevel.bHandTutorialCanSkip)
            {
                break;
            }

			if(so==null){break;}
			so.MoveXY(so.trnMain.position.x+fStepX,so.trnMain.position.y+fStepY,true);
			
			// Each step aims the arrow at a point yOff below the sprite, converted to screen
			// coordinates and then through main.ScaleMouseCoords.
			Vector3 v3Pos=new Vector3(so.trnMain.position.x,so.trnMain.position.y-yOff,so.trnMain.position.z);
			v3Pos=Camera.main.WorldToScreenPoint(v3Pos);
			v3Pos=main.ScaleMouseCoords(v3Pos);
			
			main.gameLevel.aimArrow.Aim(v3Pos);
			
			yield return new WaitForSeconds(0.02f);
			i+=1;
		}
		
		if(so!=null)
		{
			so.MoveXYInt(xTo,yTo,true);
			
			yield return new WaitForSeconds(0.1f);//wait for last sprite to draw
			if(so.hidden)
			{
				so.Show();
				so.Hide();
			}
		}
	}
}
