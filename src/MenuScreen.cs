using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MenuScreen
{
	public Main			main;

	private SpriteManager	smBackground;
	public SpriteObject		soBackground;

	public SpriteObject		soPandaTower;
	public SpriteObject		soBow;
	public SpriteObject		soCloud1;
	public SpriteObject		soCloud2;
	public SpriteObject		soCloud3;
	public SpriteObject		soTitle;
	private GameObject		goSocialMenu;

	private bool				bLoaded = false;
	
	public UIButton			btnNewGame;
	public UIButton			btnOptions;
	public UIButton			btnOpenF;
	public UIButton			btnFB;
	public UIButton			btnTW;
	public UIButton			btnFreeBB;
	public UIButton			btnMoreGames;
	
	public BitmapFont ver;
	
	private float fAimBow = 0f;
	private float fAimBowAng = 0;
	private float fAimInc = 0;
	
	private float nextCloud = 0;
	private float cloudX;
	private float	cloudInterval = (float)0.033;
	
	public bool		bNoSave = true;
	
	private int	level = 2;
	
	public void Init(Main csMain)
	{
		main = csMain;
		
		smBackground = csMain.smBackground;
		
        // ensure gamelevel material is set to the menu material instead of removing it on unload
        smBackground.material = (Material)Resources.Load("matTitleScreen");
		smBackground.renderer.material = smBackground.material;		
		
		main.gameAudio.MusicPlay(GameMusic.musicMenu);
		Resources.UnloadUnusedAssets();
		
		soBackground = new SpriteObject();
		soBackground.Init(main, smBackground);
		soBackground.CreateSprite("titleBG", 480, 320, 0, 0, 0, 0, 0);
		
		if( main.PlayerPrefsCrypt_GetInt( "1highestLevel", -1 ) != -1 || main.PlayerPrefsCrypt_GetInt( "2highestLevel", -1 ) != -1 || main.PlayerPrefsCrypt_GetInt( "3highestLevel", -1 ) != -1 )
		{
			bNoSave = false;
		}

		soTitle = new SpriteObject();
		soTitle.Init(main, smBackground);
		soTitle.CreateSprite("soTitle", 478, 92, 0, 321, 5, 5, 4);
		
		Hashtable args;
		Vector3		loc;
		loc = soTitle.trnMain.position;
		soTitle.trnMain.position = new Vector3(loc.x, main.screenHeight+soTitle.screenHeight/2, loc.z);
		args = new Hashtable();
		args.Add( "position", loc );
		args.Add( "time", 2f );
		args.Add( "delay", .2f );
		args.Add( "easetype", "easeOutElastic" );
		iTween.MoveTo( soTitle.trnMain.gameObject, args );

		btnNewGame = new UIButton();
		btnNewGame.Init(main, smBackground, "btnNewGame" );
		btnNewGame.CreateNormal(192, 82, 0, 417, 265, 111, 5);
		
		loc = btnNewGame.soNormal.trnMain.position;
		btnNewGame.soNormal.trnMain.position = new Vector3(loc.x + 250, loc.y, loc.z);
		
		args = new Hashtable();
		args.Add( "position", loc );
		args.Add( "time", 1f );
		args.Add( "delay", .6f );
		args.Add( "easetype", "easeOutBounce" );
		iTween.MoveTo( btnNewGame.soNormal.trnMain.gameObject, args );
		
		btnOptions = new UIButton();
		btnOptions.Init(main, smBackground, "btnOptions");
		btnOptions.CreateNormal(192, 42, 0, 504, 266, 201, 5);
		
		loc = btnOptions.soNormal.trnMain.position;
		btnOptions.soNormal.trnMain.position = new Vector3(loc.x + 250, loc.y, loc.z);
		
		args = new Hashtable();
		args.Add( "position", loc );
		args.Add( "time", 1f );
		args.Add( "delay", .8f );
		args.Add( "easetype", "easeOutBounce" );
		iTween.MoveTo( btnOptions.soNormal.trnMain.gameObject, args );
		
		btnFreeBB = new UIButton();
		btnFreeBB.Init(main, smBackground, "btnFreeBB");
		btnFreeBB.CreateNormal(198, 56, 212, 478, 266, 266, 5);
		
		loc = btnFreeBB.soNormal.trnMain.position;
		btnFreeBB.soNormal.trnMain.position = new Vector3(loc.x + 250, loc.y, loc.z);
		
		args = new Hashtable();
		args.Add( "position", loc );
		args.Add( "time", 1f );
		args.Add( "delay", 1f );
		args.Add( "easetype", "easeOutBounce" );
		iTween.MoveTo( btnFreeBB.soNormal.trnMain.gameObject, args );

		goSocialMenu = new GameObject("goSocialMenu");
		
		btnFB = new UIButton();
		btnFB.Init(main, smBackground, "btnFB" );
		btnFB.CreateNormal(54, 54, 216, 415, 5, 267, 5);
		btnFB.soNormal.trnMain.parent = goSocialMenu.transform;
		
		btnTW = new UIButton();
		btnTW.Init(main, smBackground, "btnTW" );
		btnTW.CreateNormal(54, 54, 280, 415, 64, 267, 5);
		btnTW.soNormal.trnMain.parent = goSocialMenu.transform;
		
		btnOpenF = new UIButton();
		btnOpenF.Init(main, smBackground, "btnTrophy" );
		btnOpenF.CreateNormal(54, 57, 344, 415, 5, 263, 5);
		btnOpenF.soNormal.trnMain.parent = goSocialMenu.transform;
		
		btnMoreGames = new UIButton();
		btnMoreGames.Init(main, smBackground, "btnMoreGames");
		btnMoreGames.CreateNormal(154, 44, 0, 933, 68, 275, 5);
		
		btnMoreGames.soNormal.trnMain.parent = goSocialMenu.transform;
		
		btnTW.Hide();
		btnFB.Hide();
		btnOpenF.Hide();
		btnFreeBB.Hide();
		btnMoreGames.Hide();
		btnFreeBB.Show();

		soPandaTower = new SpriteObject();
		soPandaTower.Init(main, smBackground);
		soPandaTower.CreateSprite("soPandaTower", 236, 246, 0, 568, 0, 74, 2);
		
		soBow = new SpriteObject();
		soBow.Init(main, smBackground);
		soBow.CreateSprite("soBow", 250, 258, 249, 546, 11, 50, 3);
		
		soCloud1 = new SpriteObject();
		soCloud1.Init(main, smBackground);
		soCloud1.CreateSprite("soCloud1", 320, 50, 0, 816, UnityEngine.Random.Range(0, main.screenWidth), 50, 1);
		
		soCloud2 = new SpriteObject();
		soCloud2.Init(main, smBackground);
		soCloud2.CreateSprite("soCloud2", 84, 26, 0, 874, UnityEngine.Random.Range(0, main.screenWidth), 120, 1);
		
		soCloud3 = new SpriteObject();
		soCloud3.Init(main, smBackground);
		soCloud3.CreateSprite("soCloud3", 84, 26, 0, 874, UnityEngine.Random.Range(0, main.screenWidth), 0, 1);
		
		smBackground.SortDrawingOrder();
		
		main.InvokeRepeating("UpdateMenuClouds", .1f, cloudInterval);
		
		main.StartCoroutine(AimBowCR());
		
		if(main.loadingScreen.loadItem == LoadItem.manual)
		{
			main.loadingScreen.Stop();
		}
		
		if(main.gameLevel!=null)
		{
			main.gameLevel.HideRest();
		}
		bLoaded = true;
	}
	
	public void Destroy()
	{
		bLoaded = false;
		
		main.CancelInvoke("UpdateMenuClouds");
		
		btnNewGame.Destroy();
		btnNewGame = null;

		btnOpenF.Destroy();
		btnOpenF = null;
		
		btnMoreGames.Destroy();
		btnMoreGames = null;
		
		btnOptions.Destroy();
		btnOptions = null;

		btnFB.Destroy();
		btnFB = null;
		
		btnTW.Destroy();
		btnTW = null;
		
		btnFreeBB.Destroy();
		btnFreeBB = null;

		soPandaTower.DestroySprite();
		soPandaTower = null;
		
		soBow.DestroySprite();
		soBow = null;
		
		soTitle.DestroySprite();
		soTitle = null;
		
		soCloud1.DestroySprite();
		soCloud1 = null;
		
		soCloud2.DestroySprite();
		soCloud2 = null;
		
		soCloud3.DestroySprite();
		soCloud3 = null;
		
		if(ver != null)
		{
			ver.Destroy();
			ver = null;
		}
		
		soBackground.DestroySprite();
		soBackground = null;
		
		UnityEngine.Object.Destroy(goSocialMenu);
	}
	
	IEnumerator AimBowCR()
	{
		fAimBow = 3;
		
        while (true)
        {
			fAimBowAng = 0;
			fAimBow = UnityEngine.Random.Range(2, 6);
			while (true)
			{
				if(soBow == null)	break;
				fAimBowAng += 0.1f;
				soBow.Rotate(fAimBowAng, true);
				if(fAimBowAng >= fAimBow)	break;
				yield return new WaitForSeconds((float)0.033);
			}
			
			fAimBow = UnityEngine.Random.Range(2, 6);
			while (true)
			{
				if(soBow == null)	break;
				fAimBowAng -= 0.1f;
				soBow.Rotate(fAimBowAng, true);
				if(fAimBowAng <= -fAimBow)	break;
				yield return new WaitForSeconds((float)0.033);
			}
			
			if(fAimBowAng > 0)
				fAimInc = -0.1f;
			else
				fAimInc = 0.1f;
			while (true)
			{
				if(soBow == null)	break;
				fAimBowAng += fAimInc;
				soBow.Rotate(fAimBowAng, true);
				if(Mathf.Abs(fAimBowAng) <= 0.1f)	break;
				yield return new WaitForSeconds((float)0.033);
			}
			if(soBow == null)	break;
		}
	}
	
	public bool OnMouseDownOptions(Vector3 xy)
	{
		if(btnFB.OnMouseDown(xy))
		{
			main.gameAudio.PlaySound(SoundFX.btnClick);
			return true;
		}
		if(btnTW.OnMouseDown(xy))
		{
			main.gameAudio.PlaySound(SoundFX.btnClick);
			return true;
		}
		
		return false;
	}
	
	#if UNITY_IPHONE
	
	
	IEnumerator Facebook_OpenNativeIfPossible(string id, string name)
	{
		float startTime = Time.realtimeSinceStartup;
		Application.OpenURL("fb://profile/"+id);
		yield return new WaitForSeconds(1);

		if(Time.realtimeSinceStartup-startTime <= 2f)	// If we are still in the app then the openURL failed
		{
			Debug.Log("Facebook Native Failed, Trying Safari");
			Application.OpenURL("http://www.facebook.com/"+name);
		}
	}
	
	IEnumerator Twitter_OpenNativeIfPossible(string name)
	{
		float startTime = Time.realtimeSinceStartup;
		Application.OpenURL("twitter://user?screen_name="+name);
		yield return new WaitForSeconds(1);
		if(Time.realtimeSinceStartup-startTime <= 2f)	// If we are still in the app then the openURL failed
		{
			Debug.Log("Twitter Native Failed, Trying Safari");
			Application.OpenURL("http://twitter.com/"+name);
		}
	}
	
	#endif
	
	public bool OnMouseUpOptions(Vector3 xy)
	{
		if(btnFB.OnMouseUp(xy))
		{
			main.Flurry_Log("TitleScreen", "facebookClick");
			#if UNITY_ANDROID
			Application.OpenURL("http://www.facebook.com/100000000000001");
			#elif UNITY_IPHONE
			Application.OpenURL("http://www.facebook.com/100000000000001");
			#else
			Application.OpenURL("http://www.facebook.com/100000000000001");
			#endif
			return true;
		}
		if(btnTW.OnMouseUp(xy))
		{
			main.Flurry_Log("TitleScreen", "twitterClick");
			#if UNITY_ANDROID
			Application.OpenURL("http://www.twitter.com/ExampleStudio");
			#elif UNITY_IPHONE
			Application.OpenURL("http://www.twitter.com/ExampleStudio");
			#else
			Application.OpenURL("http://www.twitter.com/ExampleStudio");
			#endif
			return true;
		}
		
		return false;
	}
	
	public void OnMouseDown(Vector3 xy)
	{
		if(!bLoaded)	return;
		if(btnOpenF.OnMouseDown(xy) || btnFB.OnMouseDown(xy) || btnTW.OnMouseDown(xy))
		{
			main.gameAudio.PlaySound(SoundFX.btnClick);
		}
		if(btnFreeBB.OnMouseDown(xy))
		{
			main.gameAudio.PlaySound(SoundFX.btnClick);
		}
		if(btnNewGame.OnMouseDown(xy))
		{
			main.gameAudio.PlaySound(SoundFX.btnClick);
		}
		if(btnMoreGames.OnMouseDown(xy))
		{
			main.gameAudio.PlaySound(SoundFX.btnClick);
		}
		if(btnOptions.OnMouseDown(xy))
		{
			main.gameAudio.PlaySound(SoundFX.btnClick);
		}
	}
	
	public MenuClick OnMouseUp(Vector3 xy)
	{
		if(!bLoaded)	return MenuClick.none;
		if(btnOpenF.OnMouseUp(xy))
		{
			main.OF_OpenDashboard("mainMenu");
		}
		if(btnFreeBB.OnMouseUp(xy))
		{
			main.TapJoy_ShowOffers("title");
		}
		if(btnNewGame.OnMouseUp(xy))
		{
			return MenuClick.newgame;
		}
		if(btnMoreGames.OnMouseUp(xy))
		{
			main.Ad_MoreGames();
		}
		if(btnOptions.OnMouseUp(xy))
		{
			return MenuClick.options;
		}
		
		return MenuClick.none;
	}
	
	public void HideButtons()
	{
		btnNewGame.Hide();
		btnOptions.Hide();
		btnOpenF.Hide();
		btnFreeBB.Hide();
		btnMoreGames.Hide();
		btnFB.Show();
		btnTW.Show();
		
		Vector3 target = new Vector3(0,0,0);
		
		goSocialMenu.transform.position = new Vector3(0, -100, 0);
		iTween.MoveTo(goSocialMenu, iTween.Hash("position", target, "time", 0.5f, "delay", 0f, "easetype", "easeOutCubic"));
	}
	
	public void ShowButtons()
	{
		btnNewGame.Show();
		btnOptions.Show();
		btnMoreGames.Show();
		btnFB.Hide();
		btnTW.Hide();
		btnMoreGames.Hide();
		btnFreeBB.Show();
	}
	
	public void UpdateClouds()
	{
		int xLimit = 0;
		
		if(soCloud1.hidden)	return;
		
		cloudX = soCloud1.trnMain.position.x + 1;

		if(soCloud1.trnMain.position.x > main.screenWidth-1 - xLimit + soCloud1.sprMain.width/2.0f)
		{
			cloudX = -soCloud1.sprMain.width/2.0f - xLimit;
		}
		soCloud1.MoveX(cloudX, true);

		cloudX = soCloud2.trnMain.position.x + 1.5f;

		if(soCloud2.trnMain.position.x > main.screenWidth-1 - xLimit + soCloud2.sprMain.width/2.0f)
		{
			cloudX = -soCloud2.sprMain.width/2.0f - xLimit;
		}
		soCloud2.MoveX(cloudX, true);
		
		cloudX = soCloud3.trnMain.position.x + 2.0f;

		if(soCloud3.trnMain.position.x > main.screenWidth-1 - xLimit + soCloud3.sprMain.width/2.0f)
		{
			cloudX = -soCloud3.sprMain.width/2.0f - xLimit;
		}
		soCloud3.MoveX(cloudX, true);
	}

}
