using UnityEngine;
using System.Collections;

/// <summary>
/// Shown while a level loads in its numbered parts, one part a frame. Plain class, so its
/// coroutine runs on main.
/// </summary>
public class LoadingScreen {
	public Main main;
	public LoadItem loadItem = LoadItem.none;
	public string Message = string.Empty;
	
	GUIStyle styleWhite;
	
	public void Init(Main csMain)
	{
		main = csMain;
		styleWhite = new GUIStyle();
		styleWhite.alignment = TextAnchor.MiddleCenter;
		styleWhite.normal.textColor = Color.white;
	}
	
	public void Show(LoadItem item, string sMessage)
	{
		loadItem = item;
		Message = sMessage;
		main.mouseState = MouseState.loadingScreen;
		main.StartCoroutine(LoadCR(item));
	}
	
	/// <summary>
	/// Part 6 builds every level sprite the first time; once the engine is loaded a later level
	/// only reloads its texture, terrain, tower and clouds.
	/// </summary>
	IEnumerator LoadCR(LoadItem item)
	{
		if(item == LoadItem.start)
		{
			yield return null;
			Stop();
			main.ShowMenuScreen();
			yield break;
		}
		for(int part = 1; part <= 7; part++)
		{
			yield return null;
			if(part == 7)
			{
				Stop();
				main.mouseState = MouseState.gameLevel;
			}
			if(part == 6 && main.gameLevel.bEngineLoaded)
			{
				main.gameLevel.LoadLevel();
			}
			else
			{
				main.gameLevel.LoadPart(part);
			}
		}
		if(item == LoadItem.map)
		{
			main.LoadMapScreen(0);
		}
	}
	
	public void Stop()
	{
		loadItem = LoadItem.none;
		Message = string.Empty;
	}
	
	public void OnGUI()
	{
		if(loadItem == LoadItem.none)
		{
			return;
		}
		GUI.Label(main.ConvertGUIRect(new Rect(0, 140, main.screenWidth, 40)), Message, styleWhite);
	}
}
