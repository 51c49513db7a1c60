/*
 * Shows a modal screen where the player can earn free bucks. When bInternalOffers is true it
 * offers social actions (Facebook like, Twitter follow, newsletter); otherwise it offers videos,
 * downloads and other offers. Init reads the stored completion flags and may return before
 * building anything; otherwise it puts every sprite and button on one sprite manager and switches
 * main.mouseState to this screen. OnMouseDown and OnMouseUp send input only to the close button
 * and the button set that matches bInternalOffers. Social clicks raise an instruction alert, and
 * ClickAction handles its AlertState value. Destroy tears everything down and restores the mouse
 * state saved by Init.
 */
using Parse;
using UnityEngine;

public class SocialEarn
{
	/// <summary>
	/// Shared game controller, used for stored prefs, input state, alerts, audio, logging and
	/// reward amounts.
	/// </summary>
	private Main main;
	private LinkedSpriteManager smBackground;
	private GameObject goMain;
	private SpriteObject soBackground;
	private SpriteObject soBB1,soBB2,soBB3;
	/// <summary>
	/// Gates input and drawing. It becomes true only at the end of a full Init and false at the
	/// start of Destroy, so events outside that window return at once.
	/// </summary>
	private bool bLoaded = false;
	private UIButton btnClose;
	private UIButton btnFB,btnTW,btnEM;
	private UIButton btnVideos,btnDownloads,btnOffers;
	/// <summary>
	/// True means the reward can still be claimed. Init overwrites all three from stored prefs.
	/// </summary>
	public bool bEarnFB = true;
	public bool bEarnTW = true;
	public bool bEarnEM = true;
	/// <summary>
	/// Input earlier than this is ignored. For example, if Init runs at main.time 10.0, clicks
	/// before 10.5 do nothing.
	/// </summary>
	private float fStartTime;
	private bool bInternalOffers;
	/// <summary>
	/// Mouse state that was active before Init took over, restored by Destroy.
	/// </summary>
	private MouseState lastState;
	private Rect rGUI;
	private Rect rGUI2;
	private string sLine = string.Empty;
	/// <summary>
	/// Horizontal distance from a row's button to its heading text (fXOff1) and to its reward text
	/// (fXOff2).
	/// </summary>
	private float fXOff1 = 70;
	private float fXOff2 = 70;
	private bool bDrawLine = false;
	
