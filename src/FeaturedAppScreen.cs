/*
 * Shows a modal promotion panel made of sprites on this object's sprite manager. Init reads
 * amount, name, cost, iconURL and redirectURL from a hashtable. It then builds a full-screen tint
 * plus a background, icon frame and close button parented to a scene object, and tweens that
 * object down from above the screen. While the panel is loaded, Update pins main's mouse state,
 * and the mouse handlers send each click either to the close button or to the background, which
 * opens the link. OnGUI draws the text and the downloaded icon offset by the scene object's
 * position, so they follow the tween. Destroy restores the earlier mouse state and removes
 * everything.
 */
using System;
using System.Collections;
using UnityEngine;

public class FeaturedAppScreen : MonoBehaviour
{
	Main main;
	LinkedSpriteManager smBackground;
	SpriteObject soBackground,soTint,soIconFrame;
	/// <summary>
	/// Gates every callback. It is set only at the end of Init and cleared first in Destroy, so
	/// input and GUI never touch a half-built or torn-down panel.
	/// </summary>
	bool bLoaded=false;
	UIButton btnClose;
	/// <summary>
	/// Clicks are ignored until one second after Init, while the drop-in tween is still running.
	/// </summary>
	float fStartTime;
	Hashtable htData;
	string sAmount,sName,sCost;
	/// <summary>
	/// True only when the press landed on the background and not on the close button; the release
	/// must also be on the background to open the link.
	/// </summary>
	bool bMouseDown=false;
	Texture2D texIcon;
	WWW www;
    MouseState lastState;
	GameObject goScene;
	Rect rGUI,rGUI2;
	Vector3 xy;
	GUIStyle styleWhite,styleBlack,styleYellow;
	
	public void Awake()
	{
		main=(Main)Camera.main.GetComponent("Main");
		smBackground=(LinkedSpriteManager)GetComponent("LinkedSpriteManager");
	}

	public void Init(Hashtable ht)
	{
		styleWhite=new GUIStyle();
		styleWhite.alignment=TextAnchor.MiddleCenter;
		styleWhite.wordWrap=false;
		styleWhite.normal.textColor=Color.white;
		styleBlack=new GUIStyle(styleWhite);
		styleYellow=new GUIStyle(styleWhite);
		styleBlack.normal.textColor=Color.black;
		styleYellow.normal.textColor=Color.yellow;
		
		// Saved so Destroy can hand the previous mouse state back to main.
		lastState = main.mouseState;
        main.mouseState = MouseState.featuredApp;

        goScene = new GameObject("goScene_FeaturedApp");
		
		smBackground.material=(Material)Resources.Load("matFeaturedApp");
		renderer.material=smBackground.material;
		
		soTint=new SpriteObject();
		soTint.Init(main,smBackground);
		soTint.CreateSprite("tintBG",main.screenWidth,main.screenHeight,276,45,0,0,0,18,18);
		soTint.RemoveAlpha(0.40f,true);
		
		soBackground=new SpriteObject();
		soBackground.Init(main,smBackground);
		soBackground.CreateSprite("featuredAppBG",266,320,0,3,107,0,1);
		// Only children of goScene move with the tween; the tint is left unparented, so it stays
		// covering the screen.
		soBackground.trnMain.parent=goScene.transform;
		
		soIconFrame=new SpriteObject();
		soIconFrame.Init(main,smBackground);
		soIconFrame.CreateSprite("soIconFrame",92,92,314,1,260,117,2);
		soIconFrame.trnMain.parent=goScene.transform;
		
		btnClose=new UIButton();
		btnClose.Init(main,smBackground,"btnClose");
		btnClose.CreateNormal(36,36,268,2,97,284,5);
		btnClose.soNormal.IncreaseMouseRect(0.20f);		
		btnClose.soNormal.trnMain.parent=goScene.transform;
		
		
		Vector3 v3Pos=goScene.transform.position;
		// Lifts the panel one screen height up; the tween below brings it back to v3Pos with a
		// bounce after 0.1 s.
		goScene.transform.position=new Vector3(v3Pos.x,v3Pos.y+main.screenHeight);
		

		iTween.MoveTo(goScene,iTween.Hash("position",v3Pos,"time",1.0f,"delay",0.10f,"easetype","easeOutBounce"));

		smBackground.SortDrawingOrder();
		
		transform.position=new Vector3(0,0,-19);
		
		htData=ht;
		// Throws if amount is not an integer. Otherwise it is formatted with group separators, for
		// example "12500" becomes "12,500" in an English culture.
		sAmount=string.Format("{0:n0}",(int.Parse(htData["amount"].ToString())));
		sName=htData["name"].ToString();
		sCost="Price: "+htData["cost"];
		// The download starts here and is only polled in OnGUI, so the icon appears on the first
		// GUI pass after it completes.
		www=new WWW(htData["iconURL"].ToString());

		fStartTime=main.time+1.0f;
		
		bLoaded=true;
	}
	
