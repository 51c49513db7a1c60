/*
 * Shows a sharing popup after an upgrade unlock or a boss win, letting the player post the
 * achievement to Facebook or Twitter. Awake finds main on the main camera and the sprite manager
 * on this object. Init then derives the achievement name, image link, post texts and icon from the
 * popup type, and builds the panel under goScene. It takes over main's mouse state and slides
 * goScene up from below the screen. When the slide ends, iTween calls StartArrowAnimation. Destroy
 * restores the mouse state, clears main's flags and removes both game objects.
 */
using UnityEngine;
using System.Collections;

public class SocialPopup : MonoBehaviour
{
	public Main main;
	private SpriteManager smBackground;
	private GameObject goMain;
	/// <summary>
	/// Parent of every sliding piece; the full-screen tint is not under it.
	/// </summary>
	private GameObject goScene;
	private SpriteObject soBackground;
	private SpriteObject soTint;
	private SpriteObject soIcon;
	private SpriteObject soShare;
	private bool bLoaded = false;
	private UIButton btnClose;
	private UIButton btnFB;
	private UIButton btnTW;
	private UIButton btnEM;
	private float fStartTime;
	
	private string sDesc;
	private string sAchievement;
	private string sFB;
	private string sTW;
	private string sFBURL;
	
	private MouseState lastState;
	/// <summary>
	/// Popup type, kept for analytics labels, the share descriptor and the upgrade check in OnGUI.
	/// </summary>
	private SocialPopupType saveType;
	/// <summary>
	/// Set when a share button is clicked, for example "TW" + "boss1" + "Mount Kung Fuji" gives
	/// "TWboss1Mount Kung Fuji".
	/// </summary>
	public string sUniqueDescriptor;
	
	private Rect rGUI;
	private Rect rGUI2;
	private Vector3 xy;
	/// <summary>
	/// Subtracted from every vertical position in Init and OnGUI, so changing it shifts all of the
	/// panel's pieces together.
	/// </summary>
	public int yOff = 25;
	
	/// <summary>
	/// Awake runs before any Init call, so main and smBackground are already set when Init runs.
	/// </summary>
	public void Awake()
	{
		main = (Main)Camera.main.GetComponent(typeof(Main));
		smBackground = (LinkedSpriteManager)GetComponent(typeof(LinkedSpriteManager));
	}
	
	public void Init(SocialPopupType socialType)
	{
		// For the upgrade type this leaves the achievement name empty.
		Init(socialType,string.Empty);
	}
	