	/// <summary>
	/// Builds the screen unless both the Facebook and Twitter rewards are already claimed. The
	/// caller chooses which button set is active.
	/// </summary>
	public void Init(Main csMain, bool bInternalOffers)
	{
		this.main = csMain;
		this.bInternalOffers = bInternalOffers;
		
		// A stored value of 0, which is also the default for a missing key, means the reward has
		// not been claimed yet.
		if(main.PlayerPrefsCrypt_GetInt("EarnFB", 0) == 0){
			bEarnFB = true;
		}
		else{
			bEarnFB = false;
		}
		
		if(main.PlayerPrefsCrypt_GetInt("EarnTW", 0) == 0){
			bEarnTW = true;
		}
		else{
			bEarnTW = false;
		}
		
		if(main.PlayerPrefsCrypt_GetInt("EarnEM", 0) == 0){
			bEarnEM = true;
		}
		else{
			bEarnEM = false;
		}
		
		// Only Facebook and Twitter decide whether the screen opens. When both are claimed, main's
		// reference is cleared and bLoaded stays false, so the input and draw methods return at
		// once.
		if(bEarnFB == false && bEarnTW == false){
			Debug.Log("All Offers Completed");
			main.socialEarn = null;
			return;
		}
		
		goMain = (GameObject)Object.Instantiate(Resources.Load("pfSpriteManager"));
		smBackground = (LinkedSpriteManager)goMain.GetComponent(typeof(LinkedSpriteManager));
		// Saved before switching, so Destroy can hand input back to whatever had it.
		lastState = main.mouseState;
		main.mouseState = MouseState.socialEarn;
		smBackground.material = (Material)Resources.Load("matSocialEarn");
		smBackground.renderer.material = smBackground.material;
		
		soBackground = new SpriteObject();
		soBackground.Init(main,smBackground);
		soBackground.CreateSprite("socialEarnBG", 480,320, 0,0, 0,0, 1);
		
		btnFB = new UIButton();
		btnFB.Init(main, smBackground, "btnFB");
		btnFB.CreateNormal(54,52, 0,321, 55,138,5);
		btnFB.soNormal.IncreaseMouseRectWidth(6f);
		
		btnTW = new UIButton();
		btnTW.Init(main, smBackground, "btnTW");
		btnTW.CreateNormal(54,54, 0,373, 55,215,5);
		btnTW.soNormal.IncreaseMouseRectWidth(6f);
		
		btnEM = new UIButton();
		btnEM.Init(main, smBackground, "btnEM");
		btnEM.CreateNormal(54,54, 0,427, 55,232,5);
		btnEM.soNormal.IncreaseMouseRectWidth(6f);
		// The newsletter button is hidden right after creation in either mode. It still exists
		// because Destroy releases it and case 3 of DrawHeading positions text against it.
		btnEM.Hide();
		
		soBB1 = new SpriteObject();
		soBB1.Init(main, smBackground);
		// Each badge sprite sits 65 right and 23 below its button's screen position. All three are
		// hidden just below and are not shown again anywhere in this class.
		soBB1.CreateSprite("soBB1",40,30,0,482,btnFB.soNormal.screenX+65,btnFB.soNormal.screenY+23,4);
		
		soBB2 = new SpriteObject();
		soBB2.Init(main, smBackground);
		soBB2.CreateSprite("soBB2",40,30,0,482,btnTW.soNormal.screenX+65,btnTW.soNormal.screenY+23,4);
		
		soBB3 = new SpriteObject();
		soBB3.Init(main, smBackground);
		soBB3.CreateSprite("soBB3",40,30,0,482,btnEM.soNormal.screenX+65,btnEM.soNormal.screenY+23,4);
		
		soBB1.Hide();
		soBB2.Hide();
		soBB3.Hide();
		
		// Only one of the two button sets is visible: the social set when bInternalOffers is true,
		// and the offer set otherwise.
		if(bInternalOffers == false){
			btnFB.Hide();
			btnTW.Hide();
			btnEM.Hide();
		}
		
		btnVideos = new UIButton();
		btnVideos.Init(main, smBackground, "btnVideos");
		btnVideos.CreateNormal(54,52, 54,321, 54,116,5);
		btnVideos.soNormal.IncreaseMouseRectWidth(6f);
		
		btnDownloads = new UIButton();
		btnDownloads.Init(main, smBackground, "btnDownloads");
		btnDownloads.CreateNormal(54,54, 54,373, 54,174,5);
		btnDownloads.soNormal.IncreaseMouseRectWidth(6f);
		
		btnOffers = new UIButton();
		btnOffers.Init(main, smBackground, "btnOffers");
		btnOffers.CreateNormal(54,54, 54,427, 54,232,5);
		btnOffers.soNormal.IncreaseMouseRectWidth(6f);
		
		if(bInternalOffers){
			btnVideos.Hide();
			btnDownloads.Hide();
			btnOffers.Hide();
		}
		
		btnClose = new UIButton();
		btnClose.Init(main, smBackground, "btnClose");
		btnClose.CreateNormal(38,38,118,322,414,60,5);
		btnClose.soNormal.IncreaseMouseRect(.4f);
		
		// Drawing order is sorted once, after every sprite has been added to the manager.
		smBackground.SortDrawingOrder();
		smBackground.transform.position = new Vector3(0,0,-17f);
		
		fStartTime = main.time + .5f;
		bLoaded = true;
		
		main.Flurry_Log("SocialEarn", "open");
	}
		
	/// <summary>
	/// Every sprite and button is dereferenced without a check, so this expects a full Init to have
	/// run. It also clears main's reference to this screen.
	/// </summary>
	public void Destroy()
	{
		// Cleared first, so any input or GUI call made during teardown returns immediately.
		bLoaded = false;
		main.mouseState = lastState;
		
		soBackground.DestroySprite(); soBackground = null;
		soBB1.DestroySprite(); soBB1 = null;
		soBB2.DestroySprite(); soBB2 = null;
		soBB3.DestroySprite(); soBB3 = null;
		
		btnClose.Destroy(); btnClose = null;
		btnFB.Destroy(); btnFB = null;
		btnTW.Destroy(); btnTW = null;
		btnEM.Destroy(); btnEM = null;
		btnVideos.Destroy(); btnVideos = null;
		btnDownloads.Destroy(); btnDownloads = null;
		btnOffers.Destroy(); btnOffers = null;
		
		Object.Destroy(goMain);
		
		main.socialEarn = null;
	}
	
