/*
 * Runs one level of a game in which a panda on a tower shoots arrows at enemies walking toward it.
 * It covers staged asset loading, building the level from its number, spawning enemies from a
 * randomly drawn queue, and aiming and shooting from mouse input. It also handles tower damage,
 * combo and gold rewards, hints, pause, and the end-of-level store and score screens. LoadPart
 * handles the stages of loading, and InvokeStart schedules main's BaddiesAdd, LevelCleanup and
 * UpdateClouds timers by name. Because the class is not a MonoBehaviour, every coroutine, Invoke
 * and tween completion runs through main. Shared flags such as paused, disableUI, levelEnd and
 * bLoaded gate nearly every public entry point.
 */
using System; 
using System.Collections; 
using System.Collections.Generic; 
using UnityEngine;
/// <summary>
/// Plain class with no GameObject of its own, so coroutines run through main.StartCoroutine, timers
/// through main.Invoke, and tween completion messages are sent to main.gameObject, where they are
/// looked up by method name.
/// </summary>
public class GameLevel
{
    public Main main;
    public GameLand gameLand;
    public UIArrowBar arrowBar;
    /// <summary>
    /// The five sprite managers are main's own managers, copied in Init; each draws one layer and
    /// is placed at its own depth there.
    /// </summary>
    SpriteManager smUI;
    SpriteManager smBackground;
    SpriteManager smBaddies;
    SpriteManager smGameObjects;
    SpriteManager smOverlay;

    //overlays
    int barWidth;
    /// <summary>
    /// Tower centre height set by LoadTower: the terrain height at column 50, plus half the tower
    /// sprite height, minus iOffset. It is also handed to aimArrow.SetHeights.
    /// </summary>
    int iTowerHeight;
    /// <summary>
    /// Screen x of the tower's right edge less 5, recomputed whenever LoadTower rebuilds the tower
    /// sprite.
    /// </summary>
    public int towerRightX;
    /// <summary>
    /// Amount the tower is sunk into the terrain; LoadTower resets it to 15 before using it.
    /// </summary>
    int iOffset = 15;
    ClickState clickState;

    #region Variables
    //Other
    public bool bFirstBaddie = true;
    /// <summary>
    /// Global level number from 1 to 50 across all lands. CreateLevelName clamps it to 50 and
    /// derives iLevel, the 1 to 10 position within the land.
    /// </summary>
    public int level = 1;
    /// <summary>
    /// Upgrade level of the normal arrow, returned by GetArrowLevel for ArrowType.normal; the other
    /// arrow types use fireLevel, frostLevel, lightningLevel and volleyLevel.
    /// </summary>
    public int normalLevel = 1;
    /// <summary>
    /// Draw-order counters; LoadLevel resets them to these starting values so every level begins
    /// with the same layering.
    /// </summary>
    public int baddieZOrder = 10000;
    public int baddieOverlayZOrder = 20000;
    public int overlayZOrder = 1;
    /// <summary>
    /// Repeat periods in seconds for main's UpdateClouds and LevelCleanup timers started in
    /// InvokeStart; 0.033 gives roughly 30 cloud steps per second.
    /// </summary>
    public float cloudInterval = 0.033f;
    public float arrowInterval = 0.033f;
    public float cleanupInterval = 0.5f;
    /// <summary>
    /// Current and full tower health. TowerHPReset sets both from GetTowerHitpoints, TowerDamage
    /// lowers the current value, and HeartUseCR refills it.
    /// </summary>
    public int towerHitPoints = 1;
    public int towerHitPointsMax = 1;
    /// <summary>
    /// Tower upgrade level for each land, read by GetTowerLevel and GetTowerHitpoints; those tables
    /// cover levels 1 to 3.
    /// </summary>
    public int towerLevelMtn = 1;
    public int towerLevelDunes = 1;
    public int towerLevelIce = 1;
    public int towerLevelRv = 1;
    public int towerLevelLava = 1;
    /// <summary>
    /// Set true at the end of every part 7 load that is not a new game; LoadPart shows a boss
    /// level's dialog only when this is already true.
    /// </summary>
    public bool bFirstLoaded;
    public bool bUpgrading;
    public bool bEngineLoaded;

    //aim charge
    public float waitsecs = 8f;
    /// <summary>
    /// Seconds an aim must be held before CheckAimCharge marks it charged. waitsecs above is the
    /// click timeout of WaitForClickEndLevelCR; ShowHintCR raises it to 15, and a wait that runs to
    /// its end sets it back to 8.
    /// </summary>
    public float aimchargetime = 2.5f;
    /// <summary>
    /// Reusable colour objects. GetTerrainColor refills and returns clr, so every caller receives
    /// the same instance; FillTerrainHeights reuses pixel for every sampled texel.
    /// </summary>
    RGBColor clr = new RGBColor();
    RGBColor pixel = new RGBColor();
    /// <summary>
    /// Typewriter state for the death text in OnGUI: sDlgCurrent is the full message being typed,
    /// and sDlgTyping is the part shown so far.
    /// </summary>
    string sDlgCurrent = string.Empty;
    string sDlgTyping = string.Empty;

    public AimArrow aimArrow;

    public Color clrGold = new Color(1f, 0.84705883f, 0.003921569f);// #FFD800 - buy button money color
    public Color clrGoldTinted = new Color(0.4f, 0.34901962f, 0.050980393f);// #66590D - buy button money color tinted
    public Color clrDkGrey = new Color(0.32941177f, 0.32941177f, 0.32941177f); // #545454 - buy button dark grey
    public Color clrWhite = Color.white;
    public Color clrGrey = Color.grey;
    //buttons
    public UIButton btnPause;
    public UIButton btnMute;

    //level loading
    public BitmapFont bitmapFont;

    public bool bLoaded;
    /// <summary>
    /// Enemy types still to spawn this level. BaddiesLoad fills it, and BaddiesAdd draws a random
    /// entry and removes it. BaddieType.none entries are empty spawn slots that are consumed
    /// without creating anything.
    /// </summary>
    public List<BaddieType> baddieQueue;
    public bool recoil = true;
    float nextBaddie;
    /// <summary>
    /// Seconds between BaddiesAdd ticks. A tick may still skip, or on clumping stages schedule an
    /// extra spawn 0.2 seconds later.
    /// </summary>
    float baddieInterval = 1.3f;
    /// <summary>
    /// Dot sprites of the aim trajectory preview; each DrawArcLine variant and ClearArc destroys
    /// them, and the variants rebuild them.
    /// </summary>
    List<SpriteObject> soArc = new List<SpriteObject>();
    /// <summary>
    /// Position of the last dot drawn by DrawArcLine or DrawArcLine3. It is reset to zero at the
    /// start of each draw, so it stays zero when no dot was placed.
    /// </summary>
    public Vector3 v3Last = Vector3.zero;

    //Level stats
    public int highestLevel;
    /// <summary>
    /// Combo meter value. BaddieHit raises it up to combo5x, BaddieMiss lowers it with a floor of
    /// 0, and it selects the Pandamania tier.
    /// </summary>
    public int combo;
    /// <summary>
    /// hits counts consecutive hits since the last miss and is reset there; highesthits keeps its
    /// maximum for the Best Combo line of the score screen.
    /// </summary>
    public int highesthits;
    public int misses;
    public int hits;
    /// <summary>
    /// Arrow count tied to the Pandamania tier, set in CheckPandamania to 10 per tier and doubled
    /// in HD.
    /// </summary>
    public int iPandamaniaArrows = 10;
    public int gold;
    public int startgold;
    /// <summary>
    /// Gold paid by CheckGoldBonus this level; once it reaches 300, no more hit-streak bonuses are
    /// paid.
    /// </summary>
    public int goldBonus;
    public int bullseyes;
    public int totalhits;
    public int totalbullseye;
    public int totalairtimes;
    public float lastAirtime;
    public int totalrunning;
    public int totalshieldhits;
    public int totalshotdown;
    public int pandamaniaused;

    /// <summary>
    /// Hint flags, 0 until that hint has been shown. ShowHintCR sets each one and saves it under
    /// the current save slot.
    /// </summary>
    public int hintChargedArrow;
    public int hintPandamania;
    public int hintChamps;
    public int hintBoss;
    /// <summary>
    /// Combo thresholds for Pandamania tiers 1 to 5; combo5x is also the combo cap in BaddieHit.
    /// </summary>
    public int combo1x = 20;
    public int combo2x = 40;
    public int combo3x = 60;
    public int combo4x = 80;
    public int combo5x = 100;
    /// <summary>
    /// Streak bonus feedback waiting to be shown. CheckGoldBonus shows the head of the list at once
    /// only when goldbonusonscreen is false.
    /// </summary>
    public List<FeedbackType> goldbonuses = new List<FeedbackType>();
    public enum Hint { charged, pandamania, champ, boss };
    enum HitText { hit, miss, remaining };

    /// <summary>
    /// Upgrade levels of the special arrow types. The damage, DPS and recharge tables cover levels
    /// 1 to 6; any other value gets the tables' default results.
    /// </summary>
    public int fireLevel;
    public int frostLevel;
    public int lightningLevel;
    public int volleyLevel;

    public bool paused;
    /// <summary>
    /// While true, PauseToggle and PauseGame do nothing and DrawCursor draws nothing.
    /// StartLevelTextAndSound clears it and TowerFallDownCR sets it.
    /// </summary>
    public bool bDisablePause;
    public bool bossLevel;
    public bool levelEnd;
    public bool disableUI;
    public bool mouseDown;
    /// <summary>
    /// True while a hand tutorial coroutine runs. Once bHandTutorialCanSkip is also true, the next
    /// OnMouseUp clears it, and the loop exits at its next check.
    /// </summary>
    public bool bHandTutorial;
    public bool bHandTutorialCanSkip;

    UIButton btnTutorialDone;
    public DialogBox dlg;

    /// <summary>
    /// Enemy type first met at this stage of the land, chosen in BaddiesLoad and passed to the
    /// baddie intro dialog.
    /// </summary>
    public BaddieType newbaddie;

    BitmapFont fontGong;
    SpriteObject soGong;

    public GameFeedback gameFeedback;
    public GameFeedback gfDamage;
    FeedbackType fbType;
    float multiplier;
    #endregion

    /// <summary>
    /// Creates the persistent level sprites, aim arrow, pause button, health bar, gold coin, arrow
    /// bar and gold font, sized for HD or standard mode, then sets bEngineLoaded. LoadLevel runs in
    /// the middle because LoadTower and LoadClouds destroy and rebuild sprites that must already
    /// exist, and LoadTower reads soGoldCoin.
    /// </summary>
    void LoadLast()
    {
        if (main.playMode == PlayMode.HD)
        {
            // One terrain height per screen column. HD uses a fixed 960 columns, matching the
            // 960-wide scan in FillTerrainHeights.
            terrainHeights = new int[960];
        }
        else
        {
            terrainHeights = new int[main.screenWidth];
        }
        //All objects are loaded, start game
        baddieQueue = new List<BaddieType>();
        soTower = new SpriteObject();
        soTower.Init(main, smBaddies);
        soCloud1 = new SpriteObject();
        soCloud1.Init(main, smBaddies);
        soCloud2 = new SpriteObject();
        soCloud2.Init(main, smBaddies);
        soCloud3 = new SpriteObject();
        soCloud3.Init(main, smBaddies);
        aimArrow = new AimArrow();
        aimArrow.Init(main);
        soBackground = new SpriteObject();
        soBackground.Init(main, smBackground);
        if (main.playMode == PlayMode.HD)
        {
            soBackground.CreateSprite("levelBackground", 960, 640, 0, 0, 0, 0, 0);
        }
        else
        {
            soBackground.CreateSprite("levelBackground", 480, 320, 0, 0, 0, 0, 0);
        }

        //pause button
        btnPause = new UIButton();
        btnPause.Init(main, smUI, "btnPause");
        if (main.playMode == PlayMode.HD)
        {
            // HD positions the pause button from half the screen width; standard mode uses a fixed
            // position and shrinks the button to 80 percent.
            btnPause.CreateNormal(30, 32, 163, 90, (main.screenWidth / 2) - 15, 3, 1);
        }
        else
        {
            btnPause.CreateNormal(30, 32, 163, 90, 140, -2, 1);
            btnPause.soNormal.ScaleXY(0.8f, 0.8f);
        }
        // Enlarges the pause button's click area, using a factor of 0.5 on the sprite's mouse
        // rectangle, so small touches still register.
        btnPause.clickSize = 10;
        btnPause.soNormal.IncreaseMouseRect(0.5f);

        //health bar
        soHealthBarBG = new SpriteObject();
        soHealthBarBG.Init(main, smUI);
        soHealthBarBG.CreateSprite("healthBarBG", 128, 24, 1, 109, 3, 2, 1);
        soHealthBar = new SpriteObject();
        soHealthBar.Init(main, smUI);
        soHealthBar.CreateSprite("healthBar", 122, 18, 0, 91, 6, 5, 2);
        // Full width of the health bar, the 100 percent reference that TowerHPReset and
        // UpdateHealthBar scale against.
        barWidth = soHealthBar.screenWidth;

        //gold coin
        soGoldCoin = new SpriteObject();
        soGoldCoin.Init(main, smUI);
        soGoldCoin.CreateSprite("goidCoin", 32, 32, 130, 90, main.screenWidth - 35, -3, 1);
        soGoldCoin.ScaleXY(0.8f, 0.8f);


        // Loads the texture, terrain heights, tower and clouds for the current level number.
        LoadLevel();

        //Arrow bar
        arrowBar = new UIArrowBar();
        arrowBar.Init(main, smUI);

        //level gold text
        bitmapFont = new BitmapFont();
        bitmapFont.Init(main);
        bitmapFont.textJustify = TextJustify.left;
        bitmapFont.Hide();
        bitmapFont.CreateAlphaFont(1, 180, 18, 14);
        // Re-sorts the UI manager after the last UI sprites have been created.
        smUI.SortDrawingOrder();

        bEngineLoaded = true;
    }

    #region Load Assets

    /// <summary>
    /// Stores the Main reference, builds the GUI styles, takes main's five sprite managers and
    /// stacks them in depth, and creates the shared GameFeedback helper. This must run before
    /// LoadPart, which uses these managers.
    /// </summary>
    public void Init(Main csMain)
    {
        main = csMain;
        GUIStart();

        smUI = main.smUI;
        smBackground = main.smBackground;
        smGameObjects = main.smGameObjects;
        smBaddies = main.smBaddies;
        smOverlay = main.smOverlay;

        // The z values stack the layers: the background at 10 is farthest, then baddies at -7,
        // game objects at -9 and UI at -15, closest to a camera at z -20.
        smBackground.transform.position = new Vector3(0, 0, 10f);
        smBaddies.transform.position = new Vector3(0, 0, -7f);
        smGameObjects.transform.position = new Vector3(0, 0, -9f);
        smUI.transform.position = new Vector3(0, 0, -15f);
        // The overlay manager is parked far off screen until PauseGame pulls it to z -16;
        // UnPauseGame parks it again.
        smOverlay.transform.position = new Vector3(1000, 1000, 100f);

        gameFeedback = new GameFeedback();
        gameFeedback.Init(main);
    }

    /// <summary>
    /// Returns the tower upgrade level stored for gameLand, or 1 if gameLand matches none of the
    /// cases.
    /// </summary>
    public int GetTowerLevel()
    {
        switch (gameLand)
        {
            case GameLand.mountains:
                return towerLevelMtn;
            case GameLand.dunes:
                return towerLevelDunes;
            case GameLand.ice:
                return towerLevelIce;
            case GameLand.rockvalley:
                return towerLevelRv;
            case GameLand.lava:
                return towerLevelLava;
        }
        return 1;
    }

    /// <summary>
    /// Looks up tower hit points for a land and tower level. A level of 0 means the stored upgrade
    /// level of that land, which is how TowerHPReset calls it. Example: mountains at level 2 gives
    /// 550; level 3 gives 750 in every land.
    /// </summary>
    public int GetTowerHitpoints(GameLand land, int level)
    {
        switch (land)
        {
            case GameLand.mountains:
                //350,   550,    750
                if (level == 0)
                {
                    level = towerLevelMtn;
                }
                switch (level)
                {
                    case 1: return 350;
                    case 2: return 550;
                    case 3: return 750;
                }
                break;
            case GameLand.dunes:
                //250,500,750
                if (level == 0)
                {
                    level = towerLevelDunes;
                }
                switch (level)
                {
                    case 1: return 250;
                    case 2: return 500;
                    case 3: return 750;
                }
                break;
            case GameLand.ice:
                //300,550,750
                if (level == 0)
                {
                    level = towerLevelIce;
                }
                switch (level)
                {
                    case 1: return 300;
                    case 2: return 550;
                    case 3: return 750;
                }
                break;
            case GameLand.rockvalley:
                //250,500,750
                if (level == 0)
                {
                    level = towerLevelRv;
                }
                switch (level)
                {
                    case 1: return 250;
                    case 2: return 500;
                    case 3: return 750;
                }
                break;
            case GameLand.lava:
                //300,550,750
                if (level == 0)
                {
                    level = towerLevelLava;
                }
                switch (level)
                {
                    case 1: return 300;
                    case 2: return 550;
                    case 3: return 750;
                }
                break;
        }
        // Any level other than 1 to 3, after the 0 substitution, falls through to here and yields
        // 0 hit points.
        return 0;
    }

    /// <summary>
    /// Damage table by arrow type and upgrade level 1 to 6; level 6 is exactly twice level 5 for
    /// every type. Example: frost at level 3 deals 9. A type or level outside the table returns 0.
    /// </summary>
    public int GetArrowDamage(ArrowType at, int level)
    {
        switch (at)
        {
            case ArrowType.normal:
                            //3  6   10  15  20  40
                switch (level)
                {
                    case 1: return 3;
                    case 2: return 6;
                    case 3: return 10;
                    case 4: return 15;
                    case 5: return 20;
                    case 6: return 40;
                }
                break;
            case ArrowType.fire:
                //5  7  10 13 16 32
                switch (level)
                {
                    case 1: return 5;
                    case 2: return 7;
                    case 3: return 10;
                    case 4: return 13;
                    case 5: return 16;
                    case 6: return 32;
                }
                break;
            case ArrowType.frost:
                //4  6  9  12 15 30
                switch (level)
                {
                    case 1: return 4;
                    case 2: return 6;
                    case 3: return 9;
                    case 4: return 12;
                    case 5: return 15;
                    case 6: return 30;
                }
                break;
            case ArrowType.lightning:
                //10  12  14  16  18  36
                switch (level)
                {
                    case 1: return 10;
                    case 2: return 12;
                    case 3: return 14;
                    case 4: return 16;
                    case 5: return 18;
                    case 6: return 36;
                }
                break;
            case ArrowType.volley:
                //5  7  10 13 16 32
                switch (level)
                {
                    case 1: return 5;
                    case 2: return 7;
                    case 3: return 10;
                    case 4: return 13;
                    case 5: return 16;
                    case 6: return 32;
                }
                break;
        }
        return 0;
    }

    /// <summary>
    /// Recharge seconds per arrow type. Within each type the value is the same for all six levels:
    /// 0.4 normal, 1.5 fire and frost, 2 lightning, 2.5 volley. Anything else returns 1.
    /// </summary>
    public float GetArrowRechargeTime(ArrowType at, int level)
    {
        switch (at)
        {
            case ArrowType.normal:
                switch (level)
                {
                    case 1: return 0.4f;
                    case 2: return 0.4f;
                    case 3: return 0.4f;
                    case 4: return 0.4f;
                    case 5: return 0.4f;
                    case 6: return 0.4f;
                }
                break;
            case ArrowType.fire:
                switch (level)
                {
                    case 1: return 1.5f;
                    case 2: return 1.5f;
                    case 3: return 1.5f;
                    case 4: return 1.5f;
                    case 5: return 1.5f;
                    case 6: return 1.5f;
                }
                break;
            case ArrowType.frost:
                switch (level)
                {
                    case 1: return 1.5f;
                    case 2: return 1.5f;
                    case 3: return 1.5f;
                    case 4: return 1.5f;
                    case 5: return 1.5f;
                    case 6: return 1.5f;
                }
                break;
            case ArrowType.lightning:
                switch (level)
                {
                    case 1: return 2f;
                    case 2: return 2f;
                    case 3: return 2f;
                    case 4: return 2f;
                    case 5: return 2f;
                    case 6: return 2f;
                }
                break;
            case ArrowType.volley:
                switch (level)
                {
                    case 1: return 2.5f;
                    case 2: return 2.5f;
                    case 3: return 2.5f;
                    case 4: return 2.5f;
                    case 5: return 2.5f;
                    case 6: return 2.5f;
                }
                break;
        }
        return 1f;
    }

    /// <summary>
    /// Damage per tick of the lingering fire and frost effects by level. Other types and
    /// out-of-range levels return 1.
    /// </summary>
    public int GetDPSDamagePerInterval(ArrowType at, int level)
    {
        switch (at)
        {
            case ArrowType.fire:
                switch (level)
                {
                    case 1: return 1;
                    case 2: return 2;
                    case 3: return 3;
                    case 4: return 4;
                    case 5: return 5;
                    case 6: return 10;
                }
                break;
            case ArrowType.frost:
                switch (level)
                {
                    case 1: return 1;
                    case 2: return 2;
                    case 3: return 3;
                    case 4: return 4;
                    case 5: return 5;
                    case 6: return 9;
                }
                break;
        }
        return 1;
    }

    /// <summary>
    /// Length of the fire or frost effect by level; fire runs from 5 to 12 and frost from 3 to 16.
    /// Other inputs return 1.
    /// </summary>
    public float GetDPSTotalDuration(ArrowType at, int level)
    {
        switch (at)
        {
            case ArrowType.fire:
                switch (level)
                {
                    case 1: return 5;
                    case 2: return 6;
                    case 3: return 7;
                    case 4: return 8;
                    case 5: return 9;
                    case 6: return 12;
                }
                break;
            case ArrowType.frost:
                switch (level)
                {
                    case 1: return 3;
                    case 2: return 4;
                    case 3: return 6;
                    case 4: return 8;
                    case 5: return 10;
                    case 6: return 16;
                }
                break;
        }
        return 1;
    }

    /// <summary>
    /// Number of targets a lightning arrow hits: 1 to 5 for levels 1 to 5, and 8 at level 6. Every
    /// other type or level returns 1.
    /// </summary>
    public int GetArrowNumberHits(ArrowType at, int level)
    {
        switch (at)
        {
            case ArrowType.lightning:
                switch (level)
                {
                    case 1: return 1;
                    case 2: return 2;
                    case 3: return 3;
                    case 4: return 4;
                    case 5: return 5;
                    case 6: return 8;
                }
                break;
        }
        return 1;
    }

    /// <summary>
    /// Shows or hides the gold coin sprite together with bitmapFont, the font object created
    /// alongside it in LoadLast.
    /// </summary>
    public void HideGoldBalance(bool hide)
    {
        if (hide)
        {
            soGoldCoin.Hide();
            bitmapFont.Hide();
        }
        else
        {
            soGoldCoin.Show();
            bitmapFont.Show();
        }
    }

    /// <summary>
    /// Stops aiming input. It sets disableUI, which makes the aiming parts of the mouse handlers
    /// return early, clears any pending press, and hides the aim arrow, pause button and cursor.
    /// The health bar and coin stay visible.
    /// </summary>
    public void DisableUI()
    {
        disableUI = true;
        clickState = ClickState.none;
        aimArrow.HideAimArrow();
        arrowBar.Disable();
        btnPause.Hide();
        if (soCursor != null)
        {
            soCursor.Hide();
        }
    }

    /// <summary>
    /// Reverses DisableUI. The custom cursor comes back only when the caller asks for it and it has
    /// already been created.
    /// </summary>
    public void EnableUI(bool bShowCustomCursor)
    {
        disableUI = false;
        aimArrow.ShowAimArrow();
        arrowBar.Enable();
        // A nested if without braces: the cursor is shown only when both conditions hold, and
        // btnPause.Show runs either way.
        if (bShowCustomCursor)
            if (soCursor != null)
            {
                soCursor.Show();
            }
        btnPause.Show();
    }

    /// <summary>
    /// Hides every HUD element and the aim arrow, sets disableUI and hides the FPS display; used
    /// when leaving the level. ShowUI reverses it.
    /// </summary>
    public void HideUI()
    {
        disableUI = true;
        clickState = ClickState.none;
        aimArrow.HideAimArrow();
        btnPause.Hide();
        arrowBar.Hide();
        soHealthBarBG.Hide();
        soHealthBar.Hide();
        soGoldCoin.Hide();
        if (btnUseHeart != null)
        {
            btnUseHeart.Hide();
        }
        bitmapFont.Hide();
        main.HideFPS(true);
        bitmapFont.Hide();
        arrowBar.soMeterStar.Hide();
        arrowBar.soMeterBG.Hide();
        arrowBar.soMeterFG.Hide();
        arrowBar.soMeterCap.Hide();
    }

    /// <summary>
    /// Hides the three clouds; while soCloud1 is hidden, UpdateClouds stops moving them.
    /// </summary>
    public void HideClouds()
    {
        soCloud1.Hide();
        soCloud2.Hide();
        soCloud3.Hide();
    }

    /// <summary>
    /// Hides the scene sprites that HideUI leaves: clouds, panda, tower and background.
    /// </summary>
    public void HideRest()
    {
        // soCloud1 is created in LoadLast, so null here means the level sprites were never created
        // and there is nothing to hide.
        if (soCloud1 == null)
        {
            return;
        }
        soCloud1.Hide();
        soCloud2.Hide();
        soCloud3.Hide();
        aimArrow.HidePanda();
        soTower.Hide();
        soBackground.Hide();
    }

    /// <summary>
    /// Hides clouds, panda, aim arrow and tower, but leaves the background and HUD.
    /// </summary>
    public void HideTowerAndPanda()
    {
        soCloud1.Hide();
        soCloud2.Hide();
        soCloud3.Hide();
        aimArrow.HidePanda();
        aimArrow.HideAimArrow();
        soTower.Hide();
    }