	public void Init(SocialPopupType socialType, string sText)
	{
		main.bSocialPopupVisible = true;
		saveType = socialType;
		goScene = new GameObject("goScene_SocialPopup");
		
		lastState = main.mouseState;
		main.mouseState = MouseState.socialPopup;
		smBackground.material = (Material)Resources.Load("matSocialPopup");
		smBackground.renderer.material = smBackground.material;
		
		soTint = new SpriteObject();
		soTint.Init(main,smBackground);
		// The tint is sized to the whole screen and stays put while the panel slides in.
		soTint.CreateSprite("tintBG", main.screenWidth,main.screenHeight, 493,1, 0,0, 0, 18, 18);
		soTint.RemoveAlpha(.4f,true);
		
		soBackground = new SpriteObject();
		soBackground.Init(main,smBackground);
		soBackground.CreateSprite("socialPopupBG", 472,118, 1,3, 4,185-yOff, 1);
		soBackground.trnMain.parent = goScene.transform;
		
		soIcon = new SpriteObject();
		soIcon.Init(main,smBackground);
		
		// All four switches key on the same type. A type with no case here leaves the strings null
		// and the icon sprite uncreated.
		switch(socialType){
		case SocialPopupType.upgrade:
			sAchievement = sText;
			sFBURL = "http://www.quamefen.example/social/award-icon-90.PNG";
			break;
		case SocialPopupType.boss1:
			sAchievement = "Mount Kung Fuji";
			sFBURL = "http://www.quamefen.example/social/mountain-icon-90.PNG";
			break;
		case SocialPopupType.boss2:
			sAchievement = "The Dunes of Doom";
			sFBURL = "http://www.quamefen.example/social/dune-icon-90.PNG";
			break;
		case SocialPopupType.boss3:
			sAchievement = "The Peaks of Eternal Ice";
			sFBURL = "http://www.quamefen.example/social/snow-icon-90.PNG";
			break;
		case SocialPopupType.boss4:
			sAchievement = "The Rock Valley of Ruin";
			sFBURL = "http://www.quamefen.example/social/rock-icon-90.PNG";
			break;
		case SocialPopupType.boss5:
			sAchievement = "The Lava Mountain of No Return";
			sFBURL = "http://www.quamefen.example/social/lava-icon-90.PNG";
			break;
		}
		
		switch(socialType){
		case SocialPopupType.upgrade:
			sFB = "I just unlocked " + sAchievement + " in Bullseye for Android!!!";
			sTW = "I just unlocked " + sAchievement + " in #Bullseye for Android!!! http://quamefen.example/bullseye";			
			break;
		case SocialPopupType.boss1:
		case SocialPopupType.boss2:
		case SocialPopupType.boss3:
		case SocialPopupType.boss4:
		case SocialPopupType.boss5:
			sFB = "I just beat " + sAchievement + " in Bullseye for Android!!!";
			sTW = "I just beat " + sAchievement + " in #Bullseye for Android!!! http://quamefen.example/bullseye";						
			break;
		}
		
		switch(socialType){
		case SocialPopupType.upgrade:
			sDesc = "You've unlocked " + sAchievement + "\n" + "Tell your friends!";
			break;
		case SocialPopupType.boss1:
		case SocialPopupType.boss2:
		case SocialPopupType.boss3:
		case SocialPopupType.boss4:
			sDesc = "You've beat " + sAchievement + "\n" + "Tell your friends!";
			break;
		// Only boss5 keeps both parts on one line, joined by ". " instead of a line break.
		case SocialPopupType.boss5:
			sDesc = "You've beat " + sAchievement + ". " + "Tell your friends!";
			break;			
		}
				
		switch(socialType){
		case SocialPopupType.upgrade:
			soIcon.CreateSprite("soSocialIcon", 92,96,303,123, 14,196-yOff, 2);
			break;
		case SocialPopupType.boss1:
			soIcon.CreateSprite("soSocialIcon", 92,96,21,176, 14,196-yOff, 2);
			break;
		case SocialPopupType.boss2:
			soIcon.CreateSprite("soSocialIcon", 92,96,115,176, 14,196-yOff, 2);
			break;
		case SocialPopupType.boss3:
			soIcon.CreateSprite("soSocialIcon", 92,96,397,220, 14,196-yOff, 2);
			break;
		case SocialPopupType.boss4:
			soIcon.CreateSprite("soSocialIcon", 92,96,209,164, 14,196-yOff, 2);
			break;
		case SocialPopupType.boss5:
			soIcon.CreateSprite("soSocialIcon", 92,96,395,123, 14,196-yOff, 2);
			break;
		}
		soIcon.trnMain.parent = goScene.transform;
		
		soShare = new SpriteObject();
		soShare.Init(main,smBackground);
		soShare.CreateSprite("soShare", 198,40,197,273, 134,278-yOff, 2);
		soShare.trnMain.parent = goScene.transform;
		
		btnFB = new UIButton();
		btnFB.Init(main, smBackground, "btnFB");
		btnFB.CreateNormal(50,52, 0,123, 347,268-yOff, 5);
		btnFB.soNormal.IncreaseMouseRect(.05f);
		btnFB.soNormal.trnMain.parent = goScene.transform;
		
		btnTW = new UIButton();
		btnTW.Init(main, smBackground, "btnTW");
		btnTW.CreateNormal(50,52, 53,122, 408,268-yOff, 5);
		btnTW.soNormal.IncreaseMouseRect(.05f);
		btnTW.soNormal.trnMain.parent = goScene.transform;
		
		btnEM = new UIButton();
		btnEM.Init(main, smBackground, "btnEM");
		btnEM.CreateNormal(50,52, 105,122, 418,268-yOff, 5);
		btnEM.soNormal.IncreaseMouseRect(.05f);
		btnEM.soNormal.trnMain.parent = goScene.transform;
		btnEM.Hide();
		
		btnClose = new UIButton();
		btnClose.Init(main, smBackground, "btnClose");
		btnClose.CreateNormal(36,38,265,122,444,184-yOff,5);
		btnClose.soNormal.IncreaseMouseRect(.4f);
		btnClose.soNormal.trnMain.parent = goScene.transform;
		
		smBackground.SortDrawingOrder();
		smBackground.transform.position = new Vector3(0,0,-19f);
		
		// Input is ignored for one second; if Init runs at main.time 4.0, clicks count from 5.0.
		fStartTime = main.time + 1f;
		bLoaded = true;
		
		main.Flurry_Log("SocialPopup", saveType.ToString(), "open");
		
		// goScene is moved down by screenHeight from its rest position. iTween then moves it back
		// to the saved position over 0.5 s after a 0.1 s delay and calls StartArrowAnimation on
		// this object.
		Vector3 v = goScene.transform.position;
		goScene.transform.position = new Vector3(v.x, v.y - main.screenHeight);
		iTween.MoveTo(goScene, iTween.Hash("position",v, "time",.5f, "delay",.1f, "easetype","easeOutCubic", "oncomplete","StartArrowAnimation", "oncompletetarget",gameObject));
	}
	