	/// <summary>
	/// Forwards a press to the close button and the active button set, but not before load
	/// completes or during the grace period.
	/// </summary>
	public void OnMouseDown(Vector3 xy)
	{
		if(bLoaded == false){
			return;
		}
		if(main.time < fStartTime){
			return;
		}
		
		btnClose.OnMouseDown(xy);
		
		if(bInternalOffers){
			btnFB.OnMouseDown(xy);
			btnTW.OnMouseDown(xy);
			btnEM.OnMouseDown(xy);
		}else{
			btnVideos.OnMouseDown(xy);
			btnDownloads.OnMouseDown(xy);
			btnOffers.OnMouseDown(xy);
		}
	}
	
	/// <summary>
	/// Checks the close button first, then the active set in row order. The first button that
	/// reports a hit handles the release, and the remaining buttons are not asked.
	/// </summary>
	public void OnMouseUp(Vector3 xy)
	{
		if(bLoaded == false){
			return;
		}
		if(main.time < fStartTime){
			return;
		}
		if(btnClose.OnMouseUp(xy)){
		    main.gameAudio.PlaySound(SoundFX.btnClick);
			// Return at once, because Destroy has set every button to null.
			Destroy();
			return;
		}else if(bInternalOffers){
			if(btnFB.OnMouseUp(xy)){
				// A claimed reward only shows a notice, with no click sound and no log entry.
				if(bEarnFB == false){
				    main.AlertShow(string.Empty, "You have already completed this.",AlertType.ok, AlertState.none);
					return;
				}
			    main.gameAudio.PlaySound(SoundFX.btnClick);
				main.Flurry_Log("SocialEarn", "facebookClick");		
				// The alert carries AlertState.socialEarnFB, which matches a case in ClickAction.
				// The Twitter and newsletter branches follow the same pattern with their own
				// states.
				main.AlertShow("Instructions", "Once the webpage loads, click 'Like' and then login to Facebook if prompted to receive your free bucks!", AlertType.ok, AlertState.socialEarnFB);
				return;
			}else if(btnTW.OnMouseUp(xy)){
				if(bEarnTW == false){
				    main.AlertShow(string.Empty, "You have already completed this.",AlertType.ok, AlertState.none);
					return;
				}
			    main.gameAudio.PlaySound(SoundFX.btnClick);
				main.Flurry_Log("SocialEarn", "twitterClick");
				main.AlertShow("Instructions", "Once the webpage loads, click 'Follow' and then login to Twitter if prompted to receive your free bucks!", AlertType.ok, AlertState.socialEarnTW);
				return;
			}else if(btnEM.OnMouseUp(xy)){
				if(bEarnEM == false){
				    main.AlertShow(string.Empty, "You have already completed this.  Make sure to click the confirmation link in your e-mail if you haven't already.", AlertType.ok, AlertState.none);
					return;
				}
			    main.gameAudio.PlaySound(SoundFX.btnClick);
				main.Flurry_Log("SocialEarn", "subscribeClick");		
				main.AlertShow("Instructions", "Once you enter your e-mail address for the QuameFen Games Newsletter, check your e-mail and click the confirmation link to receive your bucks!",AlertType.ok, AlertState.socialEarnEM);
				return;
			}
		}else{
			// The offer buttons only play the click sound here.
			if(btnVideos.OnMouseUp(xy)){
				main.gameAudio.PlaySound(SoundFX.btnClick);
				return;
			}else if(btnDownloads.OnMouseUp(xy)){
				main.gameAudio.PlaySound(SoundFX.btnClick);
				return;
			}else if(btnOffers.OnMouseUp(xy)){
				main.gameAudio.PlaySound(SoundFX.btnClick);
				return;
			}
		}
	}
	
	/// <summary>
	/// Handles the AlertState values raised by OnMouseUp. The Facebook and Twitter cases open a
	/// page, set main.delayEarnType and start main's delayed reward coroutine with a key naming the
	/// action. The newsletter cases go to main's subscription methods, with param forwarded for
	/// socialSubscribe.
	/// </summary>
	public void ClickAction(AlertState alert, string param)
	{
		// Reset before the switch, so it is cleared for every value, including ones no case
		// handles.
		main.alertState = AlertState.none;
		switch(alert){
		case AlertState.socialEarnFB:
			Application.OpenURL("http://www.quamefen.example/social/likeNew.html");
			main.delayEarnType = EarnFreeBucksType.facebook;
			main.StartCoroutine(main.crSocialEarnFreeBucksDelayed("facebook_like"));
			break;
		case AlertState.socialEarnTW:
			Application.OpenURL("http://www.quamefen.example/social/followQuameFen.html");
			main.delayEarnType = EarnFreeBucksType.twitter;
			main.StartCoroutine(main.crSocialEarnFreeBucksDelayed("twitter_follow"));
			break;
		case AlertState.socialEarnEM:
			main.SubscribeEmailStart();
			break;
		case AlertState.socialSubscribe:
			main.StartCoroutine(main.SubscribeEmailCR(param));
			break;
		}
	}
	