    /// <summary>
    /// Clears disableUI and shows the HUD, scene sprites and FPS display again; the counterpart of
    /// HideUI plus HideRest.
    /// </summary>
    public void ShowUI()
    {
        disableUI = false;
        aimArrow.ShowAimArrow();
        btnPause.Show();
        arrowBar.Show();
        soHealthBarBG.Show();
        soHealthBar.Show();
        soGoldCoin.Show();
        bitmapFont.Show();
        main.HideFPS(false);

        // Clouds are shown again here because LoadClouds leaves them hidden.
        soCloud1.Show();
        soCloud2.Show();
        soCloud3.Show();
        soTower.Show();
        bitmapFont.Show();
        soBackground.Show();

        arrowBar.soMeterStar.Show();
        arrowBar.soMeterBG.Show();
        arrowBar.soMeterFG.Show();
        arrowBar.soMeterCap.Show();
    }

    public SpriteObject soBackground;
    public SpriteObject soTower;
    public SpriteObject soHealthBarBG;
    public SpriteObject soHealthBar;
    public SpriteObject soGoldCoin;
    public SpriteObject soCloud1;
    public SpriteObject soCloud2;
    public SpriteObject soCloud3;

    /// <summary>
    /// Height of the path at each screen column, filled by FillTerrainHeights. Arc previews stop
    /// when a point drops below it, and LoadTower stands the tower on column 50.
    /// </summary>
    public int[] terrainHeights;

    /// <summary>
    /// Performs one stage of the level load, selected by part. Part 1 loads the UI material, 3 the
    /// background material and the level texture if it is missing, 4 the game object material, 5
    /// the land's baddie material, 6 runs LoadLast and 7 starts play. Part 2 does nothing. Part 7
    /// uses sprites created in part 6.
    /// </summary>
    public void LoadPart(int part)
    {
        switch (part)
        {
            case 1:
                // The loaded material is assigned both to the manager's field and to its renderer,
                // so the manager draws with it.
                smUI.material = (Material)Resources.Load("matUI");
                smUI.renderer.material = smUI.material;
                break;
            case 2:
                break;
            case 3:
                if (main.playMode == PlayMode.HD)
                {
                    smBackground.material = (Material)Resources.Load("matBackgroundHD");
                }
                else
                {
                    smBackground.material = (Material)Resources.Load("matBackground");
                }
                smBackground.renderer.material = smBackground.material;
                // A background material without a texture means the level image is not assigned
                // yet, so LoadLevelTexture picks it by level name and assigns it.
                if (smBackground.material.mainTexture == null)
                {
                    Debug.Log("smBackground Texture NULL, loading Texture");
                    LoadLevelTexture();
                }
                break;
            case 4:
                smGameObjects.material = (Material)Resources.Load("matGameObjects");
                smGameObjects.renderer.material = smGameObjects.material;
                break;
            case 5:
                LoadBaddieMaterial();
                break;
            case 6:
                LoadLast();
                break;
            case 7:
                // For a new game the level is not played: gold is zeroed and the story screen
                // continues the new-game flow.
                if (main.bNewGame == true)
                {
                    //we want to skip playing first level, and go to story to set name
                    gold = 0;
                    main.storyScreen.ShowNewGamePart2();
                }
                else
                {
                    ShowUI();
                    TowerHPReset();
                    aimArrow.ResetPandaStance();
                    // A boss level with bFirstLoaded already set opens the boss sequence dialog.
                    // Otherwise input is enabled and the enemy queue is built at once.
                    if (bossLevel && bFirstLoaded)
                    {
                        dlg = new DialogBox();
                        dlg.Init(main);
                        dlg.ShowBossSequence();
                    }
                    else
                    {
                        EnableUI(false);
                        BaddiesLoad();
                    }
                    main.gameAudio.MusicPlay();
                    // Spawn, cleanup and cloud timers start here, except on the first load
                    // (bLoaded still false) of a continued game.
                    if (bLoaded || !main.bContinue)
                    {
                        InvokeStart();
                    }
                    bLoaded = true;
                    bFirstLoaded = true; //for boss levels, so we don't show the dialog over again
                }
                break;
        }
    }

    /// <summary>
    /// Chooses the baddie texture material for gameLand. If gameLand matches no case, the material
    /// already held by the manager is reassigned unchanged.
    /// </summary>
    public void LoadBaddieMaterial()
    {
        switch (gameLand)
        {
            case GameLand.mountains:
                smBaddies.material = (Material)Resources.Load("matBaddiesMountains");
                break;
            case GameLand.dunes:
                smBaddies.material = (Material)Resources.Load("matBaddiesDunes");
                break;
            case GameLand.ice:
                smBaddies.material = (Material)Resources.Load("matBaddiesIce");
                break;
            case GameLand.rockvalley:
                smBaddies.material = (Material)Resources.Load("matBaddiesRockValley");
                break;
            case GameLand.lava:
                smBaddies.material = (Material)Resources.Load("matBaddiesLava");
                break;
        }
        smBaddies.renderer.material = smBaddies.material;
    }

    /// <summary>
    /// Starts the visible part of a level; BaddiesAdd calls it on the first spawn. It places the HD
    /// HUD, prepares the dialog, and picks the opening sequence: the hand tutorial, a new-enemy
    /// intro or the level-number gong. Then it slides the HUD and tower in from the screen edges.
    /// It does nothing while main.mapScreen exists.
    /// </summary>
    public void StartLevelTextAndSound()
    {
        if (main.mapScreen != null)
        {
            return;
        }

        main.ShowSpriteManagers();

        // HD moves the camera to the centre of the 960 by 640 scene and repositions the coin,
        // arrow bar and five arrow buttons against the taller screen.
        if (main.playMode == PlayMode.HD)
        {
            Camera.main.transform.position = new Vector3(480, 320, -20f);
            main.asSoundFX.transform.position = Camera.main.transform.position;
            soGoldCoin.MoveXYScreenInt(main.screenWidth - 35, 3f, true);
            arrowBar.soArrowBG.MoveXYScreenInt(0, main.screenHeight - 36, true);

            arrowBar.btnArrows[0].soNormal.MoveXYScreenInt(8, main.screenHeight - 45, true);
            arrowBar.btnArrows[1].soNormal.MoveXYScreenInt(57, main.screenHeight - 44, true);
            arrowBar.btnArrows[2].soNormal.MoveXYScreenInt(105, main.screenHeight - 44, true);
            arrowBar.btnArrows[3].soNormal.MoveXYScreenInt(153, main.screenHeight - 45, true);
            arrowBar.btnArrows[4].soNormal.MoveXYScreenInt(201, main.screenHeight - 45, true);

            arrowBar.ResetStates(false);
        }
        main.gameLevel.bitmapFont.currentNum = string.Empty;

        // The dialog box is needed by the intro sequences below and by the mouse handlers and
        // OnGUI, which do nothing while dlg is null.
        if (dlg == null)
        {
            dlg = new DialogBox();
            dlg.Init(main);
        }


        if (btnPandamania != null)
        {
            btnPandamania.Hide();
        }
        if (soPandamaniaLevel != null)
        {
            soPandamaniaLevel.Hide();
        }

        // Level 1 in the drag control mode runs the hand tutorial, which hides the system cursor
        // and ends with the baddie intro.
        if (level == 1 && !aimArrow.bAlternatePower2 && !aimArrow.bAlternatePower)
        {
            main.ShowCursor(false);
            if (!aimArrow.bAlternatePower && !aimArrow.bAlternatePower2)
            {
                main.StartCoroutine(HandTutorialCR());
            }
        }
        else if (main.gameLevel.iLevel == 1 || main.gameLevel.iLevel == 3 || main.gameLevel.iLevel == 5 || main.gameLevel.iLevel == 8)
        {
            // Stages 1, 3, 5 and 8 of any land, where BaddiesLoad introduces a new enemy type,
            // open with that enemy's intro.
            main.StartCoroutine(dlg.SequenceBaddieIntroCR(newbaddie));
        }
        else if (main.gameLevel.level == 2 || main.gameLevel.level == 4)
        {
            // Levels 2 and 4 also open with an intro. level is the global number here, so this
            // applies in the mountains only.
            main.StartCoroutine(dlg.SequenceBaddieIntroCR(newbaddie));
        }
        else
        {
            // Every other level opens with the gong showing the level number.
            LevelStartGong();
        }
        bDisablePause = false;

        // Boss stages skip the slide-in animation.
        if (iLevel != 10)
        {
            SlideIn(soTower, false);
            SlideIn(aimArrow.soPanda, false);
            SlideIn(aimArrow.soPandaArms, false);
            SlideIn(aimArrow.soPandaLegs, false);
            SlideIn(arrowBar.soArrowBG, false);
            for (int i = 0; i < 5; i++)
            {
                if (arrowBar.btnArrows[i].clickState == ClickState.selected)
                {
                    SlideIn(arrowBar.btnArrows[i].soSelected, false);
                }
                else
                {
                    SlideIn(arrowBar.btnArrows[i].soNormal, false);
                }
            }

            // The meter, coin and pause button come from the right, and the pause button slides
            // vertically; the tower, panda, arrow bar and health bar come from the left.
            SlideIn(arrowBar.soMeterBG, true);
            SlideIn(arrowBar.soMeterCap, true);
            SlideIn(arrowBar.soMeterFG, true);
            SlideIn(arrowBar.soMeterStar, true);

            SlideIn(soGoldCoin, true);

            SlideIn(btnPause.soNormal, true, true);

            SlideIn(soHealthBar, false);
            SlideIn(soHealthBarBG, false);

        }
    }

    /// <summary>
    /// Shows the level-start gong, a sprite carrying the level number that slides in from the
    /// right, waits and slides out to the left. Main's GongDoneAnimating is then called. The method
    /// also starts the right music, may cache an ad and, on a boss level, queues the boss hint
    /// once.
    /// </summary>
    public void LevelStartGong()
    {
        // A saved toggle1 value of 1 asks main to cache an ad for the end of this level.
        int iAdToggle = main.PlayerPrefsCrypt_GetInt("toggle1", 0);
        if (iAdToggle == 1)
        {
            main.Ad_CacheLevel(main.gameLevel.level, "level_end");
        }

        // HD screens are 480 units wider, so horizontal positions shift right by 240, half the
        // extra width.
        int hdAdd = 0;
        if (main.playMode == PlayMode.HD)
        {
            hdAdd = 240;
        }

        if (bossLevel)
        {
            main.gameAudio.MusicPlay(GameMusic.musicBoss);
        }
        else
        {
            // Non-boss levels play the start sound alone: the level music is started and stopped
            // at once, and main's MusicPlay is invoked after 4 seconds.
            main.gameAudio.PlaySoundWithStop(SoundFX.LevelStart);
            main.gameAudio.MusicPlay(GameMusic.musicLevel);
            main.gameAudio.MusicStop();
            main.Invoke("MusicPlay", 4f);
        }

        if (dlg == null)
        {
            dlg = new DialogBox();
            dlg.Init(main);
        }

        soGong = new SpriteObject();
        soGong.Init(main, smUI);
        soGong.CreateSprite("levelstart", 96, 96, 379, 223, 192 + hdAdd, 72, 5);

        fontGong = new BitmapFont();
        fontGong.Init(main);
        // Parenting the font to the gong sprite makes the number travel with the gong tweens.
        fontGong.parent = soGong.trnMain;
        fontGong.CreateAlphaFont(1, 180, 18, 14);
        fontGong.typeSpeed = 0f;
        fontGong.textJustify = TextJustify.center;
        fontGong.VCenter = true;

        fontGong.DisplayString(string.Empty + this.level, 233 + hdAdd, 122, new Color(0f, 0f, 0f), true);
        smUI.SortDrawingOrder();
        Hashtable ht = new Hashtable();

        // Tween in: MoveFrom starts the gong one sprite width beyond the right edge and brings it
        // to its current spot over 0.5 s, after 0.1 s.
        Vector3 pos = soGong.trnMain.position;
        pos = new Vector3(main.screenWidth + soGong.screenWidth, pos.y, pos.z);
        ht.Add("position", pos); //default is current position
        ht.Add("time", 0.5f); //time to spend traveling (alternate: "speed")
        ht.Add("delay", 0.1f); //time to wait before animating
        ht.Add("easetype", iTween.EaseType.easeOutQuad);
        iTween.MoveFrom(soGong.trnMain.gameObject, ht);

        ht = new Hashtable();

        // Tween out: after a 2 s delay it moves to one sprite width beyond the left edge.
        pos = soGong.trnMain.position;
        pos = new Vector3(-soGong.screenWidth, pos.y, pos.z);
        ht.Add("position", pos); //default is current position
        ht.Add("time", 0.5f); //time to spend traveling (alternate: "speed")
        ht.Add("delay", 2f); //time to wait before animating
        ht.Add("easetype", iTween.EaseType.easeOutQuad);
        ht.Add("oncomplete", "GongDoneAnimating");  //calls function "GongDoneAnimating" when done
        // The completion message is sent to main's GameObject because this class has no GameObject
        // of its own.
        ht.Add("oncompletetarget", main.gameObject);
        iTween.MoveTo(soGong.trnMain.gameObject, ht);

        // The boss hint is offered only while hintBoss is 0, so once per save slot.
        if (main.gameLevel.hintBoss == 0 && bossLevel == true)
        {
            main.StartCoroutine(ShowHintCR(Hint.boss));
        }
        main.ShowCursor(false);
    }

    /// <summary>
    /// Destroys the gong font and sprite after the exit tween. Both fields are nulled, so a second
    /// call does nothing.
    /// </summary>
    public void GongDoneAnimating()
    {
        //hide sprite, show game
        if (fontGong != null)
        {
            fontGong.Destroy();
        }
        if (soGong != null)
        {
            soGong.DestroySprite();
        }
        fontGong = null;
        soGong = null;
    }

    /// <summary>
    /// Horizontal slide-in; see the three-argument overload.
    /// </summary>
    public void SlideIn(SpriteObject spr, bool bRightSide)
    {
        SlideIn(spr, bRightSide, false);
    }

    /// <summary>
    /// Animates spr onto its current position from just off screen, over 0.5 s after 0.1 s.
    /// Horizontally, bRightSide picks the right edge and false the left; vertically, true starts at
    /// screenHeight plus the sprite height and false below zero. Example: a 32-wide sprite on a
    /// 480-wide screen starting from the right begins at x 512.
    /// </summary>
    public void SlideIn(SpriteObject spr, bool bRightSide, bool bVertical)
    {
        Hashtable ht = new Hashtable();

        Vector3 pos = spr.trnMain.position;
        if (!bVertical)
        {
            if (bRightSide)
            {
                pos = new Vector3(main.screenWidth + spr.screenWidth, pos.y, pos.z);
            }
            else
            {
                pos = new Vector3(-spr.screenWidth, pos.y, pos.z);
            }
        }
        else
        {
            if (bRightSide)
            {
                pos = new Vector3(pos.x, main.screenHeight + spr.screenHeight, pos.z);
            }
            else
            {
                pos = new Vector3(pos.x, -spr.screenHeight, pos.z);
            }
        }

        ht.Add("position", pos); //default is current position
        ht.Add("time", 0.5f); //time to spend traveling (alternate: "speed")
        ht.Add("delay", 0.1f); //time to wait before animating
        ht.Add("easetype", iTween.EaseType.easeOutQuad);
        // MoveFrom ends the tween at the position the sprite already had, so its layout is
        // unchanged once the animation finishes.
        iTween.MoveFrom(spr.trnMain.gameObject, ht);
    }

    /// <summary>
    /// Starts main's repeating spawn, cleanup and cloud timers. Each is cancelled first, so
    /// repeated calls do not stack timers. bFirstBaddie is reset so the next spawn triggers
    /// StartLevelTextAndSound.
    /// </summary>
    public void InvokeStart()
    {
        main.CancelInvoke("BaddiesAdd");
        main.InvokeRepeating("BaddiesAdd", 0.1f, baddieInterval);
        main.CancelInvoke("LevelCleanup");
        main.InvokeRepeating("LevelCleanup", 0.1f, cleanupInterval);
        main.CancelInvoke("UpdateClouds");

        //cleanup
        bFirstBaddie = true;
        main.InvokeRepeating("UpdateClouds", 0.1f, cloudInterval);
    }

    /// <summary>
    /// Demonstrates drag-to-shoot with a hand sprite. Each round presses at the start point, drags
    /// to one of three offsets and releases, firing a real shot. After the first round a tap prompt
    /// appears and skipping is allowed. When OnMouseUp clears bHandTutorial, the loop ends, the HUD
    /// is restored and the new enemy's intro starts.
    /// </summary>
    IEnumerator HandTutorialCR()
    {
        // Pausing blocks BaddiesAdd, and disableUI keeps the player's input from aiming while the
        // tutorial drives the aim arrow itself.
        paused = true;
        disableUI = true;
        bHandTutorial = true;
        btnPause.Hide();
        soGoldCoin.Hide();
        // A temporary sprite manager with its own material holds the hand sprites; it is destroyed
        // at the end.
        GameObject goMain = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("pfSpriteManager"));
        SpriteManager smHand = (SpriteManager)goMain.GetComponent("SpriteManager");
        smHand.material = (Material)Resources.Load("matHandTutorial");
        smHand.renderer.material = smHand.material;
        // z -19 puts the hand in front of the UI layer at -15.
        smHand.transform.position = new Vector3(0, 0, -19f);

        SpriteObject soHandUp = new SpriteObject();
        soHandUp.Init(main, smHand);
        soHandUp.CreateSprite("soHandUp", 86, 114, 1, 0, 100, 50, 1);
        SpriteObject soHandDn = new SpriteObject();
        soHandDn.Init(main, smHand);
        soHandDn.CreateSprite("soHandDn", 76, 98, 95, 0, 100, 50, 1);
        // Both hand sprites share one position so the swap between pressed and released looks like
        // one hand.
        soHandDn.trnMain.position = soHandUp.trnMain.position;
        Vector3 v3Start = soHandDn.trnMain.position;
        soHandDn.Hide();

        SpriteObject soTap = new SpriteObject();
        soTap.Init(main, smHand);
        soTap.CreateSprite("soTap", 176, 50, 0, 116, 308, 1, 1);
        soTap.Hide();

        // The fingertip is taken as half the pressed hand's height below the hand's position.
        float yOff = soHandDn.screenHeight * 0.5f;
        int iTimes = 0;
        float fx = 0f, fy = 0f;
        while (true)
        {
            // Every round restarts from the original hand position.
            soHandDn.trnMain.position = v3Start;
            soHandUp.trnMain.position = soHandDn.trnMain.position;
            soHandUp.sprMain.Transform();
            soHandDn.Hide();
            soHandUp.Show();
            yield return new WaitForSeconds(0.5f);
            // This first check exits only after at least one round; the later checks exit as soon
            // as the flag is cleared.
            if (bHandTutorial == false && iTimes > 0)
            {
                //exit while loop
                break;
            }
            soHandDn.Show();
            soHandUp.Hide();
            // The fingertip goes from world to screen space and then through
            // main.ScaleMouseCoords, the same conversion StartNewAim applies to real mouse input
            // before aiming.
            Vector3 v3Pos = new Vector3(soHandDn.trnMain.position.x, soHandDn.trnMain.position.y - yOff, soHandDn.trnMain.position.z);
            v3Pos = Camera.main.WorldToScreenPoint(v3Pos);
            v3Pos = main.ScaleMouseCoords(v3Pos);
            aimArrow.xyDown = v3Pos;
            aimArrow.Aim(v3Pos);
            yield return new WaitForSeconds(0.25f);
            if (bHandTutorial == false)
            {
                //exit while loop
                break;
            }
            // Drag offsets cycle through three directions. Example: round 0 moves the hand 130
            // right and 30 up.
            switch (iTimes)
            {
                case 0: fx = 130; fy = 30; break;
                case 1: fx = 70; fy = -40; break;
                case 2: fx = 60; fy = 70; break;
            }
            // AnimateXYCRwithAim moves the pressed hand by the offset and is given yOff, the
            // fingertip distance.
            yield return main.StartCoroutine(gameFeedback.AnimateXYCRwithAim(soHandDn, soHandDn.trnMain.position.x, soHandDn.trnMain.position.y, soHandDn.trnMain.position.x + fx, soHandDn.trnMain.position.y + fy, yOff));
            if (bHandTutorial == false)
            {
                //exit while loop
                break;
            }
            yield return new WaitForSeconds(0.25f);
            if (bHandTutorial == false)
            {
                //exit while loop
                break;
            }
            v3Pos = new Vector3(soHandDn.trnMain.position.x, soHandDn.trnMain.position.y - yOff, soHandDn.trnMain.position.z);
            v3Pos = Camera.main.WorldToScreenPoint(v3Pos);
            v3Pos = main.ScaleMouseCoords(v3Pos);
            // Releasing through aimArrow.OnMouseUp fires the shot just as a player release does.
            aimArrow.OnMouseUp(v3Pos);
            soHandUp.trnMain.position = soHandDn.trnMain.position;
            soHandDn.Hide();
            soHandUp.Show();
            aimArrow.soAimArrowLast.Hide();
            yield return new WaitForSeconds(0.5f);

            if (bHandTutorial == false)
            {
                //exit while loop
                break;
            }
            // iTimes runs 0, 1, 2 and wraps back to 0.
            iTimes += 1;
            if (iTimes > 2)
            {
                iTimes = 0;
            }
            // The tap prompt appears after the first round, and from then on a tap ends the
            // tutorial.
            if (soTap.hidden)
            {
                soTap.Show();
                bHandTutorialCanSkip = true;
            }
        }
        aimArrow.HideAimArrow();
        aimArrow.ShowAimArrow();

        soTap.DestroySprite();
        soHandUp.DestroySprite();
        soHandDn.DestroySprite();
        // The temporary manager's GameObject is destroyed after its sprites.
        UnityEngine.Object.Destroy(goMain);

        paused = false;
        disableUI = false;
        bHandTutorial = false;
        bHandTutorialCanSkip = false;

        btnPause.Show();
        soGoldCoin.Show();