	//remove graphic assets and clean up
	public void Destroy()
	{
		bLoaded=false;
        main.mouseState = lastState;

		soTint.DestroySprite();
		soTint=null;
		
		soBackground.DestroySprite();
		soBackground=null;
		
		soIconFrame.DestroySprite();
		soIconFrame=null;
		
		btnClose.Destroy();
		btnClose=null;
        
		texIcon=null;
        main.featuredAppScreen = null;

        GameObject.Destroy(goScene);
        GameObject.Destroy(gameObject);
	}
	
	public void OnMouseDown(Vector3 xy)
	{
		if(!bLoaded){return;}
		
		if(main.time<fStartTime){return;}
		
		// If the close button does not take the press, record whether the press hit the
		// background.
		if(!btnClose.OnMouseDown(xy))
		{
			if(soBackground.mouseRect.Contains(xy))
			{
				bMouseDown=true;
			}
			else
			{
				bMouseDown=false;
			}
		}
	}
	
	public void OnMouseUp(Vector3 xy)
	{
		if(!bLoaded){return;}
		
		if(main.time<fStartTime){return;}
		
		if(btnClose.OnMouseUp(xy))
		{
			main.gameAudio.PlaySound(SoundFX.btnClick);
			Destroy();
			return;
		}
		
		// Releasing over the close button cancels a pending background press, so a drag from the
		// background onto the button opens nothing.
		if(btnClose.Contains(xy))
		{
			bMouseDown=false;
		}
		
		if(bMouseDown && soBackground.mouseRect.Contains(xy))
		{
			Application.OpenURL(htData["redirectURL"].ToString());
			Destroy();
			return;
		}
	}
	
	public void Update()
	{
		if(!bLoaded){return;}
		// Reasserted every frame so the mouse state stays featuredApp for as long as the panel is
		// loaded, whatever was assigned in between.
		main.mouseState=MouseState.featuredApp;
	}
	
	public void OnGUI()
	{
		if(!bLoaded){return;}
		
		// Scales GUI coordinates from the virtual screen size to real pixels; horizontally,
		// fFrameWidth is excluded on each side.
		GUI.matrix=Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3((Screen.width-(main.fFrameWidth*2))/main.screenWidth, (float)Screen.height/(float)main.screenHeight, 1));			
		GUI.skin.label.alignment=TextAnchor.MiddleCenter;
		GUI.skin.label.wordWrap=false;
		
		//amount earned
		GUI.skin.font=(Font)Resources.Load("Huggable36");
		xy=goScene.transform.position;
		
		// xy.y is subtracted because GUI y grows downward; this keeps the labels moving with the
		// tweened panel.
		rGUI=new Rect(130+xy.x,40-xy.y,220,40);
		// Each label is drawn twice: first a black copy offset down-right as a shadow, then the
		// coloured text on top.
		rGUI2=new Rect(rGUI.xMin+2,rGUI.yMin+2,rGUI.width,rGUI.height);
		GUI.Label(main.ConvertGUIRect(rGUI2),sAmount,styleBlack);
		GUI.Label(main.ConvertGUIRect(rGUI),sAmount,styleWhite);
		
		//name of app
		GUI.skin.font=(Font)Resources.Load("Huggable20");

		rGUI=new Rect(0+xy.x,214-xy.y,480,28);
		rGUI2=new Rect(rGUI.xMin+1,rGUI.yMin+1,rGUI.width,rGUI.height);
		GUI.Label(main.ConvertGUIRect(rGUI2),sName,styleBlack);
		GUI.Label(main.ConvertGUIRect(rGUI),sName,styleWhite);

		
		
		//cost
		GUI.skin.label.alignment=TextAnchor.MiddleCenter;
		GUI.skin.font=(Font)Resources.Load("Huggable22");
		
		rGUI=new Rect(116+xy.x,238-xy.y,249,28);
		rGUI2=new Rect(rGUI.xMin+1,rGUI.yMin+1,rGUI.width,rGUI.height);
		GUI.Label(main.ConvertGUIRect(rGUI2),sCost,styleBlack);
		GUI.Label(main.ConvertGUIRect(rGUI),sCost,styleYellow);
		
		//icon
		if(www.isDone==true && texIcon==null)
		{
			texIcon=new Texture2D(128,128,TextureFormat.ARGB32,false);
			www.LoadImageIntoTexture(texIcon);
			if(texIcon.width<77)
			{
				// An icon narrower than 77 shrinks the frame in proportion; for example, a
				// 57-pixel icon gives 57/77, about 0.74.
				soIconFrame.SetSize((float)texIcon.width/77);
			}
		}	
		
		if(texIcon!=null)
		{
			// The icon follows the tween, as the text does.
			rGUI=new Rect(266+xy.x,123-xy.y,74,74);
			if(texIcon.width<77)
			{
				// Centres the smaller icon in the 77-pixel box using integer division; for a 57x57
				// icon, (77-57)/2 = 10, so it is drawn at 275+xy.x.
				rGUI=new Rect(265+((77-texIcon.width)/2)+xy.x,122+((77-texIcon.height)/2)-xy.y,texIcon.width,texIcon.height);
			}
			GUI.DrawTexture(main.ConvertGUIRect(rGUI),texIcon);
			
		}
	}
}
