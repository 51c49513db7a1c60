/*
 * Runs full-screen story, how-to and ending sequences on main's background SpriteManager: each
 * swaps the manager's material, builds a 480 by 320 SpriteObject, fades it in, waits for a tap,
 * fades it out and destroys it, then hands control back to main. This class cannot run coroutines
 * itself, so every sequence starts through main.StartCoroutine and nested steps are awaited with
 * yield return. The soBackground, skipped and fadeSteps fields are shared by all sequences, so
 * overlapping runs would overwrite each other's state.
 */
using UnityEngine;
using System.Collections;

public class StoryScreen {
	public Main main;
	
	private SpriteManager smBackground;
		
	private SpriteObject soBackground;
	private SpriteObject soTap;
	
	private UIButton btnSkip;
	
	private DialogBox dlg;
	
	/// <summary>
	/// Set by OnMouseDown when the skip button is hit; ShowNewGameCR reads it after the first page
	/// to decide whether the rest is shown.
	/// </summary>
	private bool skipped;
	
	/// <summary>
	/// Number of alpha steps per fade; FadeInCR restores it to 10 when done, so a custom value
	/// lasts for one fade-in.
	/// </summary>
	public int fadeSteps = 10;

	// Use this for initialization
	public StoryScreen () {
		
	}
	
	public void Init(Main csMain){
		main = csMain;
		smBackground = csMain.smBackground;
	}
	
	/// <summary>
	/// Sets bNewGame and calls StartNewGame directly, without running any story coroutine.
	/// </summary>
	public void ShowNewGame(){
		main.ShowSpriteManagers();
		main.ShowBorder();

		main.mouseState = MouseState.storyScreen;
		main.bNewGame = true;
		
		main.StartNewGame();
	}
	
	public void ShowNewGamePart2(){
		main.ShowSpriteManagers();
		main.ShowBorder();
		main.bNewGame = false;
		
		main.mouseState = MouseState.storyScreen;
		
		main.gameAudio.MusicPlay(GameMusic.musicBoss);
		
		// Plays the boss track here, then the coroutine shows the village scene and dialog before
		// loading level 0.
		main.StartCoroutine(ShowNewGamePart2CR());
	}
	
	public void ShowEndGame(){
		main.ShowSpriteManagers();
		main.ShowBorder();
		main.mouseState = MouseState.storyScreen;
		
		main.StartCoroutine(ShowEndGameCR());
		
		main.Flurry_Log("GameCompleted", "complete");
	}
	

	
	
	/// <summary>
	/// Completes only after a press and then a release of the primary button, polling about once
	/// per frame via WaitForSeconds(0); a tap anywhere on screen ends the wait.
	/// </summary>
	public IEnumerator WaitForClickCR(){
		while(!Input.GetMouseButtonDown(0)) {
			yield return new WaitForSeconds(0);
		}
		while(!Input.GetMouseButtonUp(0)) {
			yield return new WaitForSeconds(0);
		}
	}
	
	/// <summary>
	/// Only records the skip; it does not end a pending WaitForClickCR itself, and the flag later
	/// decides which pages follow.
	/// </summary>
	public void OnMouseDown(Vector3 xy){
		if (btnSkip != null && btnSkip.OnMouseDown(xy)){
			skipped = true;
		}
	}
	