        // The tutorial hands over to the intro of newbaddie, like other levels with a new enemy.
        main.StartCoroutine(dlg.SequenceBaddieIntroCR(newbaddie));
    }

    /// <summary>
    /// Waits up to wait seconds one frame at a time, re-aiming at xy each frame unless xy is zero.
    /// It returns early once bHandTutorial is cleared.
    /// </summary>
    IEnumerator HandTutorialWait(float wait, Vector3 xy)
    {
        float timeDone = Time.time + wait;
        while (bHandTutorial == true)
        {
            if (xy != Vector3.zero)
            {
                aimArrow.Aim(xy);
            }
            yield return new WaitForEndOfFrame();
            if (Time.time > timeDone)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Hand tutorial for the alternate aim mode. The hand visits three fixed points, starts an
    /// alternate aim there, holds it for 0.75 s while re-aiming, and releases. After three rounds a
    /// done button appears and skipping is allowed; cleanup matches HandTutorialCR.
    /// </summary>
    IEnumerator HandTutorialCR2()
    {
        paused = true;
        disableUI = true;
        bHandTutorial = true;
        btnPause.Hide();
        soGoldCoin.Hide();
        GameObject goMain = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("pfSpriteManager"));
        SpriteManager smHand = (SpriteManager)goMain.GetComponent("SpriteManager");
        smHand.material = (Material)Resources.Load("matHandTutorial");
        smHand.renderer.material = smHand.material;
        smHand.transform.position = new Vector3(0, 0, -19f);

        SpriteObject soHandUp = new SpriteObject();
        soHandUp.Init(main, smHand);
        soHandUp.CreateSprite("soHandUp", 86, 114, 1, 0, 100, 50, 1);
        SpriteObject soHandDn = new SpriteObject();
        soHandDn.Init(main, smHand);
        soHandDn.CreateSprite("soHandDn", 76, 98, 95, 0, 100, 50, 1);
        soHandDn.trnMain.position = soHandUp.trnMain.position;
        soHandDn.Hide();

        // The done button lives on the game-objects manager, not the temporary one, so it is
        // destroyed explicitly at the end.
        btnTutorialDone = new UIButton();
        btnTutorialDone.Init(main, smGameObjects, "btnTutorialDone");
        btnTutorialDone.CreateNormal(120, 46, 1, 465, 360, 2, 10);
        btnTutorialDone.Hide();

        // Here the aim point is a quarter of the hand height above the hand.
        float yOff = soHandDn.screenHeight * 0.25f;
        int iTimes = 0;
        float fx = 0f, fy = 0f;
        while (true)
        {
            // Three fixed positions, cycled by iTimes.
            switch (iTimes)
            {
                case 0: fx = 190f; fy = 245f; break;
                case 1: fx = 260f; fy = 200f; break;
                case 2: fx = 220f; fy = 110f; break;
            }
            soHandDn.MoveXY(fx, fy, true);

            soHandUp.trnMain.position = soHandDn.trnMain.position;
            soHandUp.sprMain.Transform();
            soHandDn.Hide();
            soHandUp.Show();
            yield return main.StartCoroutine(HandTutorialWait(0.5f, Vector3.zero));
            if (bHandTutorial == false)
            {
                //exit while loop
                break;
            }

            soHandDn.Show();
            soHandUp.Hide();
            yield return main.StartCoroutine(HandTutorialWait(0.25f, Vector3.zero));
            if (bHandTutorial == false)
            {
                //exit while loop
                break;
            }

            Vector3 v3Pos = new Vector3(soHandDn.trnMain.position.x, soHandDn.trnMain.position.y + yOff, soHandDn.trnMain.position.z);
            v3Pos = Camera.main.WorldToScreenPoint(v3Pos);
            v3Pos = main.ScaleMouseCoords(v3Pos);
            aimArrow.StartAlternateAim(v3Pos, false);
            // HandTutorialWait keeps re-aiming at v3Pos for the hold time, imitating a finger held
            // still.
            yield return main.StartCoroutine(HandTutorialWait(0.75f, v3Pos));
            if (bHandTutorial == false)
            {
                //exit while loop
                break;
            }

            v3Pos = new Vector3(soHandDn.trnMain.position.x, soHandDn.trnMain.position.y + yOff, soHandDn.trnMain.position.z);
            v3Pos = Camera.main.WorldToScreenPoint(v3Pos);
            v3Pos = main.ScaleMouseCoords(v3Pos);
            aimArrow.OnMouseUp(v3Pos);
            soHandUp.trnMain.position = soHandDn.trnMain.position;
            soHandDn.Hide();
            soHandUp.Show();
            aimArrow.soAimArrowLast.Hide();

            yield return main.StartCoroutine(HandTutorialWait(0.5f, Vector3.zero));
            if (bHandTutorial == false)
            {
                //exit while loop
                break;
            }

            if (bHandTutorial == false && iTimes > 0)
            {
                //exit while loop
                break;
            }

            // After the third round iTimes wraps, and the first wrap shows the done button.
            iTimes += 1;
            if (iTimes > 2)
            {
                if (btnTutorialDone.hidden)
                {
                    btnTutorialDone.Show();
                    bHandTutorialCanSkip = true;
                }
                iTimes = 0;
            }
        }
        aimArrow.HideAimArrow();
        aimArrow.ShowAimArrow();

        btnTutorialDone.Destroy();
        soHandUp.DestroySprite();
        soHandDn.DestroySprite();
        UnityEngine.Object.Destroy(goMain);

        paused = false;
        disableUI = false;
        bHandTutorial = false;
        bHandTutorialCanSkip = false;
        btnPause.Show();
        soGoldCoin.Show();

        main.StartCoroutine(dlg.SequenceBaddieIntroCR(newbaddie));
    }

    /// <summary>
    /// Caption chosen on each tutorial GUI pass.
    /// </summary>
    string sGUILabel;
    /// <summary>
    /// Level number within the current land, 1 to 10, set by CreateLevelName. It decides the enemy
    /// mix, boss stages and intro choices.
    /// </summary>
    int iLevel;
    public string LandPrefix;
    private GUIStyle styleWhite, styleBlack, styleYellow, styleGrey, styleGold, styleGoldTinted;
    private Rect rGUI, rGUI2;
    /// <summary>
    /// Draws the tutorial caption twice: a black copy offset 2 pixels right and down under the
    /// white text gives a drop shadow. The wording depends on whether bAlternatePower is set.
    /// </summary>
    void HandTutorialOnGUI()
    {
        styleBlack.alignment = TextAnchor.MiddleCenter;
        styleWhite.alignment = TextAnchor.MiddleCenter;
        rGUI = new Rect(70, 200, 430, 65);
        rGUI2 = new Rect(rGUI.xMin + 2, rGUI.yMin + 2, rGUI.width, rGUI.height);
        if (aimArrow.bAlternatePower)
        {
            sGUILabel = "Hold, then Release To Shoot";
        }
        else
        {
            sGUILabel = "Touch & Drag Forward To Shoot";
        }
        GUI.skin.font = (Font)Resources.Load("Huggable24");
        GUI.Label(main.ConvertGUIRect(rGUI2), sGUILabel, styleBlack);
        GUI.Label(main.ConvertGUIRect(rGUI), sGUILabel, styleWhite);
    }

    /// <summary>
    /// Maps a global level to its land in blocks of ten: 1 to 10 mountains, 11 to 20 dunes, 21 to
    /// 30 ice, 31 to 40 rock valley, 41 to 50 lava. Any value outside 1 to 50 returns lava.
    /// </summary>
    public GameLand GetLevelLand(int level)
    {
        if (level >= 1 && level <= 10) { return GameLand.mountains; }
        if (level >= 11 && level <= 20) { return GameLand.dunes; }
        if (level >= 21 && level <= 30) { return GameLand.ice; }
        if (level >= 31 && level <= 40) { return GameLand.rockvalley; }
        if (level >= 41 && level <= 50) { return GameLand.lava; }
        return GameLand.lava;
    }

    /// <summary>
    /// Sets the level name from level and assigns that texture to the background material. The
    /// sprite managers are hidden here; DebugLoadNextLevel and StartLevelTextAndSound show them
    /// again.
    /// </summary>
    public void LoadLevelTexture()
    {
        CreateLevelName();
        //Given a level, look up texture in album and load it here
        main.HideSpriteManagers();
        // Resources.Load returns null when no asset has that name, which leaves the background
        // without a texture.
        smBackground.material.mainTexture = (Texture)Resources.Load(LevelName);
        if (soBackground != null)
        {
            soBackground.ResetColor();
        }
    }

    /// <summary>
    /// Derives iLevel, gameLand, LandPrefix and LevelName from level. Example: level 23 lies in 21
    /// to 30, so iLevel is 3, the land is ice and the name is Ice3, or HDIce3 in HD mode.
    /// </summary>
    public void CreateLevelName()
    {
        // Caps level at 50, the last level of the last land; the field itself is changed.
        if (level > 50)
        {
            level = 50;
        }
        LandPrefix = "none";
        iLevel = level;
        // In the Lite build, from level 10 on, main.bLevelOver10 is cleared and iLevel starts
        // capped at 10.
        if (iLevel >= 10 && main.buildVersion == BuildVersion.Lite)
        {
            main.bLevelOver10 = false;
            if (iLevel > 10)
            {
                iLevel = 10;
            }
        }
        // The range tests use the global level, while the subtraction turns iLevel into the stage
        // within the land.
        if (level >= 1 && level <= 10) { LandPrefix = "Mountains"; gameLand = GameLand.mountains; }
        if (level >= 11 && level <= 20) { iLevel -= 10; LandPrefix = "Dunes"; gameLand = GameLand.dunes; }
        if (level >= 21 && level <= 30) { iLevel -= 20; LandPrefix = "Ice"; gameLand = GameLand.ice; }
        if (level >= 31 && level <= 40) { iLevel -= 30; LandPrefix = "RockValley"; gameLand = GameLand.rockvalley; }
        if (level >= 41 && level <= 50) { iLevel -= 40; LandPrefix = "Lava"; gameLand = GameLand.lava; }

        if (main.playMode == PlayMode.HD)
        {
            LandPrefix = "HD" + LandPrefix;
        }
        // Texture names are the prefix followed by the stage number, such as Mountains7.
        LevelName = LandPrefix + iLevel;
    }

    /// <summary>
    /// Resource name of the background texture, for example Dunes4 or HDDunes4.
    /// </summary>
    public string LevelName = string.Empty;
    /// <summary>
    /// Debug helper that advances one level and reloads only the background and terrain heights,
    /// without the tower, clouds or enemies.
    /// </summary>
    public void DebugLoadNextLevel()
    {
        level += 1;
        LoadLevelTexture();
        main.ShowSpriteManagers();
        FillTerrainHeights();
    }

    /// <summary>
    /// Resets per-level counters, loads the level texture, marks boss stages, and rebuilds the
    /// terrain, tower and clouds. FillTerrainHeights must follow LoadLevelTexture because it scans
    /// the new texture, and LoadTower must follow FillTerrainHeights because it reads
    /// terrainHeights.
    /// </summary>
    public void LoadLevel()
    {
        //Cleanup
        baddieZOrder = 10000;
        baddieOverlayZOrder = 20000;
        overlayZOrder = 1;
        // Combo, streak, gold and bonus counters restart at zero for every level.
        combo = 0;
        highesthits = 0;
        startgold = 0;
        gold = 0;
        goldBonus = 0;
        bossLevel = false;
        levelEnd = false;

        LoadLevelTexture();
        // iLevel reaches 10 only as the last stage of a land, so that stage is each land's boss
        // stage.
        if (iLevel == 10 || iLevel == 20 || iLevel == 30 || iLevel == 40 || iLevel == 50)
        {
            bossLevel = true;
        }
        // Frees assets no longer referenced, such as the previous level's background texture.
        Resources.UnloadUnusedAssets();
        //level loaded - do more stuff here, like fill in colors, get info about the level
        FillTerrainHeights();
        // LoadTower is called after FillTerrainHeights because it stands the tower on
        // terrainHeights[50].
        LoadTower();
        LoadClouds();
        aimArrow.HideLastShot();
        aimArrow.SetColors();
        smGameObjects.SortDrawingOrder();
    }

    /// <summary>
    /// Rebuilds the three clouds for the current land, fades them, sets their sizes, scatters them
    /// at random x positions, and leaves them hidden until ShowUI.
    /// </summary>
    void LoadClouds()
    {
        // The old sprites are destroyed first, so a reload does not leave extra clouds.
        soCloud1.DestroySprite();
        soCloud2.DestroySprite();
        soCloud3.DestroySprite();
        int yShift = 0;
        switch (gameLand)
        {
            case GameLand.mountains:
                soCloud1.CreateSprite("cloud1", 166, 40, 841, 5, 0, 0, 0);
                soCloud2.CreateSprite("cloud2", 166, 40, 841, 5, 0, 0, 1);
                soCloud3.CreateSprite("cloud3", 166, 40, 841, 5, 0, 0, 2);
                break;
            case GameLand.dunes:
                // Dunes get zero-size clouds and return before fading and placing; UpdateClouds
                // also skips dunes entirely.
                soCloud1.CreateSprite("cloud1", 0, 0, 0, 0, 0, 0, 0);
                soCloud2.CreateSprite("cloud2", 0, 0, 0, 0, 0, 0, 0);
                soCloud3.CreateSprite("cloud3", 0, 0, 0, 0, 0, 0, 0);
                return;
            case GameLand.ice:
                soCloud1.CreateSprite("cloud1", 82, 32, 908, 10, 0, 0, 0);
                soCloud2.CreateSprite("cloud2", 82, 32, 908, 10, 0, 0, 1);
                soCloud3.CreateSprite("cloud3", 82, 32, 908, 10, 0, 0, 2);
                break;
            case GameLand.rockvalley:
                soCloud1.CreateSprite("cloud1", 90, 44, 898, 0, 0, 0, 0);
                soCloud2.CreateSprite("cloud2", 90, 44, 898, 0, 0, 0, 1);
                soCloud3.CreateSprite("cloud3", 90, 44, 898, 0, 0, 0, 2);
                break;
            case GameLand.lava:
                soCloud1.CreateSprite("cloud1", 120, 44, 868, 0, 0, 0, 0);
                soCloud2.CreateSprite("cloud2", 120, 44, 868, 0, 0, 0, 1);
                soCloud3.CreateSprite("cloud3", 120, 44, 868, 0, 0, 0, 2);
                break;
        }
        // yShift is subtracted, so in HD each cloud's screen y grows by 20.
        if (main.playMode == PlayMode.HD)
        {
            yShift = -20;
        }
        // Mountain clouds get 0.5 in RemoveAlpha and all other lands 0.2.
        switch (gameLand)
        {
            case GameLand.mountains:
                {
                    soCloud1.RemoveAlpha(0.5f, false);
                    soCloud2.RemoveAlpha(0.5f, false);
                    soCloud3.RemoveAlpha(0.5f, false);
                }
                break;
            default:
                {
                    soCloud1.RemoveAlpha(0.2f, false);
                    soCloud2.RemoveAlpha(0.2f, false);
                    soCloud3.RemoveAlpha(0.2f, false);
                }
                break;
        }
        // The three clouds get different sizes; HD doubles the first two below.
        soCloud1.SetSize(0.4f);
        soCloud1.MoveXYScreenInt(UnityEngine.Random.Range(0, main.screenWidth), UnityEngine.Random.Range(0, 20) - yShift, true);
        soCloud1.Hide();

        soCloud2.SetSize(0.7f);
        soCloud2.MoveXYScreenInt(UnityEngine.Random.Range(0, main.screenWidth), UnityEngine.Random.Range(0, 10) - yShift, true);
        soCloud2.Hide();

        soCloud3.MoveXYScreenInt(UnityEngine.Random.Range(0, main.screenWidth), 0 - yShift, true);
        soCloud3.Hide();

        if (main.playMode == PlayMode.HD)
        {
            soCloud1.SetSize(0.8f);
            soCloud2.SetSize(1.4f);
        }
    }

    int xOffset;
    int yOffset;
    public UIButton btnUseHeart;

    /// <summary>
    /// Rebuilds the tower sprite for the current land and tower upgrade level and stands it on the
    /// terrain. It records the tower height and right edge and passes per-sprite offsets to the aim
    /// arrow, then places the use-heart button near the tower. ShowUpgradeScreen also calls it so
    /// the store shows the current tower.
    /// </summary>
    public void LoadTower()
    {
        iOffset = 15;
        xOffset = 0;
        yOffset = 0;

        // The previous tower is destroyed first, so a repeat call replaces the sprite rather than
        // duplicating it.
        soTower.DestroySprite();
        // Each land and tower level has its own sprite plus xOffset and yOffset values that are
        // passed to aimArrow.SetHeights below.
        switch (gameLand)
        {
            case GameLand.mountains:
                switch (main.gameLevel.GetTowerLevel())
                {
                    case 1:
                        soTower.CreateSprite("tower", 94, 112, 581, 278, 0, 0, 0);
                        yOffset = -7;
                        break;
                    case 2:
                        soTower.CreateSprite("tower", 94, 112, 677, 278, 0, 0, 0);
                        yOffset = -5;
                        xOffset = 2;
                        break;
                    case 3:
                        soTower.CreateSprite("tower", 104, 112, 772, 278, 0, 0, 0);
                        yOffset = -3;
                        xOffset = 4;
                        break;
                }
                break;
            case GameLand.dunes:
                switch (main.gameLevel.GetTowerLevel())
                {
                    case 1:
                        soTower.CreateSprite("tower", 76, 112, 592, 226, 0, 0, 0);
                        yOffset = -7;
                        xOffset = -7;
                        break;
                    case 2:
                        soTower.CreateSprite("tower", 98, 120, 668, 226, 0, 0, 0);
                        yOffset = -2;
                        xOffset = 12;
                        break;
                    case 3:
                        soTower.CreateSprite("tower", 112, 130, 762, 208, 0, 0, 0);
                        yOffset = -10;
                        xOffset = 25;
                        break;
                }
                break;
            case GameLand.ice:
                switch (main.gameLevel.GetTowerLevel())
                {
                    case 1:
                        soTower.CreateSprite("tower", 78, 118, 599, 220, 0, 0, 0);
                        yOffset = 1;
                        xOffset = -14;
                        break;
                    case 2:
                        soTower.CreateSprite("tower", 78, 118, 677, 220, 0, 0, 0);
                        yOffset = -4;
                        xOffset = -3;
                        break;
                    case 3:
                        soTower.CreateSprite("tower", 114, 130, 755, 208, 0, 0, 0);
                        yOffset = -10;
                        xOffset = 12;
                        break;
                }
                break;
            case GameLand.rockvalley:
                switch (main.gameLevel.GetTowerLevel())
                {
                    case 1:
                        soTower.CreateSprite("tower", 78, 108, 597, 202, 0, 0, 0);
                        yOffset = -5;
                        xOffset = -8;
                        break;
                    case 2:
                        soTower.CreateSprite("tower", 80, 108, 675, 202, 0, 0, 0);
                        yOffset = -5;
                        xOffset = -5;
                        break;
                    case 3:
                        soTower.CreateSprite("tower", 110, 108, 755, 202, 0, 0, 0);
                        yOffset = -7;
                        xOffset = 7;
                        break;
                }
                break;
            case GameLand.lava:
                switch (main.gameLevel.GetTowerLevel())
                {
                    case 1:
                        soTower.CreateSprite("tower", 74, 112, 660, 244, 0, 0, 0);
                        yOffset = -7;
                        xOffset = -11;
                        break;
                    case 2:
                        soTower.CreateSprite("tower", 96, 112, 735, 244, 0, 0, 0);
                        yOffset = -3;
                        xOffset = 2;
                        break;
                    case 3:
                        //lava 832,  244,  110  112
                        soTower.CreateSprite("tower", 110, 112, 832, 244, 0, 0, 0);
                        yOffset = -3;
                        xOffset = 8;
                        break;
                }
                break;
        }

        // Example: terrain 100 at column 50 and a 112-high sprite give 100 + 56 - 15 = 141.
        iTowerHeight = terrainHeights[50] + soTower.screenHeight / 2 - iOffset;

        if (soGoldCoin.hidden)
        {
            soGoldCoin.Hide();
        }
        int off = 0;
        // off is 0, so only the y of the tower changes.
        soTower.MoveXYInt(soTower.trnMain.position.x - off, iTowerHeight, true);
        // Recomputed after the move because screenX and screenWidth describe the rebuilt sprite.
        towerRightX = soTower.screenX + soTower.screenWidth - 5;
        aimArrow.SetHeights(iTowerHeight, xOffset - off, yOffset);

        // The heart button is created once and kept across reloads; only its position changes.
        if (btnUseHeart == null)
        {
            btnUseHeart = new UIButton();
            btnUseHeart.Init(main, smUI, "btnUseHeart");
            btnUseHeart.CreateNormal(82, 30, 377, 380, 0, 0, 1);
        }
        //if tower is too high, force into the level
        if (iTowerHeight > 140)
        {
            // A tower height above 140, such as 141 in the example, puts the button at x 48, at
            // the tower's y minus half its height minus 20.
            btnUseHeart.soNormal.MoveXY(48f, soTower.trnMain.position.y - 20f - soTower.screenHeight / 2, true);
        }
        else if (aimArrow.soPanda.trnMain.position.x < 42)
        {
            // Otherwise the button sits 40 above the panda, with x raised to at least 42.
            btnUseHeart.soNormal.MoveXY(42, aimArrow.soPanda.trnMain.position.y + 40, true);
        }
        else
        {
            btnUseHeart.soNormal.MoveXY(aimArrow.soPanda.trnMain.position.x, aimArrow.soPanda.trnMain.position.y + 40, true);
        }

        // The button stays hidden until UpdateHealthBar shows it below a third of health.
        btnUseHeart.Hide();
        //Adjust mouse sensitivity
        soTower.IncreaseMouseRectWidth(-0.25f);

    }

    /// <summary>
    /// Queues btType for percent of total, rounding up. Example: total 40 at 0.5 adds 20. Any
    /// positive percent of a positive total adds at least one, so shares that sum to about 1 can
    /// give a queue slightly longer than total.
    /// </summary>
    public void BaddiesAddPercentage(BaddieType btType, float percent)
    {
        for (int i = 0; i < Mathf.CeilToInt(total * percent); i++)
        {
            baddieQueue.Add(btType);
        }
    }
    /// <summary>
    /// x is the column counter of FillTerrainHeights; total is the planned enemy count read by
    /// BaddiesAddPercentage.
    /// </summary>
    int x, total;
    int baseCount;
    /// <summary>
    /// Builds the enemy queue for the level. A base count grows with the in-land stage, is cut for
    /// the first levels, then split by percentages across the enemy types of that stage; boss
    /// stages use fixed counts. totalbaddies ends as the queue length, and champion spacing is
    /// derived from it.
    /// </summary>
    public void BaddiesLoad()
    {
        // A queue left by an earlier load (a continued save, a death or a quit) is dropped.
        baddieQueue.Clear();
        // baseCount is the constant 8 in the total formula below.
        x = 0;
        baseCount = 8;

        // Stages 1 and 2 count as 3 and stages 3 to 5 as 5; later stages count as themselves.
        int levelnew = iLevel;
        if (levelnew <= 2) levelnew = 3;
        else if (levelnew <= 5) levelnew = 5;

        // total = 8 + 7.2 * (1.5 * levelnew - 1). Example: stage 7 gives 8 + 7.2 * 9.5 = 76.4, so
        // 76, and its three 0.33 shares then queue 26 each, 78 in all.
        total = Util.Int(baseCount + baseCount * 0.9f * (levelnew * 1.5f - 1));
        totalbaddies = total;
        baddiesSpawned = 0;
        // Early global levels are thinned: level 1 to a quarter, levels 2 to 4 to half, and levels
        // 18 and 19 to 70 and 80 percent.
        if (level == 1)
        {
            total = Util.Int((float)(total) * 0.25f);
        }
        else if (level <= 4)
        {
            total = Util.Int((float)(total) * 0.5f);
        }
        if (level == 18)
        {
            total = Util.Int((float)(total) * 0.7f);
        }
        if (level == 19)
        {
            total = Util.Int((float)(total) * 0.8f);
        }
        // Each land follows one pattern: stages 1 and 2 use one type, 3 and 4 two, 5 to 7 three, 8
        // and 9 four, and stage 10 a boss. newbaddie is the type first met in that bracket.
        switch (gameLand)
        {
            case GameLand.mountains:
                if (iLevel <= 2)
                {
                    newbaddie = BaddieType.mtnSnake;
                    BaddiesAddPercentage(BaddieType.mtnSnake, 1f);
                }
                else if (iLevel <= 4)
                {
                    newbaddie = BaddieType.mtnKnight;
                    BaddiesAddPercentage(BaddieType.mtnSnake, 0.7f);
                    BaddiesAddPercentage(BaddieType.mtnKnight, 0.3f);
                }
                else if (iLevel <= 7)
                {
                    newbaddie = BaddieType.mtnHunchy;
                    BaddiesAddPercentage(BaddieType.mtnKnight, 0.33f);
                    BaddiesAddPercentage(BaddieType.mtnHunchy, 0.33f);
                    BaddiesAddPercentage(BaddieType.mtnSnake, 0.33f);
                }
                else if (iLevel <= 9)
                {
                    newbaddie = BaddieType.mtnKnightBig;
                    BaddiesAddPercentage(BaddieType.mtnHunchy, 0.3f);
                    BaddiesAddPercentage(BaddieType.mtnSnake, 0.3f);
                    BaddiesAddPercentage(BaddieType.mtnKnight, 0.2f);
                    BaddiesAddPercentage(BaddieType.mtnKnightBig, 0.2f);
                }
                else if (iLevel == 10)
                {
                    // The mountain boss is created directly by BaddiesAddSingle instead of being
                    // queued. Half of the 40 slots are none, which BaddiesAdd consumes without
                    // spawning, spacing out the 20 knights.
                    total = 40;
                    BaddiesAddSingle(BaddieType.mtnRider);
                    BaddiesAddPercentage(BaddieType.mtnKnight, 0.5f);
                    BaddiesAddPercentage(BaddieType.none, 0.5f);
                }
                break;
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------

            case GameLand.dunes:
                if (iLevel <= 2)
                {
                    newbaddie = BaddieType.dnSandChick;
                    BaddiesAddPercentage(BaddieType.dnSandChick, 1f);
                }
                else if (iLevel <= 4)
                {
                    newbaddie = BaddieType.dnVulture;
                    BaddiesAddPercentage(BaddieType.dnSandChick, 0.5f);
                    BaddiesAddPercentage(BaddieType.dnVulture, 0.5f);
                }
                else if (iLevel <= 7)
                {
                    newbaddie = BaddieType.dnMummy;
                    BaddiesAddPercentage(BaddieType.dnSandChick, 0.4f);
                    BaddiesAddPercentage(BaddieType.dnVulture, 0.4f);
                    BaddiesAddPercentage(BaddieType.dnMummy, 0.2f);
                }
                else if (iLevel <= 9)
                {
                    newbaddie = BaddieType.dnBigRed;
                    BaddiesAddPercentage(BaddieType.dnSandChick, 0.25f);
                    BaddiesAddPercentage(BaddieType.dnVulture, 0.25f);
                    BaddiesAddPercentage(BaddieType.dnMummy, 0.2f);
                    BaddiesAddPercentage(BaddieType.dnBigRed, 0.3f);
                }
                // The dunes and lava bosses use total 1 and arrive through the queue instead.
                if (iLevel == 10)
                {
                    total = 1;
                    BaddiesAddPercentage(BaddieType.dnDusty, 1f);
                }
                break;
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            case GameLand.ice:
                if (iLevel <= 2)
                {
                    newbaddie = BaddieType.iceSnowman;
                    BaddiesAddPercentage(BaddieType.iceSnowman, 1f);
                }
                else if (iLevel <= 4)
                {
                    newbaddie = BaddieType.icePenguin;
                    BaddiesAddPercentage(BaddieType.iceSnowman, 0.5f);
                    BaddiesAddPercentage(BaddieType.icePenguin, 0.5f);
                }
                else if (iLevel <= 7)
                {
                    newbaddie = BaddieType.iceFox;
                    BaddiesAddPercentage(BaddieType.iceSnowman, 0.35f);
                    BaddiesAddPercentage(BaddieType.icePenguin, 0.3f);
                    BaddiesAddPercentage(BaddieType.iceFox, 0.35f);
                }
                else if (iLevel <= 9)
                {
                    newbaddie = BaddieType.iceSnowmanBig;
                    BaddiesAddPercentage(BaddieType.iceSnowman, 0.3f);
                    BaddiesAddPercentage(BaddieType.icePenguin, 0.3f);
                    BaddiesAddPercentage(BaddieType.iceFox, 0.3f);
                    BaddiesAddPercentage(BaddieType.iceSnowmanBig, 0.1f);
                }
                if (iLevel == 10)
                {
                    // Ice boss stage: 20 slots, 10 penguins and 10 empty, around a boss created
                    // directly.
                    total = 20;
                    BaddiesAddSingle(BaddieType.iceAbominable);
                    BaddiesAddPercentage(BaddieType.icePenguin, 0.5f);
                    BaddiesAddPercentage(BaddieType.none, 0.5f);
                }
                break;
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            case GameLand.rockvalley:
                if (iLevel <= 2)
                {
                    newbaddie = BaddieType.rvPebbles;
                    BaddiesAddPercentage(BaddieType.rvPebbles, 1f);
                }
                else if (iLevel <= 4)
                {
                    newbaddie = BaddieType.rvBatty;
                    BaddiesAddPercentage(BaddieType.rvPebbles, 0.5f);
                    BaddiesAddPercentage(BaddieType.rvBatty, 0.5f);
                }
                else if (iLevel <= 7)
                {
                    newbaddie = BaddieType.rvCyclops;
                    BaddiesAddPercentage(BaddieType.rvPebbles, 0.35f);
                    BaddiesAddPercentage(BaddieType.rvBatty, 0.3f);
                    BaddiesAddPercentage(BaddieType.rvCyclops, 0.35f);
                }
                else if (iLevel <= 9)
                {
                    newbaddie = BaddieType.rvCyclopsBig;
                    BaddiesAddPercentage(BaddieType.rvPebbles, 0.3f);
                    BaddiesAddPercentage(BaddieType.rvBatty, 0.3f);
                    BaddiesAddPercentage(BaddieType.rvCyclops, 0.3f);
                    BaddiesAddPercentage(BaddieType.rvCyclopsBig, 0.1f);
                }
                if (iLevel == 10)
                {
                    // Rock valley boss stage: 10 pebbles, 10 bats and 20 empty slots, around a
                    // boss created directly.
                    total = 40;
                    BaddiesAddSingle(BaddieType.rvRocky);
                    BaddiesAddPercentage(BaddieType.rvPebbles, 0.25f);
                    BaddiesAddPercentage(BaddieType.rvBatty, 0.25f);
                    BaddiesAddPercentage(BaddieType.none, 0.5f);
                }
                break;
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            case GameLand.lava:
                if (iLevel <= 2)
                {
                    newbaddie = BaddieType.lvDevil;
                    BaddiesAddPercentage(BaddieType.lvDevil, 1f);
                }
                else if (iLevel <= 4)
                {
                    newbaddie = BaddieType.lvLich;
                    BaddiesAddPercentage(BaddieType.lvDevil, 0.5f);
                    BaddiesAddPercentage(BaddieType.lvLich, 0.5f);
                }
                else if (iLevel <= 7)
                {
                    newbaddie = BaddieType.lvDevilBat;
                    BaddiesAddPercentage(BaddieType.lvDevil, 0.35f);
                    BaddiesAddPercentage(BaddieType.lvLich, 0.3f);
                    BaddiesAddPercentage(BaddieType.lvDevilBat, 0.35f);
                }
                else if (iLevel <= 9)
                {
                    newbaddie = BaddieType.lvLichBig;
                    BaddiesAddPercentage(BaddieType.lvDevil, 0.3f);
                    BaddiesAddPercentage(BaddieType.lvLich, 0.3f);
                    BaddiesAddPercentage(BaddieType.lvDevilBat, 0.3f);
                    BaddiesAddPercentage(BaddieType.lvLichBig, 0.1f);
                }
                if (iLevel == 10)
                {
                    total = 1;
                    BaddiesAddPercentage(BaddieType.lvDevilPig, 1f);
                }
                break;
        }
        //out of loop, get percentage of elites
        totalbaddies = baddieQueue.Count;
        // Champion counts are 10 percent regular and 5 percent strong. Example: 80 queued gives 8
        // and 4.
        totalchamps = Util.Int(totalbaddies * 0.1f);
        totalchamps2x = Util.Int(totalbaddies * 0.05f);
        // Level 2 forces two regular champions; level 4 forces two strong ones and no regular
        // ones.
        if (level == 2)
        {
            totalchamps = 2;
        }
        if (level == 4)
        {
            totalchamps = 0;
            totalchamps2x = 2;
        }
        champAdd = 0;
        // Spacing is the queue length divided by the champion count. With 80 queued and 8
        // champions every 10th spawn qualifies, and with 4 strong ones every 20th. A count of 0
        // leaves the spacing 0, which BaddiesAdd treats as none of that kind.
        if (totalchamps > 0)
        {
            champAdd = Util.Int(totalbaddies / totalchamps);
        }
        champAdd2x = 0;
        if (totalchamps2x > 0)
        {
            champAdd2x = Util.Int(totalbaddies / totalchamps2x);
        }
    }
    /// <summary>
    /// Enemy count used as the 100 percent reference by CalcPercentComplete and HitTextCR.
    /// BaddiesLoad sets it to the queue length, so a directly created boss is not included.
    /// </summary>
    public int totalbaddies;
    public int totalchamps2x;
    public int totalchamps;
    /// <summary>
    /// Spawn spacing for strong and regular champions; 0 disables that kind.
    /// </summary>
    public int champAdd2x;
    public int champAdd;
    /// <summary>
    /// Enemies actually spawned this level. Empty queue slots are not counted, and champions are
    /// picked by this count modulo the spacing.
    /// </summary>
    public int baddiesSpawned;

    /// <summary>
    /// Time the current aim started, compared with aimchargetime by CheckAimCharge; aimcharged
    /// marks the charged state.
    /// </summary>
    public float aimtime;
    public bool aimcharged;
    int rndBaddie;
    /// <summary>
    /// Consecutive ticks skipped by BaddiesAdd. Skipping stops once it passes 3, so at most four
    /// ticks in a row are skipped.
    /// </summary>
    int spawnskip = 0;
    bool bShouldClump = false;
    public bool endnear = false;

    /// <summary>
    /// showinghint is true from the moment ShowHintCR accepts a hint until it finishes;
    /// showinghintVisible only while the hint sprite is up.
    /// </summary>
    public bool showinghint = false;
    public bool showinghintVisible = false;
    public Hint currentHint;
    /// <summary>
    /// Earliest Time.time for the next hint; each accepted hint pushes it 8 seconds ahead.
    /// </summary>
    float fNextHintTime = 0;
    SpriteObject soHint;
    string sHintText;
    /// <summary>
    /// Holds the most recent enemy built by BaddiesAddSingle.
    /// </summary>
    Baddie baddie;
    /// <summary>
    /// Timer callback that spawns at most one queued enemy per tick, plus a possible extra 0.2 s
    /// later. A random draw can skip the tick. Otherwise a random queue entry is created and
    /// removed, the first spawn starts the level intro, and some spawns become champions. The
    /// percentage complete is updated last.
    /// </summary>
    public void BaddiesAdd()
    {
        // Nothing spawns before the load finishes, while paused, or once the queue is empty.
        if (!bLoaded)
        {
            return;
        }
        if (paused)
        {
            return;
        }
        if (baddieQueue.Count == 0)
        {
            return;
        }

        // Every non-boss stage clumps, so spawns can come in quick pairs.
        bShouldClump = false;
        if (iLevel <= 9)
        {
            bShouldClump = true;
        }

        // Half the ticks are candidates for skipping. Without clumping every candidate is skipped;
        // with clumping two thirds are. The very first spawn and any tick after four skips are
        // never skipped.
        if (UnityEngine.Random.Range(1, 3) == 1)
        {
            if (!bFirstBaddie && spawnskip <= 3)
            {
                if (!bShouldClump || UnityEngine.Random.Range(1, 4) != 1)
                {
                    spawnskip += 1;
                    return;
                }
            }
        }
        spawnskip = 0;
        // One in four spawning ticks on clumping stages schedules another BaddiesAdd 0.2 seconds
        // later.
        if (bShouldClump && UnityEngine.Random.Range(1, 5) == 1)
        {
            main.Invoke("BaddiesAdd", 0.2f);
        }

        // Random.Range with integers excludes the upper bound, so any index of the queue can be
        // chosen.
        rndBaddie = UnityEngine.Random.Range(0, baddieQueue.Count);
        Baddie baddie = BaddiesAddSingle(baddieQueue[rndBaddie]);
        if (baddieQueue.Count > 0)
        {
            // Remove deletes the first entry equal to the chosen type. Entries are enum values, so
            // one entry of that type goes, just as removing at the index would.
            baddieQueue.Remove(baddieQueue[rndBaddie]);
        }
        // The first tick that draws from the queue, even an empty slot, starts the intro, gong or
        // tutorial.
        if (bFirstBaddie && main.mapScreen == null)
        {
            StartLevelTextAndSound();
        }
        bFirstBaddie = false;
        // A none slot stops here after being consumed, so it counts toward neither spawns nor
        // champions.
        if (baddie == null)
        {
            return;
        }

        baddiesSpawned += 1;
        if (!baddie.boss)
        {
            // Strong champions appear from level 4 on, with four times the hit points, five times
            // the gold and an r 1, g 0.2, b 1 tint. They are tested first, so at spawn 20 with
            // spacings 20 and 10 the strong kind wins. Bosses are never altered.
            if (level > 3 && champAdd2x > 0 && (baddiesSpawned % champAdd2x == 0))
            {
                baddie.hitpoints = baddie.hitpoints * 4;
                baddie.maxhitpoints = baddie.maxhitpoints * 4;
                baddie.gold = baddie.gold * 5;
                Color c = baddie.soBaddie.sprMain.color;
                c.r = 1f;
                c.g = 0.2f;
                c.b = 1f;
                baddie.maxgreen = 0.2f;
                baddie.maxblue = 1f;
                baddie.soBaddie.sprMain.SetColor(c);
            }
            else if (level > 1 && champAdd > 0 && (baddiesSpawned % champAdd == 0))
            {
                // Regular champions appear from level 2 on, with double hit points and gold, 70
                // percent walk speed and an r 1, g 0.8, b 0 tint.
                baddie.hitpoints = baddie.hitpoints * 2;
                baddie.maxhitpoints = baddie.maxhitpoints * 2;
                baddie.gold = baddie.gold * 2;
                baddie.walkSpeed = baddie.walkSpeed * 0.7f;
                Color c = baddie.soBaddie.sprMain.color;
                c.r = 1f;
                c.g = 0.8f;
                c.b = 0f;
                baddie.maxred = 1f;
                baddie.maxgreen = 0.8f;
                baddie.maxblue = 0f;
                baddie.soBaddie.sprMain.SetColor(c);
            }
        }

        // On level 2 the charged-shot hint is offered at each spawn until it has been shown once.
        if (main.gameLevel.hintChargedArrow == 0 && level == 2 && !showinghint && !paused)
        {
            main.StartCoroutine(ShowHintCR(Hint.charged));
        }

        // The percentage is updated after every real spawn.
        CalcPercentComplete();
    }

    /// <summary>
    /// Waits for a full click, the press and then the release, each within waitsecs of the start.
    /// It stops at once if the level ends; a wait that runs through sets waitsecs back to 8.
    /// </summary>
    public IEnumerator WaitForClickEndLevelCR()
    {
        float fstart = main.time;
        // WaitForSeconds(0) resumes on a later frame, so each test runs once per frame.
        while (!UnityEngine.Input.GetMouseButtonDown(0) && main.time - fstart < waitsecs)
        {
            if (levelEnd == true)
            {
                yield break;
            }
            yield return new WaitForSeconds(0f);
        }
        while (!UnityEngine.Input.GetMouseButtonUp(0) && main.time - fstart < waitsecs)
        {
            if (levelEnd == true)
            {
                yield break;
            }
            yield return new WaitForSeconds(0f);
        }
        waitsecs = 8f;
    }

    /// <summary>
    /// Shows a one-time hint after a delay that depends on the hint. It saves the hint as seen,
    /// pauses the game, shows the hint sprite and waits up to 15 seconds for a click. Afterwards it
    /// resets in-flight arrows' air time, restores the cursor and pause button if the level goes
    /// on, and unpauses.
    /// </summary>
    public IEnumerator ShowHintCR(Hint hint)
    {
        // A hint is refused while an earlier hint's 8-second gap runs, and, except for the boss
        // hint, once the level is more than 70 percent complete.
        if (Time.time < fNextHintTime || (percentcomplete > 70 && hint != Hint.boss))
        {
            yield break;
        }
        currentHint = hint;
        // Set before the delay, so hints requested during the delay are refused too.
        fNextHintTime = Time.time + 8f;
        showinghint = true;
        float fWait = 0f;
        switch (hint)
        {
            case Hint.charged:
                fWait = 3f;
                break;
            case Hint.pandamania:
                fWait = 1f;
                break;
            case Hint.champ:
                fWait = 1.5f;
                break;
            case Hint.boss:
                fWait = 4f;
                break;
        }
        yield return new WaitForSeconds(fWait);
        // If the level ended during the delay, the hint is dropped unsaved and can appear on a
        // later level.
        if (levelEnd == true)
        {
            showinghint = false;
            yield break;
        }
        // The seen flag is saved per slot before the hint is displayed.
        switch (hint)
        {
            case Hint.charged:
                hintChargedArrow = 1;
                main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "hintcharged", 1);
                fWait = 3f;
                break;
            case Hint.pandamania:
                hintPandamania = 1;
                main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "hintpandamania", 1);
                fWait = 1f;
                break;
            case Hint.champ:
                hintChamps = 1;
                main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "hintchamps", 1);
                fWait = 1.5f;
                break;
            case Hint.boss:
                hintBoss = 1;
                main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "hintboss", 1);
                fWait = 4f;
                break;
        }
        // Pausing stops spawning; the current aim is cancelled and both aim arrows are hidden.
        paused = true;
        showinghint = true;
        aimArrow.bAiming = false;
        aimArrow.soAimArrow.Hide();
        aimArrow.soAimArrow2.Hide();
        btnPause.Hide();
        if (soCursor != null)
        {
            soCursor.Hide();
        }
        showinghintVisible = true;
        main.ShowCursorStamps(false);

        // Each hint uses its own sprite region; the charged hint's screen y is computed from the
        // panda's y.
        soHint = new SpriteObject();
        soHint.Init(main, main.smUI);

        switch (hint)
        {
            case Hint.charged:
                soHint.CreateSprite("hint" + hint.ToString(), 386, 86, 499, 270, 80, Util.Int(main.screenHeight - aimArrow.soPanda.trnMain.position.y - 25f), 5);
                break;
            case Hint.pandamania:
                soHint.CreateSprite("hint" + hint.ToString(), 366, 104, 521, 359, 55, Util.Int(main.screenHeight - 145), 5);
                break;
            case Hint.champ:
                soHint.CreateSprite("hint" + hint.ToString(), 302, 70, 522, 199, 100, Util.Int(main.screenHeight - 230), 5);
                break;
            case Hint.boss:
                soHint.CreateSprite("hint" + hint.ToString(), 230, 48, 518, 464, 144, 100, 5);
                break;
        }

        // Scales the hint up from zero with an elastic ease.
        Hashtable ht = new Hashtable();
        ht.Add("scale", new Vector3(0, 0, 0));
        ht.Add("time", 0.75f); //time to spend traveling (alternate: "speed")
        ht.Add("easetype", iTween.EaseType.easeOutElastic);
        iTween.ScaleFrom(soHint.trnMain.gameObject, ht);

        // HD shifts every hint except the charged one 480 units to the right.
        if (main.playMode == PlayMode.HD)
        {
            if (hint != Hint.charged)
            {
                soHint.MoveXYInt(soHint.trnMain.position.x + 480, soHint.trnMain.position.y, true);
            }
        }

        DialogBox dlgHint = new DialogBox();
        dlgHint.Init(main);

        // The hint stays up at least 1 second before a click can close it.
        yield return new WaitForSeconds(1f);
        // The click wait gets 15 seconds instead of the default 8.
        waitsecs = 15f;
        yield return main.StartCoroutine(WaitForClickEndLevelCR());
        soHint.DestroySprite();
        soHint = null;
        //restart arrow
        for (int i = 0; i < main.arrowList.Count; i++)
        {
            // Setting airTime to now on every flying arrow keeps the hint's duration out of their
            // air time.
            ArrowShot arrowShot = (ArrowShot)main.arrowList[i];
            arrowShot.airTime = main.time;
        }
        // If the level ended meanwhile, the cursor stamps, pause button and cursor stay hidden for
        // the end screens.
        if (!levelEnd)
        {
            main.ShowCursorStamps(true);
            btnPause.Show();
            if (soCursor != null)
            {
                soCursor.Show();
            }
        }
        showinghint = false;
        showinghintVisible = false;
        main.gameLevel.paused = false;
    }

    /// <summary>
    /// Draws the body text of the charged-shot hint over the hint sprite, following the sprite's
    /// current screen position; no other hint has text drawn here.
    /// </summary>
    void ShowHintOnGUI()
    {
        if (soHint == null)
        {
            return;
        }
        switch (currentHint)
        {
            case Hint.charged:
                {
                    styleBlack.wordWrap = true;
                    styleBlack.alignment = TextAnchor.MiddleLeft;
                    sHintText = "Try a charged shot. Hold your aim for 3 seconds, then let'er rip! Holding a charged shot makes aiming more difficult, but is often worth the extra fire power.";
                    soHint.UpdateScreenCoords();
                    rGUI = new Rect(soHint.screenX + 36, soHint.screenY + 16, 335, 60);
                    GUI.skin.font = (Font)Resources.Load("ActionMan16");
                    GUI.Label(main.ConvertGUIRect(rGUI), sHintText, styleBlack);
                    // wordWrap is switched back off because styleBlack is shared with the other
                    // labels.
                    styleBlack.wordWrap = false;
                }
                break;
        }
    }

    /// <summary>
    /// Charge check for the current aim. It marks the aim charged once it has been held longer than
    /// aimchargetime, and starts the feedback effect. In the bAlternatePower2 mode it also aims at
    /// the mouse on every call, and charging counts only while aimArrow.bCharging is set.
    /// </summary>
    public void CheckAimCharge()
    {
        if (aimArrow.bAlternatePower2)
        {
            aimArrow.Aim(main.ScaleMouseCoords(Input.mousePosition));
        }
        if (aimcharged)
        {
            return;
        }
        if (aimArrow.bAlternatePower2 && !aimArrow.bCharging)
        {
            return;
        }
        // Example: with aimtime 10.0 and the 2.5 s charge time, the first call after 12.5 marks
        // the aim charged.
        if (main.time - aimtime > aimchargetime)
        {
            aimcharged = true;
            // The bAlternatePower mode flashes and pulses the cursor; the other modes shake the
            // aim arrow.
            if (aimArrow.bAlternatePower)
            {
                main.StartCoroutine(AimChargedFlashCR());
            }
            else
            {
                main.StartCoroutine(AimChargedCR());
            }
        }
    }

    /// <summary>
    /// Flashes the cursor white for 0.1 s, then starts a ping-pong scale tween between its size and
    /// 0.8 that has no end set here.
    /// </summary>
    IEnumerator AimChargedFlashCR()
    {
        Color c = soCursor.sprMain.color;
        soCursor.sprMain.SetColor(Color.white);
        yield return new WaitForSeconds(0.1f);
        soCursor.sprMain.SetColor(c);

        Hashtable ht = new Hashtable();
        ht.Add("scale", new Vector3(0.8f, 0.8f));
        ht.Add("time", 0.2f); //time to spend traveling (alternate: "speed")
        ht.Add("easetype", iTween.EaseType.linear);
        ht.Add("looptype", iTween.LoopType.pingPong);
        iTween.ScaleTo(soCursor.trnMain.gameObject, ht);
    }

    /// <summary>
    /// Tints the aim arrow orange and jitters the arrow and panda by a random angle, then back,
    /// every 0.08 s while aimcharged stays true.
    /// </summary>
    IEnumerator AimChargedCR()
    {
        Color c = aimArrow.soAimArrow.sprMain.color;
        c.g = 0.5f;
        c.b = 0f;
        c.r = 0.9f;
        aimArrow.soAimArrow.sprMain.SetColor(c);
        aimArrow.soAimArrow2.Hide();
        // Range(-6, 7) excludes 7, so the jitter is -6 to 6 degrees.
        while (aimcharged)
        {
            int amt = UnityEngine.Random.Range(-6, 7);
            if (aimcharged)
            {
                aimArrow.fAng += amt;
                aimArrow.soAimArrow.Rotate(aimArrow.fAng, true);
                aimArrow.RotatePanda(aimArrow.fAng);
            }
            yield return new WaitForSeconds(0.08f);
            if (aimcharged)
            {
                aimArrow.fAng -= amt;
                aimArrow.soAimArrow.Rotate(aimArrow.fAng, true);
                aimArrow.RotatePanda(aimArrow.fAng);
            }
            yield return new WaitForSeconds(0.08f);
        }
    }

    /// <summary>
    /// Upgrade level for an arrow type; types without an entry, such as pandamonium, return 0.
    /// </summary>
    public int GetArrowLevel(ArrowType at)
    {
        switch (at)
        {
            case ArrowType.normal:
                return normalLevel;
            case ArrowType.fire:
                return fireLevel;
            case ArrowType.frost:
                return frostLevel;
            case ArrowType.lightning:
                return lightningLevel;
            case ArrowType.volley:
                return volleyLevel;
        }
        return 0;
    }

    /// <summary>
    /// Same lookup for the type currently selected in the arrow bar.
    /// </summary>
    public int GetArrowLevel()
    {
        switch (arrowType)
        {
            case ArrowType.normal:
                return normalLevel;
            case ArrowType.fire:
                return fireLevel;
            case ArrowType.frost:
                return frostLevel;
            case ArrowType.lightning:
                return lightningLevel;
            case ArrowType.volley:
                return volleyLevel;
        }
        return 0;
    }

    /// <summary>
    /// Creates one enemy of type bt with its gold, hit points, speed, hit and break colours, and
    /// sprite and attack animations. Bosses get a health bar, and difficulty scaling is applied
    /// last. Returns null for BaddieType.none without creating anything.
    /// </summary>
    public Baddie BaddiesAddSingle(BaddieType bt)
    {
        if (bt == BaddieType.none)
        {
            return null;
        }

        baddie = new Baddie();
        baddie.Init(main);
        baddie.baddieType = bt;

        // Every enemy gets the same bullseye and lucky colours; hitColors and breakColors are set
        // per type below.
        baddie.bullseyeColors.Add(new RGBColor(25, 255, 0, 255));
        baddie.luckyColors.Add(new RGBColor(255, 0, 255, 255));

        switch (bt)
        {
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //mountains           580, 203,  64, 32
            case BaddieType.mtnSnake:
                baddie.gold = 3;
                baddie.maxhitpoints = 3;
                baddie.walkSpeed = 40f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 64, 32, 580, 203, 4);
                baddie.CreateAttack(0, 808, 6, 2f, true);
                break;
            //416, 101
            case BaddieType.mtnHunchy:
                baddie.gold = 8;
                baddie.maxhitpoints = 9;
                baddie.walkSpeed = 15f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 52, 50, 0, 101, 8);
                baddie.CreateAttack(416, 101, 8, 4f, false);
                break;
            //416,  0,  52,  50
            case BaddieType.mtnKnight:
                baddie.gold = 6;
                baddie.maxhitpoints = 6;
                baddie.walkSpeed = 70f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 52, 50, 0, 0, 8);
                baddie.CreateAttack(416, 0, 8, 2f, true);
                break;
            //0,   203, 72,  70
            case BaddieType.mtnKnightBig:
                baddie.gold = 15;
                baddie.maxhitpoints = 30;
                baddie.walkSpeed = 20f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.breakColors.Add(new RGBColor(0, 0, 255, 255));
                baddie.CreateBaddie(bt.ToString(), 72, 70, 0, 203, 8);
                baddie.CreateAttack(0, 343, 8, 4f, true);
                break;
            //0,   488, 146, 160
            case BaddieType.mtnRider:
                baddie.gold = 350;
                baddie.maxhitpoints = 450;
                baddie.walkSpeed = 20f;
                baddie.boss = true;
                baddie.hitColors.Add(new RGBColor(179, 181, 149, 255));
                baddie.hitColors.Add(new RGBColor(244, 243, 226, 255));
                baddie.breakColors.Add(new RGBColor(98, 98, 98, 255));
                baddie.breakColors.Add(new RGBColor(34, 34, 34, 255));
                baddie.CreateBaddie(bt.ToString(), 146, 160, 0, 488, 7);
                baddie.CreateAttack(0, 648, 6, 2f, true);
                break;
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //Dunes
            //417, 0, 52, 50
            case BaddieType.dnSandChick:
                baddie.gold = 6;
                baddie.maxhitpoints = 15;
                baddie.walkSpeed = 70f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 52, 50, 0, 0, 8);
                baddie.CreateAttack(417, 0, 8, 2f, true);
                break;
            //417, 100, 52, 50
            case BaddieType.dnMummy:
                baddie.gold = 10;
                baddie.maxhitpoints = 30;
                baddie.walkSpeed = 10f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 52, 50, 0, 100, 8);
                baddie.CreateAttack(417, 100, 8, 2f, true);
                break;
            //0,   203, 53,  52
            case BaddieType.dnBigRed:
                baddie.gold = 8;
                baddie.maxhitpoints = 25;
                baddie.walkSpeed = 25f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.breakColors.Add(new RGBColor(0, 0, 255, 255));
                baddie.CreateBaddie(bt.ToString(), 53, 52, 0, 203, 8);
                baddie.CreateAttack(0, 307, 8, 3f, false);
                break;
            //0,   809, 63,  30
            case BaddieType.dnVulture:
                baddie.gold = 6;
                baddie.maxhitpoints = 15;
                baddie.walkSpeed = 90f;
                baddie.flying = true;
                baddie.animateSpeed = 0.15f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 63, 30, 0, 809, 8);
                baddie.CreateAttack(0, 809, 1, 3f, false);
                break;
            case BaddieType.dnDusty:
                baddie.gold = 450;
                baddie.maxhitpoints = 800;
                baddie.walkSpeed = 150f;
                baddie.boss = true;
                baddie.hitColors.Add(new RGBColor(0, 0, 0, 255));
                baddie.hitColors.Add(new RGBColor(250, 250, 250, 255));
                baddie.breakColors.Add(new RGBColor(127, 85, 25, 255));
                baddie.breakColors.Add(new RGBColor(246, 167, 55, 255));
                baddie.breakColors.Add(new RGBColor(194, 127, 33, 255));
                baddie.CreateBaddie(bt.ToString(), 146, 160, 0, 648, 5);
                baddie.CreateAttack(0, 488, 5, 2f, true);
                break;
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //Ice
            //417, 0, 52, 50
            case BaddieType.icePenguin:
                baddie.gold = 8;
                baddie.maxhitpoints = 15;
                baddie.walkSpeed = 120f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 52, 50, 0, 0, 8);
                baddie.CreateAttack(417, 0, 8, 2f, true);
                break;
            //417, 100, 52, 50
            case BaddieType.iceSnowman:
                baddie.gold = 12;
                baddie.maxhitpoints = 20;
                baddie.walkSpeed = 50f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 52, 50, 0, 100, 8);
                baddie.CreateAttack(417, 100, 8, 2f, false);
                break;
            //0,   203, 72,  70
            case BaddieType.iceSnowmanBig:
                baddie.gold = 16;
                baddie.maxhitpoints = 40;
                baddie.walkSpeed = 20f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.breakColors.Add(new RGBColor(0, 0, 255, 255));
                baddie.CreateBaddie(bt.ToString(), 72, 70, 0, 203, 8);
                baddie.CreateAttack(0, 343, 8, 2f, false);
                break;
            //0,   807, 52,  50
            case BaddieType.iceFox:
                baddie.gold = 14;
                baddie.maxhitpoints = 36;
                baddie.walkSpeed = 120f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 52, 50, 0, 807, 8);
                baddie.CreateAttack(417, 807, 8, 2f, true);
                break;
            //0,   488, 146, 160
            case BaddieType.iceAbominable:
                baddie.gold = 550;
                baddie.maxhitpoints = 1100;
                baddie.walkSpeed = 50f;
                baddie.boss = true;
                baddie.hitColors.Add(new RGBColor(129, 226, 238, 255));
                baddie.breakColors.Add(new RGBColor(0, 55, 75, 255));
                baddie.breakColors.Add(new RGBColor(255, 255, 255, 255));
                baddie.breakColors.Add(new RGBColor(227, 231, 240, 255));
                baddie.breakColors.Add(new RGBColor(194, 127, 3, 255));
                baddie.CreateBaddie(bt.ToString(), 146, 160, 0, 488, 5);
                baddie.CreateAttack(0, 648, 5, 4f, false);
                break;
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //Rock Valley
            //321, 0, 40, 38
            case BaddieType.rvPebbles:
                baddie.gold = 10;
                baddie.maxhitpoints = 35;
                baddie.walkSpeed = 30f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 40, 38, 0, 0, 8);
                baddie.CreateAttack(321, 0, 8, 2f, true);
                break;
            //417, 80, 52, 50
            case BaddieType.rvCyclops:
                baddie.gold = 18;
                baddie.maxhitpoints = 62;
                baddie.walkSpeed = 60f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 52, 50, 0, 80, 8);
                baddie.CreateAttack(417, 80, 8, 2f, true);
                break;
            //0,   182, 72,  70
            case BaddieType.rvCyclopsBig:
                baddie.gold = 25;
                baddie.maxhitpoints = 95;
                baddie.walkSpeed = 60f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.breakColors.Add(new RGBColor(0, 0, 255, 255));
                baddie.CreateBaddie(bt.ToString(), 72, 70, 0, 182, 8);
                baddie.CreateAttack(0, 322, 8, 2f, true);
                break;
            //641, 0, 64,  32
            case BaddieType.rvBatty:
                baddie.gold = 12;
                baddie.maxhitpoints = 28;
                baddie.walkSpeed = 100f;
                baddie.flying = true;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 64, 32, 641, 0, 4);
                baddie.CreateAttack(641, 0, 1, 2f, false);
                break;
            //0,   468, 146, 160
            case BaddieType.rvRocky:
                baddie.gold = 650;
                baddie.maxhitpoints = 1200;
                baddie.walkSpeed = 10f;
                baddie.animateSpeed = 0.15f;
                baddie.boss = true;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.hitColors.Add(new RGBColor(122, 0, 0, 255));
                baddie.breakColors.Add(new RGBColor(92, 68, 36, 255));
                baddie.breakColors.Add(new RGBColor(143, 106, 57, 255));
                baddie.breakColors.Add(new RGBColor(46, 34, 18, 255));
                baddie.CreateBaddie(bt.ToString(), 146, 160, 0, 468, 7);
                baddie.CreateAttack(0, 627, 6, 1000f, false);
                break;
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //Lava
            //417, 0, 52, 50
            case BaddieType.lvDevil:
                baddie.gold = 18;
                baddie.maxhitpoints = 55;
                baddie.walkSpeed = 80f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 52, 50, 0, 0, 8);
                baddie.CreateAttack(417, 0, 4, 2f, true);
                break;
            //417, 100, 52, 50
            case BaddieType.lvLich:
                baddie.gold = 21;
                baddie.maxhitpoints = 70;
                baddie.walkSpeed = 60f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 52, 50, 0, 100, 8);
                baddie.CreateAttack(417, 100, 8, 2f, false);
                baddie.flying = true;
                break;
            //0,   203, 72,  70
            case BaddieType.lvLichBig:
                baddie.gold = 24;
                baddie.maxhitpoints = 120;
                baddie.walkSpeed = 60f;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 72, 70, 0, 203, 8);
                baddie.CreateAttack(0, 343, 8, 2f, false);
                break;
            //0,   808, 64,  32
            case BaddieType.lvDevilBat:
                baddie.gold = 18;
                baddie.maxhitpoints = 50;
                baddie.walkSpeed = 70f;
                baddie.flying = true;
                baddie.hitColors.Add(new RGBColor(255, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 64, 32, 0, 808, 4);
                baddie.CreateAttack(0, 808, 1, 2f, false);
                break;
            //0,   488, 146, 160
            case BaddieType.lvDevilPig:
                baddie.gold = 2000;
                baddie.maxhitpoints = 1500;
                baddie.walkSpeed = 10f;
                baddie.animateSpeed = 0.15f;
                baddie.boss = true;
                baddie.hitColors.Add(new RGBColor(255, 234, 0, 255));
                baddie.hitColors.Add(new RGBColor(190, 130, 0, 255));
                baddie.breakColors.Add(new RGBColor(216, 0, 0, 255));
                baddie.breakColors.Add(new RGBColor(122, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 146, 160, 0, 488, 5);
                baddie.CreateAttack(0, 648, 4, 8f, false);
                break;
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            //------------------------------------------------------------------------------------------
            case BaddieType.lvSpikeShield:
                // The spike shield has 90000 hit points and no gold or attack set here.
                baddie.maxhitpoints = 90000;
                baddie.walkSpeed = 10;
                baddie.animateSpeed = 5;
                baddie.boss = true;
                baddie.hitColors.Add(new RGBColor(255, 255, 255, 255));
                baddie.breakColors.Add(new RGBColor(38, 0, 0, 255));
                baddie.breakColors.Add(new RGBColor(105, 0, 0, 255));
                baddie.CreateBaddie(bt.ToString(), 64, 196, 576, 207, 1);
                break;
        }
        if (baddie.boss)
        {
            baddie.CreateBossHPBar();
        }
        //for hard difficulty, baddies last longer, for easy, baddies are easier
        if (main.difficulty == 1)
        {
            // Easy (difficulty 1) halves hit points and takes 80 percent speed; hard (3)
            // multiplies them by 1.35 and 1.3, rounded. Example: the 450 hit point mountain boss
            // gets 225 on easy and 608 on hard, and its speed of 20 becomes 16 or 26.
            baddie.maxhitpoints = Mathf.RoundToInt(baddie.maxhitpoints * 0.5f);
            // Only these two branches copy maxhitpoints into hitpoints; at other difficulties
            // hitpoints is not set in this method.
            baddie.hitpoints = baddie.maxhitpoints;
            baddie.walkSpeed = Mathf.RoundToInt(baddie.walkSpeed * 0.8f);
        }
        if (main.difficulty == 3)
        {
            baddie.maxhitpoints = Mathf.RoundToInt(baddie.maxhitpoints * 1.35f);
            baddie.hitpoints = baddie.maxhitpoints;
            baddie.walkSpeed = Mathf.RoundToInt(baddie.walkSpeed * 1.3f);
        }

        // Returns the last enemy built, the same object now held in the baddie field.
        return baddie;
    }

    /// <summary>
    /// Returns the path colour of the current land, the colour FillTerrainHeights looks for. The
    /// same clr object is refilled and returned on every call; for a level outside 1 to 50 it keeps
    /// its previous colour.
    /// </summary>
    public RGBColor GetTerrainColor()
    {
        if (level >= 1 && level <= 10) { clr.SetColorInt(27, 80, 21, 255); }
        if (level >= 11 && level <= 20) { clr.SetColorInt(220, 119, 1, 255); }
        if (level >= 21 && level <= 30) { clr.SetColorInt(140, 179, 208, 255); }
        if (level >= 31 && level <= 40) { clr.SetColorInt(62, 45, 25, 255); }
        if (level >= 41 && level <= 50) { clr.SetColorInt(148, 18, 1, 255); }
        return clr;
    }

    /// <summary>
    /// Scan state for FillTerrainHeights, kept as fields.
    /// </summary>
    int y;
    RGBColor rgbPathColor;
    bool bFound;
    /// <summary>
    /// Builds terrainHeights by scanning the background texture column by column, upward from a
    /// start row, for the first texel equal to the land's path colour. SD scans rows 238 to 465
    /// (start 46 and end 274, each plus 192); HD doubles start and end and uses 384. Columns
    /// without a match get the start value.
    /// </summary>
    void FillTerrainHeights()
    {
        soBackground.Show();
        // GetPixels32 below needs a readable texture; the whole image is fetched once rather than
        // per texel.
        Texture2D tex = (Texture2D)smBackground.material.GetTexture("_MainTex");

        rgbPathColor = GetTerrainColor();
        bFound = false;
        int iWidth = main.screenWidth;
        int iHeight = main.screenHeight;
        int adjust = 192;
        int start = 46;
        int end = 274;
        if (main.playMode == PlayMode.HD)
        {
            iWidth = 960;
            iHeight = 640;
            adjust = 384;
            start *= 2;
            end *= 2;
        }
        // GetPixels32 lists rows from the bottom up, so index y * width + x reads row y counted
        // from the bottom.
        Color32[] arrColor = tex.GetPixels32();
        //start at bottom, find path color
        for (x = 0; x < iWidth; x++)
        {
            bFound = false;
            y = start + adjust;
            while (y < end + adjust)
            {
                pixel.SetColorFromColor(arrColor[y * tex.width + x]);
                if (pixel.IsEqualTo(rgbPathColor))
                {
                    // Stores the row less the adjust offset, plus the gap between screen height
                    // and sprite height. Example in SD with a 320-high sprite on a 320-high
                    // screen: a match at row 300 stores 108.
                    terrainHeights[x] = y - adjust + (iHeight - Util.Int(soBackground.sprMain.height));
                    // Moving y past the end leaves the while loop after the first match.
                    y = end + 1 + adjust;
                    bFound = true;
                }
                y += 1;
            }
            // Unmatched columns fall back to start, 46 in SD or 92 in HD.
            if (!bFound)
            {
                terrainHeights[x] = start;
            }
        }
    }

    /// <summary>
    /// Handles a press. Store, score, boss intro and pause menu buttons get first chance, and
    /// several branches return early. After that it records the press for aiming or, in the
    /// alternate modes, starts an aim or charge unless the press lands on the arrow bar, meter,
    /// pause or Pandamania button. Returns 1 only when one of the store's main buttons took the
    /// press.
    /// </summary>
    public int OnMouseDown(Vector3 xy)
    {
        int handled = 0;
        // Returns 0 while dlg is null; StartLevelTextAndSound and LevelStartGong create it.
        if (dlg == null)
        {
            return handled;
        }
        // When the tutorial can be skipped the press is swallowed, and the matching OnMouseUp ends
        // the tutorial.
        if (bHandTutorial == true && bHandTutorialCanSkip == true)
        {
            return handled;
        }

        if (bGoldCounting == true)
        {
            bGoldCounting = false;
        }

        mouseDown = true;
        // The store's main buttons are tested in an else-if chain, so only the first one under the
        // press reacts.
        if (levelEnd == true && dlg.btnNormalBuy != null)
        {
            if (dlg.btnStoreDone.OnMouseDown(xy))
            {
                handled = 1;
            }
            else if (dlg.btnNormalBuy.OnMouseDown(xy))
            {
                handled = 1;
            }
            else if (dlg.btnFireBuy.OnMouseDown(xy))
            {
                handled = 1;
            }
            else if (dlg.btnIceBuy.OnMouseDown(xy))
            {
                handled = 1;
            }
            else if (dlg.btnLightningBuy.OnMouseDown(xy))
            {
                handled = 1;
            }
            else if (dlg.btnVolleyBuy.OnMouseDown(xy))
            {
                handled = 1;
            }

            else if (dlg.btnTowerBuy.OnMouseDown(xy))
            {
                handled = 1;
            }
            else if (dlg.btnStoreHeartBuy.OnMouseDown(xy))
            {
                handled = 1;
            }
            else if (dlg.btnStoreBuyBucks.OnMouseDown(xy))
            {
                handled = 1;
            }
            else if (dlg.btnStoreFreeBucks.OnMouseDown(xy))
            {
                handled = 1;
            }

            else if (dlg.btnEveryUpgrade.OnMouseDown(xy))
            {
                handled = 1;
            }
            else if (dlg.btnUnlimHearts.OnMouseDown(xy))
            {
                handled = 1;
            }

            // The heart, bucks and confirm buttons exist only while their panel is open, and each
            // of them is offered the press.
            if (dlg.btnStoreHearts1 != null)
            {
                dlg.btnStoreHearts1.OnMouseDown(xy);
                dlg.btnStoreHearts5.OnMouseDown(xy);
                dlg.btnStoreHearts10.OnMouseDown(xy);
                dlg.btnStoreHearts25.OnMouseDown(xy);
            }
            if (dlg.btnStoreBucks1 != null)
            {
                dlg.btnStoreBucks1.OnMouseDown(xy);
                dlg.btnStoreBucks2.OnMouseDown(xy);
                dlg.btnStoreBucks3.OnMouseDown(xy);
                dlg.btnStoreBucks4.OnMouseDown(xy);
                dlg.btnStoreBucks5.OnMouseDown(xy);
            }
            if (dlg.btnUpgradeConfirmBuy != null)
            {
                dlg.btnUpgradeConfirmBuy.OnMouseDown(xy);
            }

            // On the store screen the arrow bar's five buttons act as icons for the matching buy
            // buttons; pressing one scales that buy button as if it were pressed.
            if (arrowBar.btnArrows[0].Contains(xy))
            {
                dlg.btnNormalBuy.ScaleButton(dlg.btnNormalBuy.soNormal);
            }
            if (arrowBar.btnArrows[1].Contains(xy))
            {
                dlg.btnFireBuy.ScaleButton(dlg.btnFireBuy.soNormal);
            }
            if (arrowBar.btnArrows[2].Contains(xy))
            {
                dlg.btnIceBuy.ScaleButton(dlg.btnIceBuy.soNormal);
            }
            if (arrowBar.btnArrows[3].Contains(xy))
            {
                dlg.btnLightningBuy.ScaleButton(dlg.btnLightningBuy.soNormal);
            }
            if (arrowBar.btnArrows[4].Contains(xy))
            {
                dlg.btnVolleyBuy.ScaleButton(dlg.btnVolleyBuy.soNormal);
            }
            if (dlg.btnTower.Contains(xy))
            {
                dlg.btnTowerBuy.ScaleButton(dlg.btnTowerBuy.soNormal);
            }
            if (dlg.btnStoreHeart.Contains(xy))
            {
                dlg.btnStoreHeartBuy.ScaleButton(dlg.btnStoreHeartBuy.soNormal);
            }
        }
        // The skip button of the boss intro is offered every press while it exists.
        if (dlg != null && dlg.btnSkipBossIntro != null)
        {
            dlg.btnSkipBossIntro.OnMouseDown(xy);
        }
        if (levelEnd == true && dlg != null && dlg.btnScoreDone != null)
        {
            dlg.btnScoreDone.OnMouseDown(xy);
            dlg.btnRank.OnMouseDown(xy);
            dlg.btnScoreFB.OnMouseDown(xy);
            dlg.btnScoreTW.OnMouseDown(xy);
            dlg.btnTrophy.OnMouseDown(xy);
        }
        // While paused with the baddie intro open, only its done button reacts; nothing below
        // runs.
        if (paused && dlg.btnDoneBaddieIntro != null)
        {
            dlg.btnDoneBaddieIntro.OnMouseDown(xy);
            return handled;
        }
        // Before loading completes or while input is disabled, the press does not start aiming.
        if (!bLoaded || disableUI)
        {
            return 0;
        }
        clickState = ClickState.down;
        // In the drag mode the press point is stored in aimArrow.xyDown as the start of the drag.
        if (!aimArrow.bAlternatePower2 && !aimArrow.bAlternatePower)
        {
            aimArrow.xyDown = xy;
        }
        arrowBar.OnMouseDown(xy);
        btnPause.OnMouseDown(xy);
        // While the pause menu is up, nothing after its buttons reacts.
        if (paused && soPaused != null)
        {
            if (btnOpenF.OnMouseDown(xy))
            {
                main.gameAudio.PlaySound(SoundFX.btnClick);
            }
            if (btnPauseResume.OnMouseDown(xy))
            {
                main.gameAudio.PlaySound(SoundFX.btnClick);
            }
            if (btnPauseAbort.OnMouseDown(xy))
            {
                main.gameAudio.PlaySound(SoundFX.btnClick);
            }
            if (btnPauseQuit.OnMouseDown(xy))
            {
                main.gameAudio.PlaySound(SoundFX.btnClick);
            }
            return handled;
        }
        if (!paused && btnPandamania != null)
        {
            btnPandamania.OnMouseDown(xy);
        }
        if (!paused && btnUseHeart != null)
        {
            btnUseHeart.OnMouseDown(xy);
        }

        // The alternate modes start shooting on the press itself, so presses on HUD controls are
        // excluded first.
        if (aimArrow.bAlternatePower2 || aimArrow.bAlternatePower)
        {
            if (showinghintVisible == false)
            {
                if (!paused)
                {
                    if (arrowBar.soArrowBG.mouseRect.Contains(xy))
                    {
                        return handled;
                    }
                    if (arrowBar.soMeterStar.mouseRect.Contains(xy))
                    {
                        return handled;
                    }
                    for (int i = 0; i < 5; i++)
                    {
                        if (arrowBar.btnArrows[i].hidden == false && arrowBar.btnArrows[i].Contains(xy))
                        {
                            return handled;
                        }
                    }
                    if (btnPause.Contains(xy))
                    {
                        return handled;
                    }
                    if (btnPandamania != null)
                    {
                        if (btnPandamania.Contains(xy))
                        {
                            return handled;
                        }
                    }
                    // The bAlternatePower mode begins the aim at full power from the current arc
                    // preview.
                    if (aimArrow.bAlternatePower == true)
                    {
                        ShootStart(Vector3.zero, true);
                    }
                    else
                    {
                        // The other alternate mode starts charging only while an aim is active.
                        if (aimArrow.bAiming == true)
                        {
                            aimArrow.StartCharging();
                            return handled;
                        }
                    }
                }
            }
        }
        return handled;
    }

    /// <summary>
    /// Builds the six label styles as copies of a white, centred, non-wrapping base that differ
    /// only in text colour. Init calls it once; OnGUI changes alignment and wrapping on the shared
    /// styles as needed.
    /// </summary>
    public void GUIStart()
    {
        styleWhite = new GUIStyle();
        styleWhite.alignment = TextAnchor.MiddleCenter;
        styleWhite.wordWrap = false;
        styleWhite.normal.textColor = Color.white;
        styleGrey = new GUIStyle(styleWhite);
        styleGold = new GUIStyle(styleWhite);
        styleGoldTinted = new GUIStyle(styleWhite);
        styleBlack = new GUIStyle(styleWhite);
        styleYellow = new GUIStyle(styleWhite);
        styleGrey.normal.textColor = Color.grey;
        styleGold.normal.textColor = clrGold;
        styleGoldTinted.normal.textColor = clrGoldTinted;
        styleBlack.normal.textColor = Color.black;
        styleYellow.normal.textColor = Color.yellow;
    }

    /// <summary>
    /// Values shown by the end-of-level gold and bucks labels, copied from the dialog on each GUI
    /// pass.
    /// </summary>
    int bbEarned, goldDisplay;
    float fTyping;

    string sGoldDisplay, sBBDisplay, sRoman;
    int guiI, guiSlot;
    /// <summary>
    /// Cleared by any press in OnMouseDown.
    /// </summary>
    public bool bGoldCounting;
    UIButton btn;
    /// <summary>
    /// Immediate-mode GUI pass. It draws tutorial and hint text, the end-of-level score, death and
    /// hint dialog text, and the store labels, and during play the gold total and percent complete.
    /// Labels drawn twice use a black copy offset by 1 or 2 pixels as a shadow, and every rectangle
    /// goes through main.ConvertGUIRect.
    /// </summary>
    public void OnGUI()
    {
        if (dlg == null)
        {
            return;
        }

        //HUD
        clrWhite = Color.white;
        // Colours are reset on each pass because the store branch below tints them while a social
        // popup is open.
        clrGrey = Color.grey;
        clrGold = new Color(1f, 0.84705883f, 0.003921569f);// #FFD800 - buy button money color

        if (bHandTutorial == true)
        {
            HandTutorialOnGUI();
        }

        if (showinghintVisible == true)
        {
            ShowHintOnGUI();
        }

        if (paused && soPaused != null)
        {
            styleWhite.alignment = TextAnchor.UpperLeft;
        }

        // The score screen is detected by the dialog's soScoreGold sprite.
        if (levelEnd == true && dlg.soScoreGold != null)
        {
            GUI.skin.label.alignment = TextAnchor.UpperLeft;
            styleBlack.alignment = TextAnchor.UpperLeft;
            styleWhite.alignment = TextAnchor.UpperLeft;
            goldDisplay = dlg.goldDisplay;
            bbEarned = dlg.bbDisplay;

            rGUI = new Rect(154, 114, 110, 40);
            rGUI2 = new Rect(rGUI.xMin + 2, rGUI.yMin + 2, rGUI.width, rGUI.height);
            // The n0 format adds thousands separators and no decimals; 12345 shows as 12,345 under
            // an English culture.
            sGoldDisplay = String.Format("{0:n0}", goldDisplay);
            GUI.skin.font = (Font)Resources.Load("Huggable36");
            GUI.Label(main.ConvertGUIRect(rGUI2), sGoldDisplay, styleBlack);
            GUI.Label(main.ConvertGUIRect(rGUI), sGoldDisplay, styleWhite);

            rGUI = new Rect(333, 114, 90, 40);
            rGUI2 = new Rect(rGUI.xMin + 2, rGUI.yMin + 2, rGUI.width, rGUI.height);
            sBBDisplay = String.Format("{0:n0}", bbEarned);
            GUI.Label(main.ConvertGUIRect(rGUI2), sBBDisplay, styleBlack);
            GUI.Label(main.ConvertGUIRect(rGUI), sBBDisplay, styleWhite);

            // The detail lines appear only once the dialog has filled commaScore.
            if (dlg.commaScore != string.Empty)
            {
                //score
                rGUI = new Rect(328, 172, 120, 40);
                rGUI2 = new Rect(rGUI.xMin + 1, rGUI.yMin + 1, rGUI.width, rGUI.height);
                GUI.skin.font = (Font)Resources.Load("Huggable22");
                GUI.skin.label.alignment = TextAnchor.MiddleCenter;
                styleBlack.alignment = TextAnchor.MiddleCenter;
                styleYellow.alignment = TextAnchor.MiddleCenter;
                GUI.Label(main.ConvertGUIRect(rGUI2), dlg.commaScore, styleBlack);
                GUI.Label(main.ConvertGUIRect(rGUI), dlg.commaScore, styleYellow);
                //accuracy
                rGUI = new Rect(33, 243, 190, 22);
                rGUI2 = new Rect(rGUI.xMin + 1, rGUI.yMin + 1, rGUI.width, rGUI.height);
                GUI.skin.font = (Font)Resources.Load("ActionMan16");
                styleWhite.alignment = TextAnchor.UpperLeft;
                styleBlack.alignment = TextAnchor.UpperLeft;
                GUI.Label(main.ConvertGUIRect(rGUI2), "Accuracy: " + dlg.accuracyString, styleBlack);
                GUI.Label(main.ConvertGUIRect(rGUI), "Accuracy: " + dlg.accuracyString, styleWhite);
                //combo
                rGUI = new Rect(170, 243, 140, 22);
                rGUI2 = new Rect(rGUI.xMin + 1, rGUI.yMin + 1, rGUI.width, rGUI.height);
                styleWhite.alignment = TextAnchor.UpperCenter;
                styleBlack.alignment = TextAnchor.UpperCenter;
                GUI.Label(main.ConvertGUIRect(rGUI2), "Best Combo: " + highesthits, styleBlack);
                GUI.Label(main.ConvertGUIRect(rGUI), "Best Combo: " + highesthits, styleWhite);
                //bullseye
                rGUI = new Rect(328, 243, 120, 22);
                rGUI2 = new Rect(rGUI.xMin + 1, rGUI.yMin + 1, rGUI.width, rGUI.height);
                styleWhite.alignment = TextAnchor.UpperCenter;
                styleBlack.alignment = TextAnchor.UpperCenter;
                GUI.Label(main.ConvertGUIRect(rGUI2), "Bullseyes: " + totalbullseye, styleBlack);
                GUI.Label(main.ConvertGUIRect(rGUI), "Bullseyes: " + totalbullseye, styleWhite);
            }
        }

        if (levelEnd == true && dlg.sDlgDeath != string.Empty)
        {
            GUI.skin.font = (Font)Resources.Load("ActionMan16");
            GUI.skin.label.normal.textColor = Color.white;
            GUI.skin.label.alignment = TextAnchor.UpperLeft;
            GUI.skin.label.wordWrap = true;
            dlg.soDialog.UpdateScreenCoords();
            rGUI = new Rect(dlg.soDialog.screenX + 16, dlg.soDialog.screenY + 7, 212, 62);

            // A new death message restarts the typewriter.
            if (sDlgCurrent != dlg.sDlgDeath)
            {
                sDlgCurrent = dlg.sDlgDeath;
                fTyping = main.time + 0.04f;
                sDlgTyping = string.Empty;

            }
            // One more character appears every 0.04 s until the whole text shows; a 50-character
            // message takes about 2 seconds.
            if (sDlgTyping != sDlgCurrent)
            {
                if (main.time >= fTyping)
                {
                    sDlgTyping += sDlgCurrent[sDlgTyping.Length];
                    fTyping = main.time + 0.04f;
                }
            }
            GUI.Label(main.ConvertGUIRect(rGUI), sDlgTyping);
        }

        // Hint text of the end dialog is drawn whole, without the typewriter effect.
        if (levelEnd == true && dlg.sDlgHint != string.Empty)
        {
            GUI.skin.font = (Font)Resources.Load("ActionMan16");
            GUI.skin.label.normal.textColor = Color.white;
            GUI.skin.label.alignment = TextAnchor.MiddleCenter;
            GUI.skin.label.wordWrap = true;
            dlg.soDialog.UpdateScreenCoords();
            rGUI = new Rect(dlg.soDialog.screenX + 10, dlg.soDialog.screenY + 9, 223, 58);
            GUI.Label(main.ConvertGUIRect(rGUI), dlg.sDlgHint);
        }

        // Store screen labels, detected by the normal buy button existing.
        if (levelEnd == true && dlg.btnNormalBuy != null)
        {
            // While a social popup covers the store, the text is greyed and the cost line is left
            // out.
            if (main.socialPopup != null)
            {
                clrWhite = Color.grey;
                clrGrey = clrDkGrey;
                clrGold = clrGoldTinted;
            }
            GUI.skin.label.alignment = TextAnchor.MiddleLeft;
            if (main.socialPopup != null)
            {
                GUI.skin.label.normal.textColor = clrDkGrey;
            }
            else
            {
                GUI.skin.label.normal.textColor = clrWhite;
            }
            GUI.skin.label.wordWrap = true;

            //arrow description
            if (dlg.sDlgText1 != string.Empty)
            {
                rGUI = new Rect(133, 81, 240, 30);
                GUI.skin.font = (Font)Resources.Load("Huggable22");
                GUI.Label(main.ConvertGUIRect(rGUI), dlg.sDlgText1);
            }

            //arrow description
            GUI.skin.font = (Font)Resources.Load("ActionMan16");
            if (dlg.sDlgText2 != string.Empty)
            {
                rGUI = new Rect(133, 95, 217, 100);
                // When the featured deals are visible, the description moves up 7 units and aligns
                // to the top.
                if (!dlg.btnEveryUpgrade.hidden || !dlg.btnUnlimHearts.hidden)
                {
                    rGUI = new Rect(133, 88, 217, 100);
                    GUI.skin.label.alignment = TextAnchor.UpperLeft;
                }
                // A social popup also shortens the description by the popup's yOff.
                if (main.socialPopup != null)
                {
                    GUI.skin.label.alignment = TextAnchor.UpperLeft;
                    rGUI.height -= main.socialPopup.yOff;
                }
                GUI.Label(main.ConvertGUIRect(rGUI), dlg.sDlgText2);
            }

            if (dlg.sDlgText3 != string.Empty)
            {
                GUI.skin.label.alignment = TextAnchor.MiddleCenter;
                rGUI = new Rect(134, 14, 212, 52);
                GUI.Label(main.ConvertGUIRect(rGUI), dlg.sDlgText3);
            }

            // Featured deal labels; each reads Bought! once owned.
            if (!dlg.btnEveryUpgrade.hidden || !dlg.btnUnlimHearts.hidden)
            {
                GUI.skin.label.alignment = TextAnchor.UpperLeft;
                rGUI = new Rect(171, 182, 72, 35);
                if (main.Owns_EveryUpgrade)
                {
                    GUI.Label(main.ConvertGUIRect(rGUI), "Bought!");
                }
                else
                {
                    GUI.Label(main.ConvertGUIRect(rGUI), "Every\nUpgrade!!!");
                }

                rGUI = new Rect(288, 182, 72, 35);
                if (main.Owns_UnlimitedHearts)
                {
                    GUI.Label(main.ConvertGUIRect(rGUI), "Bought!");
                }
                else
                {
                    GUI.Label(main.ConvertGUIRect(rGUI), "Unlimited\nHearts!!!");
                }

                GUI.skin.font = (Font)Resources.Load("Huggable20");
                GUI.skin.label.alignment = TextAnchor.UpperCenter;
                rGUI = new Rect(133, 146, 218, 35);
                GUI.Label(main.ConvertGUIRect(rGUI), "Featured Deals");
            }
            //bullseye bucks - earn bullseye points
            rGUI = new Rect(345, 6, 90, 26);
            // The bullseye bucks balance top right and the hearts top left, each with a 1-pixel
            // shadow.
            rGUI2 = new Rect(rGUI.xMin + 1, rGUI.yMin + 1, rGUI.width, rGUI.height);
            GUI.skin.font = (Font)Resources.Load("Huggable22");
            GUI.skin.label.alignment = TextAnchor.MiddleRight;
            styleBlack.alignment = TextAnchor.MiddleRight;
            styleGold.alignment = TextAnchor.MiddleRight;
            GUI.Label(main.ConvertGUIRect(rGUI2), main.bullseyeBucks.ToString(), styleBlack);
            GUI.Label(main.ConvertGUIRect(rGUI), main.bullseyeBucks.ToString(), styleGold);
            //hearts - usable
            rGUI = new Rect(37, 6, 90, 26);
            rGUI2 = new Rect(rGUI.xMin + 1, rGUI.yMin + 1, rGUI.width, rGUI.height);
            GUI.skin.font = (Font)Resources.Load("Huggable22");
            GUI.skin.label.alignment = TextAnchor.MiddleLeft;
            styleBlack.alignment = TextAnchor.MiddleLeft;
            styleWhite.alignment = TextAnchor.MiddleLeft;
            GUI.Label(main.ConvertGUIRect(rGUI2), main.hearts.ToString(), styleBlack);
            GUI.Label(main.ConvertGUIRect(rGUI), main.hearts.ToString(), styleWhite);
            //cost
            if (dlg.sDlgCost != string.Empty && main.socialPopup == null)
            {
                // Cost line in gold, not drawn while the social popup is up.
                rGUI = new Rect(174, 190, 90, 26);
                rGUI2 = new Rect(rGUI.xMin + 1, rGUI.yMin + 1, rGUI.width, rGUI.height);
                GUI.skin.font = (Font)Resources.Load("Huggable22");
                GUI.skin.label.alignment = TextAnchor.MiddleLeft;
                GUI.skin.label.normal.textColor = clrGold;
                GUI.Label(main.ConvertGUIRect(rGUI), dlg.sDlgCost);
            }

            //description
            if (dlg.soArrows[0] != null)
            {
                GUI.skin.font = (Font)Resources.Load("Huggable20");
                GUI.skin.label.alignment = TextAnchor.MiddleCenter;
                styleBlack.alignment = TextAnchor.MiddleCenter;
                styleGrey.alignment = TextAnchor.MiddleCenter;
                styleWhite.alignment = TextAnchor.MiddleCenter;
                for (guiI = 0; guiI < 5; guiI++)
                {
                    guiSlot = guiI;
                    if (dlg.soArrows[guiSlot] != null)
                        if (dlg.soArrows[guiSlot].hidden == false)
                        {
                            rGUI = new Rect(dlg.soArrows[guiSlot].screenX + 9, dlg.soArrows[guiSlot].screenY - 18, 25, 25);
                            rGUI2 = new Rect(rGUI.xMin + 1, rGUI.yMin + 1, rGUI.width, rGUI.height);
                            sRoman = Helpers.NumberToRoman(guiSlot + 1);
                            GUI.Label(main.ConvertGUIRect(rGUI2), sRoman, styleBlack);
                            if (dlg.soArrows[guiSlot].tag == 1)
                            {
                                GUI.Label(main.ConvertGUIRect(rGUI), sRoman, styleGrey);
                            }
                            else
                            {
                                GUI.Label(main.ConvertGUIRect(rGUI), sRoman, styleWhite);
                            }
                        }
                }
            }
        }
        // During play the gold total is drawn left of the coin, tinted while the pause menu shows,
        // and the percent complete appears except on boss stages.
        if (levelEnd != true)
        {
            if (soGoldCoin.hidden == false)
            {
                GUI.skin.font = (Font)Resources.Load("Huggable22");
                GUI.skin.label.alignment = TextAnchor.MiddleRight;
                styleBlack.alignment = TextAnchor.MiddleRight;
                styleGold.alignment = TextAnchor.MiddleRight;
                styleGoldTinted.alignment = TextAnchor.MiddleRight;
                // The label rectangle ends 20 units left of the coin's x, right-aligned.
                rGUI = new Rect(soGoldCoin.trnMain.position.x - 110, 0, 90, 26);
                rGUI2 = new Rect(rGUI.xMin + 1, rGUI.yMin + 1, rGUI.width, rGUI.height);
                GUI.Label(main.ConvertGUIRect(rGUI2), gold.ToString(), styleBlack);
                if (paused && soPaused != null)
                {
                    GUI.Label(main.ConvertGUIRect(rGUI), gold.ToString(), styleGoldTinted);
                }
                else
                {
                    GUI.Label(main.ConvertGUIRect(rGUI), gold.ToString(), styleGold);
                }
                if (iLevel != 10)
                {
                    rGUI = new Rect(175, 3, 180, 24);
                    rGUI2 = new Rect(rGUI.xMin + 1, rGUI.yMin + 1, rGUI.width, rGUI.height);
                    styleBlack.alignment = TextAnchor.MiddleCenter;
                    GUI.skin.font = (Font)Resources.Load("ActionMan16");
                    GUI.Label(main.ConvertGUIRect(rGUI2), percentcomplete.ToString() + "% Complete", styleBlack);
                    styleWhite.alignment = TextAnchor.MiddleCenter;
                    GUI.skin.font = (Font)Resources.Load("ActionMan16");
                    GUI.Label(main.ConvertGUIRect(rGUI), percentcomplete.ToString() + "% Complete", styleWhite);
                }
            }
        }
    }

    /// <summary>
    /// Handles a release, the counterpart of OnMouseDown. Store, boss intro, score and baddie intro
    /// buttons act on release. Otherwise it fires the aimed shot or releases the arrow bar, then
    /// handles the pause button and menu, the heart and Pandamania buttons, and in the alternate
    /// modes fires or finishes the aim.
    /// </summary>
    public void OnMouseUp(Vector3 xy)
    {
        // This release ends the hand tutorial; the coroutine notices at its next check.
        if (bHandTutorial == true && bHandTutorialCanSkip == true)
        {
            bHandTutorial = false;
            return;
        }

        if (dlg == null)
        {
            return;
        }

        // Store flow: buttons that open a purchase or the offers screen return at once; the others
        // fall through to reset button sizes and check the panels.
        if (levelEnd == true && dlg.btnNormalBuy != null)
        {
            // The done button stops the sound and tells the dialog through bUpgradeDone that the
            // upgrade screen is finished.
            if (dlg.btnStoreDone.OnMouseUp(xy))
            {
                main.gameAudio.StopSound();
                dlg.bUpgradeDone = true;
            }
            else if (dlg.btnStoreBuyBucks.OnMouseUp(xy))
            {
                // Returns at once so the size resets and panel checks below are skipped.
                dlg.UpgradeBuyBucks();
                return;
            }
            else if (dlg.btnStoreFreeBucks.OnMouseUp(xy))
            {
                main.gameAudio.PlaySound(SoundFX.btnClick);
                main.TapJoy_ShowOffers("store");
                return;
            }

            else if (dlg.btnEveryUpgrade.OnMouseUp(xy))
            {
                // A featured deal is bought only if it is not owned yet; otherwise an alert says
                // so.
                if (main.Owns_EveryUpgrade == false)
                {
                    BuySKU("every_upgrade");
                }
                else
                {
                    main.AlertShow(string.Empty, "You already own this!", AlertType.ok, AlertState.none);
                }
                return;
            }
            else if (dlg.btnUnlimHearts.OnMouseUp(xy))
            {
                if (main.Owns_UnlimitedHearts == false)
                {
                    BuySKU("unlimited_hearts");
                }
                else
                {
                    main.AlertShow(string.Empty, "You already own this!", AlertType.ok, AlertState.none);
                }
                return;
            }

            else if (dlg.btnNormalBuy.OnMouseUp(xy))
            {
                dlg.UpgradeBuyClick(ArrowType.normal);
            }
            else if (dlg.btnFireBuy.OnMouseUp(xy))
            {
                dlg.UpgradeBuyClick(ArrowType.fire);
            }
            else if (dlg.btnIceBuy.OnMouseUp(xy))
            {
                dlg.UpgradeBuyClick(ArrowType.frost);
            }
            else if (dlg.btnLightningBuy.OnMouseUp(xy))
            {
                dlg.UpgradeBuyClick(ArrowType.lightning);
            }
            else if (dlg.btnVolleyBuy.OnMouseUp(xy))
            {
                dlg.UpgradeBuyClick(ArrowType.volley);
            }

            else if (dlg.btnTowerBuy.OnMouseUp(xy))
            {
                dlg.UpgradeBuyClick(ArrowType.pandamonium);
            }
            else if (dlg.btnStoreHeartBuy.OnMouseUp(xy))
            {
                dlg.UpgradeBuyHearts();
            }

            else if (arrowBar.btnArrows[0].Contains(xy))
            {
                // As in OnMouseDown, the arrow bar icons and the tower and heart icons act like
                // their buy buttons.
                dlg.UpgradeBuyClick(ArrowType.normal);
            }
            else if (arrowBar.btnArrows[1].Contains(xy))
            {
                dlg.UpgradeBuyClick(ArrowType.fire);
            }
            else if (arrowBar.btnArrows[2].Contains(xy))
            {
                dlg.UpgradeBuyClick(ArrowType.frost);
            }
            else if (arrowBar.btnArrows[3].Contains(xy))
            {
                dlg.UpgradeBuyClick(ArrowType.lightning);
            }
            else if (arrowBar.btnArrows[4].Contains(xy))
            {
                dlg.UpgradeBuyClick(ArrowType.volley);
            }
            else if (dlg.btnTower.Contains(xy))
            {
                dlg.UpgradeBuyClick(ArrowType.pandamonium);
            }
            else if (dlg.btnStoreHeart.Contains(xy))
            {
                dlg.UpgradeBuyHearts();
            }
            // Buy buttons return to normal size after any release, undoing the press scaling.
            dlg.btnNormalBuy.soNormal.ResetSize();
            dlg.btnFireBuy.soNormal.ResetSize();
            dlg.btnIceBuy.soNormal.ResetSize();
            dlg.btnLightningBuy.soNormal.ResetSize();
            dlg.btnVolleyBuy.soNormal.ResetSize();
            dlg.btnTowerBuy.soNormal.ResetSize();
            dlg.btnStoreHeartBuy.soNormal.ResetSize();

            // Each heart pack button buys its own amount.
            if (dlg.btnStoreHearts1 != null)
            {
                if (dlg.btnStoreHearts1.OnMouseUp(xy))
                {
                    dlg.BuyHearts(BuyHeartsList.bh1);
                }
                if (dlg.btnStoreHearts5.OnMouseUp(xy))
                {
                    dlg.BuyHearts(BuyHeartsList.bh5);
                }
                if (dlg.btnStoreHearts10.OnMouseUp(xy))
                {
                    dlg.BuyHearts(BuyHeartsList.bh10);
                }
                if (dlg.btnStoreHearts25.OnMouseUp(xy))
                {
                    dlg.BuyHearts(BuyHeartsList.bh25);
                }
            }

            if (dlg.btnStoreBucks1 != null)
            {
                // Each bucks button maps to a store SKU; if several report a release the last one
                // wins, so at most one purchase starts.
                string sku = string.Empty;
                if (dlg.btnStoreBucks1.OnMouseUp(xy))
                {
                    sku = "bbucks_1500";
                }
                if (dlg.btnStoreBucks2.OnMouseUp(xy))
                {
                    sku = "bbucks_3500b";
                }
                if (dlg.btnStoreBucks3.OnMouseUp(xy))
                {
                    sku = "bbucks_9000";
                }
                if (dlg.btnStoreBucks4.OnMouseUp(xy))
                {
                    sku = "bbucks_20000";
                }
                if (dlg.btnStoreBucks5.OnMouseUp(xy))
                {
                    sku = "bbucks_50000";
                }

                if (sku != string.Empty)
                {
                    BuySKU(sku);
                }
            }

            if (dlg.btnUpgradeConfirmBuy != null)
            {
                if (dlg.btnUpgradeConfirmBuy.OnMouseUp(xy))
                {
                    dlg.ConfirmBuy();
                }
            }
        }

        // Skipping the boss intro stops the dialog's coroutines, runs its boss intro cleanup and
        // logs the skip.
        if (dlg != null && dlg.btnSkipBossIntro != null)
        {
            if (dlg.btnSkipBossIntro.OnMouseUp(xy))
            {
                main.gameAudio.PlaySound(SoundFX.btnClick);
                dlg.StopAllCoroutines();
                dlg.BossIntroCleanup();
                main.Flurry_Log("BossIntroSkipped", "1");
            }
        }

        // Score screen buttons in an else-if chain: done, leaderboard, achievements and the two
        // share posts, which set sShareScoreDescriptor and pass EarnFreeBucksType.shareScore.
        if (levelEnd == true && dlg.btnScoreDone != null)
        {
            if (dlg.btnScoreDone.OnMouseUp(xy))
            {
                main.gameAudio.PlaySound(SoundFX.btnClick);
                dlg.CloseScore();
            }
            else if (dlg.btnRank.OnMouseUp(xy))
            {
                main.gameAudio.PlaySound(SoundFX.btnClick);
                main.OF_OpenLeaderboardID(main.gameLevel.level, "scoreScreen");
            }
            else if (dlg.btnTrophy.OnMouseUp(xy))
            {
                main.gameAudio.PlaySound(SoundFX.btnClick);
                main.OF_OpenAchievements(main.gameLevel.level.ToString(), "scoreScreen");
            }
            else if (dlg.btnScoreFB.OnMouseUp(xy))
            {
                main.gameAudio.PlaySound(SoundFX.btnClick);
                main.sShareScoreDescriptor = "FBShareScore" + level;
                main.Flurry_Log("ScoreScreen", "facebookClick");
                main.Facebook_Post("High Score in Bullseye!", "I just scored " + dlg.commaScore + " on level " + level + " in Bullseye for Android!!! Beat that!", EarnFreeBucksType.shareScore);
            }
            else if (dlg.btnScoreTW.OnMouseUp(xy))
            {
                main.gameAudio.PlaySound(SoundFX.btnClick);
                main.sShareScoreDescriptor = "TWShareScore" + level;
                main.Flurry_Log("ScoreScreen", "twitterClick");
                main.Twitter_Post("I just scored " + dlg.commaScore + " on level " + level + " in #Bullseye for Android!!! Beat that! http://games.example/bullseye", EarnFreeBucksType.shareScore);
            }
        }

        // While paused with the baddie intro open, its done button closes the intro and nothing
        // else reacts.
        if (paused && dlg.btnDoneBaddieIntro != null)
        {
            if (dlg.btnDoneBaddieIntro.OnMouseUp(xy))
            {
                dlg.CloseBaddieIntro();
                main.gameAudio.PlaySound(SoundFX.btnClick);
            }
            return;
        }

        if (!bLoaded || disableUI)
        {
            return;
        }
        else
        {
            // The press ends here, whatever the release hits.
            clickState = ClickState.none;
            //click or drag?
            if (!aimArrow.bAlternatePower2)
            {
                // Outside the bAlternatePower2 mode, a release either fires the active aim through
                // Shoot or goes to the arrow bar.
                if (!aimArrow.bAiming)
                {
                    arrowBar.OnMouseUp(xy);
                }
                else
                {
                    Shoot(xy);
                }
            }

            // The pause button toggles pause and consumes the release.
            if (btnPause.OnMouseUp(xy))
            {
                main.gameAudio.PlaySound(SoundFX.btnClick);
                PauseToggle();
                return;
            }
            // While the pause menu is up, releases go only to its buttons; abort and quit ask for
            // confirmation through main's alerts.
            if (paused && soPaused != null)
            {
                if (btnOpenF.OnMouseUp(xy))
                {
                    main.OF_OpenDashboard("pauseMenu");
                }
                else if (btnPauseResume.OnMouseUp(xy))
                {
                    PauseToggle();
                }
                else if (btnPauseAbort.OnMouseUp(xy))
                {
                    main.Flurry_Log("PauseMenu", "abortLevel");
                    main.AlertAbortLevel();
                }
                else if (btnPauseQuit.OnMouseUp(xy))
                {
                    main.Flurry_Log("PauseMenu", "quitLevel");
                    main.AlertQuitToMain();
                }
                return;
            }
            // The heart button works only while not paused.
            if (!paused && btnUseHeart != null)
            {
                if (btnUseHeart.OnMouseUp(xy))
                {
                    HeartUse();
                }
            }
            if (!paused && btnPandamania != null)
            {
                // Pandamania can be triggered when no aim is in progress, or at any time in the
                // bAlternatePower2 mode.
                if ((aimArrow.bAlternatePower2 == false && aimArrow.bAiming == false) || aimArrow.bAlternatePower2 == true)
                {
                    if (btnPandamania.OnMouseUp(xy))
                    {
                        Pandamania();
                        return;
                    }
                }
            }
            // In the alternate modes, releases on the HUD are ignored. Otherwise bAlternatePower
            // fires at the arc preview point, and the other mode finishes the aim and schedules
            // main's Invoke_StartNewAim 0.2 s later.
            if (aimArrow.bAlternatePower2 || aimArrow.bAlternatePower)
            {
                if (showinghintVisible == false)
                {
                    if (!paused)
                    {
                        if (arrowBar.OnMouseUp(xy))
                        {
                            return;
                        }
                        if (arrowBar.soArrowBG.mouseRect.Contains(xy))
                        {
                            return;
                        }
                        if (arrowBar.soMeterStar.mouseRect.Contains(xy))
                        {
                            return;
                        }
                        for (int i = 0; i < 5; i++)
                        {
                            if (arrowBar.btnArrows[i].hidden == false && arrowBar.btnArrows[i].Contains(xy))
                            {
                                return;
                            }
                        }
                        if (aimArrow.bAlternatePower == true)
                        {
                            Shoot(Vector3.zero);
                        }
                        else
                        {
                            if (aimArrow.bAiming == true)
                            {
                                aimArrow.OnMouseUp(xy);
                                main.Invoke("Invoke_StartNewAim", 0.2f);
                                return;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts a store purchase for sku, blacking out the screen while the store component works.
    /// The callback removes the blackout and reports every error except a cancel. Bucks packs are
    /// bought as consumable and every other SKU as non-consumable.
    /// </summary>
    public void BuySKU(string sku)
    {
        if (sku == string.Empty)
        {
            return;
        }
        bool consume = true;
        if (!sku.StartsWith("bbucks"))
        {
            consume = false;
        }
        main.BlackOutScreen(true, "Contacting Store...");
        // The store component is found by type on each purchase.
        Main_StoreKit ac = (Main_StoreKit)(UnityEngine.Object.FindObjectOfType(typeof(Main_StoreKit)));
        ac.Purchase(sku, consume, (error, type) =>
                    {
                        main.BlackOutScreen(false, "Loading...");
                        if (error != null)
                        {
                            if (type != IAPErrorType.cancel)
                            {
                                main.AlertShow("Purchase Error", error, AlertType.ok, AlertState.none);
                            }
                        }
                    }
        );
    }

    /// <summary>
    /// Begins an alternate aim at xy or, when xy is zero, at the point one tenth along the current
    /// arc preview qb; without an arc nothing happens. Only the bAlternatePower mode starts an aim
    /// here.
    /// </summary>
    public void ShootStart(Vector3 xy, bool bFullPower)
    {
        if (xy == Vector3.zero)
        {
            if (qb == null)
            {
                return;
            }
            xy = qb.Interp(0.1f);
        }
        if (aimArrow.bAlternatePower)
        {
            aimArrow.StartAlternateAim(xy, bFullPower);
        }
    }

    /// <summary>
    /// Changes the panda arm sprite's frame; Shoot invokes it 0.15 s after a release that aimArrow
    /// accepted.
    /// </summary>
    public void ShootArmsChange()
    {
        if (aimArrow != null)
        {
            aimArrow.soPandaArms.ChangeFrame(751, 335);
        }
    }

    /// <summary>
    /// Fires the current aim at xy, or at the point one tenth along the arc preview when xy is
    /// zero. Nothing happens unless an aim is active, no hint is visible and the game is not
    /// paused.
    /// </summary>
    public void Shoot(Vector3 xy)
    {
        if (xy == Vector3.zero)
        {
            if (qb == null)
            {
                return;
            }
            xy = qb.Interp(0.1f);
        }
        if (aimArrow.bAiming == true && showinghintVisible == false && paused == false)
        {
            DrawCursorReset();
            if (aimArrow.OnMouseUp(xy))
            {
                main.Invoke("ShootArmsChange", 0.15f);
            }
        }
    }

    /// <summary>
    /// Aims at the current mouse position, converted through main.ScaleMouseCoords like all other
    /// input.
    /// </summary>
    public void StartNewAim()
    {
        aimArrow.Aim(main.ScaleMouseCoords(Input.mousePosition));
    }

    /// <summary>
    /// Refills the tower in steps of a fortieth of the missing health, 0.04 s apart, while paused,
    /// redrawing the bar each step. Example: 100 of 350 gives a step of round(250 / 40) = 6, so
    /// about 42 steps.
    /// </summary>
    IEnumerator HeartUseCR()
    {
        paused = true;
        btnUseHeart.Hide();
        main.gameAudio.PlaySound(SoundFX.choir);

        int iStep = Mathf.RoundToInt((towerHitPointsMax - towerHitPoints) / 40f);
        while (towerHitPoints < towerHitPointsMax)
        {
            UpdateHealthBar();
            towerHitPoints += iStep;
            yield return new WaitForSeconds(0.04f);
        }
        // The last step can overshoot, so the value is set to the maximum.
        towerHitPoints = towerHitPointsMax;
        UpdateHealthBar();
        btnUseHeart.Hide();
        paused = false;
    }

    /// <summary>
    /// Uses a heart if any are owned. Unlimited-hearts owners keep their count and everyone else
    /// loses one; the count is saved per slot and an achievement is unlocked before the refill
    /// starts.
    /// </summary>
    public void HeartUse()
    {
        if (main.hearts > 0)
        {
            if (main.Owns_UnlimitedHearts == false)
            {
                main.hearts -= 1;
            }
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "hearts", main.hearts);
            main.Flurry_Log("HeartsUse", string.Empty);
            main.OF_UnlockAchievement(Main.Achievements.UseHeart, 100);
            main.StartCoroutine(HeartUseCR());
        }
    }

    /// <summary>
    /// Leaves the level for the main menu: unpauses through PauseToggle if paused, stops the level,
    /// hides all level sprites and sets the overlay's material to matEmpty.
    /// </summary>
    public void QuitToMain()
    {
        if (paused)
        {
            PauseToggle();
        }
        StopLevel();
        HideUI();
        HideRest();
        main.smOverlay.material = (Material)Resources.Load("matEmpty");
        main.smOverlay.renderer.material = main.smOverlay.material;
        main.ShowMenuScreen();
    }

    /// <summary>
    /// Flips paused and builds or removes the pause menu, unless the level ended, pause is disabled
    /// or the baddie intro is open.
    /// </summary>
    public void PauseToggle()
    {
        if (levelEnd || bDisablePause)
        {
            return;
        }
        if (dlg.btnDoneBaddieIntro != null)
        {
            return;
        }
        paused = !paused;
        if (paused)
        {
            PauseGame();
        }
        else
        {
            UnPauseGame();
        }
    }

    /// <summary>
    /// Pause menu sprite and buttons, created by PauseGame and destroyed and nulled by UnPauseGame.
    /// A non-null soPaused is how the input and GUI code know the menu is up.
    /// </summary>
    public SpriteObject soPaused;
    public UIButton btnOpenF;
    public UIButton btnPauseResume;
    public UIButton btnPauseAbort;
    public UIButton btnPauseQuit;

    /// <summary>
    /// Shows the pause menu on the overlay manager, pauses the music, stops scaled time and shows
    /// the system cursor.
    /// </summary>
    public void PauseGame()
    {
        if (bDisablePause)
        {
            return;
        }
        // Brings the parked overlay to z -16, just in front of the UI at -15.
        smOverlay.transform.position = new Vector3(0, 0, -16f);
        smOverlay.material = (Material)Resources.Load("matPaused");
        smOverlay.renderer.material = smOverlay.material;
        soPaused = new SpriteObject();
        soPaused.Init(main, smOverlay);

        if (main.playMode == PlayMode.HD)
        {
            soPaused.CreateSprite("Paused", 480, 320, 0, 0, 222, 0, 100);
        }
        else
        {
            soPaused.CreateSprite("Paused", 480, 320, 0, 0, 0, 0, 100);
        }

        btnOpenF = new UIButton();
        btnOpenF.Init(main, smOverlay, "btnMapOpenF");
        btnOpenF.CreateNormal(54, 46, 195, 322, 0, 0, 101);
        btnOpenF.Hide();

        btnPauseResume = new UIButton();
        btnPauseResume.Init(main, smOverlay, "btnPauseResume");
        btnPauseResume.CreateNormal(192, 44, 0, 321, 144, 112, 101);

        btnPauseAbort = new UIButton();
        btnPauseAbort.Init(main, smOverlay, "btnPauseAbort");
        btnPauseAbort.CreateNormal(192, 44, 0, 376, 144, 165, 101);

        btnPauseQuit = new UIButton();
        btnPauseQuit.Init(main, smOverlay, "btnPauseQuit");
        btnPauseQuit.CreateNormal(192, 44, 0, 430, 144, 218, 101);

        smOverlay.SortDrawingOrder();

        main.asMusic.Pause();
        // Time.timeScale 0 freezes scaled-time waits such as WaitForSeconds in coroutines, and
        // Invoke timers, until UnPauseGame sets it back to 1.
        Time.timeScale = 0;
        main.ShowCursor(true);
    }

    /// <summary>
    /// Removes the pause menu and restores the music and time scale; does nothing if no menu
    /// exists.
    /// </summary>
    public void UnPauseGame()
    {
        if (soPaused == null)
        {
            return;
        }
        main.gameAudio.MusicPlay();
        Time.timeScale = 1;
        // Parks the overlay off screen again.
        smOverlay.transform.position = new Vector3(1000, 1000, 1000f);
        soPaused.DestroySprite();
        soPaused = null;
        btnPauseResume.Destroy();
        btnPauseResume = null;
        btnPauseAbort.Destroy();
        btnPauseAbort = null;
        btnPauseQuit.Destroy();
        btnPauseQuit = null;
        btnOpenF.Destroy();
        btnOpenF = null;
        main.ShowCursor(false);
    }

    /// <summary>
    /// Current hit-streak bonus tier, 0 to 5; misses and deaths reset it, so the tiers can pay
    /// again.
    /// </summary>
    public int iBonusLevel;
    /// <summary>
    /// Highest Pandamania tier earned and not yet spent, 0 to 5; PandamaniaCR fires at this tier.
    /// </summary>
    public int iPandamaniaLevel;
    public UIButton btnPandamania;
    public SpriteObject soPandamaniaLevel;
    public bool goldbonusonscreen;
    /// <summary>
    /// Tier matching the current combo, recomputed by CheckPandamania; PandamaniaPulse keeps
    /// pulsing while it is at least 1.
    /// </summary>
    public int pLevel;
    /// <summary>
    /// True while the earn animation or PulsatePandamaniaCR runs; it blocks overlapping earn
    /// animations and the pulse scaling of the button.
    /// </summary>
    public bool earningpandamania;

    /// <summary>
    /// Spends Pandamania: resets the combo, hides the button and tier badge and moves the button
    /// away, disables input, and runs PandamaniaCR.
    /// </summary>
    public void Pandamania()
    {
        main.gameLevel.combo = 0;
        pLevel = 0;
        main.gameLevel.UpdateCombo();
        btnPandamania.Hide();
        btnPandamania.soNormal.MoveX(-1000, true);
        btnPandamania.soNormal.Hide();
        if (soPandamaniaLevel != null)
        {
            soPandamaniaLevel.Hide();
        }
        main.gameLevel.DisableUI();
        main.gameLevel.combo = 0;
        main.StartCoroutine(PandamaniaCR());
    }

    /// <summary>
    /// Fires a Pandamania shot at the earned tier with a fixed angle of -68 and power 200, or 300
    /// in HD, waiting while it flies. Tier 5 first changes the panda's UV maps and fires an extra
    /// pass with the 5x feedback, then restores the maps afterwards.
    /// </summary>
    IEnumerator PandamaniaCR()
    {
        // The tier is copied because iPandamaniaLevel is reset at the end.
        int pl = iPandamaniaLevel;
        ShootArrow shoot = new ShootArrow();
        shoot.Init(main);
        int aimPower = 200;
        if (main.playMode == PlayMode.HD)
        {
            aimPower = 300;
        }
        if (pl == 5)
        {
            aimArrow.soPanda.ChangeUVMap(30, 40, 991, 296);
            aimArrow.soPandaArms.ChangeUVMap(106, 36, 917, 337);
            aimArrow.soPandaArms.MoveY(aimArrow.soPandaArms.trnMain.position.y - 3f, true);
            shoot.pandamaniaPass = 2;
            shoot.Fire(-1, -1, -68f, aimPower, main.gameLevel.aimArrow.soPanda, ArrowType.pandamonium, iPandamaniaLevel);
            gameFeedback.ShowFeedback(FeedbackType.pandaMonium5x, new Vector2(240f, 160f));
            while (shoot.shooting == true)
            {
                yield return new WaitForSeconds(0.1f);
            }
        }
        shoot.pandamaniaPass = 1;
        shoot.Fire(-1, -1, -68f, aimPower, main.gameLevel.aimArrow.soPanda, ArrowType.pandamonium, iPandamaniaLevel);
        if (pl != 5)
        {
            gameFeedback.ShowFeedback(FeedbackType.pandaMonium, new Vector2(main.screenWidth / 2, main.screenHeight / 2));
        }
        while (shoot.shooting == true)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (pl == 5)
        {
            aimArrow.soPanda.ChangeUVMap(32, 40, 755, 165);
            aimArrow.soPandaArms.ChangeUVMap(80, 46, 505, 335);
            aimArrow.soPandaArms.ChangeFrame(833, 335);
            aimArrow.soPandaArms.MoveY(aimArrow.soPandaArms.trnMain.position.y + 3f, true);
        }
        // Input and the tier are restored only if main.pandaMonium is still set.
        if (main.pandaMonium == true)
        {
            main.pandaMonium = false;
            main.gameLevel.EnableUI(true);
            main.gameLevel.iPandamaniaLevel = 0;
        }
    }

    /// <summary>
    /// Shared scratch fields for the arc helpers below; ai is the step counter and qb is the latest
    /// arc preview, which Shoot and ShootStart read.
    /// </summary>
    int ai = 0;
    SpriteObject so;
    Vector3 v3;
    float fx;
    QuadBez qb;
    /// <summary>
    /// Destroys every dot of the arc preview and empties the list.
    /// </summary>
    public void ClearArc()
    {
        for (ai = 0; ai < soArc.Count; ai++)
        {
            soArc[ai].DestroySprite();
        }
        soArc.Clear();
    }

    /// <summary>
    /// Counts steps of 1/20 along qb until a point drops below the terrain, at most 1000; x is
    /// limited to 0 to 479 for the terrain lookup. Example: a curve first below ground at t = 1.5
    /// returns 30.
    /// </summary>
    public int ArcPathStepsEnd(QuadBez qb)
    {
        ai = 0;
        while (ai < 1000)
        {
            ai++;
            v3 = qb.Interp(ai / 20f);
            fx = v3.x;
            if (fx > 479)
            {
                fx = 479f;
            }
            if (fx < 0)
            {
                fx = 0f;
            }
            if (v3.y < terrainHeights[Util.Int(fx)])
            {
                break;
            }
        }
        return ai;
    }

    public Vector3 v3Start, v3End, v3Ctrl;
    /// <summary>
    /// Builds the aim arc as a quadratic Bezier from the panda's arms to the mouse in world space,
    /// with a control point raised by a lift that grows with distance. A mouse point below the
    /// terrain is lifted onto it when its x is within 0 to 479.
    /// </summary>
    public QuadBez ArcPathCreate()
    {
        v3Start = aimArrow.soPandaArms.trnMain.position;
        v3Ctrl = (v3Start + v3End) * 0.5f;
        v3End = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        fx = v3End.x;
        if (fx <= 479 && fx >= 0)
        {
            if (v3End.y < terrainHeights[Util.Int(fx)])
            {
                v3End = new Vector3(v3End.x, terrainHeights[Util.Int(fx)], v3End.z);
            }
        }

        // Lift of the control point: below 150 units it is d * 30 / 420, otherwise 18 + (d - 150)
        // * 150 / 420. Example: d = 360 lifts it by 18 + 75 = 93.
        fx = Vector3.Distance(v3Start, v3End);
        if (fx < 150)
        {
            fx = fx / (570f - 150f) * 30f;
        }
        else
        {
            fx = fx - 150f;
            fx = 18f + (fx / (570f - 150f) * 150f);
        }
        v3Ctrl = new Vector3(v3Ctrl.x, v3Ctrl.y + fx, v3Ctrl.z);
        return new QuadBez(v3Start, v3End, v3Ctrl);
    }

    GameObject goArcTrail;
    public SpriteObject soCursor;
    /// <summary>
    /// Draws the arc preview as up to 100 small dots at parameter steps of 1/25 along a fresh
    /// ArcPathCreate curve, stopping where the curve goes below the terrain. The dots are parented
    /// under one arcTrailParent GameObject, and qb is kept for Shoot.
    /// </summary>
    public void DrawArcLine()
    {
        // The parent object is created once and reused.
        if (goArcTrail == null)
        {
            goArcTrail = new GameObject("arcTrailParent");
        }

        ClearArc();
        qb = ArcPathCreate();
        v3Last = Vector3.zero;
        ai = 0;
        while (ai < 100)
        {
            ai++;
            v3 = qb.Interp(ai / 25f);
            fx = v3.x;
            if (fx > 479)
            {
                fx = 479;
            }
            if (fx < 0)
            {
                fx = 0;
            }
            // x is limited only for the terrain lookup; the dot keeps the true x.
            if (v3.y < terrainHeights[Util.Int(fx)])
            {
                break;
            }
            so = new SpriteObject();
            so.Init(main, smGameObjects);
            so.CreateSprite("arcTrail", 12, 12, 359, 0, 0, 0, 2);
            so.RemoveAlpha(0.65f, true);
            so.ScaleXY(0.5f, 0.5f);
            so.trnMain.position = new Vector3(v3.x, v3.y, so.trnMain.position.z);
            so.trnMain.parent = goArcTrail.transform;
            soArc.Add(so);
            v3Last = v3;
        }
    }

    /// <summary>
    /// Start and end points of the circular preview in DrawArcLine3.
    /// </summary>
    public Vector3 sunrise, sunset;
    float fMod;
    /// <summary>
    /// Alternative preview using spherical interpolation between the panda's arms and the terrain
    /// point under the mouse. The interpolation runs around a centre at one tenth of their sum,
    /// moved down by 1, with a dot at every even step from 2 to 34.
    /// </summary>
    public void DrawArcLine3()
    {
        if (goArcTrail == null)
        {
            goArcTrail = new GameObject("arcTrailParent");
        }

        for (ai = 0; ai < soArc.Count; ai++)
        {
            soArc[ai].DestroySprite();
        }
        soArc.Clear();
        sunrise = aimArrow.soPandaArms.trnMain.position;
        sunset = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        fx = sunset.x;
        if (fx > 479)
        {
            fx = 479;
        }
        if (fx < 0)
        {
            fx = 0;
        }
        sunset = new Vector3(fx, terrainHeights[Util.Int(fx)], sunset.z);

        Vector3 center = (sunrise + sunset) * 0.1f;
        center -= new Vector3(0, 1, 0);
        Vector3 riseRelCenter = sunrise - center;
        Vector3 setRelCenter = sunset - center;

        v3Last = Vector3.zero;
        // Vector3.Slerp clamps t to 1, so steps 30 to 34 all land on the end point.
        for (ai = 1; ai < 35; ai++)
        {
            v3 = Vector3.Slerp(riseRelCenter, setRelCenter, ai / 30f);
            v3 += center;
            if (ai % 2 != 0)
            {
                continue;
            }
            so = new SpriteObject();
            so.Init(main, smGameObjects);
            so.CreateSprite("arcTrail", 12, 12, 359, 0, 0, 0, 2);
            so.RemoveAlpha(0.5f, true);
            so.trnMain.position = new Vector3(v3.x, v3.y, so.trnMain.position.z);
            so.trnMain.parent = goArcTrail.transform;
            soArc.Add(so);
            v3Last = v3;
        }
    }

    /// <summary>
    /// Alternative preview that simulates the flight. The aim angle and power give a starting
    /// velocity, scaled by a loft factor of 40 / 30. Gravity adds 0.35 times that factor squared,
    /// about 0.62, to the downward speed each step. Up to 100 steps run until the path goes below
    /// the terrain, with a dot at every odd step.
    /// </summary>
    public void DrawArcLine2()
    {
        if (goArcTrail == null)
        {
            goArcTrail = new GameObject("arcTrailParent");
        }

        for (ai = 0; ai < soArc.Count; ai++)
        {
            soArc[ai].DestroySprite();
        }
        soArc.Clear();

        int iSteps = 16;
        float fAngleDeg = aimArrow.fAng;
        float power = aimArrow.fPow / iSteps;
        float angleSin, angleCos;
        float velocityX;
        float velocityY;
        float modifier;

        float loft = 40f;
        float fGravity = -0.35f;
        angleSin = Mathf.Sin((fAngleDeg + 90) * Mathf.Deg2Rad);
        angleCos = Mathf.Cos((fAngleDeg + 90) * Mathf.Deg2Rad);
        velocityX = power * angleSin;
        velocityY = power * angleCos;
        modifier = (1f / (30 / loft));
        velocityX *= modifier;
        velocityY *= modifier;
        v3 = aimArrow.soPandaArms.trnMain.position;
        for (ai = 0; ai < 100; ai++)
        {
            // velocityY is the downward speed, so y drops by it on each step.
            velocityY = velocityY - (fGravity * (modifier * modifier));
            v3 = new Vector3(v3.x + velocityX, v3.y + -velocityY, v3.z);
            fx = v3.x;
            if (fx > 479)
            {
                fx = 479;
            }
            if (fx < 0)
            {
                fx = 0;
            }
            if (v3.y < terrainHeights[Util.Int(fx)])
            {
                break;
            }
            if (ai % 2 == 0)
            {
                continue;
            }
            so = new SpriteObject();
            so.Init(main, smGameObjects);
            so.CreateSprite("arcTrail", 12, 12, 359, 0, 0, 0, 2);
            so.RemoveAlpha(0.5f, true);
            so.trnMain.position = new Vector3(v3.x, v3.y, so.trnMain.position.z);
            so.trnMain.parent = goArcTrail.transform;
            soArc.Add(so);
        }
    }

    /// <summary>
    /// Draws the custom cursor at the mouse, creating it on first use; does nothing while pause is
    /// disabled.
    /// </summary>
    public void DrawCursor()
    {
        if (bDisablePause)
        {
            return;
        }
        // Created lazily, so soCursor stays null until the first call; other code checks for that.
        if (soCursor == null)
        {
            soCursor = new SpriteObject();
            soCursor.Init(main, smUI);
            soCursor.CreateSprite("arcTrail", 42, 42, 981, 138, 0, 0, 200);
            soCursor.RemoveAlpha(0.25f, true);
            soCursor.ScaleXY(0.6f, 0.6f);
            smUI.SortDrawingOrder();
        }
        if (soCursor.hidden)
        {
            soCursor.Show();
        }
        v3 = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        soCursor.trnMain.position = new Vector3(v3.x, v3.y, soCursor.trnMain.position.z);
    }

    public void DrawCursorReset()
    {
    }

    //adds a red cursor stamp at the mouse position
    public SpriteObject DrawCursorStamp()
    {
        SpriteObject so = new SpriteObject();
        so.Init(main, smUI);
        so.CreateSprite("arcTrail", 42, 42, 981, 138, 0, 0, 200);
        so.RemoveAlpha(0.25f, true);
        so.ScaleXY(0.6f, 0.6f);
        so.sprMain.SetColor(Color.red);
        smUI.SortDrawingOrder();
        v3 = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Takes z from soCursor, so DrawCursor must have run once before a stamp is made.
        so.trnMain.position = new Vector3(v3.x, v3.y, soCursor.trnMain.position.z);
        return so;
    }

    /// <summary>
    /// Handles mouse motion. In the bAlternatePower mode it rebuilds the arc, draws the cursor and
    /// has the panda follow the point one tenth along the arc. Otherwise, while pressed or in the
    /// bAlternatePower2 mode, it updates the aim.
    /// </summary>
    public void OnMouseMove(Vector3 xy)
    {
        if (!bLoaded || disableUI)
        {
            return;
        }

        if (aimArrow.bAlternatePower == true)
        {
            qb = ArcPathCreate();
            DrawCursor();
            aimArrow.FollowMouse(qb.Interp(0.1f));
            return;
        }

        if (clickState == ClickState.down || aimArrow.bAlternatePower2)
        {
            // When the move starts an aim, the arrow bar and pause button receive a release at
            // (0,0,0), so a press that began on them does not end as a click at the finger's
            // position.
            if (aimArrow.Aim(xy))
            {
                arrowBar.OnMouseUp(new Vector3(0, 0, 0));
                btnPause.OnMouseUp(new Vector3(0, 0, 0));
            }
        }
    }

    /// <summary>
    /// Arrow type currently selected in the arrow bar.
    /// </summary>
    public ArrowType arrowType
    {
        get
        {
            return arrowBar.arrowType;
        }
    }

    public bool bAiming
    {
        get
        {
            return aimArrow.bAiming;
        }
    }

    public bool ArrowCharging
    {
        get
        {
            return arrowBar.Charging;
        }
    }

    /// <summary>
    /// Charge-complete notice, passed on to the aim arrow only while an aim is active.
    /// </summary>
    public void OnArrowChargingDone()
    {
        if (aimArrow.bAiming)
        {
            aimArrow.OnChargingDone();
        }
    }

    float nextCloud;
    float cloudX;
    /// <summary>
    /// Timer callback that moves the three clouds right by 1, 1.5 and 2 units per tick. Each wraps
    /// to just beyond the left edge once it passes half its width beyond the right. It is skipped
    /// on dunes, before loading, while paused and while the first cloud is hidden.
    /// </summary>
    public void UpdateClouds()
    {
        if (gameLand == GameLand.dunes || !bLoaded || paused)
        {
            return;
        }
        if (soCloud1.hidden)
        {
            return;
        }
        int extra = 0;
        cloudX = soCloud1.trnMain.position.x + 1;
        // Example: with sprMain.width 100 on a 480-wide screen, a cloud wraps once x passes 529
        // and restarts at -50.
        if (soCloud1.trnMain.position.x > main.screenWidth - 1 - extra + (soCloud1.sprMain.width / 2))
        {
            cloudX = -(soCloud1.sprMain.width / 2) - extra;
        }
        soCloud1.MoveX(cloudX, true);

        cloudX = soCloud2.trnMain.position.x + 1.5f;
        if (soCloud2.trnMain.position.x > main.screenWidth - 1 - extra + (soCloud2.sprMain.width / 2))
        {
            cloudX = -(soCloud2.sprMain.width / 2) - extra;
        }
        soCloud2.MoveX(cloudX, true);

        cloudX = soCloud3.trnMain.position.x + 2f;
        if (soCloud3.trnMain.position.x > main.screenWidth - 1 - extra + (soCloud3.sprMain.width / 2))
        {
            cloudX = -(soCloud3.sprMain.width / 2) - extra;
        }
        soCloud3.MoveX(cloudX, true);
    }

    /// <summary>
    /// Width of the health bar computed by UpdateHealthBar.
    /// </summary>
    float xhp;

    /// <summary>
    /// Restores full tower health for the current land and tower level, and draws the bar at one
    /// unit less than barWidth.
    /// </summary>
    void TowerHPReset()
    {
        towerHitPoints = GetTowerHitpoints(gameLand, 0);
        towerHitPointsMax = towerHitPoints;
        soHealthBar.MoveXYScreenInt(6, 5, true);
        float ww = barWidth - 1;
        soHealthBar.MoveXInt(5 + (ww / 2), true);
        soHealthBar.ChangeUVMap(Util.Int(ww), soHealthBar.screenHeight, 0, 91);
    }

    /// <summary>
    /// Percent of the level's enemies dealt with, 0 to 99; drives the HUD label, hint gating and
    /// the end-near banner.
    /// </summary>
    public int percentcomplete;
    /// <summary>
    /// Applies the damage of baddieType to the tower, scaled by difficulty, then shakes the tower
    /// and redraws the bar. At zero health it either offers a heart for 500 bullseye bucks, when
    /// the player has that many and no hearts, or ends the level by death. Ignored after the level
    /// ended or once health is already gone.
    /// </summary>
    public void TowerDamage(BaddieType baddieType)
    {
        if (levelEnd)
        {
            return;
        }
        if (towerHitPoints <= 0)
        {
            return;
        }

        // A type without a case here leaves hpdamage at its previous value, since hpdamage is a
        // field.
        switch (baddieType)
        {
            case BaddieType.mtnSnake:
                hpdamage = 3;
                break;
            case BaddieType.mtnHunchy:
                hpdamage = 5;
                break;
            case BaddieType.mtnKnight:
                hpdamage = 5;
                break;
            case BaddieType.mtnKnightBig:
                hpdamage = 10;
                break;
            case BaddieType.mtnBatty:
                hpdamage = 5;
                break;
            case BaddieType.mtnRider:
                hpdamage = 30;
                break;
            case BaddieType.dnDusty:
                hpdamage = 0;
                break;
            case BaddieType.dnVulture:
                hpdamage = 8;
                break;
            case BaddieType.dnSandChick:
                hpdamage = 8;
                break;
            case BaddieType.dnMummy:
                hpdamage = 8;
                break;
            case BaddieType.dnBigRed:
                hpdamage = 12;
                break;
            case BaddieType.iceAbominable:
                hpdamage = 16;
                break;
            case BaddieType.iceFox:
                hpdamage = 5;
                break;
            case BaddieType.icePenguin:
                hpdamage = 15;
                break;
            case BaddieType.iceSnowman:
                hpdamage = 6;
                break;
            case BaddieType.iceSnowmanBig:
                hpdamage = 10;
                break;
            case BaddieType.rvRocky:
                hpdamage = 22;
                break;
            case BaddieType.rvPebbles:
                hpdamage = 5;
                break;
            case BaddieType.rvCyclopsBig:
                hpdamage = 10;
                break;
            case BaddieType.rvCyclops:
                hpdamage = 7;
                break;
            case BaddieType.rvBatty:
                hpdamage = 3;
                break;
            case BaddieType.lvDevilPig:
                hpdamage = 25;
                break;
            case BaddieType.lvDevil:
                hpdamage = 8;
                break;
            case BaddieType.lvDevilBat:
                hpdamage = 6;
                break;
            case BaddieType.lvLich:
                hpdamage = 6;
                break;
            case BaddieType.lvLichBig:
                hpdamage = 15;
                break;
        }
        //for hard difficulty, baddies last longer, for easy, baddies are easier
        if (main.difficulty == 1)
        {
            // Easy takes 80 percent and hard 130 percent, rounded. Example: the big knight's 10
            // becomes 8 or 13.
            hpdamage = Mathf.RoundToInt(hpdamage * 0.8f);
        }
        if (main.difficulty == 3)
        {
            hpdamage = Mathf.RoundToInt(hpdamage * 1.3f);
        }

        towerHitPoints -= hpdamage;
        main.StartCoroutine(ShakeTower());
        UpdateHealthBar();
        if (towerHitPoints <= 0)
        {
            // Players who still own hearts reach LevelDeath here without a prompt.
            if (main.bullseyeBucks >= 500 && main.hearts == 0)
            {
                paused = true;
                main.Flurry_Log("HeartDeathPrompt", "show");
                main.AlertShow("You're about to die!", "Would you like to buy and use a Heart for 500 BB to save your life?", AlertType.yesno, AlertState.deathBuyUseHeart);
            }
            else
            {
                LevelDeath();
            }
        }
    }

    /// <summary>
    /// Redraws the health bar at the current fraction of full health. When health drops under a
    /// third, hearts are owned, the game is not paused and the heart button is hidden, it shows the
    /// button pulsing. Negative health is clamped to 0 here.
    /// </summary>
    public void UpdateHealthBar()
    {
        if (towerHitPoints <= 0)
        {
            towerHitPoints = 0;
            xhp = 0;
        }
        else
        {
            // Example: 175 of 350 is 0.5, so a bar 122 wide is drawn 61 wide.
            xhp = (float)towerHitPoints / (float)towerHitPointsMax;
            if (xhp < 0.33f && !paused && main.hearts > 0 && btnUseHeart.hidden)
            {
                btnUseHeart.Show();
                main.StartCoroutine(main.gameLevel.gameFeedback.PulsateCR(btnUseHeart.soNormal, 4, 9000000, true, false));
            }
            xhp = barWidth * xhp;
        }
        // Positioning at 5 plus half the width keeps a centre-anchored bar's left edge at x 5 as
        // it shrinks.
        soHealthBar.MoveX(5 + (xhp / 2), true);
        soHealthBar.ChangeUVMap(Util.Int(xhp), soHealthBar.screenHeight, 0, 91);
    }

    /// <summary>
    /// Damage chosen by TowerDamage, kept between calls.
    /// </summary>
    int hpdamage;

    /// <summary>
    /// Ends the level as a death, without the fall animation, and goes straight to the upgrade
    /// screen.
    /// </summary>
    public void QuitLevel()
    {
        died = true;
        bLoaded = false;
        StopLevel();
        ShowUpgradeScreen();
    }

    /// <summary>
    /// Common level stop: sets levelEnd, runs the shared cleanup, removes all enemies and arrows,
    /// and disables input.
    /// </summary>
    public void StopLevel()
    {
        levelEnd = true;
        LevelEndStuff();
        main.BaddiesClear();
        main.ArrowsClear();
        DisableUI();
    }

    /// <summary>
    /// Switches to the upgrade screen. It starts the menu music, rebuilds and shows the tower,
    /// hides the panda and aim arrows, and opens the dialog's upgrade screen.
    /// </summary>
    public void ShowUpgradeScreen()
    {
        main.gameAudio.MusicPlay(GameMusic.musicMenu);
        aimArrow.soPandaLegs.Rotate(0, true);
        aimArrow.soPandaLegs.Hide();
        main.mouseState = MouseState.gameLevel;
        arrowBar.Enable();
        LoadTower();
        soTower.Show();
        aimArrow.HidePanda();
        aimArrow.soAimArrow.Hide();
        aimArrow.soAimArrow2.Hide();
        aimArrow.soAimArrowLast.Hide();
        if (dlg == null)
        {
            dlg = new DialogBox();
            dlg.Init(main);
        }
        dlg.ShowUpgradeScreen();
    }

    /// <summary>
    /// Places the tower at x = (110 - width) / 2 with integer division, for example 8 for a 94-wide
    /// tower, and at y 120.
    /// </summary>
    public void UpgradeTowerMove()
    {
        soTower.MoveXYScreenInt((110 - soTower.screenWidth) / 2, 120, true);
    }

    /// <summary>
    /// Death animation. The tower's visible height shrinks in 2-pixel steps while it stays on the
    /// ground, and the panda tumbles with growing random rotations; then the level-death dialog
    /// opens. Pause is disabled for the rest of the animation.
    /// </summary>
    IEnumerator TowerFallDownCR()
    {
        if (btnPandamania != null)
        {
            btnPandamania.Hide();
        }
        bDisablePause = true;

        int rot1 = 20;
        int rot2 = 40;
        int rot3 = 60;
        // A 112-high tower gives 56 steps of at least 0.015 s each; the visible height drops from
        // 112 to 2.
        for (int i = Util.Int(soTower.sprMain.height / 2); i > 0; i--)
        {
            // Reads main.terrainHeights, not this class's array, at the tower's x.
            float tpos = main.terrainHeights[Util.Int(soTower.trnMain.position.x)];
            tpos = tpos + ((soTower.sprMain.height / 2) * soTower.trnMain.localScale.x) - (2f);
            soTower.ChangeUVMap(Util.Int(soTower.sprMain.width), i * 2, soTower.texX, soTower.texY);
            int off = 0;
            soTower.MoveXYInt(soTower.trnMain.position.x - off, tpos - (10f), true);
            aimArrow.soPanda.Rotate(rot1 + UnityEngine.Random.Range(-25, 45), true);
            aimArrow.soPandaArms.Rotate(rot2 + UnityEngine.Random.Range(-45, 25), true);
            aimArrow.soPandaLegs.Rotate(rot3 + UnityEngine.Random.Range(-15, 35), true);
            aimArrow.soPanda.MoveY(tpos + (soTower.sprMain.height / 2), true);
            aimArrow.soPandaArms.MoveY(tpos + (soTower.sprMain.height / 2), true);
            aimArrow.soPandaLegs.MoveY(tpos + (soTower.sprMain.height / 2), true);
            rot1 += 20;
            rot2 += 40;
            rot3 += 60;
            yield return new WaitForSeconds(0.015f);
        }
        if (dlg == null)
        {
            dlg = new DialogBox();
            dlg.Init(main);
        }
        // The death dialog is created if missing and opened after the fall.
        dlg.ShowSequence(DialogSequence.levelDeath);
    }

    /// <summary>
    /// Shakes the tower and panda 3 units right and left, six moves 0.03 s apart; the moves cancel
    /// out, leaving them where they started.
    /// </summary>
    IEnumerator ShakeTower()
    {
        bool left = true;
        for (int i = 0; i < 6; i++)
        {
            int amount;
            if (left)
            {
                amount = 3;
            }
            else
            {
                amount = -3;
            }
            int off = 0;
            soTower.MoveXInt(soTower.trnMain.position.x + amount - off, true);
            aimArrow.soPanda.MoveXInt(aimArrow.soPanda.trnMain.position.x + amount - off, true);
            aimArrow.soPandaArms.MoveXInt(aimArrow.soPandaArms.trnMain.position.x + amount - off, true);
            aimArrow.soPandaLegs.MoveXInt(aimArrow.soPandaLegs.trnMain.position.x + amount - off, true);
            left = !left;
            yield return new WaitForSeconds(0.03f);
        }
        if (soTower.hidden)
        {
            soTower.Hide();
        }
        if (aimArrow.soPanda.hidden)
        {
            aimArrow.soPanda.Hide();
        }
        if (aimArrow.soPandaArms.hidden)
        {
            aimArrow.soPandaArms.Hide();
        }
        if (aimArrow.soPandaLegs.hidden)
        {
            aimArrow.soPandaLegs.Hide();
        }
    }

    /// <summary>
    /// Ends a won level once. It saves the highest level reached and the gold to the slot, clears a
    /// charged aim and opens the level-end dialog. On boss levels it pauses the music, starts the
    /// level track and pauses it again.
    /// </summary>
    public void LevelEnd()
    {
        if (levelEnd)
        {
            return;
        }

        levelEnd = true;
        pLevel = 0;
        endnear = false;
        LevelEndStuff();
        // highestLevel only grows, so replaying an earlier level keeps the record.
        highestLevel = Mathf.Max(level, highestLevel);
        main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "highestLevel", highestLevel);
        main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "gold", gold);
        if (aimcharged == true)
        {
            aimcharged = false;
        }

        // A fresh dialog box replaces any previous one.
        dlg = new DialogBox();
        dlg.Init(main);
        dlg.ShowSequence(DialogSequence.levelEnd);
        if (bossLevel)
        {
            main.gameAudio.asMusic.Pause();
            main.gameAudio.MusicPlay(GameMusic.musicLevel);
            main.gameAudio.asMusic.Pause();
        }
    }

    /// <summary>
    /// Sets combo to at least 0 and pushes it to the arrow bar's meter.
    /// </summary>
    public void UpdateCombo()
    {
        if (combo < 0)
        {
            combo = 0;
        }
        arrowBar.UpdateMeter(combo);
    }

    /// <summary>
    /// Shared end-of-level cleanup: shows the system cursor, clears the arc preview, resets main's
    /// alert state, and hides the heart and Pandamania controls.
    /// </summary>
    void LevelEndStuff()
    {
        main.ShowCursor(true);
        ClearArc();
        main.alertState = AlertState.none;
        if (btnUseHeart != null)
        {
            btnUseHeart.Hide();
        }
        if (btnPandamania != null)
        {
            btnPandamania.Hide();
        }
        if (soPandamaniaLevel != null)
        {
            soPandamaniaLevel.Hide();
        }
    }

    /// <summary>
    /// Remaining work is the queued plus the living enemies. Example: 80 in total with 20 queued
    /// and 4 alive gives 100 - 30 = 70. The result is capped at 99, so it never shows 100.
    /// </summary>
    public void CalcPercentComplete()
    {
        percentcomplete = Util.Int(100f - (((baddieQueue.Count + main.baddieList.Count) / (float)totalbaddies) * 100f));
        if (percentcomplete > 99)
        {
            percentcomplete = 99;
        }
    }

    /// <summary>
    /// Set by LevelDeath and QuitLevel.
    /// </summary>
    public bool died;
    /// <summary>
    /// Ends the level as a death, once. It starts the tower fall animation, which opens the death
    /// dialog, and resets the streak, hit, statistics and Pandamania counters. The percent complete
    /// is fixed at the moment of death.
    /// </summary>
    public void LevelDeath()
    {
        if (levelEnd)
        {
            return;
        }
        levelEnd = true;
        endnear = false;
        died = true;
        LevelEndStuff();
        CalcPercentComplete();
        main.Flurry_Log("LevelDeath", string.Empty + level);
        main.StartCoroutine(TowerFallDownCR());
        iBonusLevel = 0;
        combo = 0;
        hits = 0;
        totalhits = 0;
        misses = 0;
        bullseyes = 0;
        totalbullseye = 0;
        totalairtimes = 0;
        totalrunning = 0;
        totalshieldhits = 0;
        totalshieldhits = 0;
        totalshotdown = 0;
        pandamaniaused = 0;
        iPandamaniaLevel = 0;
        pLevel = 0;
        UpdateCombo();
    }

    /// <summary>
    /// Tests a point against the panda first, then the tower, playing the matching hit sound; true
    /// if either was hit. The tower's rectangle was narrowed in LoadTower.
    /// </summary>
    public bool DetectTowerCollision(Vector2 xy)
    {
        if (aimArrow.soPanda.mouseRect.Contains(xy))
        {
            main.gameAudio.PlaySound(SoundFX.pandaHit);
            return true;
        }
        else if (soTower.mouseRect.Contains(xy))
        {
            main.gameAudio.PlaySound(SoundFX.towerAxeHit);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds the enemy's gold to the level total and returns the amount added.
    /// </summary>
    public int BaddieDeath(Baddie baddie)
    {
        gold += baddie.gold;
        return baddie.gold;
    }

    /// <summary>
    /// A miss outside Pandamania resets the hit streak, bonus tier and bullseye streak, costs one
    /// combo point (three for a volley arrow) and shows Miss.
    /// </summary>
    public void BaddieMiss(ArrowShot arrowShot)
    {
        if (main.pandaMonium == false && !arrowShot.pandamania)
        {
            hits = 0;
            combo--;
            if (arrowShot.volleyarrow)
            {
                combo -= 2;
            }
            iBonusLevel = 0;
            misses += 1;
            bullseyes = 0;
            if (combo < 0)
            {
                combo = 0;
            }
            UpdateCombo();
            main.StartCoroutine(HitTextCR(HitText.miss));
        }
    }

    /// <summary>
    /// Maps the combo to a tier: 20, 40, 60, 80 and 100 give 1 to 5. Only a tier above the one held
    /// upgrades it, setting the arrow count, creating the button and badge as needed, and playing
    /// the earn animation from enemy b. Example: combo 45 after tier 1 gives tier 2 with 20 arrows,
    /// 40 in HD.
    /// </summary>
    public void CheckPandamania(Baddie b)
    {
        pLevel = 0;
        if (combo >= combo5x)
        {
            pLevel = 5;
        }
        else if (combo >= combo4x)
        {
            pLevel = 4;
        }
        else if (combo >= combo3x)
        {
            pLevel = 3;
        }
        else if (combo >= combo2x)
        {
            pLevel = 2;
        }
        else if (combo >= combo1x)
        {
            pLevel = 1;
        }

        // An equal or lower tier changes nothing, so the button animates only when the tier rises.
        if (pLevel > iPandamaniaLevel)
        {
            iPandamaniaLevel = pLevel;
            switch (iPandamaniaLevel)
            {
                case 1: iPandamaniaArrows = 10; break;
                case 2: iPandamaniaArrows = 20; break;
                case 3: iPandamaniaArrows = 30; break;
                case 4: iPandamaniaArrows = 40; break;
                case 5: iPandamaniaArrows = 50; break;
            }
            if (main.playMode == PlayMode.HD)
            {
                iPandamaniaArrows = Util.Int(iPandamaniaArrows * 2f);
            }
            if (btnPandamania == null)
            {
                btnPandamania = new UIButton();
                btnPandamania.Init(main, smUI, "pandamania");
                btnPandamania.CreateNormal(60, 54, 406, 446, main.screenWidth - 179, 269, 5);
                btnPandamania.soNormal.IncreaseMouseRect(0.1f);
                btnPandamania.Hide();
                btnPandamania.soNormal.Hide();
            }
            // The badge exists for tiers 2 to 5 only; it is created with the first such tier and
            // afterwards just switched to the new image.
            if (iPandamaniaLevel >= 2)
            {
                if (soPandamaniaLevel == null)
                {
                    soPandamaniaLevel = new SpriteObject();
                    soPandamaniaLevel.Init(main, smUI);
                    switch (iPandamaniaLevel)
                    {
                        case 2: soPandamaniaLevel.CreateSprite("pandamanialevel", 30, 20, 421, 113, 283, 190, 6); break;
                        case 3: soPandamaniaLevel.CreateSprite("pandamanialevel", 30, 20, 391, 113, 283, 190, 6); break;
                        case 4: soPandamaniaLevel.CreateSprite("pandamanialevel", 30, 20, 361, 113, 283, 190, 6); break;
                        case 5: soPandamaniaLevel.CreateSprite("pandamanialevel", 30, 20, 331, 113, 283, 190, 6); break;
                    }
                }
                else
                {
                    switch (iPandamaniaLevel)
                    {
                        case 1: soPandamaniaLevel.Hide(); break;
                        case 2: soPandamaniaLevel.ChangeUVMap(30, 20, 421, 113); break;
                        case 3: soPandamaniaLevel.ChangeUVMap(30, 20, 391, 113); break;
                        case 4: soPandamaniaLevel.ChangeUVMap(30, 20, 361, 113); break;
                        case 5: soPandamaniaLevel.ChangeUVMap(30, 20, 331, 113); break;
                    }
                }
            }
            // The badge is hidden here and shown again by EarnPandamaniaCR.
            if (soPandamaniaLevel != null)
            {
                soPandamaniaLevel.Hide();
            }
            pandamaniaused += 1;
            main.StartCoroutine(EarnPandamaniaCR(b));
        }
    }

    void MoveEarnedPandamania(int xFrom, int yFrom, int xTo, int yTo)
    {
        main.StartCoroutine(gameFeedback.AnimateXYCR(btnPandamania.soNormal, xFrom, yFrom, xTo, yTo));
    }

    /// <summary>
    /// Pulses the combo meter and Pandamania button while a tier is held: five steps at 1 + power,
    /// then five at 1 + 4 * power, where power = tier * 0.005. Example: tier 3 alternates between
    /// 1.015 and 1.06. Once pLevel drops below 1, the button is hidden if no tier is held.
    /// </summary>
    IEnumerator PandamaniaPulse()
    {
        float power;
        while (pLevel >= 1)
        {
            power = pLevel * 0.005f;
            for (int i = 0; i < 5; i++)
            {
                arrowBar.soMeterFG.SetSize2(1f, 1f + power);
                arrowBar.soMeterBG.SetSize2(1f, 1f + power);
                if (btnPandamania != null)
                {
                    if (!earningpandamania)
                    {
                        btnPandamania.soNormal.SetSize2(1f + power, 1f + power);
                    }
                }
                yield return new WaitForSeconds(0.03f);
            }
            for (int i = 0; i < 5; i++)
            {
                arrowBar.soMeterFG.SetSize2(1f, 1f + (power * 5f - power));
                arrowBar.soMeterBG.SetSize2(1f, 1f + (power * 5f - power));
                if (btnPandamania != null)
                {
                    if (!earningpandamania)
                    {
                        btnPandamania.soNormal.SetSize2(1f + (power * 5f - power), 1f + (power * 5f - power));
                    }
                }
                yield return new WaitForSeconds(0.03f);
            }
        }
        if (iPandamaniaLevel == 0)
        {
            btnPandamania.Hide();
            btnPandamania.soNormal.Hide();
        }
    }

    /// <summary>
    /// Pays a one-time gold bonus when the hit streak reaches 30, 50, 80, 100 or 150, equal to that
    /// threshold, and queues its feedback. A tier pays once until a miss resets iBonusLevel and
    /// hits. Example: 30 + 50 + 80 = 160, then a miss, then 30, 50 and 80 again reach 320, after
    /// which no bonus is paid this level.
    /// </summary>
    public void CheckGoldBonus()
    {
        if (goldBonus >= 300)
        {
            return;
        }
        int iNewBonusLevel = 0;
        FeedbackType ft = FeedbackType.hit30;
        if (hits >= 150)
        {
            iNewBonusLevel = 5;
            ft = FeedbackType.hit150;
        }
        else if (hits >= 100)
        {
            iNewBonusLevel = 4;
            ft = FeedbackType.hit100;
        }
        else if (hits >= 80)
        {
            iNewBonusLevel = 3;
            ft = FeedbackType.hit80;
        }
        else if (hits >= 50)
        {
            iNewBonusLevel = 2;
            ft = FeedbackType.hit50;
        }
        else if (hits >= 30)
        {
            iNewBonusLevel = 1;
            ft = FeedbackType.hit30;
        }
        if (iNewBonusLevel <= iBonusLevel)
        {
            return;
        }

        int add = 0;
        switch (iNewBonusLevel)
        {
            case 1: add = 30; break;
            case 2: add = 50; break;
            case 3: add = 80; break;
            case 4: add = 100; break;
            case 5: add = 150; break;
        }

        iBonusLevel = iNewBonusLevel;

        goldbonuses.Add(ft);
        // Only one bonus message shows at a time; later ones wait in goldbonuses while
        // goldbonusonscreen is set.
        if (goldbonusonscreen == false && goldbonuses.Count > 0)
        {
            goldbonusonscreen = true;
            gameFeedback.ShowFeedback(goldbonuses[0], new Vector2(0, 0));
            goldbonuses.Remove(goldbonuses[0]);
        }

        gold += add;
        goldBonus += add;
    }

    /// <summary>
    /// Earn animation. The button and tier badge appear above the enemy, pulse, then tween to their
    /// HUD spot, where main's PMDoneAnimating makes the button clickable again. The Pandamania hint
    /// is offered if it has not been seen. If an earn animation is already running, only the badge
    /// is shown.
    /// </summary>
    IEnumerator EarnPandamaniaCR(Baddie b)
    {
        if (!earningpandamania)
        {
            earningpandamania = true;

            int xTo = main.screenWidth - 150;
            int yTo = main.screenHeight - arrowBar.soArrowBG.screenY - 15;
            int xFrom = Util.Int(b.soBaddie.trnMain.position.x);
            int yFrom = Util.Int(b.soBaddie.trnMain.position.y + 50);
            btnPandamania.soNormal.MoveXY(xFrom, yFrom, true);
            if (iPandamaniaLevel >= 2)
            {
                soPandamaniaLevel.MoveXY(xFrom + 21, yFrom - 10, true);
            }
            main.gameAudio.PlaySound(SoundFX.orchestraCombo);
            btnPandamania.Show();
            btnPandamania.soNormal.Show();
            if (iPandamaniaLevel >= 2)
            {
                soPandamaniaLevel.Show();
                // Parenting the badge to the button makes it follow the tween.
                soPandamaniaLevel.trnMain.parent = btnPandamania.soNormal.trnMain;
            }
            // The button ignores clicks until PMDoneAnimating runs at the end of the tween.
            btnPandamania.enabled = false;
            yield return main.StartCoroutine(gameFeedback.PulsateCR(btnPandamania.soNormal, 4, 2, false, false));
            Hashtable ht = new Hashtable();
            ht.Add("position", new Vector3(xTo, yTo, btnPandamania.soNormal.trnMain.position.z));
            ht.Add("time", 0.3f); //time to spend traveling (alternate: "speed")
            ht.Add("easetype", iTween.EaseType.easeOutQuad);
            ht.Add("oncomplete", "PMDoneAnimating"); //calls function "PMDoneAnimating" when done
            ht.Add("oncompletetarget", main.gameObject);
            iTween.MoveTo(btnPandamania.soNormal.trnMain.gameObject, ht);

            if (main.gameLevel.hintPandamania == 0 && showinghint == false)
            {
                main.StartCoroutine(ShowHintCR(Hint.pandamania));
            }
            earningpandamania = false;
        }
        else
        {
            if (iPandamaniaLevel >= 2)
            {
                soPandamaniaLevel.Show();
            }
        }
        yield return true;
    }

    /// <summary>
    /// Re-enables the Pandamania button and refreshes its screen coordinates and click rectangles
    /// at its new position.
    /// </summary>
    public void PMDoneAnimating()
    {
        btnPandamania.enabled = true;
        btnPandamania.soNormal.UpdateScreenCoords();
        btnPandamania.soNormal.UpdateRects();
    }

    /// <summary>
    /// Shrinks so by 8 pixels per step for steps steps, grows it back, then resets its size, repeat
    /// times, 0.02 s per step. earningpandamania is set meanwhile.
    /// </summary>
    public IEnumerator PulsatePandamaniaCR(SpriteObject so, int steps, int repeat)
    {
        earningpandamania = true;
        for (int j = 0; j < repeat; j++)
        {
            for (int i = 0; i < steps; i++)
            {
                so.SetSizeXY(so.sprMain.width - (i * 8), so.sprMain.height - (i * 8));
                yield return new WaitForSeconds(0.02f);
            }
            for (int i = 0; i < steps; i++)
            {
                so.SetSizeXY(so.sprMain.width + (i * 8), so.sprMain.height + (i * 8));
                yield return new WaitForSeconds(0.02f);
            }
            so.ResetSize();
        }
        earningpandamania = false;
    }

    /// <summary>
    /// Shows the damage number and, outside Pandamania, extends the combo (capped at combo5x) and
    /// the streak. It records the best streak and total hits, checks Pandamania tiers and streak
    /// bonuses, and shows the combo text.
    /// </summary>
    public void BaddieHit(Baddie baddie, int damage, ArrowShot arrow)
    {
        if (combo < 0)
        {
            combo = 0;
        }
        if (hits < 0)
        {
            hits = 0;
        }
        gfDamage = new GameFeedback();
        gfDamage.Init(main);
        gfDamage.ShowDamage(damage, (Vector2)baddie.soBaddie.trnMain.position);

        if (main.pandaMonium == false && !arrow.pandamania)
        {
            combo += 1;
            hits += 1;
            if (combo > combo5x)
            {
                combo = combo5x;
            }
            highesthits = Mathf.Max(hits, highesthits);
            totalhits += 1;
            UpdateCombo();
            CheckPandamania(baddie);
            CheckGoldBonus();
            //to check if it's loading levels
            if (main.currentFPS > 30)
            {
                // The floating combo text is skipped when the frame rate is 30 or lower.
                main.StartCoroutine(HitTextCR(HitText.hit));
            }
        }
    }

    /// <summary>
    /// Debug helper that finishes the level: spawns the whole queue, deals 10000000 damage to every
    /// living enemy, and fills the statistics with random values scaled by the enemy count.
    /// </summary>
    public void SkipLevelDebug()
    {
        gold += UnityEngine.Random.Range(0, 105);
        while (baddieQueue.Count != 0)
        {
            BaddiesAdd();
        }
        Baddie baddie;
        for (int i = 0; i < main.baddieList.Count; i++)
        {
            baddie = (Baddie)main.baddieList[i];
            baddie.TakeDamage(10000000);
            combo += 1;
            hits += 1;
            totalhits += 1;
        }
        highesthits = hits;
        misses = Util.Int(UnityEngine.Random.Range(main.baddieList.Count * 0.05f, main.baddieList.Count * 0.2f));
        pandamaniaused = Util.Int(UnityEngine.Random.Range(main.baddieList.Count * 0.05f, main.baddieList.Count * 0.1f));
        totalbullseye = Util.Int(UnityEngine.Random.Range(main.baddieList.Count * 0.1f, main.baddieList.Count * 0.3f));
        totalairtimes = Util.Int(UnityEngine.Random.Range(main.baddieList.Count * 0.01f, main.baddieList.Count * 0.1f));
        totalrunning = Util.Int(UnityEngine.Random.Range(main.baddieList.Count * 0.01f, main.baddieList.Count * 0.1f));
        totalshotdown = Util.Int(UnityEngine.Random.Range(main.baddieList.Count * 0.01f, main.baddieList.Count * 0.1f));
    }

    /// <summary>
    /// Shows the end-near banner at 85 percent complete, except on boss levels and levels 1 to 4,
    /// once until LevelEnd or LevelDeath clears endnear.
    /// </summary>
    public void CheckEndNear()
    {
        CalcPercentComplete();
        if (percentcomplete >= 85 && !endnear && !bossLevel && level > 4)
        {
            endnear = true;

            SpriteObject so = new SpriteObject();
            so.Init(main, main.smUI);
            // HD places the banner 240 units further right.
            if (main.playMode == PlayMode.HD)
            {
                so.CreateSprite("endnear", 244, 26, 0, 486, 360, 120, 10);
            }
            else
            {
                so.CreateSprite("endnear", 244, 26, 0, 486, 120, 120, 10);
            }

            if (gameFeedback == null)
            {
                gameFeedback = new GameFeedback();
                gameFeedback.Init(main);
            }
            main.gameAudio.PlaySound(SoundFX.victoryhorn);
            main.StartCoroutine(gameFeedback.AnimateFeedbackCR(so, FeedbackType.pandaMonium5x, null, null));
        }
    }

    /// <summary>
    /// Floating text above the panda for a combo or miss, or near the meter for the percent
    /// complete. It rises 2 units and loses 0.034 alpha per step for 30 steps, 0.02 s apart (0.08 s
    /// for the percent text), then is destroyed. From full alpha it ends at about -0.02, fully
    /// transparent.
    /// </summary>
    IEnumerator HitTextCR(HitText ht)
    {
        BitmapFont txt = new BitmapFont();
        txt = new BitmapFont();
        txt.Init(main);
        txt.CreateAlphaFont(1, 180, 18, 14);
        txt.typeSpeed = 0f;
        txt.textJustify = TextJustify.center;
        txt.VCenter = true;
        int percent = 0;
        // The panda's world y is turned into a text y measured from the other screen edge by
        // subtracting it from the screen height.
        int y = main.screenHeight - Util.Int(aimArrow.soPanda.trnMain.position.y - 25f);
        if (ht == HitText.remaining)
        {
            // This percent counts only queued enemies, unlike CalcPercentComplete, which also
            // counts living ones.
            percent = Util.Int(100 - ((baddieQueue.Count / (float)totalbaddies) * 100));
        }
        switch (ht)
        {
            case HitText.hit:
                txt.DisplayString("Combo:" + hits, Util.Int(aimArrow.soPanda.trnMain.position.x), y, new Color(1, 1, 1), true);
                break;
            case HitText.miss:
                txt.DisplayString("Miss", Util.Int(aimArrow.soPanda.trnMain.position.x), y, new Color(1, 1, 1), true);
                break;
            case HitText.remaining:
                txt.DisplayString("Level " + percent + "% Complete", Util.Int(arrowBar.soMeterStar.trnMain.position.x), main.screenHeight - Util.Int(arrowBar.soMeterStar.trnMain.position.y - 30), new Color(1, 1, 0), true);
                break;
        }
        if (dlg == null)
        {
            dlg = new DialogBox();
            dlg.Init(main);
        }

        for (int i = 0; i < 30; i++)
        {
            if (txt != null)
                for (int j = 0; j < txt.letters.Count; j++)
                {
                    if (txt != null)
                    {
                        SpriteObject so = txt.letters[j];
                        so.MoveYInt(so.trnMain.position.y + 2f, true);
                        Color clr = so.sprMain.color;
                        clr.a = clr.a - 0.034f;
                        so.sprMain.SetColor(clr);
                    }
                }
            if (ht == HitText.remaining)
            {
                yield return new WaitForSeconds(0.08f);
            }
            else
            {
                yield return new WaitForSeconds(0.02f);
            }
        }
        txt.Destroy();
        txt = null;
    }
    #endregion
}