	/// <summary>
	/// Starts after the slide, so the arrow's rest position is the one read here. The arrow then
	/// moves 10 right and back in a pingPong loop, 0.5 s per leg.
	/// </summary>
	public void StartArrowAnimation()
	{
		Vector3 v = soShare.trnMain.position;
		Hashtable hash = new Hashtable();
		hash.Add("position", new Vector3(v.x+10,v.y));
		hash.Add("time",.5f);
		hash.Add("delay",.1f);
		hash.Add("looptype","pingPong");
		hash.Add("easetype","easeOutSine");
		
		iTween.MoveTo(soShare.trnMain.gameObject,hash);
	}
	
	/// <summary>
	/// Destroying goScene also removes the pieces parented to it. Destroying gameObject removes
	/// this component and the sprite manager on it.
	/// </summary>
	public void Destroy()
	{
		bLoaded = false;
		main.mouseState = lastState;
		
		soTint.DestroySprite(); soTint = null;
		soBackground.DestroySprite(); soBackground = null;
		soIcon.DestroySprite(); soIcon = null;
		soShare.DestroySprite(); soShare = null;
		
		btnClose.Destroy(); btnClose = null;
		btnFB.Destroy(); btnFB = null;
		btnTW.Destroy(); btnTW = null;
		btnEM.Destroy(); btnEM = null;
		
		main.socialPopup = null;
		main.bSocialPopupVisible = false;
		
		Object.Destroy(goScene);
		Object.Destroy(gameObject);
	}
	
	/// <summary>
	/// Every 0.033 s, places the share arrow at its starting x plus Mathf.PingPong(Time.time * 20,
	/// 10), which rises from 0 to 10 and back once per second. For example, the offset is 5 at both
	/// 0.25 s and 0.75 s. The loop ends once bLoaded is false or soShare is null.
	/// </summary>
	private IEnumerator AnimateShareCR()
	{
		float fX = soShare.trnMain.position.x;
		
		while(bLoaded && soShare != null){
			float fMove = Mathf.PingPong(Time.time * 20, 10);
			soShare.MoveXInt(fX+fMove, true);
			
			yield return new WaitForSeconds(.033f);
		}
	}
	
	public void OnMouseDown(Vector3 xy)
	{
		if(bLoaded == false){
			return;
		}
		if(main.time < fStartTime){
			return;
		}
		// All four buttons receive the press, including the hidden newsletter button.
		btnClose.OnMouseDown(xy);
		btnFB.OnMouseDown(xy);
		btnTW.OnMouseDown(xy);
		btnEM.OnMouseDown(xy);
	}
	
