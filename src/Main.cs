/*
 * Runs the game from the camera object. Awake builds the sprite managers, audio sources and plain
 * screen objects and reads the global save values, then Start asks the loading screen to open the
 * menu. Each Update scales the pointer into the 480x320 play area and hands presses to the screen
 * that mouseState names, unless an open alert or blackout takes them, then steps arrows and
 * baddies while a level runs. Screens call back into Main to switch screens, raise alerts, move
 * bucks and reach outside services, and timers started by name come back through small forwarding
 * methods. Save values go through PlayerPrefs under an XOR scramble, and per-slot keys carry the
 * slot number in front.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The game's hub, on the main camera. It owns the sprite managers, audio, save data and the
/// screens, moves between them, routes input by mouseState, steps every arrow and baddie, and
/// forwards the callbacks that the plain classes schedule on it by name.
/// </summary>
public class Main : MonoBehaviour
{
	/// <summary>
	/// none is 0, so Mountains1 is 1. OF_SubmitScore sends the enum's number and
	/// OF_OpenLeaderboardID adds a land's number to Mountains1, so reordering these members changes
	/// which board is used.
	/// </summary>
	public enum Leaderboards { none, Mountains1, Dunes1, Ice1, RockValley1, Lava1, Total1, BullseyeTotal, AirTimeTotal, RunningTotal, ShotDownTotal, PandaManiasUsed, GoldEarned, BestHitCombo }
	/// <summary>
	/// Names only: AchievementID maps each member to its service id, and any member without its own
	/// case, UseHeart included, gets the heart id.
	/// </summary>
	public enum Achievements {
		StandardArrows, FireArrows, IceArrows, LightningArrows, VolleyArrows,
		StandardArrowsMax, FireArrowsMax, IceArrowsMax, LightningArrowsMax, VolleyArrowsMax,
		MountainsTowerMax, DunesTowerMax, IceTowerMax, RockValleyTowerMax, LavaTowerMax,
		Bullseye, Bullseye3x, Bullseye5x, AirTime, Running, LuckyShot, ShotDown,
		HitCombo30, HitCombo50, HitCombo80, HitCombo100, HitCombo150, PandaMania, PandaMania5x, UseHeart
	}
	
	// build
	public BuildVersion buildVersion = BuildVersion.Full;
	public BuildMode buildMode = BuildMode.Release;
	public PlayMode playMode = PlayMode.Android;
	public string bundleIdentifier = "com.example.archerygame";
	/// <summary>
	/// The fixed play area that all game and GUI coordinates are given in, whatever the device's
	/// real screen size.
	/// </summary>
	public int screenWidth = 480;
	public int screenHeight = 320;
	/// <summary>
	/// Width in real pixels of each black side bar when the screen is wider than 480:320; Awake
	/// sets it and the coordinate conversions subtract it.
	/// </summary>
	public float fFrameWidth;
	public int difficulty = 2;	// 1 easy, 2 normal, 3 hard; nothing offers a choice, so normal
	public bool bFastDevice;
	public bool bReverseAim;
	public bool bMusic = true;
	public bool bSound = true;
	
	// scene parts Awake creates
	public SpriteManager smBackground;
	public SpriteManager smBaddies;
	public SpriteManager smGameObjects;
	public SpriteManager smOverlay;
	public SpriteManager smUI;
	public Transform prefab;
	public Transform trnSpriteParent;
	public AudioSource asMusic;
	public AudioSource asSoundFX;
	
	// screens
	public GameAudio gameAudio;
	public GameLevel gameLevel;
	public StoryScreen storyScreen;
	public MenuScreen menuScreen;
	public MapScreen mapScreen;
	public LoadingScreen loadingScreen;
	public SocialPopup socialPopup;
	public SocialEarn socialEarn;
	public FeaturedAppScreen featuredAppScreen;
	/// <summary>
	/// Picks which screen receives presses in OnMouseDown and OnMouseUp; every screen switch must
	/// set it, or taps go to the old screen.
	/// </summary>
	public MouseState mouseState = MouseState.none;
	public AlertState alertState = AlertState.none;
	public bool helpbubble;
	public bool bSocialPopupVisible;
	
	// level runtime
	public float time;
	/// <summary>
	/// Starts at 60 and is replaced only after the first full real second of frames has been
	/// counted.
	/// </summary>
	public float currentFPS = 60f;
	/// <summary>
	/// Holds ArrowShot objects, cast without a check in Update; baddieList likewise holds Baddie
	/// objects.
	/// </summary>
	public ArrayList arrowList = new ArrayList();
	public ArrayList baddieList = new ArrayList();
	public bool pandaMonium;
	public float startShot;
	
	// save data
	public int slot = 1;
	public bool bNewGame;
	public bool bStartedNewGame;
	public bool bContinue; // the load that continues a save behind its map; ends when the map opens
	public bool bNewLand;
	public bool bLevelOver10 = true;
	public int bullseyeBucks;
	public int hearts;
	
	// purchases and ads
	public bool Owns_UnlimitedHearts;
	public bool Owns_EveryUpgrade;
	public bool bAdsEnabled = true;
	public bool AdCached;
	
	// free bucks
	public int iEarnFB = 100;
	public int iEarnTW = 100;
	public int iEarnEM = 100;
	public int iEarnShareAchievement = 25;
	public int iEarnVideo = 25;
	public int iEarnDownload = 1000;
	public int iEarnOffers = 5000;
	/// <summary>
	/// Set before crSocialEarnFreeBucksDelayed starts; the coroutine reads it in its first step and
	/// resets it to none.
	/// </summary>
	public EarnFreeBucksType delayEarnType = EarnFreeBucksType.none;
	public string sShareScoreDescriptor = string.Empty;
	
	/// <summary>
	/// True between a press and its release, so pointer moves only reach the level while the
	/// pointer is held.
	/// </summary>
	bool bMouseDown;
	bool bHideFPS = true;
	bool bBorder;
	bool bBlackOut;
	string sBlackOut = string.Empty;
	AlertType alertType = AlertType.none;
	string sAlertTitle = string.Empty;
	string sAlertText = string.Empty;
	/// <summary>
	/// Each waiting alert is stored as title, message, type, state in that order; AlertAnswer casts
	/// them back by those positions.
	/// </summary>
	List<object[]> alertsWaiting = new List<object[]>();
	bool bGameOver;
	/// <summary>
	/// The state to go back to when the lite upgrade panel closes, saved by LiteUpgradeShow.
	/// </summary>
	MouseState liteLastState;
	int fpsFrames;
	float fpsStart;
	GUIStyle styleWhite;
	Texture2D texBlack;
	
	// Alert button rects in GUI space (y down), drawn and hit-tested in the same place.
	Rect rAlertOK = new Rect(190, 200, 100, 30);
	Rect rAlertYes = new Rect(120, 200, 100, 30);
	Rect rAlertNo = new Rect(260, 200, 100, 30);
	
	/// <summary>
	/// These forward to gameLevel, which Awake creates, so they are not usable before Awake has
	/// run.
	/// </summary>
	public int[] terrainHeights { get { return gameLevel.terrainHeights; } }
	public ArrowType arrowType { get { return gameLevel.arrowType; } }
	public bool ArrowCharging { get { return gameLevel.ArrowCharging; } }
	
	void Awake()
	{
		// Each manager is a copy of the pfSpriteManager resource named after its field, made
		// before any screen object is built.
		smBackground = CreateSpriteManager("smBackground");
		smBaddies = CreateSpriteManager("smBaddies");
		smGameObjects = CreateSpriteManager("smGameObjects");
		smOverlay = CreateSpriteManager("smOverlay");
		smUI = CreateSpriteManager("smUI");
		// Parked far off screen at -10000, -10000.
		prefab = new GameObject("pfSprite").transform;
		prefab.position = new Vector3(-10000, -10000, 0);
		trnSpriteParent = new GameObject("SpriteParent").transform;
		asMusic = (AudioSource)new GameObject("Music").AddComponent(typeof(AudioSource));
		asSoundFX = (AudioSource)new GameObject("SoundFX").AddComponent(typeof(AudioSource));
		// Centres the camera on the play area, at 240, 160 with the 480x320 defaults, and places
		// it in front of the sprites on z.
		transform.position = new Vector3(screenWidth / 2, screenHeight / 2, -20f);
		// Width of each side bar: the real width minus the width a 480:320 picture would have at
		// the real height, halved. At 1024x600 the picture is 900 wide, so each bar is 62; a
		// screen narrower than 3:2 gives a negative value, clamped to 0.
		fFrameWidth = Mathf.Max(0f, (Screen.width - screenWidth * Screen.height / (float)screenHeight) / 2f);
		
		styleWhite = new GUIStyle();
		styleWhite.alignment = TextAnchor.MiddleCenter;
		styleWhite.wordWrap = true;
		styleWhite.normal.textColor = Color.white;
		texBlack = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		texBlack.SetPixel(0, 0, Color.black);
		texBlack.Apply(false);
		
		Analytics.AwakeInit();
		// Bucks, purchases and the ad setting are global keys with no slot number; the per-slot
		// progress is read later by LoadSaveData.
		bullseyeBucks = PlayerPrefsCrypt_GetInt("bullseyeBucks", 0);
		Owns_UnlimitedHearts = PlayerPrefsCrypt_GetInt("ownsUnlimitedHearts", 0) == 1;
		Owns_EveryUpgrade = PlayerPrefsCrypt_GetInt("ownsEveryUpgrade", 0) == 1;
		bAdsEnabled = PlayerPrefsCrypt_GetInt("adsEnabled", 1) == 1;
		
		// Audio comes first and the loading screen last; the menu, map and social screens are
		// built later, when they are opened.
		gameAudio = new GameAudio();
		gameAudio.Init(this);
		gameLevel = new GameLevel();
		gameLevel.Init(this);
		storyScreen = new StoryScreen();
		storyScreen.Init(this);
		loadingScreen = new LoadingScreen();
		loadingScreen.Init(this);
		if(buildMode == BuildMode.Debug)
		{
			gameObject.AddComponent(typeof(DetectLeaks));
		}
	}
	
	void Start()
	{
		// The start item waits one frame, clears the message and calls ShowMenuScreen.
		loadingScreen.Show(LoadItem.start, "Loading...");
	}
	
	SpriteManager CreateSpriteManager(string name)
	{
		// The resource is loaded and copied each call, so each manager gets its own object.
		GameObject go = (GameObject)Instantiate(Resources.Load("pfSpriteManager"));
		go.name = name;
		return (SpriteManager)go.GetComponent(typeof(SpriteManager));
	}
	
	#region Input
	
	void Update()
	{
		time = Time.time;
		fpsFrames++;
		// Counts frames until at least one real second has passed, then divides; 58 frames over
		// 1.02 s gives about 56.9.
		if(Time.realtimeSinceStartup - fpsStart >= 1f)
		{
			currentFPS = fpsFrames / (Time.realtimeSinceStartup - fpsStart);
			fpsFrames = 0;
			fpsStart = Time.realtimeSinceStartup;
		}
		
		// Input is scaled before branching, so every handler receives play-area coordinates with y
		// up.
		Vector3 xy = ScaleMouseCoords(Input.mousePosition);
		// A press and a release in the same frame are not both seen: the press wins and the
		// release waits for a later frame.
		if(Input.GetMouseButtonDown(0))
		{
			bMouseDown = true;
			OnMouseDown(xy);
		}
		else if(Input.GetMouseButtonUp(0))
		{
			bMouseDown = false;
			OnMouseUp(xy);
		}
		else if(bMouseDown && mouseState == MouseState.gameLevel && alertType == AlertType.none)
		{
			gameLevel.OnMouseMove(xy);
		}
		
		// Arrows and baddies are stepped only while a loaded level runs unpaused, after input has
		// been handled for the frame.
		if(mouseState == MouseState.gameLevel && gameLevel.bLoaded && !gameLevel.paused)
		{
			if(gameLevel.bAiming)
			{
				gameLevel.CheckAimCharge();
			}
			// Runs from the end so removals do not skip the next entry; if updates take out
			// several entries the index can pass the end, and the bounds check skips it.
			for(int i = arrowList.Count - 1; i >= 0; i--)
			{
				if(i < arrowList.Count) ((ArrowShot)arrowList[i]).Update();
			}
			for(int i = baddieList.Count - 1; i >= 0; i--)
			{
				if(i < baddieList.Count) ((Baddie)baddieList[i]).Update();
			}
		}
	}
	
	void OnMouseDown(Vector3 xy)
	{
		// While an alert or blackout is up, presses go nowhere; releases are handled by OnMouseUp.
		if(alertType != AlertType.none || bBlackOut)
		{
			return;
		}
		switch(mouseState)
		{
		case MouseState.menuScreen:
			menuScreen.OnMouseDown(xy);
			break;
		case MouseState.options:
			menuScreen.OnMouseDownOptions(xy);
			break;
		case MouseState.storyScreen:
			storyScreen.OnMouseDown(xy);
			break;
		case MouseState.gameLevel:
			gameLevel.OnMouseDown(xy);
			break;
		case MouseState.mapScreen:
			mapScreen.OnMouseDown(xy);
			break;
		case MouseState.socialPopup:
			socialPopup.OnMouseDown(xy);
			break;
		case MouseState.socialEarn:
			socialEarn.OnMouseDown(xy);
			break;
		case MouseState.featuredApp:
			featuredAppScreen.OnMouseDown(xy);
			break;
		}
	}
	
	void OnMouseUp(Vector3 xy)
	{
		if(alertType != AlertType.none)
		{
			AlertMouseUp(xy);
			return;
		}
		if(bBlackOut)
		{
			return;
		}
		switch(mouseState)
		{
		case MouseState.menuScreen:
			// A new game with no save starts the story at once; with a save it asks first, and No
			// continues the saved game through AlertAnswer.
			MenuClick click = menuScreen.OnMouseUp(xy);
			if(click == MenuClick.newgame)
			{
				if(menuScreen.bNoSave)
				{
					NewGameStart();
				}
				else
				{
					AlertShow("New Game", "Start a new game? Choose No to continue your saved game.", AlertType.yesno, AlertState.confirmNewGame);
				}
			}
			else if(click == MenuClick.options)
			{
				menuScreen.HideButtons();
				mouseState = MouseState.options;
			}
			break;
		case MouseState.options:
			// A false return from the options handler means leave options, so the menu buttons
			// come back and presses return to the menu.
			if(!menuScreen.OnMouseUpOptions(xy))
			{
				menuScreen.ShowButtons();
				mouseState = MouseState.menuScreen;
			}
			break;
		case MouseState.gameLevel:
			gameLevel.OnMouseUp(xy);
			break;
		case MouseState.mapScreen:
			MapMouseUp(mapScreen.OnMouseUp(xy));
			break;
		case MouseState.socialPopup:
			socialPopup.OnMouseUp(xy);
			break;
		case MouseState.socialEarn:
			socialEarn.OnMouseUp(xy);
			break;
		case MouseState.featuredApp:
			featuredAppScreen.OnMouseUp(xy);
			break;
		// Any release on the game over screen hides its text and goes on to the upgrade screen.
		case MouseState.gameOverScreen:
			bGameOver = false;
			gameLevel.ShowUpgradeScreen();
			break;
		case MouseState.liteupgrade:
			// The rects are y-down GUI space while xy has y up, so y is flipped before testing;
			// with a 320 height a tap at y 105 tests at 215.
			Vector3 guiXY = new Vector3(xy.x, screenHeight - xy.y, 0);
			// Yes opens the store page; either button closes the panel and restores the saved
			// state, while a tap elsewhere keeps it open.
			if(rAlertYes.Contains(guiXY))
			{
				Application.OpenURL("market://details?id=" + bundleIdentifier);
			}
			if(rAlertYes.Contains(guiXY) || rAlertNo.Contains(guiXY))
			{
				mouseState = liteLastState;
			}
			break;
		}
	}
	
	/// <summary>
	/// MapScreen.OnMouseUp codes: -2 Back on the world map, -1 Back on a land map, a land number
	/// from the world map, a level number from a land map.
	/// </summary>
	void MapMouseUp(int result)
	{
		// A result of 0 or below -2 matches no branch and does nothing.
		if(result == -2)
		{
			AlertShow("Main Menu", "Quit to the main menu?", AlertType.yesno, AlertState.mapQuitToMain);
		}
		else if(result == -1)
		{
			LoadMapScreen(1);
		}
		else if(result > 0 && mapScreen.globalMap)
		{
			gameLevel.level = (result - 1) * 10;
			LoadMapScreen(0);
		}
		else if(result > 0)
		{
			// The map is destroyed and dropped before the level loads, so OnGUI stops drawing it.
			mapScreen.Destroy();
			mapScreen = null;
			LoadLevel(result);
		}
	}
	
	/// <summary>
	/// Takes real pixels with the side bar removed to play-area units. At 1024x600 with 62-pixel
	/// bars, x 62 gives 0, x 962 gives 480 and y 600 gives 320. A press on a bar gives x below 0 or
	/// above 480.
	/// </summary>
	public Vector3 ScaleMouseCoords(Vector3 xy)
	{
		return new Vector3((xy.x - fFrameWidth) * screenWidth / (Screen.width - fFrameWidth * 2), xy.y * screenHeight / Screen.height, xy.z);
	}
	
	/// <summary>
	/// The reverse of ScaleMouseCoords for GUI rects, without a y flip because GUI rects are
	/// already y-down. At 1024x600 the scale is 1.875 by 1.875 and 62 is added to x.
	/// </summary>
	public Rect ConvertGUIRect(Rect r)
	{
		float sx = (Screen.width - fFrameWidth * 2) / screenWidth;
		float sy = Screen.height / (float)screenHeight;
		return new Rect(r.xMin * sx + fFrameWidth, r.yMin * sy, r.width * sx, r.height * sy);
	}
	
	#endregion
	
	#region Screens
	
	public void ShowMenuScreen()
	{
		// Leaving from the map destroys it here; the old menu, if any, is destroyed before a new
		// one is built.
		if(mapScreen != null)
		{
			mapScreen.Destroy();
			mapScreen = null;
		}
		if(menuScreen != null)
		{
			menuScreen.Destroy();
		}
		// Resets timeScale in case a paused or slowed level set it.
		Time.timeScale = 1;
		ShowSpriteManagers();
		menuScreen = new MenuScreen();
		menuScreen.Init(this);
		mouseState = MouseState.menuScreen;
	}
	
	void NewGameStart()
	{
		// menuScreen must exist here; it is destroyed and cleared before the story starts.
		menuScreen.Destroy();
		menuScreen = null;
		storyScreen.ShowNewGame();
	}
	
	/// <summary>
	/// Continues the saved game on its map: the level engine loads first, then the map opens on
	/// the land after the highest level reached.
	/// </summary>
	void ContinueGame()
	{
		menuScreen.Destroy();
		menuScreen = null;
		// Reads the slot before setting the level, so level starts at the highest level reached.
		bNewGame = false;
		bContinue = true;
		LoadSaveData();
		gameLevel.level = gameLevel.highestLevel;
		// The map item runs all seven load parts and then opens the land map with
		// LoadMapScreen(0).
		loadingScreen.Show(LoadItem.map, "Loading...");
	}
	
	/// <summary>
	/// A new game starts from the first level with the slot's progress reset; the intro runs while
	/// the level engine loads (bNewGame sends LoadPart 7 on to the village).
	/// </summary>
	public void StartNewGame()
	{
		if(menuScreen != null)
		{
			menuScreen.Destroy();
			menuScreen = null;
		}
		// Only the slot's progress keys are reset; the slot's hearts and the global bucks are left
		// as they are.
		bContinue = false;
		bStartedNewGame = true;
		PlayerPrefsCrypt_SetInt(slot + "highestLevel", 0);
		PlayerPrefsCrypt_SetInt(slot + "gold", 0);
		// Normal arrows and every tower restart at level 1, matching the defaults LoadSaveData
		// uses for missing keys.
		foreach(string key in new string[] { "normalLevel", "TowerLevelMtn", "TowerLevelDunes", "TowerLevelIce", "TowerLevelRv", "TowerLevelLava" })
		{
			PlayerPrefsCrypt_SetInt(slot + key, 1);
		}
		foreach(string key in new string[] { "fireLevel", "frostLevel", "lightningLevel", "volleyLevel", "hintcharged", "hintpandamania", "hintchamps", "hintboss" })
		{
			PlayerPrefsCrypt_SetInt(slot + key, 0);
		}
		// An every-upgrade owner gets the top levels written again after the reset, so the
		// purchase survives a new game.
		if(Owns_EveryUpgrade) IAP_Bought_EveryUpgrade(true);
		LoadSaveData();
		gameLevel.level = 0;
		loadingScreen.Show(LoadItem.level, "Loading...");
	}
	
	/// <summary>
	/// Reads the slot's progress into the level: highest level, gold, upgrades, hints and hearts.
	/// </summary>
	void LoadSaveData()
	{
		// Each default matches what StartNewGame writes, so a slot never saved reads like a new
		// game.
		gameLevel.highestLevel = PlayerPrefsCrypt_GetInt(slot + "highestLevel", 0);
		gameLevel.gold = PlayerPrefsCrypt_GetInt(slot + "gold", 0);
		gameLevel.normalLevel = PlayerPrefsCrypt_GetInt(slot + "normalLevel", 1);
		gameLevel.fireLevel = PlayerPrefsCrypt_GetInt(slot + "fireLevel", 0);
		gameLevel.frostLevel = PlayerPrefsCrypt_GetInt(slot + "frostLevel", 0);
		gameLevel.lightningLevel = PlayerPrefsCrypt_GetInt(slot + "lightningLevel", 0);
		gameLevel.volleyLevel = PlayerPrefsCrypt_GetInt(slot + "volleyLevel", 0);
		gameLevel.towerLevelMtn = PlayerPrefsCrypt_GetInt(slot + "TowerLevelMtn", 1);
		gameLevel.towerLevelDunes = PlayerPrefsCrypt_GetInt(slot + "TowerLevelDunes", 1);
		gameLevel.towerLevelIce = PlayerPrefsCrypt_GetInt(slot + "TowerLevelIce", 1);
		gameLevel.towerLevelRv = PlayerPrefsCrypt_GetInt(slot + "TowerLevelRv", 1);
		gameLevel.towerLevelLava = PlayerPrefsCrypt_GetInt(slot + "TowerLevelLava", 1);
		gameLevel.hintChargedArrow = PlayerPrefsCrypt_GetInt(slot + "hintcharged", 0);
		gameLevel.hintPandamania = PlayerPrefsCrypt_GetInt(slot + "hintpandamania", 0);
		gameLevel.hintChamps = PlayerPrefsCrypt_GetInt(slot + "hintchamps", 0);
		gameLevel.hintBoss = PlayerPrefsCrypt_GetInt(slot + "hintboss", 0);
		hearts = PlayerPrefsCrypt_GetInt(slot + "hearts", 0);
	}
	
	/// <summary>
	/// skip counts levels passed over; 0 goes on to the next one.
	/// </summary>
	public void LoadNextLevel(int skip)
	{
		// The loading message shows the number of the level being loaded: with level 4 and skip 1
		// it loads level 6.
		LoadLevel(gameLevel.level + 1 + skip);
	}
	
	void LoadLevel(int level)
	{
		gameLevel.level = level;
		loadingScreen.Show(LoadItem.level, "Loading Level " + level + "...");
	}
	
	/// <summary>
	/// mapType 0 opens the land map of the level after the current one, anything else the world
	/// map.
	/// </summary>
	public void LoadMapScreen(int mapType)
	{
		// The old map is destroyed before the new one, so only one map draws and takes input at a
		// time.
		if(mapScreen != null)
		{
			mapScreen.Destroy();
		}
		Time.timeScale = 1;
		// Opening any map ends the continue load that bContinue marks.
		bContinue = false;
		mapScreen = new MapScreen();
		// mapType 0 gives a land map; any other value gives the world map.
		mapScreen.globalMap = mapType != 0;
		mapScreen.Init(this);
		mouseState = MouseState.mapScreen;
		gameAudio.MusicPlay(GameMusic.musicMenu);
	}
	
	public void LoadStoreFromMap()
	{
		// Marking the level ended before showing the upgrade screen lets it open from the map with
		// no level running.
		mapScreen.Destroy();
		mapScreen = null;
		gameLevel.levelEnd = true;
		gameLevel.ShowUpgradeScreen();
	}
	
	public void ShowGameOver()
	{
		// The flag draws the game over text in OnGUI; the state sends the next release to the
		// upgrade screen.
		bGameOver = true;
		mouseState = MouseState.gameOverScreen;
		Flurry_Log("GameOver", gameLevel.level.ToString());
	}
	
	public void LiteUpgradeShow()
	{
		// Called while the panel is open, this would save liteupgrade itself, and closing would
		// then leave the panel open.
		liteLastState = mouseState;
		mouseState = MouseState.liteupgrade;
	}
	
	public void ShowSocialPopup(SocialPopupType socialType, string sText)
	{
		// The popup is a component on its own copy of the sprite manager resource, kept in
		// socialPopup.
		GameObject go = (GameObject)Instantiate(Resources.Load("pfSpriteManager"));
		go.name = "SocialPopup";
		socialPopup = (SocialPopup)go.AddComponent(typeof(SocialPopup));
		socialPopup.Init(socialType, sText);
	}
	
	public void ShowSocialEarnPopup()
	{
		socialEarn = new SocialEarn();
		socialEarn.Init(this, true);
	}
	
	public void BlackOutScreen(bool bShow, string sMessage)
	{
		// While shown, the whole play area is covered in black with the message, and presses are
		// ignored.
		bBlackOut = bShow;
		sBlackOut = sMessage;
	}
	
	public void AlertAbortLevel()
	{
		AlertShow("Abort Level", "Are you sure you want to abort this level?", AlertType.yesno, AlertState.quitLevel);
	}
	
	public void AlertQuitToMain()
	{
		AlertShow("Quit", "Are you sure you want to quit to the main menu?", AlertType.yesno, AlertState.quitToMain);
	}
	
	#endregion
	
	#region Alerts
	
	/// <summary>
	/// An alert raised while another is up waits for it to be answered.
	/// </summary>
	public void AlertShow(string title, string msg, AlertType type, AlertState state)
	{
		// Only one alert shows at a time; later ones wait in arrival order and AlertAnswer shows
		// the next after an answer.
		if(alertType != AlertType.none)
		{
			alertsWaiting.Add(new object[] { title, msg, type, state });
			return;
		}
		sAlertTitle = title;
		sAlertText = msg;
		alertType = type;
		alertState = state;
		Debug.Log("Alert: " + title + " - " + msg);
	}
	
	void AlertMouseUp(Vector3 xy)
	{
		// Flips y into GUI space before testing: with a 320 height a tap at 240, 105 becomes 240,
		// 215 and falls in the OK rect. A tap outside the buttons leaves the alert open.
		Vector3 guiXY = new Vector3(xy.x, screenHeight - xy.y, 0);
		if(alertType == AlertType.yesno)
		{
			if(rAlertYes.Contains(guiXY))
			{
				AlertAnswer(true);
			}
			else if(rAlertNo.Contains(guiXY))
			{
				AlertAnswer(false);
			}
		}
		else if(rAlertOK.Contains(guiXY))
		{
			AlertAnswer(true);
		}
	}
	
	/// <summary>
	/// Closes the alert and hands the answer to what its state names.
	/// </summary>
	void AlertAnswer(bool yes)
	{
		// The alert is cleared before dispatch, so a handler that raises a new alert shows it at
		// once and the queue waits behind it.
		AlertState state = alertState;
		alertType = AlertType.none;
		alertState = AlertState.none;
		gameAudio.PlaySound(SoundFX.btnClick);
		switch(state)
		{
		case AlertState.confirmNewGame:
			if(yes) NewGameStart(); else ContinueGame();
			break;
		case AlertState.mapQuitToMain:
			if(yes) ShowMenuScreen();
			break;
		case AlertState.quitLevel:
			if(yes)
			{
				// PauseToggle runs before QuitLevel, as the level is paused while this alert is
				// shown.
				gameLevel.PauseToggle();
				gameLevel.QuitLevel();
			}
			break;
		case AlertState.quitToMain:
			if(yes) gameLevel.QuitToMain();
			break;
		case AlertState.deathBuyUseHeart:
			// Either answer unpauses. Yes spends 500 bucks for one heart, saves it and uses it at
			// once; No lets the level death go ahead.
			gameLevel.paused = false;
			if(yes)
			{
				BucksSpend(500);
				hearts += 1;
				PlayerPrefsCrypt_SetInt(slot + "hearts", hearts);
				gameLevel.HeartUse();
			}
			else
			{
				gameLevel.LevelDeath();
			}
			break;
		case AlertState.confirmBuy:
			if(yes) gameLevel.dlg.ConfirmBuyUpgrade();
			break;
		case AlertState.confirmBuyHeart:
			if(yes) gameLevel.dlg.ConfirmBuyHeart();
			break;
		case AlertState.socialEarnFB:
		case AlertState.socialEarnTW:
		case AlertState.socialEarnEM:
			if(socialEarn != null) socialEarn.ClickAction(state, string.Empty);
			break;
		case AlertState.rateApp:
			// Any answer marks the game as rated, so AppRaterUpdate never asks again.
			PlayerPrefsCrypt_SetInt("appRated", 1);
			if(yes) Application.OpenURL("market://details?id=" + bundleIdentifier);
			break;
		}
		// A waiting alert is shown only if nothing the answer did has already raised one.
		if(alertType == AlertType.none && alertsWaiting.Count > 0)
		{
			object[] next = alertsWaiting[0];
			alertsWaiting.RemoveAt(0);
			AlertShow((string)next[0], (string)next[1], (AlertType)next[2], (AlertState)next[3]);
		}
	}
	
	#endregion
	
	#region Drawing
	
	void OnGUI()
	{
		// The bars are drawn in real pixels at both sides, only after ShowBorder has been called
		// and only when the screen is wider than 3:2.
		if(bBorder && fFrameWidth > 0)
		{
			GUI.DrawTexture(new Rect(0, 0, fFrameWidth, Screen.height), texBlack);
			GUI.DrawTexture(new Rect(Screen.width - fFrameWidth, 0, fFrameWidth, Screen.height), texBlack);
		}
		// Later drawing lands on top, so the blackout covers the screens and the alert is drawn
		// over everything but the FPS text.
		if(gameLevel.bEngineLoaded)
		{
			gameLevel.OnGUI();
		}
		if(mapScreen != null)
		{
			mapScreen.OnGUI();
		}
		if(socialEarn != null)
		{
			socialEarn.OnGUI();
		}
		loadingScreen.OnGUI();
		if(bGameOver)
		{
			GUI.Label(ConvertGUIRect(new Rect(0, 120, screenWidth, 40)), "Game Over", styleWhite);
			GUI.Label(ConvertGUIRect(new Rect(0, 160, screenWidth, 30)), "Tap to continue", styleWhite);
		}
		if(bBlackOut)
		{
			GUI.DrawTexture(ConvertGUIRect(new Rect(0, 0, screenWidth, screenHeight)), texBlack);
			GUI.Label(ConvertGUIRect(new Rect(0, 140, screenWidth, 40)), sBlackOut, styleWhite);
		}
		// The lite panel's labels sit on the same rects that OnMouseUp tests.
		if(mouseState == MouseState.liteupgrade)
		{
			GUI.Label(ConvertGUIRect(new Rect(90, 120, 300, 70)), "Get the full version to play every land!", styleWhite);
			GUI.Label(ConvertGUIRect(rAlertYes), "Buy", styleWhite);
			GUI.Label(ConvertGUIRect(rAlertNo), "Later", styleWhite);
		}
		if(alertType != AlertType.none)
		{
			GUI.Label(ConvertGUIRect(new Rect(90, 90, 300, 30)), sAlertTitle, styleWhite);
			GUI.Label(ConvertGUIRect(new Rect(90, 120, 300, 70)), sAlertText, styleWhite);
			if(alertType == AlertType.yesno)
			{
				GUI.Label(ConvertGUIRect(rAlertYes), "Yes", styleWhite);
				GUI.Label(ConvertGUIRect(rAlertNo), "No", styleWhite);
			}
			else
			{
				GUI.Label(ConvertGUIRect(rAlertOK), "OK", styleWhite);
			}
		}
		if(!bHideFPS && buildMode == BuildMode.Debug)
		{
			GUI.Label(ConvertGUIRect(new Rect(400, 300, 80, 20)), "FPS " + Mathf.RoundToInt(currentFPS), styleWhite);
		}
	}
	
	/// <summary>
	/// The managers are parked far off screen while hidden and brought back to their depths.
	/// </summary>
	public void ShowSpriteManagers()
	{
		ShowSpriteManagers(0);
	}
	
	/// <summary>
	/// which: 0 all, 2 all but the background.
	/// </summary>
	public void ShowSpriteManagers(int which)
	{
		foreach(SpriteManager sm in SpriteManagers(which))
		{
			// A manager at x 5000 or more counts as hidden, and showing moves it back by 10000;
			// the test means repeated calls do not move it twice. smOverlay is in neither list, so
			// these calls never move it.
			Vector3 pos = sm.transform.position;
			if(pos.x >= 5000f)
			{
				sm.transform.position = new Vector3(pos.x - 10000f, pos.y, pos.z);
			}
		}
	}
	
	public void HideSpriteManagers()
	{
		HideSpriteManagers(0);
	}
	
	public void HideSpriteManagers(int which)
	{
		foreach(SpriteManager sm in SpriteManagers(which))
		{
			Vector3 pos = sm.transform.position;
			if(pos.x < 5000f)
			{
				sm.transform.position = new Vector3(pos.x + 10000f, pos.y, pos.z);
			}
		}
	}
	
	SpriteManager[] SpriteManagers(int which)
	{
		// 2 leaves out the background; every other value returns all four listed managers.
		if(which == 2) return new SpriteManager[] { smBaddies, smGameObjects, smUI };
		return new SpriteManager[] { smBackground, smBaddies, smGameObjects, smUI };
	}
	
	public void ShowBorder()
	{
		bBorder = true;
	}
	
	public void ShowCursor(bool bShow)
	{
		Screen.showCursor = bShow;
	}
	
	public void ShowCursorStamps(bool bShow)
	{
		foreach(ArrowShot arrowShot in arrowList)
		{
			// Arrows without a stamp sprite are skipped.
			if(arrowShot.soStamp == null) continue;
			if(bShow) arrowShot.soStamp.Show(); else arrowShot.soStamp.Hide();
		}
	}
	
	public void HideFPS(bool bHide)
	{
		bHideFPS = bHide;
	}
	
	#endregion
	
	#region Level
	
	public void ArrowsClear()
	{
		ArrowsClear(true);
	}
	
	/// <summary>
	/// bStop also ends the level's timers.
	/// </summary>
	public void ArrowsClear(bool bStop)
	{
		// Each pass takes the last arrow; the loop relies on Destroy taking that arrow out of
		// arrowList, or it never ends.
		while(arrowList.Count > 0)
		{
			// Marked removed first, so a baddie still holding the arrow drops it.
			ArrowShot arrowShot = (ArrowShot)arrowList[arrowList.Count - 1];
			arrowShot.bRemove = true;
			arrowShot.Destroy();
		}
		if(bStop)
		{
			// Cancels the cleanup timer, which is started by name; BaddiesClear does the same for
			// BaddiesAdd.
			CancelInvoke("LevelCleanup");
		}
	}
	
	public void BaddiesClear()
	{
		BaddiesClear(true);
	}
	
	public void BaddiesClear(bool bStop)
	{
		while(baddieList.Count > 0)
		{
			((Baddie)baddieList[baddieList.Count - 1]).Destroy();
		}
		if(bStop)
		{
			CancelInvoke("BaddiesAdd");
		}
	}
	
	/// <summary>
	/// Timer from GameLevel.InvokeStart: removes spent arrows and dead baddies, and ends the level
	/// once its queue and the field are empty. When it ends either way, its arrows go and its timers stop.
	/// </summary>
	void LevelCleanup()
	{
		// Runs from the end because Destroy takes items out of the lists.
		for(int i = arrowList.Count - 1; i >= 0; i--)
		{
			ArrowShot arrowShot = (ArrowShot)arrowList[i];
			if(arrowShot.bRemove) arrowShot.Destroy();
		}
		for(int i = baddieList.Count - 1; i >= 0; i--)
		{
			Baddie baddie = (Baddie)baddieList[i];
			if(baddie.bRemove) baddie.Destroy();
		}
		// Ends the level only when loaded, not already ended, with no baddies waiting in the queue
		// and none on the field.
		if(gameLevel.bLoaded && !gameLevel.levelEnd && gameLevel.baddieQueue.Count == 0 && baddieList.Count == 0)
		{
			gameLevel.LevelEnd();
		}
		if(gameLevel.levelEnd)
		{
			// ArrowsClear also cancels this LevelCleanup timer, so cleanup stops along with
			// spawning and clouds.
			ArrowsClear();
			CancelInvoke("BaddiesAdd");
			CancelInvoke("UpdateClouds");
		}
	}
	
	// callbacks scheduled on main by name
	void MusicPlay() { gameAudio.MusicPlay(); }
	/// <summary>
	/// These are called only by name through Invoke or CancelInvoke, so renaming one silently stops
	/// its timer.
	/// </summary>
	void BaddiesAdd() { gameLevel.BaddiesAdd(); }
	void UpdateClouds() { gameLevel.UpdateClouds(); }
	void UpdateMenuClouds() { if(menuScreen != null) menuScreen.UpdateClouds(); }
	void Invoke_StartNewAim() { gameLevel.StartNewAim(); }
	void ShootArmsChange() { gameLevel.ShootArmsChange(); }
	void GongDoneAnimating() { gameLevel.GongDoneAnimating(); }
	void PMDoneAnimating() { gameLevel.PMDoneAnimating(); }
	
	#endregion
	
	#region Save data
	
	// Save values are kept XOR-scrambled with the key, so the file does not show them plainly.
	const string sCryptSalt = "pfSave";
	
	/// <summary>
	/// XOR with the low four bits of each mask character changes each character by at most 15 and
	/// applies twice to give back the input, so the same method scrambles and unscrambles. The mask
	/// is the key plus the salt, repeated. For key bullseyeBucks the first mask character b has low
	/// bits 2, so 5 is stored as 7.
	/// </summary>
	string PlayerPrefsCrypt(string key, string value)
	{
		StringBuilder sb = new StringBuilder(value.Length);
		string mask = key + sCryptSalt;
		for(int i = 0; i < value.Length; i++)
		{
			sb.Append((char)(value[i] ^ (mask[i % mask.Length] & 0x0F)));
		}
		return sb.ToString();
	}
	
	public int PlayerPrefsCrypt_GetInt(string key, int def)
	{
		int value;
		// A missing key or text that does not parse as a number gives the default.
		return int.TryParse(PlayerPrefsCrypt_GetString(key, string.Empty), out value) ? value : def;
	}
	
	public void PlayerPrefsCrypt_SetInt(string key, int value)
	{
		PlayerPrefsCrypt_SetString(key, value.ToString());
	}
	
	public string PlayerPrefsCrypt_GetString(string key, string def)
	{
		// The key is checked first, so a missing key gives the default rather than an unscrambled
		// empty string.
		if(!PlayerPrefs.HasKey(key)) return def;
		return PlayerPrefsCrypt(key, PlayerPrefs.GetString(key, string.Empty));
	}
	
	public void PlayerPrefsCrypt_SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, PlayerPrefsCrypt(key, value));
	}
	
	#endregion
	
	#region Bucks and purchases
	
	public void BucksAdd(int amount)
	{
		BucksChange(amount);
	}
	
	public void BucksSpend(int amount)
	{
		BucksChange(-amount);
	}
	
	/// <summary>
	/// Changes the balance and saves it; 0 only saves a balance changed directly.
	/// </summary>
	public void BucksChange(int amount)
	{
		// No floor is applied, so spending more than the balance leaves it negative.
		bullseyeBucks += amount;
		PlayerPrefsCrypt_SetInt("bullseyeBucks", bullseyeBucks);
	}
	
	/// <summary>
	/// Grants a validated purchase.
	/// </summary>
	public void IAP_purchaseSucceededEvent(string sku)
	{
		// An unknown sku grants nothing but is still logged, and still turns off ads if it starts
		// with bbucks_.
		switch(sku)
		{
		case "bbucks_1500": BucksAdd(1500); break;
		case "bbucks_3500b": BucksAdd(3500); break;
		case "bbucks_9000": BucksAdd(9000); break;
		case "bbucks_20000": BucksAdd(20000); break;
		case "bbucks_50000": BucksAdd(50000); break;
		case "unlimited_hearts": IAP_Bought_UnlimitedHearts(true); break;
		case "every_upgrade": IAP_Bought_EveryUpgrade(true); break;
		}
		// Any bucks pack also removes the level ads.
		if(sku.StartsWith("bbucks_"))
		{
			bAdsEnabled = false;
			PlayerPrefsCrypt_SetInt("adsEnabled", 0);
		}
		Flurry_Log("IAP_PurchaseSuccess", sku);
	}
	
	/// <summary>
	/// Unlimited hearts keeps at least one heart, which HeartUse then uses without spending.
	/// </summary>
	public void IAP_Bought_UnlimitedHearts(bool bOwns)
	{
		Owns_UnlimitedHearts = bOwns;
		PlayerPrefsCrypt_SetInt("ownsUnlimitedHearts", bOwns ? 1 : 0);
		// Losing the purchase clears only the flag; hearts stay as they are.
		if(bOwns && hearts < 1)
		{
			hearts = 1;
			PlayerPrefsCrypt_SetInt(slot + "hearts", hearts);
		}
	}
	
	/// <summary>
	/// Every upgrade raises each arrow and every land's tower to its top level.
	/// </summary>
	public void IAP_Bought_EveryUpgrade(bool bOwns)
	{
		Owns_EveryUpgrade = bOwns;
		PlayerPrefsCrypt_SetInt("ownsEveryUpgrade", bOwns ? 1 : 0);
		if(!bOwns) return;
		foreach(string key in new string[] { "normalLevel", "fireLevel", "frostLevel", "lightningLevel", "volleyLevel", "TowerLevelMtn", "TowerLevelDunes", "TowerLevelIce", "TowerLevelRv", "TowerLevelLava" })
		{
			// Towers go to 3 and the arrow levels to 6, written for the current slot only, then
			// read back into the level.
			PlayerPrefsCrypt_SetInt(slot + key, key.StartsWith("Tower") ? 3 : 6);
		}
		LoadSaveData();
	}
	
	#endregion
	
	#region Services
	
	public void Ad_CacheLevel(int level, string location)
	{
		if(!bAdsEnabled) return;
		// Placement names join location and level, so "levelEnd" and 12 give "levelEnd_12".
		// AdCached keeps whether the cache call succeeded.
		AdCached = AdService.Cache("interstitial", location + "_" + level);
	}
	
	public void Ad_ShowLevel(int level, string location, bool bCached)
	{
		if(!bAdsEnabled) return;
		// A cached show needs a successful cache first; after showing, a new cache is needed.
		if(bCached && !AdCached) return;
		AdService.Show("interstitial", location + "_" + level);
		AdCached = false;
	}
	
	public void Ad_ShowRevMob(int level, string location)
	{
		if(!bAdsEnabled) return;
		AdService.Show("revmob", location + "_" + level);
	}
	
	public void Ad_ShowBanner(bool bShow)
	{
		// The banner is hidden whenever ads are off, whatever is asked.
		AdService.Banner(bShow && bAdsEnabled);
	}
	
	public void Ad_MoreGames()
	{
		Flurry_Log("TitleScreen", "moreGames");
		AdService.MoreGames();
	}
	
	/// <summary>
	/// Opens the offer wall; where it has a featured app, its card shows over the screen.
	/// </summary>
	public void TapJoy_ShowOffers(string location)
	{
		Flurry_Log("TapJoy", location);
		OfferWall.ShowOffers(location);
		Hashtable ht = OfferWall.FeaturedApp();
		// Only one card at a time: while featuredAppScreen is set, no new one is built.
		if(ht != null && featuredAppScreen == null)
		{
			GameObject go = (GameObject)Instantiate(Resources.Load("pfSpriteManager"));
			go.name = "FeaturedApp";
			featuredAppScreen = (FeaturedAppScreen)go.AddComponent(typeof(FeaturedAppScreen));
			featuredAppScreen.Init(ht);
		}
	}
	
	/// <summary>
	/// Asks for a rating after a boss level, or at once when bShow, until it has been answered.
	/// </summary>
	public void AppRaterUpdate(bool bossLevel, bool bShow)
	{
		// Returns when neither a boss level nor bShow asks for it, or when the game is already
		// rated.
		if(!bossLevel && !bShow || PlayerPrefsCrypt_GetInt("appRated", 0) == 1) return;
		AlertShow("Rate This Game", "Enjoying the game? Please take a moment to rate it!", AlertType.yesno, AlertState.rateApp);
	}
	
	public void Facebook_Post(string title, string message, EarnFreeBucksType earnType)
	{
		Facebook_Post(title, message, string.Empty, earnType);
	}
	
	public void Facebook_Post(string title, string message, string imageUrl, EarnFreeBucksType earnType)
	{
		// Bucks are paid only when the post reports success.
		if(SocialService.FacebookPost(title, message, imageUrl))
		{
			SharePaid(earnType);
		}
	}
	
	public void Twitter_Post(string message, EarnFreeBucksType earnType)
	{
		if(SocialService.TwitterPost(message))
		{
			SharePaid(earnType);
		}
	}
	
	/// <summary>
	/// A share pays iEarnShareAchievement once for each achievement or score shared.
	/// </summary>
	void SharePaid(EarnFreeBucksType earnType)
	{
		// Scores use the descriptor set in sShareScoreDescriptor, anything else the open popup's
		// descriptor; an empty one pays nothing.
		string descriptor = earnType == EarnFreeBucksType.shareScore ? sShareScoreDescriptor : (socialPopup != null ? socialPopup.sUniqueDescriptor : string.Empty);
		if(descriptor == string.Empty || PlayerPrefsCrypt_GetInt("share" + descriptor, 0) == 1) return;
		// The flag is stored per descriptor, so the same item pays once however often it is
		// shared.
		PlayerPrefsCrypt_SetInt("share" + descriptor, 1);
		BucksAdd(iEarnShareAchievement);
		AlertShow("Free Bucks!", "You earned " + iEarnShareAchievement + " Bullseye Bucks for sharing!", AlertType.ok, AlertState.none);
	}
	
	/// <summary>
	/// Pays a Like or Follow once, after the page has had time to open.
	/// </summary>
	public IEnumerator crSocialEarnFreeBucksDelayed(string sEarn)
	{
		// These lines run as soon as the coroutine starts, so delayEarnType must be set before it;
		// any type but facebook is paid as Twitter.
		bool bFacebook = delayEarnType == EarnFreeBucksType.facebook;
		string key = bFacebook ? "EarnFB" : "EarnTW";
		int amount = bFacebook ? iEarnFB : iEarnTW;
		delayEarnType = EarnFreeBucksType.none;
		// Waits five seconds of scaled game time, then checks the saved flag, so a second start
		// before the first pays still pays once.
		yield return new WaitForSeconds(5f);
		if(PlayerPrefsCrypt_GetInt(key, 0) == 1) yield break;
		PlayerPrefsCrypt_SetInt(key, 1);
		if(socialEarn != null) { if(bFacebook) socialEarn.bEarnFB = false; else socialEarn.bEarnTW = false; }
		BucksAdd(amount);
		Flurry_Log("SocialEarn", sEarn);
		AlertShow("Free Bucks!", "You earned " + amount + " Bullseye Bucks!", AlertType.ok, AlertState.none);
	}
	
	/// <summary>
	/// Opens the device's keyboard for an address; once it is done, the earn panel signs up what
	/// was typed.
	/// </summary>
	public void SubscribeEmailStart()
	{
		StartCoroutine(SubscribeEmailTypedCR(TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.EmailAddress)));
	}
	
	IEnumerator SubscribeEmailTypedCR(TouchScreenKeyboard keyboard)
	{
		while(!keyboard.done) yield return null;
		socialEarn.ClickAction(AlertState.socialSubscribe, keyboard.text);
	}
	
	/// <summary>
	/// Signs the address up; the bucks come once the newsletter confirms it.
	/// </summary>
	public IEnumerator SubscribeEmailCR(string email)
	{
		// Waits one frame before signing up; the bucks are paid only when the sign-up succeeds and
		// had never been paid before.
		yield return null;
		if(Newsletter.Subscribe(email) && PlayerPrefsCrypt_GetInt("EarnEM", 0) == 0)
		{
			PlayerPrefsCrypt_SetInt("EarnEM", 1);
			if(socialEarn != null) socialEarn.bEarnEM = false;
			BucksAdd(iEarnEM);
			Flurry_Log("SocialEarn", "subscribed");
		}
	}
	
	public void OF_SubmitScore(Leaderboards board, long score)
	{
		// Sends the board's enum number along with its name, so Mountains1 is sent as 1.
		Leaderboard.SubmitScore((int)board, board.ToString(), score);
	}
	
	public void OF_UnlockAchievement(Achievements achievement, float percent)
	{
		Leaderboard.UnlockAchievement(AchievementID(achievement), achievement.ToString(), percent);
	}
	
	int AchievementID(Achievements achievement)
	{
		switch(achievement)
		{
		case Achievements.StandardArrows: return OFConstants.of_STANDARD_ARROWS;
		case Achievements.FireArrows: return OFConstants.of_FIRE_ARROWS;
		case Achievements.IceArrows: return OFConstants.of_ICE_ARROWS;
		case Achievements.LightningArrows: return OFConstants.of_LIGHTNING_ARROWS;
		case Achievements.VolleyArrows: return OFConstants.of_VOLLEY_ARROWS;
		case Achievements.StandardArrowsMax: return OFConstants.of_STANDARD_ARROWS_ULTIMATE;
		case Achievements.FireArrowsMax: return OFConstants.of_FIRE_ARROWS_ULTIMATE;
		case Achievements.IceArrowsMax: return OFConstants.of_ICE_ARROWS_ULTIMATE;
		case Achievements.LightningArrowsMax: return OFConstants.of_LIGHTNING_ARROWS_MAX;
		case Achievements.VolleyArrowsMax: return OFConstants.of_VOLLEY_ARROWS_MAX;
		case Achievements.MountainsTowerMax: return OFConstants.of_MOUNTAINS_TOWER_MAX;
		case Achievements.DunesTowerMax: return OFConstants.of_DUNES_TOWER_MAX;
		case Achievements.IceTowerMax: return OFConstants.of_ICE_PEAKS_TOWER_MAX;
		case Achievements.RockValleyTowerMax: return OFConstants.of_ROCK_VALLEY_TOWER_MAX;
		case Achievements.LavaTowerMax: return OFConstants.of_LAVA_TOWER_MAX;
		case Achievements.Bullseye: return OFConstants.of_BULLSEYE;
		case Achievements.Bullseye3x: return OFConstants.of_3X_BULLSEYE;
		case Achievements.Bullseye5x: return OFConstants.of_5X_BULLSEYE;
		case Achievements.AirTime: return OFConstants.of_AIRTIME;
		case Achievements.Running: return OFConstants.of_RUNNING;
		case Achievements.LuckyShot: return OFConstants.of_LUCKY_SHOT;
		case Achievements.ShotDown: return OFConstants.of_SHOT_DOWN;
		case Achievements.HitCombo30: return OFConstants.of_30_HIT_COMBO;
		case Achievements.HitCombo50: return OFConstants.of_50_HIT_COMBO;
		case Achievements.HitCombo80: return OFConstants.of_80_HIT_COMBO;
		case Achievements.HitCombo100: return OFConstants.of_100_HIT_COMBO;
		case Achievements.HitCombo150: return OFConstants.of_150_HIT_COMBO;
		case Achievements.PandaMania: return OFConstants.of_PANDAMANIA;
		case Achievements.PandaMania5x: return OFConstants.of_5X_PANDAMANIA;
		}
		return OFConstants.of_USE_A_HEART;
	}
	
	public void OF_OpenDashboard(string source)
	{
		Flurry_Log("OpenFeint", source);
		Leaderboard.OpenDashboard();
	}
	
	public void OF_OpenLeaderboardID(int level, string source)
	{
		Flurry_Log("OpenFeint", source);
		// Adds the level's land number to Mountains1, so land 0 opens board 1 and land 1 board 2;
		// the lands must stay in the same order as the Leaderboards members.
		Leaderboard.OpenLeaderboard((int)gameLevel.GetLevelLand(level) + (int)Leaderboards.Mountains1);
	}
	
	public void OF_OpenAchievements(string level, string source)
	{
		Flurry_Log("OpenFeint", source);
		Leaderboard.OpenAchievements();
	}
	
	public void Flurry_Log(string eventName, string type)
	{
		// Every event carries its type under "type"; the three-argument form adds "value".
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("type", type);
		FlurryGlobal.logEventWithParameters(eventName, parameters, false);
	}
	
	public void Flurry_Log(string eventName, string type, string value)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("type", type);
		parameters.Add("value", value);
		FlurryGlobal.logEventWithParameters(eventName, parameters, false);
	}
	
	#endregion
}
