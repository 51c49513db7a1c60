/*
 * Runs the map screen, either one land's ten level tiles or the five-land world map. Init picks
 * the land and background, builds the back, go, store, panda and tile buttons, sets tile states
 * from the highest level reached, then loads rating stars and slides the edge buttons in. Taps
 * pass through OnMouseDown and then OnMouseUp. Picking an unlocked tile moves the panda there and,
 * on a land map, opens a score overlay that a coroutine builds; its Go returns the level number to
 * the caller. Loop counters and the current button are fields shared by several methods, and
 * Destroy releases what Init built.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class MapScreen {
    public Main main;
    private SpriteManager smBackground;
    private SpriteObject soBackground;
    /// <summary>
    /// Set true only at the end of Init and false in Destroy. The mouse handlers ignore input while
    /// it is false, and SetPandaPos opens the score overlay only when it is true, so tile setup
    /// during Init never opens it.
    /// </summary>
    private bool bLoaded = false;
    /// <summary>
    /// Tile buttons in tile order, so index 0 is tile 1. Each button's tag is its level number, or
    /// its land number on the world map, and tag2 holds its MapButtonState as an int.
    /// </summary>
    private ArrayList buttons;
    /// <summary>
    /// One star sprite per tile, in the same order as buttons; filled only on land maps.
    /// </summary>
    private ArrayList stars;
    private GameLand gameLand;
    public UIButton btnBack;
    public UIButton btnGo;
    public UIButton btnPanda;
    public UIButton btnMoreLevels;
    public UIButton btnStore;
    /// <summary>
    /// Level number on a land map, or land number counting from one on the world map; OnMouseUp
    /// returns it when play starts.
    /// </summary>
    public int iSelected;
    private DialogBox dlg;
    /// <summary>
    /// Read by Init, so it must be set before Init runs; it switches between the world map and a
    /// land map.
    /// </summary>
    public bool globalMap = false;
    /// <summary>
    /// True while the score overlay is open; it blocks the map's own buttons and makes BackPushed
    /// return -100.
    /// </summary>
    private bool scoreoverlay = false;
    /// <summary>
    /// Formatted score text; OnGUI draws it only while it is non-empty.
    /// </summary>
    private string sbfScore = string.Empty;
    private GUIStyle styleBlack;
    //ScoreOverlay
    private bool bStartNewLand = false;
    private SpriteObject soScore;
    private SpriteObject soStars;
    private SpriteObject soTint;
    private UIButton btnScoreCancel;
    private UIButton btnScoreGo;
    private UIButton btnRank;
    private GameFeedback fb;
    private BitmapFont bfscore;
    private BitmapFont bflevel;
    private BitmapFont bfrating;
    /// <summary>
    /// Position of the last tile the panda moved to; the score overlay flies in from here.
    /// </summary>
    private Vector3 btnPos;
    /// <summary>
    /// Order matters here. LoadButtons must run before LoadStars, which reads tile positions and
    /// states, and bLoaded turns true only after all tiles are set, so no overlay opens during
    /// setup.
    /// </summary>
    public void Init(Main csMain) {
        main = csMain;
        styleBlack = new GUIStyle();
        styleBlack.alignment = TextAnchor.MiddleCenter;
        styleBlack.wordWrap = false;
        styleBlack.normal.textColor = Color.black;
        smBackground = csMain.smBackground;
        scoreoverlay = false;
        // GetLevelLand is given the level after the current one, so finishing a land's last level
        // opens the next land's map.
        gameLand = main.gameLevel.GetLevelLand(main.gameLevel.level+1);
        // Lite builds stop at level 10 on land maps: a level of 14 is lowered to 10, the highest
        // level too, and the mountains map is shown.
        if(main.buildVersion==BuildVersion.Lite && !globalMap && main.gameLevel.level>=10) {
                main.gameLevel.level = 10;
                main.gameLevel.highestLevel = 10;
            gameLand = GameLand.mountains;
        }
        iSelected = main.gameLevel.level;
        if(globalMap) {
            smBackground.material = (Material)Resources.Load("matMapGlobal");
        } else {
            switch(gameLand) {
            case GameLand.mountains:
              smBackground.material = (Material)Resources.Load("matMapMountains");
              break;
            case GameLand.dunes:
              smBackground.material = (Material)Resources.Load("matMapDunes");
              break;
            case GameLand.ice:
              smBackground.material = (Material)Resources.Load("matMapIce");
              break;
            case GameLand.rockvalley:
              smBackground.material = (Material)Resources.Load("matMapRockValley");
              break;
            case GameLand.lava:
              smBackground.material = (Material)Resources.Load("matMapLava");
              break;
            }
        }
        smBackground.renderer.material = smBackground.material;
        // Unloads assets that are no longer referenced, such as a map material replaced above.
        Resources.UnloadUnusedAssets();
        soBackground = new SpriteObject();
        soBackground.Init(main, smBackground);
        soBackground.CreateSprite("map screen", 480, 320, 0, 0, 0, 0, 0);
        soBackground.Show();
        btnBack = new UIButton();
        btnBack.Init(main, smBackground, "btnMapBack");
        btnBack.CreateNormal(122, 52, 0, 424, 5, 4, 2);
        btnGo = new UIButton();
        btnGo.Init(main, smBackground, "btnMapGo");
        // Go and Store share one spot; Init hides whichever does not belong to the current map
        // kind.
        btnGo.CreateNormal(118, 52, 0, 372, 358, 4, 2);
        btnStore = new UIButton();
        btnStore.Init(main, smBackground, "btnStore");
        btnStore.CreateNormal(118, 52, 0, 372, 358, 4, 2);
        if(main.buildVersion==BuildVersion.Lite) {
            btnMoreLevels = new UIButton();
            btnMoreLevels.Init(main, main.smUI, "btnMoreLevels");
            btnMoreLevels.CreateNormal(62, 52, 962, 87, 420,  270, 2);
        }
        btnPanda = new UIButton();
        btnPanda.Init(main, smBackground, "btnMapPanda");
        btnPanda.CreateNormal(48, 56, 118, 351, 0, 0, 13);
        LoadButtons();
        if(!globalMap)
            LoadStars();
        // Sorting runs only after the background, all tiles and all stars exist.
        smBackground.SortDrawingOrder();
        // bStartedNewGame is cleared here, so the help bubble shows only once.
        if(main.bStartedNewGame) {
            main.bStartedNewGame = false;
            dlg = new DialogBox();
            dlg.Init(main);
            dlg.ShowHelpBubble("You have unlocked the next level! You may select it or replay a previous level.");
        }
        bLoaded = true;
        main.ShowSpriteManagers();
        main.ShowBorder();
        main.gameLevel.HideUI();
        main.gameLevel.HideRest();
        if(globalMap) {
            btnStore.Hide();
        } else {
            btnGo.Hide();
        }

        // MoveFrom puts each visible button one sprite width off its resting spot (left for Back,
        // right for Store and Go) and eases it back over 0.5 s after a 0.1 s delay.
        if(!btnBack.hidden) {
            Hashtable ht = new Hashtable();
            Vector3 pos = btnBack.soNormal.trnMain.position;
            pos = new Vector3(pos.x - btnBack.soNormal.screenWidth, pos.y, pos.z);
            ht.Add("position", pos);
            ht.Add("time", .5f);
            ht.Add("delay", .1f);
            ht.Add("easetype", iTween.EaseType.easeOutQuad);
            iTween.MoveFrom(btnBack.soNormal.trnMain.gameObject, ht);
        }
        if(!btnStore.hidden) {
            Hashtable ht = new Hashtable();
            Vector3 pos = btnStore.soNormal.trnMain.position;
            pos = new Vector3(pos.x+btnStore.soNormal.screenWidth, pos.y, pos.z);
            ht.Add("position", pos);
            ht.Add("time", .5f);
            ht.Add("delay", .1f);
            ht.Add("easetype", iTween.EaseType.easeOutQuad);
            iTween.MoveFrom(btnStore.soNormal.trnMain.gameObject, ht);
        }
        if(!btnGo.hidden) {
            Hashtable ht = new Hashtable();
            Vector3 pos = btnGo.soNormal.trnMain.position;
            pos = new Vector3(pos.x+btnGo.soNormal.screenWidth, pos.y, pos.z);
            ht.Add("position", pos);
            ht.Add("time", .5f);
            ht.Add("delay", .1f);
            ht.Add("easetype", iTween.EaseType.easeOutQuad);
            iTween.MoveFrom(btnGo.soNormal.trnMain.gameObject, ht);
        }
        // Set during LoadButtons. The panda has no cleared tile to stand on, so tile 1 pulses
        // instead.
        if(bStartNewLand) {
            btnPanda.Hide();
            btn = (UIButton)buttons[0];
            PulseButton(btn);
        }
    }
    /// <summary>
    /// Moves a tile to green or grey based on its tag2 state and records the new state in tag2. If
    /// the tile already holds the requested state, the method returns right after placing the
    /// panda. Grey to green only changes the frame. Locked to green remaps the sprite, shifts its y
    /// by -8 and resets its click state. Going grey always remaps, shifts and starts an endless
    /// pulse. A request for locked only updates tag2. The selected tile gets SetPandaPos before and
    /// after the change, so the second call uses the shifted position.
    /// </summary>
    private void ChangeButtonState(UIButton btn, MapButtonState btnState) {
        if(btn.tag == iSelected)
            SetPandaPos(btn);
        if(btn.tag2 == (int)btnState)
            return;
        switch(btnState) {
        case MapButtonState.green:
            switch((MapButtonState)btn.tag2) {
            case MapButtonState.grey:
              btn.soNormal.ChangeFrame(25, 321);
              break;
            case MapButtonState.locked:
              btn.soNormal.ChangeUVMap(24, 24, 25, 321);
              btn.soNormal.MoveYInt(btn.soNormal.trnMain.position.y - 8, true);
              btn.clickState = ClickState.none;
              break;
            }
            break;
        case MapButtonState.grey:
            btn.soNormal.ChangeUVMap(24, 24, 25, 347);
            btn.soNormal.MoveYInt(btn.soNormal.trnMain.position.y - 8, true);
            btn.clickState = ClickState.none;
              PulseButton(btn);
            break;
        }
        if(btn.tag == iSelected)
            SetPandaPos(btn);
        btn.tag2 = (int)btnState;
    }
    /// <summary>
    /// Starts an endless iTween ping-pong scale, 0.2 s each way. The Go button grows to 1.1 and any
    /// tile grows to 1.5.
    /// </summary>
    private void PulseButton(UIButton btn) {
        Hashtable ht = new Hashtable();
        if(btn==btnGo) {
            ht.Add("scale", new UnityEngine.Vector3(1.1f,1.1f));
        } else {
            ht.Add("scale", new UnityEngine.Vector3(1.5f,1.5f));
        }
        ht.Add("time", .2f);
        ht.Add("easetype", iTween.EaseType.linear);
        ht.Add("looptype", iTween.LoopType.pingPong);
        iTween.ScaleTo(btn.soNormal.trnMain.gameObject, ht);
    }
    /// <summary>
    /// Records the tile position, snaps the panda 14 units above the tile, then has iTween animate
    /// it from its old spot over 0.6 s. With the panda hidden, only btnPos changes.
    /// </summary>
    private void SetPandaPos(UIButton btn) {
        btnPos = btn.soNormal.trnMain.position;
        Hashtable ht = new Hashtable();
        Vector3 pos = btnPanda.soNormal.trnMain.position;
        if(!btnPanda.hidden) {
            btnPanda.soNormal.MoveXYInt(btn.soNormal.trnMain.position.x, btn.soNormal.trnMain.position.y+14, true);
            ht.Add("position", pos);
            ht.Add("time", .6f);
            ht.Add("easetype", iTween.EaseType.easeOutQuad);
            iTween.MoveFrom(btnPanda.soNormal.trnMain.gameObject, ht);
        }
        // The overlay opens only after Init and only on a land map; the world map uses Go instead.
        if(bLoaded && !globalMap) {
            main.StartCoroutine(ShowScoreOverlayCR());
        }
    }
    /// <summary>
    /// Builds the overlay one frame later on main.smOverlay: a dimming tint, the score box, rating
    /// stars, the level number, the score or new-level text, and Cancel, Go and a hidden Rank
    /// button. All of these are parented to the score box, so they move and scale with it. Ratings
    /// and scores come from PlayerPrefsCrypt under keys made of slot, level and a suffix; slot 1
    /// and level 23 give "123rating". A value of -1 means no record.
    /// </summary>
    private IEnumerator ShowScoreOverlayCR() {
        //Prepare the score overlay
        yield return new WaitForEndOfFrame();
        scoreoverlay = true;
        btnStore.Hide();
        if(main.buildVersion==BuildVersion.Lite) {
            btnMoreLevels.Hide();
        }
        if(btnBack!=null) btnBack.Hide();
        // The overlay manager moves to z -10 and gets the score box material before any sprites
        // are made on it.
        main.smOverlay.transform.position = new Vector3(0, 0, -10);
        main.smOverlay.material = (Material)Resources.Load("matScoreBox");
        main.smOverlay.renderer.material = main.smOverlay.material;
        soTint = new SpriteObject();
        soTint.Init(main, main.smOverlay);
        soTint.CreateSprite("tintBG", main.screenWidth, main.screenHeight, 1, 1, 0, 0, 0, 18, 18);
        soTint.RemoveAlpha(.4f, true);
        soScore = new SpriteObject();
        soScore.Init(main, main.smOverlay);
        soScore.CreateSprite("mapscore", 232, 115, 129, 88, 127, 89, 1);
        int rating = main.PlayerPrefsCrypt_GetInt(string.Empty+main.slot+iSelected+"rating", -1);
        soStars = null;
        // Ratings 1 to 4 differ only in the third CreateSprite argument. The stars sit on smUI and
        // pulsate through one GameFeedback created on first use.
        if(rating!=-1) {
            soStars = new SpriteObject();
            soStars.Init(main, main.smUI);
            switch(rating) {
            case 1:
              soStars.CreateSprite("star", 59, 26, 337, 456, 273, 118, 10);
              break;
            case 2:
              soStars.CreateSprite("star", 59, 26, 278, 456, 273, 118, 10);
              break;
            case 3:
              soStars.CreateSprite("star", 59, 26, 219, 456, 273, 118, 10);
              break;
            case 4:
              soStars.CreateSprite("star", 59, 26, 160, 456, 273, 118, 10);
              break;
            }
            if(fb == null) {
                fb = new GameFeedback();
                fb.Init(main);
            }
            fb.Pulsate(soStars, 3, 100000, true, true);
        }
        if(soStars != null) {
            // Parenting makes the stars follow the box's fly-in and scale-in.
            soStars.trnMain.parent = soScore.trnMain;
        }
        sbfScore = string.Empty;
        bflevel = new BitmapFont();
        bflevel.parent = soScore.trnMain;
        bflevel.Init(main);
        bflevel.CreateAlphaFont(1, 180, 18, 14);
        bflevel.typeSpeed = 0;
        bflevel.textJustify = TextJustify.center;
        bflevel.VCenter = true;
        bflevel.DisplayString(string.Empty + iSelected, 260, 103, new Color(0, 0, 0), true);
        // A level with no rating shows "new level" where the stars would be.
        if(rating==-1) {
            bfrating = new BitmapFont();
            bfrating.parent = soScore.trnMain;
            bfrating.Init(main);
            bfrating.CreateAlphaFont(1, 180, 18, 14);
            bfrating.typeSpeed = 0;
            bfrating.textJustify = TextJustify.right;
            bfrating.VCenter = true;
            bfrating.DisplayString("new level", 340, 132, new Color(0, 0, 0), true);
        }
        int score = main.PlayerPrefsCrypt_GetInt(string.Empty+main.slot+iSelected+"score", -1);
        bfscore = new BitmapFont();
        bfscore.parent = soScore.trnMain;
        bfscore.Init(main);
        bfscore.CreateAlphaFont(1, 180, 18, 14);
        bfscore.typeSpeed = 0;
        bfscore.textJustify = TextJustify.right;
        bfscore.VCenter = true;
        DialogBox db = new DialogBox();
        db.Init(main);
        // A known score is kept as a string for OnGUI to draw; an unplayed level shows "new level"
        // in the bitmap font instead.
        if(score != -1) {
            sbfScore = string.Empty + db.AddCommas(score);
        } else {
            bfscore.DisplayString("new level", 340, 167, new Color(0, 0, 0), true);
        }
        btnScoreCancel = new UIButton();
        btnScoreCancel.Init(main, main.smOverlay, "btnScoreCancel");
        btnScoreCancel.CreateNormal(80, 32, 0, 321, 117, 183, 10);
        btnScoreCancel.soNormal.IncreaseMouseRect(.2f);
        btnScoreCancel.soNormal.trnMain.parent = soScore.trnMain;
        btnScoreGo = new UIButton();
        btnScoreGo.Init(main, main.smOverlay, "btnScoreGo");
        // Go uses a different sprite for an unplayed level than for a replay.
        if(rating == -1) {
            btnScoreGo.CreateNormal(69, 30, 152, 321, 299, 181, 11);
        } else {
            btnScoreGo.CreateNormal(69, 30, 82, 321, 299, 181, 11);
        }
        btnScoreGo.soNormal.IncreaseMouseRect(.2f);
        btnScoreGo.soNormal.trnMain.parent = soScore.trnMain;
        btnRank = new UIButton();
        btnRank.Init(main, main.smOverlay, "btnRank");
        btnRank.CreateNormal(74, 30, 222, 321, 211, 183, 11);
        btnRank.soNormal.IncreaseMouseRect(.2f);
        btnRank.soNormal.trnMain.parent = soScore.trnMain;
        btnRank.Hide();
        main.smOverlay.SortDrawingOrder();
        // The box flies in from the tapped tile while scaling up from zero, both over 0.5 s.
        Hashtable ht = new Hashtable();
        ht.Add("position", btnPos);
        ht.Add("time", .5f);
        iTween.MoveFrom(soScore.trnMain.gameObject, ht);
        ht = new Hashtable();
        ht.Add("scale", new UnityEngine.Vector3(0,0,0));
        ht.Add("time", .5f);
        iTween.ScaleFrom(soScore.trnMain.gameObject, ht);
    }
    /// <summary>
    /// Derives every tile's state and the starting selection from highestLevel.
    /// </summary>
    private void SetButtonStates() {
        iLevel = main.gameLevel.highestLevel;
        if(globalMap) {
            // lastUnlockedLand is the zero-based land of the level after the highest one. Every land
            // up to and including it is unlocked.
            int lastUnlockedLand = (int)main.gameLevel.GetLevelLand(iLevel+1);
            iLevel -= ((int)gameLand*10);
            // This is the current land's tile, counting from one. When bNewLand is set it drops by
            // one to the previous land's tile, and bNewLand is cleared so this happens only once.
            iSelected = ((int)(gameLand) + 1);
            bool newLand = main.bNewLand;
            if(main.bNewLand) {
                iSelected--;
                main.bNewLand = false;
            }
            // Every land up to lastUnlockedLand turns green, and a newly reached land's tile also
            // pulses; lastUnlockedLand 2 greens tiles 1 to 3.
            for(i=0; i<5; ++i) {
                if(i <= lastUnlockedLand) {
                    ChangeButtonState((UIButton)buttons[i], MapButtonState.green);
                }
                if(i==lastUnlockedLand && newLand) {
                    PulseButton((UIButton)buttons[i]);
                }
            }
        } else {
            // At levels 0, 10, 20, 30 and 40 the selection moves to the next level, the first tile
            // of the land shown; level 10 selects 11.
            if(main.gameLevel.level==0 || main.gameLevel.level==10 ||
                             main.gameLevel.level==20  || main.gameLevel.level==30 ||
                             main.gameLevel.level==40) {
              iSelected = main.gameLevel.level + 1;
            } else {
              iSelected = main.gameLevel.level;
            }
            // iLevel becomes the count of cleared tiles in this land. With a land value of 2:
            // highest 23 gives 3, so tiles 1 to 3 go green and tile 4 grey. Highest 35 gives 15,
            // capped to 10, so all go green and none grey. Highest 20 gives 0, so tile 1 alone
            // turns grey and bStartNewLand is set.
            if((iLevel-(int)gameLand*10)<10) {
                iLevel -= (int)gameLand*10;
            } else {
                iLevel = Mathf.Min(10, iLevel);
            }
            for(i=0; i<iLevel; ++i) {
                ChangeButtonState((UIButton)buttons[i], MapButtonState.green);
            }
            if(iLevel<10 || iLevel==0)
                ChangeButtonState((UIButton)buttons[(iLevel)], MapButtonState.grey);
            if(iLevel==0)
              bStartNewLand = true;
        }
    }
    /// <summary>
    /// Releases what Init built. Overlay objects are not touched here; CloseScoreOverlay removes
    /// them.
    /// </summary>
    public void Destroy() {
        // Cleared first, so input that arrives during teardown is ignored.
        bLoaded = false;
        smBackground.transform.position = new Vector3(0, 0, 10);

        btnBack.Destroy();
        btnBack = null;
        btnGo.Destroy();
        btnGo = null;
        btnStore.Destroy();
        btnStore = null;
        btnPanda.Destroy();
        btnPanda = null;
        if(main.buildVersion==BuildVersion.Lite) {
            btnMoreLevels.Destroy();
            btnMoreLevels = null;
        }
        for(ui=0; ui<buttons.Count; ui++) {
            btn = (UIButton)buttons[ui];
            btn.Destroy();
        }
        buttons.Clear();
        // Stars exist only on land maps, matching the LoadStars call in Init.
        if(!globalMap) {
            for(si=0; si<stars.Count; si++) {
                so = (SpriteObject)stars[si];
                so.DestroySprite();
            }
            stars.Clear();
        }
        soBackground.DestroySprite();
        soBackground = null;
        dlg = null;
    }
    /// <summary>
    /// Press phase: buttons register the touch and a click sounds. Map buttons respond only while
    /// no help bubble or overlay is up, and overlay buttons respond only while the overlay is open.
    /// </summary>
    public void OnMouseDown(Vector3 xy) {

        if(!bLoaded)
            return;
        if(!main.helpbubble && !scoreoverlay) {
            if(btnGo.OnMouseDown(xy) || btnBack.OnMouseDown(xy) ||
               btnStore.OnMouseDown(xy)) {
                main.gameAudio.PlaySound(SoundFX.btnClick);
            }
            if(main.buildVersion==BuildVersion.Lite) {
                if(btnMoreLevels.OnMouseDown(xy))
                   main.gameAudio.PlaySound(SoundFX.btnClick);
            }
            for(ui=0; ui<buttons.Count; ui++) {
                                btn = (UIButton)buttons[ui];
                                if(btn.OnMouseDown(xy)) {
                                    // A locked tile stays silent on press; its error sound plays
                                    // on release.
                                    if(btn.tag2!=TILE_LOCKED)
                                        main.gameAudio.PlaySound(SoundFX.btnClick);
                                }
            }
        }
        if(scoreoverlay && btnScoreCancel!=null) {
            if(btnScoreCancel.OnMouseDown(xy) || btnScoreGo.OnMouseDown(xy) ||
               btnRank.OnMouseDown(xy)) {
                main.gameAudio.PlaySound(SoundFX.btnClick);
            }
        }
    }
                    /// <summary>
                    /// tag2 value of a locked tile.
                    /// </summary>
                    const int TILE_LOCKED = (int)MapButtonState.locked;
                    /// <summary>
                    /// Shared scratch fields: i, ui and si are loop counters, and btn and so hold
                    /// the current button and sprite, reused across methods. OnMouseUp's tile loop
                    /// calls SetStarStates, which reuses i and btn, and returns right after, so the
                    /// loop never resumes with the changed values.
                    /// </summary>
                    int iLevel, i, ui, si;
                    UIButton btn;
                    SpriteObject so;
                    /// <summary>
                    /// Rating read for each tile in LoadStars; -1 means no record.
                    /// </summary>
                    int starLevel = 1;
    /// <summary>
    /// Codes for the caller: -100 while the overlay is open, -2 on the world map, -1 on a land map.
    /// </summary>
    public int BackPushed() {
        if(scoreoverlay) {
            return -100;
        } else if(globalMap) {
            return -2;
        }
        return -1;
    }
    /// <summary>
    /// Release phase, tried in order: Store on a land map, Go on the world map, More Levels on
    /// Lite, Back, then tiles, then overlay buttons. Returns the selected level or land to start
    /// play, a BackPushed code, -100 after opening the store, or 0 when nothing should change
    /// screens.
    /// </summary>
    public int OnMouseUp(Vector3 xy) {
        if(!bLoaded)
            return 0;
        if(!main.helpbubble && !scoreoverlay) {
            if(btnStore.OnMouseUp(xy) && !globalMap) {
                // The land and selected level are handed to gameLevel before the store opens.
                main.gameLevel.gameLand = gameLand;
                main.gameLevel.level = iSelected;
                main.LoadStoreFromMap();
                // A land's last tile moves level back by one after the store opens, so the store's
                // Done opens this land's map again and plays no village scene.
                if((main.gameLevel.level % 10)==0)
                  main.gameLevel.level--;
                return -100;
            } else if(btnGo.OnMouseUp(xy) && globalMap) {
                // Lite builds allow only the first land; any other pick shows the upgrade offer
                // and stays on this screen.
                if(main.buildVersion==BuildVersion.Lite && iSelected>1) {
                    main.LiteUpgradeShow();
                    return 0;
                } else {
                    btnGo.Hide();
                    return iSelected;
                }
            } else if(main.buildVersion==BuildVersion.Lite && btnMoreLevels.OnMouseUp(xy)) {
                main.LiteUpgradeShow();
                return 0;
            } else if(btnBack.OnMouseUp(xy)) {
                return BackPushed();
            }
            for(ui=0; ui<buttons.Count; ui++) {
                btn = (UIButton)buttons[ui];
                if(btn.OnMouseUp(xy)) {
                    // A locked tile sounds an error and shows an alert. Any other tile becomes the
                    // selection, moves the panda there (which opens the overlay on land maps) and
                    // refreshes the stars.
                    if(btn.tag2==TILE_LOCKED) {
                      main.gameAudio.PlaySound(SoundFX.error);
                        if(globalMap){
                            main.AlertShow("Land Locked", "Keep playing to unlock this land!", AlertType.ok, AlertState.none);
                        } else {
                            main.AlertShow("Level Locked", "Keep playing to unlock this level!", AlertType.ok, AlertState.none);
                        }
                    }
                    if(btn.tag2 != TILE_LOCKED) {
                        iSelected = btn.tag;
                        SetPandaPos(btn);
                        if(!globalMap) {
                          SetStarStates();
                        }
                    }
                  // Only the first tile hit is handled.
                  return 0;
                }
            }
        }
        // Cancel closes the overlay, Go closes it and returns the level to play, and Rank opens
        // that level's leaderboard.
        if(scoreoverlay && btnScoreCancel!=null) {
            if(btnScoreCancel.OnMouseUp(xy)) {
                CloseScoreOverlay();
            } else if(btnScoreGo.OnMouseUp(xy)) {
                CloseScoreOverlay();
                return iSelected;
            } else if(btnRank.OnMouseUp(xy)) {
                main.OF_OpenLeaderboardID(iSelected, "mapScreen");
            }
        }
        return 0;
    }
    /// <summary>
    /// Undoes ShowScoreOverlayCR and restores the map buttons; Store comes back only on land maps.
    /// Clearing sbfScore first stops OnGUI drawing the score, and the stars are hidden rather than
    /// destroyed.
    /// </summary>
    public void CloseScoreOverlay() {
        sbfScore = string.Empty;
        scoreoverlay = false;
        soScore.DestroySprite();
        soTint.DestroySprite();
        if(soStars != null) {
            soStars.Hide();
        }
        btnScoreCancel.Destroy();
        btnScoreCancel = null;
        btnScoreGo.Destroy();
        btnScoreGo = null;
        btnRank.Destroy();
        btnRank = null;
        bflevel.Destroy();
        bfscore.Destroy();
        if(bfrating!=null) {
            bfrating.Destroy();
        }
        if(!globalMap) {
            btnStore.Show();
        }
        if(main.buildVersion==BuildVersion.Lite) {
            btnMoreLevels.Show();
        }
        btnBack.Show();
    }
    /// <summary>
    /// Creates 10 tiles for a land map or 5 for the world map, places them with the matching layout
    /// method, tags them and then sets their states. On land maps tags are absolute levels, so tile
    /// 3 of land value 2 gets 23; world tiles get 1 to 5. bStartNewLand is reset before
    /// SetButtonStates may set it.
    /// </summary>
    public void LoadButtons() {
        bStartNewLand = false;
        buttons = new ArrayList();
        int totalButtons = 10;
        if(globalMap) {
            totalButtons = 5;
        }
        for(int i=1; i<=totalButtons; i++) {
            btn = new UIButton();
            btn.Init(main, smBackground, "btnMapLevel"+i);
            if(globalMap) {
                LoadButtonsGlobals(btn, i);
            } else {
                switch(gameLand) {
                case GameLand.mountains:
                  LoadButtonsMountains(btn, i);
                  break;
                case GameLand.dunes:
                  LoadButtonsDunes(btn, i);
                  break;
                case GameLand.ice:
                  LoadButtonsIce(btn, i);
                  break;
                case GameLand.rockvalley:
                  LoadButtonsRockValley(btn, i);
                  break;
                case GameLand.lava:
                  LoadButtonsLava(btn, i);
                  break;
                }
            }
            if(globalMap) {
                btn.tag = i;
            } else {
                btn.tag = i + (int)gameLand*10;
            }
            buttons.Add(btn);
        }
        SetButtonStates();
    }
    /// <summary>
    /// Hides the star under the selected tile, since the overlay shows its own, and shows the rest
    /// unless they are locked. Stars with no rating stay where LoadStars parked them, at
    /// -1000,-1000.
    /// </summary>
    private void SetStarStates() {
        for(i=1; i<11; ++i) {
            so = (SpriteObject)stars[i-1];
            btn = (UIButton)buttons[(i-1)];
            if(btn.tag == iSelected)
                so.Hide();
            else if(btn.tag2 != TILE_LOCKED)
                so.Show();
        }
    }
    /// <summary>
    /// Reads each tile's rating and builds a star sprite for it. Tile i of land value 2 reads the
    /// key slot + (20 + i) + "rating". Ratings 1 to 4 pick a strip, while -1 reuses the four-star
    /// strip but parks it at -1000,-1000. Rated stars sit under their tile, offset by half the
    /// sprite height minus 35. Stars are hidden for tiles that are not green or have no rating.
    /// </summary>
    private void LoadStars() {
        stars = new ArrayList();
        for(i=1; i<11; ++i) {
            so = new SpriteObject();
            so.Init(main, smBackground);
            btn = (UIButton)buttons[(i-1)];
            starLevel = 1;
            starLevel = main.PlayerPrefsCrypt_GetInt(string.Empty+main.slot+(((int)gameLand*10)+i)+"rating", -1);
            switch(starLevel) {
            case 4:
              //4stars
              so.CreateSprite("soStarLevel"+i, 60, 32, 50, 321, 0, 0, 4);
              break;
            case 3:
              //3stars
              so.CreateSprite("soStarLevel"+i, 60, 32, 109, 321, 0, 0, 4);
              break;
            case 2:
              //2stars
              so.CreateSprite("soStarLevel"+i, 60, 32, 168, 321, 0, 0, 4);
              break;
            case 1:
              //1star
              so.CreateSprite("soStarLevel"+i, 60, 32, 227, 321, 0, 0, 4);
              break;
            case -1:
              //0stars
              so.CreateSprite("soStarLevel"+i, 60, 32, 50, 321, 0, 0, 4);
              break;
            }
            if(starLevel==-1) {
              so.MoveXYInt(-1000, -1000, true);
            } else {
              so.MoveXYInt(Util.Int(btn.soNormal.trnMain.position.x), Util.Int(btn.soNormal.trnMain.position.y+so.texHeight/2-35), true);
            }
            if(btn.tag2 != (int)MapButtonState.green || starLevel==-1)
                so.Hide();
            stars.Add(so);
        }
    }
    /// <summary>
    /// Fixed layout of the mountain tiles. Every tile starts locked with the locked sprite, except
    /// tile 1, which starts grey and ready to play with the grey sprite. Each hit area is enlarged
    /// through IncreaseMouseRect(.7f).
    /// </summary>
    private void LoadButtonsMountains(UIButton btn, int i) {
        btn.tag2 = TILE_LOCKED; //locked
        switch(i) {
        case 1:
            btn.CreateNormal(24, 24, 25, 347,  69, 188, 1);
            btn.tag2 = (int)MapButtonState.grey; //grey
            btn.clickState = ClickState.none;
            break;
        case 2:
            btn.CreateNormal(22, 28,   1, 321,  85, 82, 1);
            break;
        case 3:
            btn.CreateNormal(22, 28,   1, 321, 188, 47, 1);
            break;
        case 4:
            btn.CreateNormal(22, 28,   1, 321, 159, 160, 1);
            break;
        case 5:
            btn.CreateNormal(22, 28,   1, 321, 222, 184, 1);
            break;
        case 6:
            btn.CreateNormal(22, 28,   1, 321,  240, 81, 1);
            break;
        case 7:
            btn.CreateNormal(22, 28,   1, 321,  301,24, 1);
            break;
        case 8:
            btn.CreateNormal(22, 28,   1, 321,  367, 100, 1);
            break;
        case 9:
            btn.CreateNormal(22, 28,   1, 321, 314, 177, 1);
            break;
        case 10:
            btn.CreateNormal(22, 28,   1, 321, 382, 200, 1);
            break;
        }
        btn.soNormal.IncreaseMouseRect(.7f);
    }
    /// <summary>
    /// Same scheme as LoadButtonsMountains, with the dunes positions.
    /// </summary>
    private void LoadButtonsDunes(UIButton btn, int i) {
        btn.tag2 = TILE_LOCKED; //locked
        switch(i) {
        case 1:
            btn.CreateNormal(24, 24, 25, 347, 74,207, 1);
            btn.tag2 = (int)MapButtonState.grey; //grey
            btn.clickState = ClickState.none;
            break;
        case 2:
            btn.CreateNormal(22, 28,   1, 321, 143, 182, 1);
            break;
        case 3:
            btn.CreateNormal(22, 28,   1, 321, 86, 100, 1);
            break;
        case 4:
            btn.CreateNormal(22, 28,   1, 321, 159, 23, 1);
            break;
        case 5:
            btn.CreateNormal(22, 28,   1, 321, 218, 75, 1);
            break;
        case 6:
            btn.CreateNormal(22, 28,   1, 321, 229, 181, 1);
            break;
        case 7:
            btn.CreateNormal(22, 28,   1, 321,  295,161, 1);
            break;
        case 8:
            btn.CreateNormal(22, 28,   1, 321, 268, 41, 1);
            break;
        case 9:
            btn.CreateNormal(22, 28,   1, 321, 366, 82, 1);
            break;
        case 10:
            btn.CreateNormal(22, 28,   1, 321,  383, 181, 1);
            break;
        }
        btn.soNormal.IncreaseMouseRect(.7f);
    }
    /// <summary>
    /// Same scheme as LoadButtonsMountains, with the ice positions.
    /// </summary>
    private void LoadButtonsIce(UIButton btn, int i) {
        btn.tag2 = TILE_LOCKED; //locked
        switch(i) {
        case 1:
            btn.CreateNormal(24, 24, 25, 347,  86,173, 1);
            btn.tag2 = (int)MapButtonState.grey; //grey
            btn.clickState = ClickState.none;
            break;
        case 2:
            btn.CreateNormal(22, 28,   1, 321,  107, 85, 1);
            break;
        case 3:
            btn.CreateNormal(22, 28,   1, 321,  153, 37, 1);
            break;
        case 4:
            btn.CreateNormal(22, 28,   1, 321,  191, 88, 1);
            break;
        case 5:
            btn.CreateNormal(22, 28,   1, 321,  238, 31, 1);
            break;
        case 6:
            btn.CreateNormal(22, 28,   1, 321,  206, 194, 1);
            break;
        case 7:
            btn.CreateNormal(22, 28,   1, 321,  258,133, 1);
            break;
        case 8:
            btn.CreateNormal(22, 28,   1, 321,  307, 52, 1);
            break;
        case 9:
            btn.CreateNormal(22, 28,   1, 321,  317, 178, 1);
            break;
        case 10:
            btn.CreateNormal(22, 28,   1, 321,  376, 78, 1);
            break;
        }
        btn.soNormal.IncreaseMouseRect(.7f);
    }
    /// <summary>
    /// World map layout: the same scheme with five land tiles. It also shows btnGo, which Init
    /// hides again on land maps.
    /// </summary>
    private void LoadButtonsGlobals(UIButton btn, int i) {
        btn.tag2 = TILE_LOCKED; //locked
        btnGo.Show();
        switch(i) {
        case 1:
            btn.CreateNormal(24, 24, 25, 347, 80, 192, 1);
            btn.tag2 = (int)MapButtonState.grey; //grey
            btn.clickState = ClickState.none;
            break;
        case 2:
            btn.CreateNormal(22, 28,   1, 321, 177, 95, 1);
            break;
        case 3:
            btn.CreateNormal(22, 28,   1, 321, 229, 195, 1);
            break;
        case 4:
            btn.CreateNormal(22, 28,   1, 321, 322, 89, 1);
            break;
        case 5:
            btn.CreateNormal(22, 28,   1, 321, 382, 171, 1);
            break;
        }
        btn.soNormal.IncreaseMouseRect(.7f);
    }
    /// <summary>
    /// Same scheme as LoadButtonsMountains, with the rock valley positions.
    /// </summary>
    private void LoadButtonsRockValley(UIButton btn, int i) {
        btn.tag2 = TILE_LOCKED; //locked
        switch(i) {
        case 1:
            btn.CreateNormal(24, 24, 25, 347, 78, 73, 1);
            btn.tag2 = (int)MapButtonState.grey; //grey
            btn.clickState = ClickState.none;
            break;
        case 2:
            btn.CreateNormal(22, 28,   1, 321, 132, 96, 1);
            break;
        case 3:
            btn.CreateNormal(22, 28,   1, 321, 207,59, 1);
            break;
        case 4:
            btn.CreateNormal(22, 28,   1, 321, 179, 141, 1);
            break;
        case 5:
            btn.CreateNormal(22, 28,   1, 321, 170, 201, 1);
            break;
        case 6:
            btn.CreateNormal(22, 28,   1, 321, 242, 228, 1);
            break;
        case 7:
            btn.CreateNormal(22, 28,   1, 321, 301, 196, 1);
            break;
        case 8:
            btn.CreateNormal(22, 28,   1, 321, 257, 126, 1);
            break;
        case 9:
            btn.CreateNormal(22, 28,   1, 321, 292, 74, 1);
            break;
        case 10:
            btn.CreateNormal(22, 28,   1, 321, 364, 131, 1);
            break;
        }
        btn.soNormal.IncreaseMouseRect(.7f);
    }
    /// <summary>
    /// Same scheme as LoadButtonsMountains, with the lava positions.
    /// </summary>
    private void LoadButtonsLava(UIButton btn, int i) {
        btn.tag2 = TILE_LOCKED; //locked
        switch(i) {
        case 1:
            btn.CreateNormal(24, 24, 25, 347,  44,169,1);
            btn.tag2 = (int)MapButtonState.grey; //grey
            btn.clickState = ClickState.none;
            break;
        case 2:
            btn.CreateNormal(22, 28,   1, 321, 101, 147, 1);
            break;
        case 3:
            btn.CreateNormal(22, 28,   1, 321, 158, 202, 1);
            break;
        case 4:
            btn.CreateNormal(22, 28,   1, 321, 156, 120, 1);
            break;
        case 5:
            btn.CreateNormal(22, 28,   1, 321, 100, 50, 1);
            break;
        case 6:
            btn.CreateNormal(22, 28,   1, 321,  239, 46, 1);
            break;
        case 7:
            btn.CreateNormal(22, 28,   1, 321,  335, 98, 1);
            break;
        case 8:
            btn.CreateNormal(22, 28,   1, 321, 228, 149, 1);
            break;
        case 9:
            btn.CreateNormal(22, 28,   1, 321, 248, 212, 1);
            break;
        case 10:
            btn.CreateNormal(22, 28,   1, 321, 327, 179, 1);
            break;
        }
        btn.soNormal.IncreaseMouseRect(.7f);
    }
                    /// <summary>
                    /// Reused on every OnGUI call for the score label's position.
                    /// </summary>
                    Vector3 xy;
                    Rect rGUI;
    /// <summary>
    /// Draws the score text over the overlay box with Unity's immediate-mode GUI while sbfScore is
    /// set. The box's world y is subtracted from 327 because GUI rects measure y downward, and
    /// main.ConvertGUIRect maps the rect to the screen.
    /// </summary>
    public void OnGUI() {
        if(sbfScore != string.Empty) {
            // The font is loaded through Resources on every call while the label shows.
            GUI.skin.font = (Font)Resources.Load("ActionManItalic20");
            xy = soScore.trnMain.position;
            rGUI = new Rect(xy.x, 327-xy.y, 110, 30);
            GUI.skin.label.stretchHeight = true;
            GUI.skin.label.stretchWidth = true;
            GUI.Label(main.ConvertGUIRect(rGUI), sbfScore, styleBlack);
        }
    }
}