	/// <summary>
	/// Draws the title and reward text for the first two rows.
	/// </summary>
	public void OnGUI()
	{
		if(bLoaded == false){
			return;
		}
		
		DrawHeading(1);
		DrawHeading(2);
	}
	
	private void DrawHeading(int iLine)
	{
		// GUI.skin is global Unity state, so the alignment, font and colour set here remain in
		// effect for later OnGUI drawing in the same frame.
		GUI.skin.label.alignment = TextAnchor.UpperLeft;
		GUI.skin.font = (Font)Resources.Load("Huggable24");
		
		switch(iLine){
		case 1:
			if(bInternalOffers){
				sLine = "Like us on Facebook";
			}else{
				sLine = "Watch Videos";
			}
			rGUI = new Rect(btnFB.soNormal.screenX+fXOff1,btnFB.soNormal.screenY-3, 310,30);
			break;
		case 2:
			if(bInternalOffers){
				sLine = "Follow us on Twitter";
			}else{
				sLine = "Download Free Apps";
			}
			rGUI = new Rect(btnTW.soNormal.screenX+fXOff1,btnTW.soNormal.screenY-3, 310,30);
			break;
		case 3:
			if(bInternalOffers){
				sLine = "Subscribe to Newsletter";
			}else{
				sLine = "Other Offers";
			}
			rGUI = new Rect(btnEM.soNormal.screenX+fXOff1,btnEM.soNormal.screenY-3, 310,30);
			break;
		}
		
		// The black copy is shifted 1 right and 1 down and drawn first, so the coloured copy drawn
		// over it gets a drop shadow.
		rGUI2 = new Rect(rGUI.xMin+1,rGUI.yMin+1,rGUI.width, rGUI.height);
		GUI.skin.label.normal.textColor = Color.black;
		GUI.Label(main.ConvertGUIRect(rGUI2), sLine);
		GUI.skin.label.normal.textColor = Color.white;
		GUI.Label(main.ConvertGUIRect(rGUI), sLine);
		
		GUI.skin.label.alignment = TextAnchor.UpperLeft;
		GUI.skin.font = (Font)Resources.Load("Huggable20");
		
		switch(iLine){
		case 1:
			if(bInternalOffers){
				if(bEarnFB){
					// A claimed row shows "Completed!" instead of the amount.
					sLine = "Earn " + main.iEarnFB + " BB";
				}else{
					sLine = "Completed!";
				}
			}else{
				sLine = "Earn " + main.iEarnVideo + " BB Each";
			}
			rGUI = new Rect(btnFB.soNormal.screenX+fXOff2,btnFB.soNormal.screenY+23, 310,30);
			break;
		case 2:
			if(bInternalOffers){
				if(bEarnTW){
					sLine = "Earn " + main.iEarnTW + " BB";
				}else{
					sLine = "Completed!";
				}
			}else{
				// The {0:n0} format adds group separators and drops decimals; for example, 1500
				// becomes "1,500" in an English culture.
				sLine = "Earn up to " + string.Format("{0:n0}",main.iEarnDownload) + "+ BB Each";
			}
			rGUI = new Rect(btnTW.soNormal.screenX+fXOff2,btnTW.soNormal.screenY+23, 310,30);
			break;
		case 3:
			if(bInternalOffers){
				if(bEarnEM){
					sLine = "Earn " + main.iEarnEM + " BB";
				}else{
					sLine = "Completed!";
				}
			}else{
				sLine = "Earn up to " + string.Format("{0:n0}",main.iEarnOffers) + "+ BB Each";
			}
			rGUI = new Rect(btnEM.soNormal.screenX+fXOff2,btnEM.soNormal.screenY+23, 310,30);
			break;
		}
		
		rGUI2 = new Rect(rGUI.xMin+1,rGUI.yMin+1,rGUI.width, rGUI.height);
		GUI.skin.label.normal.textColor = Color.black;
		GUI.Label(main.ConvertGUIRect(rGUI2), sLine);
		GUI.skin.label.normal.textColor = Color.yellow;
		GUI.Label(main.ConvertGUIRect(rGUI), sLine);
	}
}