	public IEnumerator FadeInCR(SpriteObject so){
		Color clr = so.sprMain.color;
		clr.a = 0.0f;
		
		// With 10 steps, alpha rises by 0.1 every 0.02 seconds, about 0.2 seconds in all, before
		// being forced to exactly 1 to remove float drift.
		for (int i = 0; i < fadeSteps; i++){
			clr.a += 1.0f / fadeSteps;
			so.sprMain.SetColor(clr);
			yield return new WaitForSeconds(0.02f);
		}
		clr.a = 1.0f;
		so.sprMain.SetColor(clr);
		fadeSteps = 10;	// reset it
		yield return new WaitForSeconds(0.1f);
	}

	
	public IEnumerator FadeOutCR(SpriteObject so){
		// Starts from the sprite's current alpha rather than from 1, and unlike FadeInCR leaves
		// fadeSteps unchanged.
		Color clr = so.sprMain.color;

		for (int i = 0; i < fadeSteps; i++){
			clr.a -= 1.0f / fadeSteps;
			so.sprMain.SetColor(clr);
			yield return new WaitForSeconds(0.02f);
		}
		clr.a = 0.0f;
		so.sprMain.SetColor(clr);
		yield return new WaitForSeconds(0.1f);
	}
	
	
	
	
	private IEnumerator ShowNewGameCR() {
		skipped = false;
		main.HideFPS(true);
	
		yield return new WaitForSeconds(0.1f);
		
		smBackground.material = (Material)Resources.Load("matStory1");
		smBackground.renderer.material = smBackground.material;
		
		main.gameAudio.MusicPlay(GameMusic.musicLevel);

		Resources.UnloadUnusedAssets();

		soBackground = new SpriteObject();
		soBackground.Init(main, smBackground);
		soBackground.CreateSprite("storyScreen", 480, 320, 0, 0, 0, 0, 0);
		// Saving the zero alpha into clrOriginal keeps these sprites invisible until a fade-in
		// sets their colour directly.
		soBackground.RemoveAlpha(1.0f, true);
		
		soTap = new SpriteObject();
		soTap.Init(main, smBackground);
		soTap.CreateSprite("tapButton", 174, 46, 0, 321, 308, 2, 1);
		soTap.RemoveAlpha(1.0f, true);
		
		// screen clickable
		btnSkip = new UIButton();
		btnSkip.Init(main, smBackground, "skip");
		btnSkip.CreateNormal(74, 78, 0, 369, 3, 237, 1);
		btnSkip.soNormal.RemoveAlpha(1.0f, true);
		
		// sort everything now
		smBackground.SortDrawingOrder();
		
		yield return main.StartCoroutine(FadeInCR(soBackground));
		yield return new WaitForSeconds(1.0f);

		// Starts both button fades without waiting on them, so they run side by side while this
		// coroutine moves on to wait for a tap.
		Fadebuttons();
		
		// wait for click - or skip button click
		yield return main.StartCoroutine(WaitForClickCR());
		
		// The fades run one after another, and each FadeOutCR waits 0.1 seconds after its last
		// step.
		yield return main.StartCoroutine(FadeOutCR(soTap));
		yield return main.StartCoroutine(FadeOutCR(btnSkip.soNormal));
		yield return main.StartCoroutine(FadeOutCR(soBackground));

		// Without the skip, two more pages are shown by swapping the material under the same
		// sprite between fades.
		if (!skipped){
			smBackground.material = (Material)Resources.Load("matStory2");
			smBackground.renderer.material = smBackground.material;
			yield return main.StartCoroutine(FadeInCR(soBackground));
			yield return main.StartCoroutine(WaitForClickCR());
			yield return main.StartCoroutine(FadeOutCR(soBackground));
			
			smBackground.material = (Material)Resources.Load("matStory3");
			smBackground.renderer.material = smBackground.material;
			yield return main.StartCoroutine(FadeInCR(soBackground));
			yield return main.StartCoroutine(WaitForClickCR());
			yield return main.StartCoroutine(FadeOutCR(soBackground));
			
			main.Flurry_Log("NewGameIntroSkip", "watched");
		}
		else {
			main.Flurry_Log("NewGameIntroSkip", "skipped");
		}
		
		soBackground.DestroySprite();
		soBackground = null;
		
		soTap.DestroySprite();
		soTap = null;
		
		if (skipped){
			main.bNewGame = false;	
		}
		else {
			main.bNewGame = true;	// so they don't see this story screen again when they move past level 1
		}
		
		main.StartNewGame();
	}
	
	private void Fadebuttons(){
		main.StartCoroutine(FadeInCR(soTap));
		main.StartCoroutine(FadeInCR(btnSkip.soNormal));
	}
	
	

	
	public void ShowStoryNumber(int storyNumber){
		main.StartCoroutine(ShowStoryNumberCR(storyNumber));
	}
	
	public void ShowHowTo(){
		main.StartCoroutine(ShowHowToCR());
	}
	
	// have to be sure to call StartCoroutine, instead of just this
	public IEnumerator ShowStoryNumberCR(int storyNumber){
		
		Debug.Log("ShowSpriteManagers");
		main.ShowSpriteManagers();
		main.ShowBorder();
		
		main.gameLevel.HideRest();


		// The material name is built from the number, so 5 loads matStory5; 17 is also the ending
		// page handled below.
		smBackground.material = (Material)Resources.Load("matStory" + storyNumber);
		smBackground.renderer.material = smBackground.material;
		
		soBackground = new SpriteObject();
		soBackground.Init(main, smBackground);
		soBackground.CreateSprite("storyScreen", 480, 320, 0, 0, 0, 0, 10);
		// Not saving the faded colour keeps clrOriginal opaque while the sprite starts transparent
		// for the fade-in.
		soBackground.RemoveAlpha(1.0f, false);
		
		// sort everything now
		smBackground.SortDrawingOrder();
		
		yield return main.StartCoroutine(FadeInCR(soBackground));
		
		if (storyNumber >= 4 && storyNumber <= 7){
			main.gameAudio.PlaySoundWithStop(SoundFX.choir);
		}
		
		
		yield return new WaitForSeconds(1.0f);
		
		
		// wait for click - or loads by "skip" button
		yield return main.StartCoroutine(WaitForClickCR());
		
		yield return main.StartCoroutine(FadeOutCR(soBackground));
		
		soBackground.DestroySprite();
		soBackground = null;
		
		
		// end game story
		if (storyNumber == 17){
			main.gameAudio.StopSound();
			main.LoadMapScreen(0);
		}
	}
	