	public void OnMouseUp(Vector3 xy)
	{
		if(bLoaded == false){
			return;
		}
		if(main.time < fStartTime){
			return;
		}
		// The close button is checked first; return straight after Destroy because the buttons are
		// now null.
		if(btnClose.OnMouseUp(xy)){
		    main.gameAudio.PlaySound(SoundFX.btnClick);
			Destroy();
			return;
		}else if(btnFB.OnMouseUp(xy)){
		    main.gameAudio.PlaySound(SoundFX.btnClick);
			// Prefix, type and achievement name together give one string for each network and
			// achievement.
			sUniqueDescriptor = "FB" + saveType.ToString() + sAchievement;
			main.Flurry_Log("SocialPopup", saveType.ToString(), "facebookClick");
			main.Facebook_Post("Achievement Unlocked!",sFB,sFBURL,EarnFreeBucksType.shareAchievement);
			return;
		}else if(btnTW.OnMouseUp(xy)){
		    main.gameAudio.PlaySound(SoundFX.btnClick);
			sUniqueDescriptor = "TW" + saveType.ToString() + sAchievement;
			main.Flurry_Log("SocialPopup", saveType.ToString(), "twitterClick");
			main.Twitter_Post(sTW,EarnFreeBucksType.shareAchievement);
			return;
		}
	}
	
	/// <summary>
	/// While loaded, the popup's mouse state is reasserted every frame, so any change made
	/// elsewhere is overwritten by the next frame.
	/// </summary>
	public void Update()
	{
		if(bLoaded == false){
			return;
		}
		main.mouseState = MouseState.socialPopup;	
	}

    public void OnGUI()
    {
        if (bLoaded == false)
        {
            return;
        }

        // Scales GUI drawing from the virtual screen to the real one, minus the frame on both
        // sides. For example, a width of 1280 with a frame of 80 and screenWidth 480 gives
        // 1120/480 ≈ 2.33.
        float realWidth = Screen.width - main.fFrameWidth * 2;
        float widthRatio = realWidth / main.screenWidth;
        float heightRatio = (float)Screen.height / main.screenHeight;
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(widthRatio, heightRatio, 1));

        GUI.skin.label.alignment = TextAnchor.MiddleCenter;
        GUI.skin.label.wordWrap = true;

        // Read every frame, so the text follows goScene while it slides. GUI y grows downward,
        // hence xy.y is subtracted.
        xy = goScene.transform.position;

        GUI.skin.label.alignment = TextAnchor.MiddleCenter;
        GUI.skin.font = (Font)Resources.Load("ActionMan20");

        rGUI = new Rect(107 + xy.x, 223 - yOff - xy.y, 356, 45);
        GUI.skin.label.normal.textColor = Color.white;
        GUI.Label(main.ConvertGUIRect(rGUI), sDesc);

        // Follows the share arrow's live position, converting its y to GUI's top-down axis with
        // screenHeight - (y + 13).
        rGUI = new Rect(soShare.trnMain.position.x + 26, main.screenHeight - (soShare.trnMain.position.y + 13), 30, 25);
        rGUI2 = new Rect(rGUI.xMin + 1, rGUI.yMin + 1, rGUI.width, rGUI.height);
        GUI.skin.font = (Font)Resources.Load("Huggable20");

        GUI.skin.label.alignment = TextAnchor.MiddleCenter;
        GUI.skin.label.normal.textColor = Color.black;
        GUI.Label(main.ConvertGUIRect(rGUI2), main.iEarnShareAchievement.ToString());
        GUI.skin.label.normal.textColor = Color.yellow;
        GUI.Label(main.ConvertGUIRect(rGUI), main.iEarnShareAchievement.ToString());

        // Upgrade popups also let gameLevel draw its own GUI from here.
        if (saveType == SocialPopupType.upgrade)
        {
            main.gameLevel.OnGUI();
        }
    }
}