	private IEnumerator ShowHowToCR() {
				
		// Three pages, matStory14 to matStory16, are shown by reloading the material under one
		// sprite; each needs a tap before it fades out.
		smBackground.material = (Material)Resources.Load("matStory14");
		smBackground.renderer.material = smBackground.material;
		
		soBackground = new SpriteObject();
		soBackground.Init(main, smBackground);
		soBackground.CreateSprite("HowToScreen", 480, 320, 0, 0, 0, 0, 10);
		soBackground.RemoveAlpha(1.0f, false);
		
		// sort everything now
		smBackground.SortDrawingOrder();
		
		yield return main.StartCoroutine(FadeInCR(soBackground));
		yield return main.StartCoroutine(WaitForClickCR());
		
		
		// step 2
		yield return main.StartCoroutine(FadeOutCR(soBackground));
		
		smBackground.material = (Material)Resources.Load("matStory15");
		smBackground.renderer.material = smBackground.material;
		yield return main.StartCoroutine(FadeInCR(soBackground));
		yield return main.StartCoroutine(WaitForClickCR());
		
		
		// step 3
		yield return main.StartCoroutine(FadeOutCR(soBackground));
		
		smBackground.material = (Material)Resources.Load("matStory16");
		smBackground.renderer.material = smBackground.material;
		yield return main.StartCoroutine(FadeInCR(soBackground));
		yield return main.StartCoroutine(WaitForClickCR());
		
		
		
		
		yield return main.StartCoroutine(FadeOutCR(soBackground));
		
		soBackground.DestroySprite();
		soBackground = null;
		
		// back to main menu
		main.ShowMenuScreen();
		main.mouseState = MouseState.menuScreen;
	}
	
	private IEnumerator ShowEndGameCR() {

		main.HideFPS(true);
		
		main.gameLevel.HideUI();
		main.gameLevel.HideTowerAndPanda();	// just those
		
		yield return new WaitForSeconds(0.1f);
		
		smBackground.material = (Material)Resources.Load("matStoryVictory");
		smBackground.renderer.material = smBackground.material;
		
		Resources.UnloadUnusedAssets();
		
		soBackground = new SpriteObject();
		soBackground.Init(main, smBackground);
		soBackground.CreateSprite("storyScreen", 480, 320, 0, 0, 0, 0, 0);
		soBackground.RemoveAlpha(1.0f, false);
		
		SpriteObject soDone = new SpriteObject();
		soDone.Init(main, smBackground);
		soDone.CreateSprite("btnDone", 124, 48, 0, 321, 2, 274, 1);
		soDone.RemoveAlpha(1.0f, false);
		
		// sort everything now
		smBackground.SortDrawingOrder();
		
		main.gameLevel.HideUI();
		main.gameLevel.HideTowerAndPanda();	// just those
		
		yield return main.StartCoroutine(FadeInCR(soBackground));
		yield return main.StartCoroutine(FadeInCR(soDone));
		yield return new WaitForSeconds(1.0f);
		
		// can only proceed when they click done
		yield return main.StartCoroutine(WaitForClickCR());
		
		// The Done sprite is removed at once, without a fade, before the background fades out.
		soDone.DestroySprite();
		soDone = null;
		
		yield return main.StartCoroutine(FadeOutCR(soBackground));
		

		// The title-screen material is set before the background sprite is destroyed and
		// QuitToMain runs.
		smBackground.material = (Material)Resources.Load("matTitleScreen");
		smBackground.renderer.material = smBackground.material;
		
		soBackground.DestroySprite();
		soBackground = null;

		// back to main menu
		main.gameLevel.QuitToMain();
	}
	
	
	
	
	// at the village
	private IEnumerator ShowNewGamePart2CR(){
		main.gameLevel.HideUI();
		main.gameLevel.HideRest();
		main.HideFPS(true);
		
		yield return new WaitForSeconds(0.1f);
		
		// The sprite is built fully transparent before the village material is loaded, so the swap
		// happens while nothing is visible.
		soBackground = new SpriteObject();
		soBackground.Init(main, smBackground);
		soBackground.CreateSprite("storyScreen", 480, 320, 0, 0, 0, 0, 0);
		soBackground.RemoveAlpha(1.0f, false);
		
		smBackground.material = (Material)Resources.Load("matStoryMountainsVillage");
		smBackground.renderer.material = smBackground.material;
		yield return main.StartCoroutine(FadeInCR(soBackground));
		
		dlg = new DialogBox();
		dlg.Init(main);
		
		// The dialog sequence runs to completion before the scene fades out; dlg is dropped
		// afterwards.
		yield return main.StartCoroutine(dlg.SequenceMountainVillageStartCR());
		
		dlg = null;
		
		yield return main.StartCoroutine(FadeOutCR(soBackground));
		
		soBackground.DestroySprite();
		soBackground = null;
		
		// Resets the level counter to 0 before main is asked to load level 0.
		main.gameLevel.level = 0;
		main.LoadNextLevel(0);
	}

}
