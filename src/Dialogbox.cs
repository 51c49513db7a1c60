/*
 * Runs the game's scripted screens as coroutines on main: boss and village dialogue, the level-end
 * score card, the death message, enemy intro cards, help bubbles and the upgrade store between
 * levels. ShowSequence and the public entry points start these coroutines. Most of them wait for a
 * tap through DialogWaitCR and WaitForClickCR, then destroy the sprites, buttons and fonts they
 * built. Shared fields such as bf, bf2, soDialog and the store buttons are rebuilt by each screen
 * that uses them. A finished level runs SequenceLevelEndCR, ShowScoreNums, CloseScore and the
 * store, then WaitUpgradeDone resets the level stats and opens the map or a village scene.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Has no Unity component of its own, so every coroutine here is started through main. Init must
/// therefore run before any other method.
/// </summary>
public class DialogBox {
    public Main main;
    SpriteManager smGameObjects;
    SpriteManager smBaddies;
    public BitmapFont bf;
    public BitmapFont bf2;
    public SpriteObject soDialog;
    public SpriteObject soBoss;
    public SpriteObject soDialog2;
    public SpriteObject soArrow;
    public SpriteObject soArrow2;
	public SpriteObject soCongrats;
    public SpriteObject soStars;
    public SpriteObject soScoreGold;
    public SpriteObject soScoreBucks;
    public UIButton btnScoreDone;
    public UIButton btnRank;
    public UIButton btnScoreFB;
    public UIButton btnScoreTW;
    public UIButton btnTrophy;
    public BitmapFont txtTmp1;
    /// <summary>
    /// Fractions from 0 to 1, set by SequenceLevelEndCR. accuracy is hits over hits plus misses,
    /// and healthLeft is tower hit points over their maximum.
    /// </summary>
    float accuracy;
    float healthLeft;
    public string accuracyString;
    /// <summary>
    /// Star rating from 1 to 4, set by SequenceLevelEndCR. It picks the star sprite in
    /// ShowScoreNums and is stored per level when a new best score is saved.
    /// </summary>
    int rating;
    /// <summary>
    /// Per-category parts of the level score. SequenceLevelEndCR scales each by levelModifier, and
    /// every part except accuracy and health is then halved.
    /// </summary>
    int highesthitScore;
    int hitscore;
    int missedscore;
    int accuracyScore;
    int goldScore;
    int pandamaniascore;
    int healthScore;
    int bullseyeScore;
    int airtimeScore;
    int runningScore;
    int shotdownScore;
    int shieldhitScore;
    int towerdamageScore;
    /// <summary>
    /// Sums of the stored best level scores for the current slot. totalscore covers levels 1 to 50,
    /// and each LandNScore covers one block of ten levels. ShowScoreNums submits them to
    /// leaderboards.
    /// </summary>
    long totalscore;
    long Land1Score;
    long Land2Score;
    long Land3Score;
    long Land4Score;
    long Land5Score;
    /// <summary>
    /// Final level score from SequenceLevelEndCR. It is compared with the stored best and formatted
    /// into commaScore.
    /// </summary>
    public int score;
    /// <summary>
    /// Score multiplier from the level's tens digit: 0.5 plus 0.15 per ten levels.
    /// </summary>
    float levelModifier;
    /// <summary>
    /// Score measured against the fixed 1052742 reference and divided back by levelModifier. It is
    /// clamped at 0 and sets the star rating.
    /// </summary>
    float bestScorePercent;
    string strLevelEnd;
    /// <summary>
    /// score with thousands separators, filled in only after the gold count in ShowScoreNums ends.
    /// </summary>
    public string commaScore;
    /// <summary>
    /// Animated counters for the score card. bbDisplay follows goldDisplay as five bucks per whole
    /// 50 gold.
    /// </summary>
    public int goldDisplay;
    public int bbDisplay;
    int bbLast;
    AudioSource asScore;
    /// <summary>
    /// Gold earned this level, which is current gold minus the gold at level start.
    /// </summary>
    int iNewGold;
    /// <summary>
    /// Set by CloseScore. ShowScoreNums polls it every 0.1 s and ends once it is true.
    /// </summary>
    public bool closescore;
    public UIButton btnNormalBuy;
    public UIButton btnFireBuy;
    public UIButton btnIceBuy;
    public UIButton btnLightningBuy;
    public UIButton btnVolleyBuy;
    public UIButton btnTowerBuy;
    public UIButton btnStoreDone;
    public UIButton btnSellAll;
    SpriteObject soUpgrade;
    SpriteObject soUpgradeBackground;
    BitmapFont txtSellAll;
    public UIButton btnStoreFreeBucks;
    public UIButton btnStoreBuyBucks;
    public UIButton btnStoreHeart;
    public UIButton btnStoreHeartBuy;
    public UIButton btnEveryUpgrade;
    public UIButton btnUnlimHearts;
    SpriteObject soStoreBBBalance;
    SpriteObject soStoreHeartBalance;
    SpriteObject soStoreBG;
    public UIButton btnTower;
    SpriteObject soPic;
    public UIButton btnDoneBaddieIntro;
    public UIButton btnSkipBossIntro;
    /// <summary>
    /// Heart pack picked in BuyHearts, kept so ConfirmBuyHeart can finish the purchase after the
    /// yes/no alert is answered.
    /// </summary>
    BuyHeartsList saveHearts;
    int heartBuyCount;
    SpriteObject soUpgradeArrowType;
    SpriteObject soUpgradeCoin;
    SpriteObject soCrown;
    public UIButton btnUpgradeConfirmBuy;
    BitmapFont bfCost;
    /// <summary>
    /// Item and price of the panel last opened by UpgradeBuyClick. ConfirmBuy and ConfirmBuyUpgrade
    /// read them, and BuyHearts overwrites iUpgradePrice with the heart pack price.
    /// </summary>
    public ArrowType atUpgradeType;
    public int iUpgradePrice;
    /// <summary>
    /// Lines of the current store or help text. DialogText and DialogText2 always store their
    /// string here, even when they draw nothing, and UpgradeClearDialog empties all of them.
    /// </summary>
    public string sDlgText1 = "";
    public string sDlgText2 = "";
    public string sDlgText3 = "";
    /// <summary>
    /// Death message built in SequenceLevelDeathCR. It is placed here instead of being drawn
    /// through bf, and cleared after the tap.
    /// </summary>
    public string sDlgDeath = "";
    public string sDlgHint = "";
    /// <summary>
    /// Price of the open upgrade, as text. It is set only while the coin sprite is visible, so
    /// maxed items show no cost.
    /// </summary>
    public string sDlgCost = "";
    public UIButton btnStoreBucks1;
    public UIButton btnStoreBucks2;
    public UIButton btnStoreBucks3;
    public UIButton btnStoreBucks4;
    public UIButton btnStoreBucks5;
    SpriteObject soTopTextBG;
    public UIButton btnStoreHearts1;
    public UIButton btnStoreHearts5;
    public UIButton btnStoreHearts10;
    public UIButton btnStoreHearts25;
    /// <summary>
    /// WaitUpgradeDone polls this flag and sets it back to false once it has seen it.
    /// </summary>
    public bool bUpgradeDone = false;
    int i;
    /// <summary>
    /// Gold added per counting step in ShowScoreNums. The step is picked from the amount earned, so
    /// large totals finish in a similar time.
    /// </summary>
    int goldJump = 10;
    /// <summary>
    /// Six level icons in the upgrade panel. UpgradeClearDialog destroys them and sets them to
    /// null.
    /// </summary>
    public SpriteObject[] soArrows = new SpriteObject[6];
    float fStep;
    /// <summary>
    /// Timeout in seconds for WaitForClickCR, counted from the start of the wait. WaitForClickCR
    /// sets it back to 8 on return, so a new value lasts for a single wait.
    /// </summary>
    public float waitsecs = 8;
    /// <summary>
    /// Number of moves MoveInXCR splits a slide into.
    /// </summary>
    int moveSteps = 15;
    public SpriteObject soVillage;
    public SpriteObject soPanda;
    public SpriteObject soTapContinue;
    /// <summary>
    /// Shared stop signal for every running fireworkCR. Each fireworkCR clears it when it starts.
    /// </summary>
    bool bStopFireWorks = false;

    //-----------------------------------------------------------------------
    public void Init(Main csMain) {
        // Stores main and two of its sprite managers, which are read once here. Everything below
        // depends on these fields.
        main = csMain;
        smGameObjects = main.smGameObjects;
        smBaddies = main.smBaddies;
    }

    public void ShowHelpBubble(string str) {
        // Started on main because this class cannot run coroutines itself. The bubble closes after
        // a tap or the waitsecs timeout.
        main.StartCoroutine(SequenceHelpBubbleCR(str));
    }

    public void ShowBossSequence() {
        // Maps the current land to its boss dialogue. Any other land starts nothing.
        switch (main.gameLevel.gameLand) {
            case GameLand.mountains:
                ShowSequence(DialogSequence.mountainBoss);
                return;
            case GameLand.dunes:
                ShowSequence(DialogSequence.duneBoss);
                return;
            case GameLand.ice:
                ShowSequence(DialogSequence.iceBoss);
                return;
            case GameLand.rockvalley:
                ShowSequence(DialogSequence.rockvalleyBoss);
                return;
            case GameLand.lava:
                ShowSequence(DialogSequence.lavaBoss);
                return;
            default:
                return;
        }
    }

    public void StopAllCoroutines() {
        // Stops every coroutine on main, including ones this class did not start, because all of
        // this class's coroutines run there.
        main.StopAllCoroutines();
    }
    
    public void ShowSequence(DialogSequence ds) {
        // Sprite managers and the border are shown before the switch. A value with no case still
        // leaves them visible.
        main.ShowSpriteManagers();
        main.ShowBorder();
        switch (ds) {
            case DialogSequence.mountainBoss:
                {
                    main.StartCoroutine(SequenceMountainBossCR());
                    break;
                }
            case DialogSequence.mountainVillage:
                {
                    main.StartCoroutine(SequenceMountainVillageEndCR());
                    break;
                }
            case DialogSequence.duneBoss:
                {
                    main.StartCoroutine(SequenceDuneBossCR());
                    break;
                }
            case DialogSequence.duneVillage:
                {
                    main.StartCoroutine(SequenceDuneVillageEndCR());
                    break;
                }
            case DialogSequence.iceBoss:
                {
                    main.StartCoroutine(SequenceIceBossCR());
                    break;
                }
            case DialogSequence.iceVillage:
                {
                    main.StartCoroutine(SequenceIceVillageEndCR());
                    break;
                }
            case DialogSequence.rockvalleyBoss:
                {
                    main.StartCoroutine(SequenceRockValleyBossCR());
                    break;
                }
            case DialogSequence.rockvalleyVillage:
                {
                    main.StartCoroutine(SequenceRockValleyVillageEndCR());
                    break;
                }
            case DialogSequence.lavaBoss:
                {
                    main.StartCoroutine(SequenceLavaBossCR());
                    break;
                }
            case DialogSequence.lavaVillage:
                {
                    main.StartCoroutine(SequenceLavaVillageEndCR());
                    break;
                }
            case DialogSequence.levelEnd:
                {
                    main.StartCoroutine(SequenceLevelEndCR());
                    break;
                }
            case DialogSequence.levelDeath:
                {
                    main.StartCoroutine(SequenceLevelDeathCR());
                    break;
                }
        }

    }

    IEnumerator DialogWaitCR(BitmapFont f) {
        // Clears mouseDown before and after the wait, so the tap that closes a bubble is not left
        // set for the game level. It first lets the font finish typing its text, then waits for a
        // full press and release or the timeout.
        main.gameLevel.mouseDown = false;
        while (f.rendering) {
            // A zero-second wait resumes on a later frame, so this polls once per frame.
            yield return new WaitForSeconds(0.0f);
        }
        yield return main.StartCoroutine(WaitForClickCR());
        main.gameLevel.mouseDown = false;
    }

    void DialogBoss(string str, int height) {
        // Puts the bubble 5 px from the right edge at the given height and tints it dark red. The
        // tail sits 70 px in from the bubble's left and overlaps its bottom by 8 px. Text starts
        // 10 px and 8 px inside the bubble.
        soDialog.MoveXYScreenInt(main.screenWidth - soDialog.texWidth - 5 , height, true);
        soArrow.MoveXYScreenInt(soDialog.screenX + 70 , soDialog.screenY + soDialog.screenHeight - 8, true );
        soDialog.sprMain.SetColor(new Color(0.7f, 0f, 0f));
        soArrow.RotateY(0f, true);
        bf.DisplayString(str, soDialog.screenX + 10, soDialog.screenY + 8, new Color(1f, 1f, 1f), true);
    }
    void DialogPanda(string str, int height) {
        // Mirror of DialogBoss on the left edge: the bubble is at x 5, the tail is flipped 58 px
        // in, and the tint is green. The text uses the same 10 px and 8 px inset.
        soDialog.MoveXYScreenInt(5 , height, true);
        soArrow.MoveXYScreenInt( soDialog.screenX + 58, soDialog.screenY + soDialog.screenHeight - 8, true);
        soArrow.FlipHorizontal(true);
        soDialog.sprMain.Transform();
        soDialog.sprMain.SetColor(new Color(0, 0.6f, 0));
        bf.DisplayString(str, soDialog.screenX + 10, soDialog.screenY + 8, new Color(1, 1, 1), true);
    }

    public void DialogText(string str, float x, float y, bool clear) {
        // The string is stored before the check. soStoreBBBalance exists only while the upgrade
        // store is built, and then nothing is drawn through bf; the text is only kept in
        // sDlgText1.
        sDlgText1 = str;
        if (soStoreBBBalance == null) {
            bf.DisplayString(str, Util.Int(x), Util.Int(y), new Color(1, 1, 1), clear);
        }
    }

    void DialogText2(string str, float x, float y, bool clear) {
        // Same rule as DialogText, using sDlgText2 and bf2.
        sDlgText2 = str;
        if (soStoreBBBalance == null) {
            bf2.DisplayString(str, Util.Int(x), Util.Int(y), new Color(1, 1, 1), clear);
        }
    }

    void DialogPet(string str) {
        // Shows the second bubble at the bottom right, 10 px above the screen bottom, tinted
        // yellow. Its tail sits above the box and 8 px into it, and the text is typed through bf2.
        soDialog2.Show();
        soArrow2.Show();
        bf2.Show();
        soDialog2.MoveXYScreenInt(main.screenWidth - soDialog2.texWidth - 5, main.screenHeight - soDialog2.texHeight - 10, true);
        soArrow2.MoveXYScreenInt(soDialog2.screenX + 35, soDialog2.screenY - soArrow2.screenHeight + 8, true);
        soDialog2.sprMain.SetColor(new Color(0.7f, 0.7f, 0f));
        bf2.DisplayString(str, soDialog2.screenX + 10, soDialog2.screenY + 8, new Color(1, 1, 1), true);
    }



    //Main Sequences****************-----------------------------------------------------------------------

    public void CloseScore() {
		    // Destroys everything SequenceLevelEndCR and ShowScoreNums built, setting each field
		    // to null. A second call before a new score screen would reach null fields.
		    main.Ad_ShowBanner(false);
        // Lets the waiting loop at the end of ShowScoreNums finish.
        closescore = true;
        soCongrats.DestroySprite();
        soCongrats = null;
        soStars.Hide();
        soScoreGold.DestroySprite();
        soScoreGold = null;
        soScoreBucks.DestroySprite();
        soScoreBucks = null;
        btnScoreDone.Destroy();
        btnScoreDone = null;
        btnRank.Destroy();
        btnRank = null;
        btnScoreFB.Destroy();
        btnScoreFB = null;
        btnScoreTW.Destroy();
        btnScoreTW = null;
        btnTrophy.Destroy();
        btnTrophy = null;
        txtTmp1.Destroy();
        txtTmp1 = null;
        main.gameLevel.arrowBar.Show();
        
        if (main.gameLevel.soPandamaniaLevel != null)
        {
            main.gameLevel.soPandamaniaLevel.DestroySprite();
            main.gameLevel.soPandamaniaLevel = null;
        }
        if (main.gameLevel.btnPandamania != null)
        {
            main.gameLevel.btnPandamania.Destroy();
            main.gameLevel.btnPandamania = null;
        }

        
        // Moves the overlay manager far off screen and gives it an empty material, so the
        // congratulations art stops rendering.
        main.smOverlay.transform.position = new Vector3(1000f, 1000f, 1000f);
        main.smOverlay.material = (Material)Resources.Load("matEmpty", typeof(Material));
        main.smOverlay.renderer.material = main.smOverlay.material;

        main.gameAudio.StopSound();

        main.gameLevel.bLoaded = false;
        main.gameLevel.EnableUI(false);
        // Boss levels skip the store. bUpgradeDone is set before WaitUpgradeDone starts, so that
        // coroutine moves on at its first check.
        if (!main.gameLevel.bossLevel) {
            ShowUpgradeScreen();
        } else {
            bUpgradeDone = true;
            main.StartCoroutine(WaitUpgradeDone());
        }
        // Shown only after a normal level once the player has reached beyond level 4.
        if (main.gameLevel.highestLevel > 4 && !main.gameLevel.bossLevel) {
				main.ShowSocialEarnPopup();
        }
        
    }

    public void ShowUpgradeScreen() {
        // Rebuilds bf as a left-justified font with a 230 by 131 box for store text, then builds
        // the store. WaitUpgradeDone then holds until other code sets bUpgradeDone.
        bf = new BitmapFont();
        bf.Init(main);
        bf.CreateAlphaFont(1, 180, 18, 14);
        bf.textJustify = TextJustify.left;
        bf.VCenter = true;
        bf.SetBounds(230, 131); 
        this.InitUpgradeScreen();
        main.StartCoroutine(WaitUpgradeDone());
    }

    IEnumerator SequenceLevelEndCR() {

        // toggle1 alternates the ad shown after levels above 1. When it is 1 and an ad is cached,
        // the level ad plays and the flag goes to 0. Otherwise the flag goes to 1 and the other ad
        // call runs. With ads cached the two calls take turns.
        int show = main.PlayerPrefsCrypt_GetInt("toggle1", 0);
        if (main.gameLevel.level > 1) {
			main.Ad_ShowBanner(true);
            if(show == 1 && main.AdCached) {
                main.Ad_ShowLevel(main.gameLevel.level, "level_end", true);
                main.PlayerPrefsCrypt_SetInt("toggle1", 0);
            } else {
				main.PlayerPrefsCrypt_SetInt("toggle1", 1);
				main.Ad_ShowRevMob(main.gameLevel.level, "level_end");
			}
        }
       
        if (main.playMode == PlayMode.HD)
        {
            // In HD mode, sprite managers are hidden by passing 2 to HideSpriteManagers, before
            // the overlay is set up.
            main.HideSpriteManagers(2);
        }
        
        main.ShowBorder();
        // The overlay manager is brought to z -14 with the congratulations material. CloseScore
        // later undoes both.
        main.smOverlay.transform.position = new Vector3(0, 0, -14);
        main.smOverlay.material = (Material)Resources.Load("matCongrats", typeof(Material));
        main.smOverlay.renderer.material = main.smOverlay.material;

        // Hides the pause button, the optional pandamania widgets, the health bar, the arrow bar
        // and its meters and the gold balance, then disables input while the card is up.
        main.gameLevel.btnPause.Hide();
        if (main.gameLevel.btnPandamania != null) {
            main.gameLevel.btnPandamania.Hide();
        }
        if (main.gameLevel.soPandamaniaLevel != null) {
            main.gameLevel.soPandamaniaLevel.Hide();
        }
        main.gameLevel.soHealthBar.Hide();
        main.gameLevel.soHealthBarBG.Hide();
        main.gameLevel.arrowBar.Hide();
        main.gameLevel.arrowBar.soMeterBG.Hide();
        main.gameLevel.arrowBar.soMeterFG.Hide();
        main.gameLevel.arrowBar.soMeterStar.Hide();
        main.gameLevel.HideGoldBalance(true);
        main.gameLevel.DisableUI();
        main.gameAudio.asMusic.Pause();
        main.gameAudio.PlaySoundWithStop(SoundFX.levelComplete);
        // Levels 10, 20, 30, 40 and 50 each open their own social popup. The loop below waits,
        // checking every 0.1 s, until it closes.
        if (main.gameLevel.level == 10) {
            main.ShowSocialPopup(SocialPopupType.boss1,"");
        }
        if (main.gameLevel.level == 20) {
            main.ShowSocialPopup(SocialPopupType.boss2,"");
        }
        if (main.gameLevel.level == 30) {
            main.ShowSocialPopup(SocialPopupType.boss3,"");
        }
        if (main.gameLevel.level == 40) {
            main.ShowSocialPopup(SocialPopupType.boss4,"");
        }
        if (main.gameLevel.level == 50) {
            main.ShowSocialPopup(SocialPopupType.boss5,"");
        }
        while (main.bSocialPopupVisible) {
			yield return new WaitForSeconds(0.1f);
        }
        // A full-screen 480 by 320 sprite faded in over 50 steps. The score maths below runs only
        // after the fade finishes.
        soCongrats = new SpriteObject();
        soCongrats.Init(main, main.smOverlay);
        soCongrats.CreateSprite("soUpgradeBackground", 480, 320, 0, 0, 0, 0, 1);
        soCongrats.RemoveAlpha(1, true);
        main.storyScreen.fadeSteps = 50;
        yield return main.StartCoroutine(main.storyScreen.FadeInCR(soCongrats));
        // The level is divided as an integer first. Level 23 gives 23 / 10 = 2, so the modifier is
        // 0.5 + 0.3 = 0.8; levels 1 to 9 give 0.5 and level 50 gives 1.25.
        levelModifier = 0.5f + Mathf.Abs(main.gameLevel.level / 10) * 0.15f;
        // Example: 80 hits and 20 misses give 0.8, which accuracyString shows as "80%".
        accuracy = ((float)main.gameLevel.totalhits) /
            ((float)main.gameLevel.misses + (float)main.gameLevel.totalhits);
        healthLeft = ((float)main.gameLevel.towerHitPoints / (float)main.gameLevel.towerHitPointsMax);
        accuracyString = string.Format("{0:0}%", accuracy * 100);
        // The first hit of a combo earns nothing. A best combo of 6 gives 5 × 1032 = 5160 before
        // scaling.
        highesthitScore = (main.gameLevel.highesthits - 1) * 1032;


        hitscore = main.gameLevel.totalhits * 343;
        missedscore = main.gameLevel.misses * 343;

        // Uses accuracy as a percentage: 80% gives 10321 × 80 = 825680. At modifier 0.5 this is
        // 412840, and unlike the other parts it is not halved.
        accuracyScore = Util.Int(10321 * (accuracy * 100));

        healthScore = Util.Int(312 * (healthLeft * 100));
        // Earned gold can be negative if gold ended below startgold, which makes this part
        // negative too.
        goldScore = Util.Int((main.gameLevel.gold - main.gameLevel.startgold) * 52);
        pandamaniascore = Util.Int(main.gameLevel.pandamaniaused * 5000);
        bullseyeScore = Util.Int(main.gameLevel.totalbullseye * 832);
        airtimeScore = Util.Int(main.gameLevel.totalairtimes * 932);
        runningScore = Util.Int(main.gameLevel.totalrunning * 731);
        shotdownScore = Util.Int(main.gameLevel.totalshotdown * 532);
        shieldhitScore = Util.Int(main.gameLevel.totalshieldhits * 632);
        towerdamageScore = Util.Int((main.gameLevel.towerHitPointsMax - main.gameLevel.towerHitPoints) * 211);

        // Accuracy and health are scaled by the modifier only. The other parts are also halved
        // after integer conversion, so each is worth half as much relative to them.
        accuracyScore = Util.Int(accuracyScore * levelModifier);
        healthScore = Util.Int(healthScore * levelModifier);
        highesthitScore = Util.Int(highesthitScore * levelModifier) / 2;
        hitscore = Util.Int(hitscore * levelModifier) / 2;
        missedscore = Util.Int(missedscore * levelModifier) / 2;
        goldScore = Util.Int(goldScore * levelModifier) / 2;
        pandamaniascore = Util.Int(pandamaniascore * levelModifier) / 2;
        bullseyeScore = Util.Int(bullseyeScore * levelModifier) / 2;
        airtimeScore = Util.Int(airtimeScore * levelModifier) / 2;
        runningScore = Util.Int(runningScore * levelModifier) / 2;
        shotdownScore = Util.Int(shotdownScore * levelModifier) / 2;
        shieldhitScore = Util.Int(shieldhitScore * levelModifier) / 2;
        towerdamageScore = Util.Int(towerdamageScore * levelModifier) / 2;
        // Only the terms listed in this sum make up score.
        score = Util.Int(highesthitScore + hitscore + accuracyScore + goldScore + pandamaniascore + bullseyeScore +
            airtimeScore + runningScore + shotdownScore + healthScore);
        // Example: score 300000 at modifier 0.5 gives 300000 / 1052742 ≈ 0.285, then 0.57 after
        // dividing by 0.5. That is 57%, which passes the 40 threshold but not 70, so rating is 2.
        bestScorePercent = (float)score / 1052742 / levelModifier;
        if (bestScorePercent < 0) {
            bestScorePercent = 0;
        }
        // Thresholds of 40, 70 and 90 percent give 2, 3 and 4 stars. Anything lower keeps 1.
        rating = 1;
        if (Util.Int(bestScorePercent * 100) >= 0) {
            rating = 1;
        }
        if (Util.Int(bestScorePercent * 100) >= 40) {
            rating = 2;
        }
        if (Util.Int(bestScorePercent * 100) >= 70) {
            rating = 3;
        }
        if (Util.Int(bestScorePercent * 100) >= 90) {
            rating = 4;
        }
        // Font for score text. It is not drawn here, and CloseScore destroys it.
        txtTmp1 = new BitmapFont();
        txtTmp1.Init(main);
        txtTmp1.CreateAlphaFont(1, 180, 18, 14);
        txtTmp1.typeSpeed = 0;
        txtTmp1.textJustify = TextJustify.center;
        txtTmp1.VCenter = true;


        // Keys are slot, then level number, then field name, all concatenated. Slot 1 and level 12
        // give "112score". A missing best score reads as 0.
        int prevScore = main.PlayerPrefsCrypt_GetInt(string.Empty + main.slot + main.gameLevel.level + "score" ,0);
        // Every per-level stat is rewritten only when this run beats the stored best. The stored
        // stats therefore always describe the best-scoring run.
        if (score > prevScore) {
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + main.gameLevel.level + "highesthit" , main.gameLevel.highesthits);
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + main.gameLevel.level + "totalhits" , main.gameLevel.totalhits);
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + main.gameLevel.level + "totalmisses" , main.gameLevel.misses);
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + main.gameLevel.level +"hits" , main.gameLevel.totalhits);
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + main.gameLevel.level +"accuracy" , Util.Int(accuracy * 100));
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + main.gameLevel.level + "healthLeft" , Util.Int(healthLeft * 100));
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + main.gameLevel.level +"gold" , (main.gameLevel.gold - main.gameLevel.startgold));
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + main.gameLevel.level +"pandamanias" , main.gameLevel.pandamaniaused);
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + main.gameLevel.level + "totalbullseyes" , main.gameLevel.totalbullseye);
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + main.gameLevel.level + "totalairtimes" , main.gameLevel.totalairtimes);
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + main.gameLevel.level + "totalrunning" , main.gameLevel.totalrunning);
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + main.gameLevel.level + "totalshotdown" , main.gameLevel.totalshotdown);
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + main.gameLevel.level + "totalblocked" , main.gameLevel.totalshieldhits);
            // Stores the percentage of tower health lost. 30 of 40 hit points left is 75%, so 25
            // is stored.
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + main.gameLevel.level + "towerdamage" , 100 - Util.Int(((float)main.gameLevel.towerHitPoints / (float)main.gameLevel.towerHitPointsMax) * 100));
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + main.gameLevel.level + "score" , score);
            main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + main.gameLevel.level + "rating" , rating);
        }
        // Sums the best scores of all 50 levels. -1 marks a level with no stored score, and such
        // levels add nothing.
        totalscore = 0;
        Land1Score = 0;
        Land2Score = 0;
        Land3Score = 0;
        Land4Score = 0;
        Land5Score = 0;
        int levelScore;
        for (int i = 1; i <= 50; i++) {
            levelScore = main.PlayerPrefsCrypt_GetInt(string.Empty + main.slot + i + "score" , -1);
            if (i >= 1 && i <= 10 && levelScore != -1) {
                Land1Score += levelScore;
            }
            if (i >= 11 && i <= 20 && levelScore != -1) {
                Land2Score += levelScore;
            }
            if (i >= 21 && i <= 30 && levelScore != -1) {
                Land3Score += levelScore;
            }
            if (i >= 31 && i <= 40 && levelScore != -1) {
                Land4Score += levelScore;
            }
            if (i >= 41 && i <= 50 && levelScore != -1) {
                Land5Score += levelScore;
            }
            if (levelScore != -1) {
                totalscore += levelScore;
            }
        }
        // ShowScoreNums keeps running until CloseScore sets closescore, so this coroutine lasts as
        // long as the score card.
        yield return main.StartCoroutine(ShowScoreNums(1));
    }

    IEnumerator ShowScoreNums(int page) {
        // Both sprites are created on the overlay manager, and both managers are re-sorted so the
        // new sprites draw in order.
        iNewGold = main.gameLevel.gold - main.gameLevel.startgold;
        soScoreGold = new SpriteObject();
        soScoreGold.Init(main, main.smOverlay);
        soScoreGold.CreateSprite("soScoreGold", 54, 54, 000, 384, 93, 115, 5);
        soScoreBucks = new SpriteObject();
        soScoreBucks.Init(main, main.smOverlay);
        soScoreBucks.CreateSprite("soScoreBucks", 76, 58, 055, 384, 251, 111, 5);
        main.smOverlay.SortDrawingOrder();
        main.smUI.SortDrawingOrder();
        commaScore = string.Empty;

        goldDisplay = 0;

        bbLast = 0;
        yield return new WaitForSeconds(0.5f);
        // Other code can set bGoldCounting to false to stop the count early. It is set back to
        // true after the loop.
        main.gameLevel.bGoldCounting = true;
        // Step size grows with the amount earned. Under 500 gives 5, under 1000 gives 10, under
        // 2000 gives 15, under 3000 gives 20, and otherwise 25. For example, 1500 gold counts 15
        // per step, which is 100 steps of about 0.02 s.
        goldJump = 25;
        if (iNewGold < 500) {
            goldJump = 5;
        } else {
            if (iNewGold < 1000) {
                goldJump = 10;
            } else {
                if (iNewGold < 2000) {
                    goldJump = 15;
                } else {
                    if (iNewGold < 3000) {
                        goldJump = 20;
                    }
                }
            }
        }
        float fTime = main.time;
        // Bucks are granted in full before the animation, using integer division: 730 gold gives
        // 730 / 50 = 14, times 5 is 70 bucks. The loop below changes only goldDisplay and
        // bbDisplay.
        main.BucksAdd(iNewGold / 50 * 5);
        bool bFastCountOverride = false;
        bFastCountOverride = true;
        while (goldDisplay < iNewGold) {
            // With bFastCountOverride set, the first branch is always taken. It waits 0.02 s per
            // step and leaves early once bGoldCounting is false.
            if (!main.bAdsEnabled || Application.isEditor || bFastCountOverride) {
                if (main.gameLevel.bGoldCounting == false) {
                    break;
                }
            } else {
                yield return new WaitForSeconds(0.04f);
            }
            yield return new WaitForSeconds(0.02f);

            // Clamped so the last step lands exactly on iNewGold even when the amount is not a
            // multiple of goldJump.
            goldDisplay = goldDisplay + goldJump;
            if (goldDisplay > iNewGold) {
                goldDisplay = iNewGold;
            }
            bbDisplay = goldDisplay / 50 * 5;
            if (bbLast != bbDisplay) {
                bbLast = bbDisplay;
            }
            // main.time gates the counting sound to at most one play every 0.05 s, however short
            // the steps are.
            if (main.time > fTime) {
                fTime = main.time + 0.05f;
                main.gameAudio.PlaySound(SoundFX.scoreCount3);
            }
        }
        // After the loop the counters are snapped to their final values, which also covers a count
        // that stopped early.
        main.gameLevel.bGoldCounting = true;
        goldDisplay = iNewGold;
        bbDisplay = goldDisplay / 50 * 5;
        commaScore = this.AddCommas(score);
        soStars = new SpriteObject();
        soStars.Init(main, main.smUI);
        // Each rating selects a star strip 59 px further left in the texture: 337, 278, 219 or
        // 160.
        switch (rating) {
            case 1:
                soStars.CreateSprite("star", 59, 26, 337, 456, 360, 205, 10);
                break;
            case 2:
                soStars.CreateSprite("star", 59, 26, 278, 456, 360, 205, 10);
                break;
            case 3:
                soStars.CreateSprite("star", 59, 26, 219, 456, 360, 205, 10);
                break;
            case 4:
                soStars.CreateSprite("star", 59, 26, 160, 456, 360, 205, 10);
                break;
        }
        main.Flurry_Log("LevelComplete", main.gameLevel.level.ToString(), rating.ToString());
        main.gameLevel.gameFeedback.Pulsate(soStars, 3, 100000, true, true);

        // All five buttons are created, but only the done button stays visible. The other four are
        // hidden just after.
        btnScoreDone = new UIButton();
        btnScoreDone.Init(main, main.smOverlay, "done");
        btnScoreDone.CreateNormal(118, 54, 273, 321, 331, 268, 10);
        btnRank = new UIButton();
        btnRank.Init(main, main.smOverlay, "btnRankOF");
        btnRank.CreateNormal(54, 54, 132, 321, 35, 268, 10);
        btnScoreFB = new UIButton();
        btnScoreFB.Init(main, main.smOverlay, "btnScoreFB");
        btnScoreFB.CreateNormal(54, 54, 000, 321, 35, 268, 10);
        btnScoreTW = new UIButton();
        btnScoreTW.Init(main, main.smOverlay, "btnScoreTW");
        btnScoreTW.CreateNormal(54, 54, 066, 321, 99, 268, 10);
        btnTrophy = new UIButton();
        btnTrophy.Init(main, main.smOverlay, "btnTrophy");
        btnTrophy.CreateNormal(54, 54, 198, 321, 99, 268, 10);
        btnScoreFB.Hide();
        btnScoreTW.Hide();
        btnRank.Hide();
        btnTrophy.Hide();
        main.smOverlay.SortDrawingOrder();
        main.smUI.SortDrawingOrder();
        long LandScore = 0;
        Main.Leaderboards landLBID = Main.Leaderboards.none;
        // Picks the leaderboard and land sum for the current land. Other lands submit 0 under
        // Leaderboards.none.
        switch (main.gameLevel.gameLand) {
            case GameLand.mountains:
                landLBID = Main.Leaderboards.Mountains1;
                LandScore = Land1Score;
                break;
            case GameLand.dunes:
                landLBID = Main.Leaderboards.Dunes1;
                LandScore = Land2Score;
                break;
            case GameLand.ice:
                landLBID = Main.Leaderboards.Ice1;
                LandScore = Land3Score;
                break;
            case GameLand.rockvalley:
                landLBID = Main.Leaderboards.RockValley1;
                LandScore = Land4Score;
                break;
            case GameLand.lava:
                landLBID = Main.Leaderboards.Lava1;
                LandScore = Land5Score;
                break;
        }
        main.OF_SubmitScore(landLBID, LandScore);
        main.OF_SubmitScore(Main.Leaderboards.Total1, totalscore);
        // These lifetime totals come from the per-level best-run stats saved above, not from this
        // run's raw numbers.
        long lTotal = GetAggregateTotal("totalbullseyes");
        main.OF_SubmitScore(Main.Leaderboards.BullseyeTotal, lTotal);
        lTotal = GetAggregateTotal("totalairtimes");
        main.OF_SubmitScore(Main.Leaderboards.AirTimeTotal, lTotal);
        lTotal = GetAggregateTotal("totalrunning");
        main.OF_SubmitScore(Main.Leaderboards.RunningTotal, lTotal);
        lTotal = GetAggregateTotal("totalshotdown");
        main.OF_SubmitScore(Main.Leaderboards.ShotDownTotal, lTotal);
        lTotal = GetAggregateTotal("pandamanias");
        main.OF_SubmitScore(Main.Leaderboards.PandaManiasUsed, lTotal);
        lTotal = GetAggregateTotal("gold");
        main.OF_SubmitScore(Main.Leaderboards.GoldEarned, lTotal);
        main.OF_SubmitScore(Main.Leaderboards.BestHitCombo, main.gameLevel.highesthits);
        main.AppRaterUpdate(main.gameLevel.bossLevel,false);
        // Keeps the coroutine alive until CloseScore runs, so SequenceLevelEndCR does not end
        // while the card is shown.
        while (closescore == false) {
            yield return new WaitForSeconds(0.1f);
        }
    }

    long GetAggregateTotal(string field) {
        // Sums one stored per-level stat over levels 1 to 50 of the current slot. Missing keys
        // read as -1 and are skipped along with zeros, so only positive values count.
        int levelValue = 0;
        long lTotal = 0;
        for (int z = 1; z <= 50; z++) {
            levelValue = main.PlayerPrefsCrypt_GetInt(string.Empty + main.slot + z + field, -1);
            if (levelValue > 0) {
                lTotal += levelValue;
            }
        }
        return lTotal;
    }

    public string AddCommas(int integer) {
        // Walks the digits from the right and puts a comma before every third one, then reverses
        // the result. Example: 1234567 becomes "765,432,1", then "1,234,567". Numbers of three
        // digits or fewer come back unchanged.
        string x = string.Empty + integer;
        string result = string.Empty;
        for (int i = 0; i < x.Length; i++) {
            if (i == 3 || i == 6 || i == 9 || i == 12 || i == 15) {
                result = result + ",";
            }
            result = result + x[x.Length - i - 1];
        }
        x = string.Empty;
        for (int i = 0; i < result.Length; i++) {
            x = x + result[result.Length - i - 1];
        }
        return x; ;
    }

    void DestroyScoreNums() {
    }

    public IEnumerator ScorePulse(BitmapFont f, int pulseLevel) {
        // Hides every letter, then reveals them one at a time with a click sound. With pulseLevel
        // 4 each letter grows to 1.25, 1.5, 1.75 and 2.0 in 0.005 s steps, then snaps back to 1.
        int i = 0;
        while (i < f.letters.Count) {
            SpriteObject s = f.letters[i];
            s.Hide();
            i++;
        }
        for (int i2 = 0; i2 < f.letters.Count; i2++) {
            SpriteObject s = f.letters[i2];
            s.Show();
            main.gameAudio.PlaySound(SoundFX.arrowClick);
            for (int i3 = 1; i3 <= pulseLevel; i3++) {
                s.SetSize2(1.0f + i3 * (1.0f / pulseLevel), 1.0f + i3 * (1.0f / pulseLevel));
                yield return new WaitForSeconds(0.005f);
            }
            s.SetSize2(1f, 1f);
        }
    }

    private BitmapFont CreateScoreFont() {
        // Same glyph sheet as the other fonts, right-aligned with no typing delay.
        BitmapFont f = new BitmapFont();
        f.Init(main);
        f.CreateAlphaFont(1, 180, 18, 14);
        f.typeSpeed = 0;
        f.textJustify = TextJustify.right;
        f.VCenter = true;
        return f;
    }
    IEnumerator AddGold(int ammount) {
        // Adds gold in steps of 4 every 0.02 s until at least ammount has been added, with a sound
        // every second step. The gold is saved under the slot's "gold" key only at the end.
        int total = 0;
        while (total < ammount) {
            total = total + 4;
            main.gameLevel.gold = main.gameLevel.gold + 4;
            yield return new WaitForSeconds(0.02f);
            if (total % 8 == 0) {
                main.gameAudio.PlaySound(SoundFX.scoreCount3);
            }
        }
        //save gold
        main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "gold", main.gameLevel.gold);
    }
    IEnumerator crAddBucks(int ammount) {
        // Adds one buck every 0.04 s with a sound every second buck. 25 bucks take about a second.
        // BucksChange(0) is called once at the end.
        int total = 0;
        while (total < ammount) {
            total = total + 1;
            main.bullseyeBucks = main.bullseyeBucks + 1;
            yield return new WaitForSeconds(0.04f);
            if (total % 2 == 0) {
                main.gameAudio.PlaySound(SoundFX.scoreCount3);
            }
        }
        main.BucksChange(0);
    }
    void InitUpgradeScreen() {
        // Starts with empty text fields so nothing from the score or earlier screens shows in the
        // store.
        sDlgText1 = string.Empty;
        sDlgText2 = string.Empty;
        main.ShowSpriteManagers(2);
        // In HD mode the tower is moved to y 100, and the background manager is shrunk to half
        // size and lifted to y 320.
        if (main.playMode == PlayMode.HD)
        {
            main.gameLevel.soTower.MoveXYScreenInt(0, 100, true);
            main.smBackground.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
            main.smBackground.transform.position = new Vector3(0f, 320f, 10f);
        }
        main.gameLevel.soBackground.Show();

        // The overlay manager returns to z -16 with the store material, the reverse of
        // CloseScore's parking.
        main.smOverlay.transform.position = new Vector3(0, 0, -16);
        main.smOverlay.material = (Material)Resources.Load("matStoreUI", typeof(Material));
        main.smOverlay.renderer.material = main.smOverlay.material;
        main.gameAudio.MusicPlay();
        main.gameLevel.bUpgrading = true;

        // Hides the panda, the HUD, the FPS readout, the gold coin and the clouds, then resets the
        // arrow bar for shop use.
        main.gameLevel.aimArrow.HidePanda();
        main.gameLevel.btnPause.Hide();
        main.gameLevel.soHealthBarBG.Hide();
        main.gameLevel.soHealthBar.Hide();
        main.gameLevel.arrowBar.soMeterStar.Hide();
        main.gameLevel.arrowBar.soMeterBG.Hide();
        main.gameLevel.arrowBar.soMeterFG.Hide();
        main.gameLevel.arrowBar.soMeterCap.Hide();
        main.HideFPS(true);
        main.gameLevel.soGoldCoin.Hide();
        main.gameLevel.HideClouds();
        main.gameLevel.arrowBar.ResetStates(true);

        // Each of the five arrow buttons is forced to its unselected look. In HD mode each moves
        // to the same height as the arrow bar background.
        for (int i = 0; i < 5; i++) {
            main.gameLevel.arrowBar.btnArrows[i].hidden = false;
            main.gameLevel.arrowBar.btnArrows[i].soSelected.Hide();
            main.gameLevel.arrowBar.btnArrows[i].soNormal.Show();
            main.gameLevel.arrowBar.btnArrows[i].soNormal.sprMain.Transform();
            if (main.playMode == PlayMode.HD) {
                
                main.gameLevel.arrowBar.btnArrows[i].soNormal.MoveYInt(main.screenHeight - 295 , true);
            }

        }
        if (main.playMode == PlayMode.HD) {
            main.gameLevel.arrowBar.soArrowBG.MoveYInt(main.screenHeight - 295, true);
        }
        
        // Buy buttons for the five arrow types share one texture cell and sit in a row at x 9, 57,
        // 105, 152 and 202. IncreaseMouseRect enlarges their tap areas.
        btnNormalBuy = new UIButton();
        btnNormalBuy.Init(main, smGameObjects, "btnNormalBuy");
        btnNormalBuy.CreateNormal(46, 32, 931, 184, 009 , main.screenHeight-70, 3);
        btnNormalBuy.soNormal.IncreaseMouseRect(0.1f);

        btnFireBuy = new UIButton();
        btnFireBuy.Init(main, smGameObjects, "btnFireBuy");
        btnFireBuy.CreateNormal(46, 32, 931, 184, 057, main.screenHeight - 70, 3);
        btnFireBuy.soNormal.IncreaseMouseRect(0.1f);

        btnIceBuy = new UIButton();
        btnIceBuy.Init(main, smGameObjects, "btnIceBuy");
        btnIceBuy.CreateNormal(46, 32, 931, 184, 105, main.screenHeight - 70, 3);
        btnIceBuy.soNormal.IncreaseMouseRect(0.1f);

        btnLightningBuy = new UIButton();
        btnLightningBuy.Init(main, smGameObjects, "btnLightningBuy");
        btnLightningBuy.CreateNormal(46, 32, 931, 184, 152, main.screenHeight - 70, 3);
        btnLightningBuy.soNormal.IncreaseMouseRect(0.1f);

        btnVolleyBuy = new UIButton();
        btnVolleyBuy.Init(main, smGameObjects, "btnVolleyBuy");
        btnVolleyBuy.CreateNormal(46, 32, 931, 184, 202, main.screenHeight - 70, 3);
        btnVolleyBuy.soNormal.IncreaseMouseRect(0.1f);

        btnTowerBuy = new UIButton();
        btnTowerBuy.Init(main, smGameObjects, "btnTowerBuy");
        btnTowerBuy.CreateNormal(46, 32, 931, 184, 8, 51, 3);
        btnTowerBuy.soNormal.IncreaseMouseRect(0.1f);

        btnTower = new UIButton();
        btnTower.Init(main, main.smUI, "btnTower");
        btnTower.CreateNormal(42, 38, 439, 001, 007, 077, 10);
        btnTower.soNormal.IncreaseMouseRect(0.1f);
        if (main.playMode == PlayMode.HD)
        {
            btnTower.soNormal.MoveYInt(main.screenHeight - 295, true);
            main.gameLevel.soGoldCoin.MoveXYScreenInt(445, 3, true);
            main.gameLevel.bitmapFont.currentNum = string.Empty;
        }

        soUpgrade = new SpriteObject();
        soUpgrade.Init(main, main.smUI);
        soUpgrade.CreateSprite("soStoreHeading", 116, 30, 320, 141, 185, 22 + 1, 3);

        main.gameLevel.soBackground.RemoveAlpha(0.6f, false);
        main.gameLevel.UpgradeTowerMove();
        soUpgradeBackground = new SpriteObject();
        soUpgradeBackground.Init(main, smGameObjects);
        soUpgradeBackground.CreateSprite("soUpgradeBackground", 243, 154, 252, 334, 120, 075, 1);
        btnStoreDone = new UIButton();
        btnStoreDone.Init(main, smGameObjects, "btnStoreDone");
        btnStoreDone.CreateNormal(120, 46, 001, 465, 355, 270, 3);

        btnStoreBuyBucks = new UIButton();
        btnStoreBuyBucks.Init(main, main.smOverlay, "btnStoreBuyBucks");
        btnStoreBuyBucks.CreateNormal(114, 78, 321, 079, 366, 078, 3);

        btnStoreFreeBucks = new UIButton();
        btnStoreFreeBucks.Init(main, main.smOverlay, "btnStoreFreeBucks");
        btnStoreFreeBucks.CreateNormal(94, 72, 111, 148, 376, 158, 3);

        // Once this sprite exists, DialogText and DialogText2 stop drawing and only store their
        // strings.
        soStoreBBBalance = new SpriteObject();
        soStoreBBBalance.Init(main, main.smOverlay);
        soStoreBBBalance.CreateSprite("soStoreBBBalance", 036, 030, 454, 043, 440, 4, 1);

        soStoreHeartBalance = new SpriteObject();
        soStoreHeartBalance.Init(main, main.smOverlay);
        soStoreHeartBalance.CreateSprite("soStoreHeartBalance", 024, 024, 211, 132, 008, 007, 1);

        btnStoreHeartBuy = new UIButton();
        btnStoreHeartBuy.Init(main, smGameObjects, "btnStoreHeartBuy");
        btnStoreHeartBuy.CreateNormal(46, 32, 931, 184, 061, 51, 3);
        btnStoreHeartBuy.soNormal.IncreaseMouseRect(0.1f);

        btnStoreHeart = new UIButton();
        btnStoreHeart.Init(main, main.smOverlay, "btnStoreHeart");
        btnStoreHeart.CreateNormal(40, 40, 454, 001, 063, 075, 10);
        btnStoreHeart.soNormal.IncreaseMouseRect(0.1f);

        btnEveryUpgrade = new UIButton();
        btnEveryUpgrade.Init(main, main.smOverlay, "btnEveryUpgrade");
        btnEveryUpgrade.CreateNormal(37, 38, 045, 148, 132, 179, 10);
        btnEveryUpgrade.soNormal.IncreaseMouseRect(0.2f);

        btnUnlimHearts = new UIButton();
        btnUnlimHearts.Init(main, main.smOverlay, "btnUnlimHearts");
        btnUnlimHearts.CreateNormal(37, 38, 004, 148, 250, 179, 10);
        btnUnlimHearts.soNormal.IncreaseMouseRect(0.2f);

        // These two buttons stay hidden on a first playthrough and appear only once highestLevel
        // is above 1.
        btnEveryUpgrade.Hide();
        btnUnlimHearts.Hide();

        // One-time free bucks: 25 on level 1 and 50 on level 4. Each is guarded by its own flag.
        // The keys have no slot prefix, so each gift is given once across all slots. The balance
        // sprite springs in from triple size instead of sliding.
        if (main.gameLevel.level == 1 && main.PlayerPrefsCrypt_GetInt("bStoreFreeGold" , 0) == 0) {
            main.AlertShow("Free Bucks!", "Here's 25 Bucks, buy your first tower upgrade!", AlertType.ok, AlertState.none);
            main.PlayerPrefsCrypt_SetInt("bStoreFreeGold", 1);
            main.gameAudio.PlaySound(SoundFX.buy);
            main.StartCoroutine(crAddBucks(25));
            Hashtable ht = new Hashtable();
            ht.Add("scale", new Vector3(3, 3));
            ht.Add("time", 1.5f);
            ht.Add("delay", 0.1f);
            ht.Add("easetype", iTween.EaseType.easeOutElastic);
            iTween.ScaleFrom(soStoreBBBalance.trnMain.gameObject, ht);
        } else if (main.gameLevel.level == 4 && main.gameLevel.highestLevel >= 4 && main.PlayerPrefsCrypt_GetInt("bStoreFreeGold2" , 0) == 0) {
            main.AlertShow("Free Bucks!", "Here's 50 Bucks, buy Standard Arrow upgrade!", AlertType.ok, AlertState.none);
            main.PlayerPrefsCrypt_SetInt("bStoreFreeGold2" , 1);
            main.gameAudio.PlaySound(SoundFX.buy);
            main.StartCoroutine(crAddBucks(50));
            Hashtable ht = new Hashtable();
            ht.Add("scale", new Vector3(3, 3));
            ht.Add("time", 1.5f);
            ht.Add("delay", 0.1f);
            ht.Add("easetype", iTween.EaseType.easeOutElastic);
            iTween.ScaleFrom(soStoreBBBalance.trnMain.gameObject, ht);
        } else {
            SlideIn(soStoreBBBalance, true);
        }
        if (main.gameLevel.highestLevel > 1) {
          btnEveryUpgrade.Show();
          btnUnlimHearts.Show();
        }
        // Because soStoreBBBalance now exists, this prompt is only stored in sDlgText2.
        DialogText2("Touch the icon of the item you would like to upgrade or buy.", 135, 85, true);
        // Swaps each buy button to its maxed or normal look before the buttons slide in.
        GreyOutUpgradeBuy();
        // Items marked true slide from the right. soUpgrade slides vertically from above the
        // screen, and the rest come from the left.
        SlideIn(btnStoreDone.soNormal, true);
        SlideIn(main.gameLevel.soTower, false);
        main.gameLevel.arrowBar.soArrowBG.Show();
        SlideIn(main.gameLevel.arrowBar.soArrowBG, false);
        for (int i = 0; i < 5; i++) {
            SlideIn(main.gameLevel.arrowBar.btnArrows[i].soNormal, false);
        }
        SlideIn(btnNormalBuy.soNormal, false);
        SlideIn(btnFireBuy.soNormal, false);
        SlideIn(btnIceBuy.soNormal, false);
        SlideIn(btnLightningBuy.soNormal, false);
        SlideIn(btnVolleyBuy.soNormal, false);
        SlideIn(btnTowerBuy.soNormal, false);

        SlideIn(btnTower.soNormal, false);
        SlideIn(btnStoreHeartBuy.soNormal, false);
        SlideIn(btnStoreHeart.soNormal, false);

        SlideIn(btnStoreBuyBucks.soNormal, true);
        SlideIn(btnStoreFreeBucks.soNormal, true);
        SlideIn(soUpgrade, true, true);
    }

    public void IAP_Update() {
    }

    void SlideIn(SpriteObject spr, bool bRightSide) {
        SlideIn(spr, bRightSide, false);
    }
    void SlideIn(SpriteObject spr, bool bRightSide, bool bVertical) {
        // iTween.MoveFrom animates from the computed off-screen point back to the sprite's current
        // position. It takes 0.5 s after a 0.1 s delay, easing out.
        Hashtable ht = new Hashtable();
        Vector3 newPos = spr.trnMain.position;

        if (!bVertical) {
            if (bRightSide)//right side
            {
                newPos = new Vector3(main.screenWidth + spr.screenWidth, newPos.y, newPos.z); //offscreen right
            } else {
                newPos = new Vector3(-spr.screenWidth, newPos.y, newPos.z); //offscreen left
            }
        } else {
            if (bRightSide)//right side
            {
                newPos = new Vector3(newPos.x, main.screenHeight + spr.screenHeight, newPos.z); //offscreen top
            } else {
                newPos = new Vector3(newPos.x, 0 - spr.screenHeight, newPos.z); //offscreen bottom
            }

        }
        ht.Add("position", newPos);
        ht.Add("time", 0.5f);
        ht.Add("delay", 0.1f);
        ht.Add("easetype", iTween.EaseType.easeOutQuad);
        iTween.MoveFrom(spr.trnMain.gameObject, ht);
    }

    void DestroyUpgradeScreen() {
        // UpgradeClearDialog runs first because it calls Hide on btnEveryUpgrade and
        // btnUnlimHearts. Those buttons are destroyed and set to null later in this method.
        UpgradeClearDialog();
        btnNormalBuy.Destroy();
        btnNormalBuy = null;

        btnIceBuy.Destroy();
        btnIceBuy = null;
        btnFireBuy.Destroy();
        btnFireBuy = null;
        btnLightningBuy.Destroy();
        btnLightningBuy = null;
        btnVolleyBuy.Destroy();
        btnVolleyBuy = null;
        btnTowerBuy.Destroy();
        btnTowerBuy = null;

        btnStoreDone.Destroy();
        btnStoreDone = null;
        btnTower.Destroy();
        btnTower = null;

        soUpgrade.DestroySprite();
        soUpgrade = null;
        soUpgradeBackground.DestroySprite();
        soUpgradeBackground = null;
        btnStoreBuyBucks.Destroy();
        btnStoreBuyBucks = null;
        btnStoreFreeBucks.Destroy();
        btnStoreFreeBucks = null;
        soStoreBBBalance.DestroySprite();
        soStoreBBBalance = null;
        soStoreHeartBalance.DestroySprite();
        soStoreHeartBalance = null;
        btnStoreHeart.Destroy();
        btnStoreHeart = null;
        btnStoreHeartBuy.Destroy();
        btnStoreHeartBuy = null;
        btnEveryUpgrade.Destroy();
        btnEveryUpgrade = null;
        btnUnlimHearts.Destroy();
        btnUnlimHearts = null;
    }

    public void UpgradeUpdateBucks() {
    }

    public void UpgradeUpdateHearts() {
    }

    IEnumerator SequenceLevelDeathCR() {
        // Stops input, music, enemies and arrows before building the centred message box. It is
        // 244 by 74, so it is offset by half of each dimension.
        main.gameLevel.DisableUI();
        main.gameAudio.MusicStop();
        main.gameAudio.PlaySoundWithStop(SoundFX.gameOver);
        main.BaddiesClear(false);
        main.ArrowsClear(false);
        bf = new BitmapFont();
        bf.Init(main);
        bf.CreateAlphaFont(1, 180, 18, 14);
        bf.SetBounds(214, 54);
        bf.textJustify = TextJustify.center;
        bf.VCenter = true;
        soDialog = new SpriteObject();
        soDialog.Init(main, smGameObjects);
        soDialog.CreateSprite("soDialogBox", 244, 74, 252, 185, main.screenWidth / 2 - 122, main.screenHeight / 2 - 37, 10);
        smGameObjects.SortDrawingOrder();
        soDialog.sprMain.SetColor(new Color(0, 0.6f, 0));
        // On a normal level the game level's percentcomplete is shown. On a boss level the percent
        // is the first boss's damage taken: 300 of 1000 hit points left gives 70.
        if (!main.gameLevel.bossLevel) {
            sDlgDeath = "After a valiant effort, your tower falls " + main.gameLevel.percentcomplete + "% into the\nbattle...";
        } else {
            int percent = 0;
            for (int n = 0; n < main.baddieList.Count; n++) {
                Baddie baddie = (Baddie)main.baddieList[n];
                if (baddie.boss) {
                    percent = 100 - Util.Int(((float)baddie.hitpoints / (float)baddie.maxhitpoints) * 100);
                    break;
                }
            }
            sDlgDeath = "After a valiant effort, your tower falls " + percent + "% into the\nbattle...";
        }
        // Same conversion as the level-end bucks: 5 bucks per whole 50 gold earned. A loss below
        // 50 gold earned adds nothing and leaves the message unchanged.
        int earnedGold = main.gameLevel.gold - main.gameLevel.startgold;
        int newBucks = earnedGold / 50 * 5;
        if (newBucks > 0) {
            main.BucksAdd(newBucks);
            sDlgDeath = sDlgDeath + string.Format("You still earned {0} bucks!", newBucks);
        }
        SlideIn(soDialog, true);
        // Reset to 8 so the message closes after a tap or 8 seconds.
        waitsecs = 8;
        yield return main.StartCoroutine(DialogWaitCR(bf));
        yield return new WaitForSeconds(0.05f);
        // Pandamania widgets are removed here because the death path never reaches CloseScore.
        if (main.gameLevel.soPandamaniaLevel != null) {
            main.gameLevel.soPandamaniaLevel.DestroySprite();
            main.gameLevel.soPandamaniaLevel = null;
        }
        if (main.gameLevel.btnPandamania != null) {
            main.gameLevel.btnPandamania.Destroy();
            main.gameLevel.btnPandamania = null;
        }
        sDlgDeath = string.Empty;
        soDialog.DestroySprite();
        soDialog = null;
        bf.Destroy();
        bf = null;
        main.gameAudio.StopSound();
        // Marks the level unloaded and re-enables input before the game-over screen takes over.
        main.gameLevel.bLoaded = false;
        main.gameLevel.EnableUI(false);
        main.ShowGameOver();
        yield return new WaitForSeconds(0.05f);
    }

    public IEnumerator SequenceBaddieIntroCR(BaddieType bt) {
        // HD screens are wider, so the whole card moves 220 px right.
        int xOff = 0;
        if (main.playMode == PlayMode.HD) {
            xOff = 220;
        }
        main.ShowCursor(true);
        // Pauses the game and hides the clouds, the pause button and the aim arrow while the card
        // is up.
        main.gameLevel.paused = true;
        main.gameLevel.soCloud1.Hide();
        main.gameLevel.soCloud2.Hide();
        main.gameLevel.soCloud3.Hide();
        main.gameLevel.btnPause.Hide();
        main.gameLevel.aimArrow.HideAimArrow();
        // The three managers' depths are rearranged while the card is open. CloseBaddieIntro
        // restores -7, -9 and -15, so the two methods must stay paired.
        smBaddies.transform.position = new Vector3(0, 0, -9);
        smGameObjects.transform.position = new Vector3(0, 0, -15);
        main.smUI.transform.position = new Vector3(0, 0, -7);
        soUpgradeBackground = new SpriteObject();
        soUpgradeBackground.Init(main, main.smUI);
        soUpgradeBackground.CreateSprite("soUpgradeBackground", 368, 188, 0, 214, 95 + xOff, 50, 0);
        btnDoneBaddieIntro = new UIButton();
        btnDoneBaddieIntro.Init(main, smGameObjects, "btnDoneBaddieIntro");
        btnDoneBaddieIntro.CreateNormal(119, 46, 1, 465, 300 + xOff, 195, 20);
        // The button, picture and font all hang from the card's transform, so the single ScaleFrom
        // below grows them together.
        btnDoneBaddieIntro.soNormal.trnMain.parent = soUpgradeBackground.trnMain;
        soPic = new SpriteObject();
        soPic.Init(main, smBaddies);
        smGameObjects.SortDrawingOrder();
        main.gameAudio.PlaySound(SoundFX.victoryhorn);
        string txt = string.Empty;
        switch (bt) {
            case BaddieType.mtnSnake:
                txt = "Grass Vipers! These snakes are a bit slow, but if they reach your tower they have a vicious bite.";
                soPic.CreateSprite("baddiepic", 64, 32, 580, 203, 115 + xOff, 130, 10);
                // On level 2 the snake card becomes the yellow elite card, and on level 4 the
                // knight card becomes the purple champion card. Only the tint and text change.
                if (main.gameLevel.level == 2) {
                    soPic.sprMain.SetColor(new Color(1f, 0.8f, 0f));
                    txt = "Elites! Yellow versions of baddies can take twice the beating, but give you double the gold!";
                }
                break;
            case BaddieType.mtnHunchy:
                txt = "Spear Grunt! Target these enemies first or their long range spears will wreak havoc on your tower.";
                soPic.CreateSprite("baddiepic", 52, 50, 0, 100, 115 + xOff, 125, 10);
                break;
            case BaddieType.mtnKnight:
                txt = "Valley Knights! Even with their solid armor these knights are fast on their feet and wield deadly swords.";
                soPic.CreateSprite("baddiepic", 52, 50, 0, 0, 115 + xOff, 120, 10);
                if (main.gameLevel.level == 4) {
                    soPic.sprMain.SetColor(new Color(1f, 0.2f, 1f));
                    txt = "Champions! Purple versions of baddies can take 4 times the beating, but give you 5 times the gold!";
                }
                break;
            case BaddieType.mtnKnightBig:
                txt = "Heavy Knights! With heavy armor and a large shield, these slow enemies block arrows. Take careful aim!";
                soPic.CreateSprite("baddiepic", 72, 70, 0, 203, 105 + xOff, 110, 10);
                soPic.SetSize(0.8f);
                break;
            case BaddieType.dnSandChick:
                txt = "Dune Ninjas! These ninjas are fast and deadly. It will take careful aim to hit them!";
                soPic.CreateSprite("baddiepic", 52, 50, 0, 0, 115 + xOff, 125, 10);
                break;
            case BaddieType.dnVulture:
                txt = "War Vultures! Aim high to hit these angry birds. They will rain sharp bones on your head!";
                soPic.CreateSprite("baddiepic", 63, 30, 0, 809, 110 + xOff, 140, 10);
                break;
            case BaddieType.dnMummy:
                txt = "Dune Mummies! Expect these guys to take a beating. It is hard to kill what's already dead!";
                soPic.CreateSprite("baddiepic", 52, 50, 0, 100, 115 + xOff, 130, 10);
                break;
            case BaddieType.dnBigRed:
                txt = "Sand Assassins! Careful, this assassin can swing blades so quickly that they block your arrows!";
                soPic.CreateSprite("baddiepic", 53, 52, 0, 203, 115 + xOff, 125, 10);
                break;
            case BaddieType.iceSnowman:
                txt = "Snowmen Hunters! These dual wielding snowballs have a bad attitude. I hope you bought fire arrows?";
                soPic.CreateSprite("baddiepic", 52, 50, 0, 100, 115 + xOff, 130, 10);
                break;
            case BaddieType.icePenguin:
                txt = "Belly Sliders! These penguins can belly slide all the way to your tower... with some TNT!";
                soPic.CreateSprite("baddiepic", 52, 50, 0, 0, 115 + xOff, 115, 10);
                break;
            case BaddieType.iceFox:
                txt = "Arctic Fox! Watch out for this ice samurai. They can't wait to show you how well they swing that sword! ";
                soPic.CreateSprite("baddiepic", 52, 50, 0, 807, 115 + xOff, 120, 10);
                break;
            case BaddieType.iceSnowmanBig:
                txt = "Armored Snowmen! These huge snowballs are no joke. Their armored heads will block your arrows!";
                soPic.CreateSprite("baddiepic", 72, 70, 0, 203, 115 + xOff, 115, 10);
                soPic.SetSize(0.8f);
                break;
            case BaddieType.rvPebbles:
                txt = "Pebble Soldiers! They may be cute, but those axes are sharp! You will have to take careful aim to hit these jumpers!";
                soPic.CreateSprite("baddiepic", 40, 38, 0, 0, 125 + xOff, 130, 10);
                break;
            case BaddieType.rvBatty:
                txt = "Canyon Bats! These bats don't like Pandas. They are quick and deadly with their arrows!";
                soPic.CreateSprite("baddiepic", 64, 32, 641, 0, 115 + xOff, 130, 10);
                break;
            case BaddieType.rvCyclops:
                txt = "Rock Cyclops! They may only have one eye, but they see well enough to bash you with their huge club!";
                soPic.CreateSprite("baddiepic", 52, 50, 0, 80, 115 + xOff, 125, 10);
                break;
            case BaddieType.rvCyclopsBig:
                txt = "Giant Cyclops! These one-eyed tower thumpers have rock-hard skin! Eye bet you can't guess where to shoot them?";
                soPic.CreateSprite("baddiepic", 72, 70, 0, 182, 100 + xOff, 110, 10);
                break;
            case BaddieType.lvDevil:
                txt = "Lava Minions! My what big halberds they carry. Maybe some ice arrows will cool them down!";
                soPic.CreateSprite("baddiepic", 52, 50, 0, 0, 115 + xOff, 125, 10);
                break;
            case BaddieType.lvLich:
                txt = "Skeleton Mages! These mages are here to ensure you join them in the afterlife!";
                soPic.CreateSprite("baddiepic", 52, 50, 0, 100, 115 + xOff, 130, 10);
                break;
            case BaddieType.lvDevilBat:
                txt = "Fire Bats! These devil pets will fill the sky with their fire breath. Is that grilled panda I smell?";
                soPic.CreateSprite("baddiepic", 64, 32, 0, 808, 115 + xOff, 130, 10);
                break;
            case BaddieType.lvLichBig:
                txt = "Undead Master Mages! Watch out panda, these well trained magic slingers are ghostly!";
                soPic.CreateSprite("baddiepic", 72, 70, 0, 203, 105 + xOff, 110, 10);
                break;
        }
        soPic.trnMain.parent = soUpgradeBackground.trnMain;
        CreateFonts();
        bf.parent = soUpgradeBackground.trnMain;
        bf.textJustify = TextJustify.left;
        bf.typeSpeed = 0;
        bf.SetBounds(270, 100);
        // Drawn in black on the card, left-aligned in a 270 by 100 box and without typing delay.
        bf.DisplayString(txt, 170 + xOff, 100, new Color(0, 0, 0), true);
        // The card springs up from zero scale over 1.5 s after a 0.1 s delay. The coroutine
        // returns at once; the card stays until CloseBaddieIntro.
        Hashtable ht = new Hashtable();
        ht.Add("scale", new Vector3(0, 0, 0));
        ht.Add("time", 1.5f);
        ht.Add("delay", 0.1f);
        ht.Add("easetype", iTween.EaseType.easeOutElastic);
        iTween.ScaleFrom(soUpgradeBackground.trnMain.gameObject, ht);
        yield return true;
    }

    public void CloseBaddieIntro() {
        // bStop halts any text still being typed before the card's pieces are destroyed.
        bf.bStop = true;
        main.gameLevel.paused = false;
        btnDoneBaddieIntro.Destroy();
        btnDoneBaddieIntro = null;
        soUpgradeBackground.DestroySprite();
        soPic.DestroySprite();
        smBaddies.transform.position = new Vector3(0, 0, -7);
        smGameObjects.transform.position = new Vector3(0, 0, -9);
        main.smUI.transform.position = new Vector3(0, 0, -15);
        main.gameLevel.soCloud1.Show();
        main.gameLevel.soCloud2.Show();
        main.gameLevel.soCloud3.Show();
        main.gameLevel.aimArrow.ShowAimArrow();
        main.gameLevel.btnPause.Show();
        // A fresh bf is built and passed to FadeBF with cleanup set, so FadeBF destroys it after
        // its 80 fade steps.
        DestroyFonts();
        CreateFonts();
        bf.typeSpeed = 0;
        bf.textJustify = TextJustify.center;
        main.StartCoroutine(FadeBF(bf, 80, true));
        // The level start gong plays only after the card has closed and play has resumed.
        main.gameLevel.LevelStartGong();
    }

    public void InitSkipBossIntro() {
        // Starts the boss music and creates a hidden skip button. BossIntroCleanup destroys this
        // button unconditionally, so every boss sequence calls this method first.
        main.gameAudio.MusicPlay(GameMusic.musicBoss);
        btnSkipBossIntro = new UIButton();
        btnSkipBossIntro.Init(main, smGameObjects, "skip");
        btnSkipBossIntro.CreateNormal(80, 65, 148, 423, 400, 255, 5);
        btnSkipBossIntro.Hide();
    }

    void HidePetDialog() {
        // Hides the second bubble and flips its tail both ways, which DialogPet's placement then
        // starts from.
        soDialog2.Hide();
        soArrow2.FlipVertical(true);
        soArrow2.FlipHorizontal(true);
        soArrow2.Hide();
    }

    public IEnumerator SequenceMountainBossCR() {
        // Pauses play and hides the HUD for the whole exchange. BossIntroCleanup undoes both and
        // then loads the enemies.
        main.gameLevel.paused = true;
        main.gameLevel.HideUI();
        soBoss = new SpriteObject();
        soBoss.Init(main, smBaddies);
        // The boss stands at x 300 on the terrain height sampled 20 px from the right edge, plus a
        // per-boss offset of 30 here.
        soBoss.CreateSprite("bossRider", 146, 160, 0, 488, 300, main.terrainHeights[main.screenWidth - 20] + 30, 2);
        InitSkipBossIntro();
        CreateFonts();
        CreateDialogBubbles();
        HidePetDialog();
        smGameObjects.SortDrawingOrder();
        int pandaDialogHeight = 25;
        int bossDialogHeight = 40;
        DialogBoss("You may have defeated my army, but your arrows will never penetrate my armor!", bossDialogHeight);
        yield return main.StartCoroutine(DialogWaitCR(bf));
        main.gameAudio.PlaySound(SoundFX.sheepBah);
        DialogPet("BAAAAAH!!!!!!!!!!!!!");
        yield return main.StartCoroutine(DialogWaitCR(bf));
        soDialog2.Hide();
        soArrow2.Hide();
        bf2.Hide();
        DialogPanda("Bring it on, Bo Peep!", pandaDialogHeight);
        yield return main.StartCoroutine(DialogWaitCR(bf));
        yield return new WaitForSeconds(0.0f);
        // Runs after the last line, or after the final timeout, and hands control back to the
        // level.
        BossIntroCleanup();
    }

    public void BossIntroCleanup() {
        // The dunes boss sprite is created only after the first line, so soBoss may still be null
        // here.
        if (soBoss != null) {
            soBoss.DestroySprite();
            soBoss = null;
        }
        btnSkipBossIntro.Destroy();
        btnSkipBossIntro = null;
        DestroyDialogBubbles();
        DestroyFonts();
        main.gameLevel.ShowUI();
        main.gameLevel.paused = false;
        // Enemies are loaded only after the intro, so the level's wave starts when the dialogue
        // ends.
        main.gameLevel.BaddiesLoad();
    }

    IEnumerator SequenceDuneBossCR() {
        main.gameLevel.paused = true;
        main.gameLevel.HideUI();
        CreateFonts();
        CreateDialogBubbles();
        InitSkipBossIntro();
        HidePetDialog();
        int pandaDialogHeight = 5;
        int bossDialogHeight = 20;
        smGameObjects.SortDrawingOrder();
        // Here the panda speaks before the boss sprite appears, unlike the other boss scenes.
        DialogPanda("Dunes of Doom eh? This place isn't that bad...", pandaDialogHeight);
        yield return main.StartCoroutine(DialogWaitCR(bf));
        soBoss = new SpriteObject();
        soBoss.Init(main, smBaddies);
        soBoss.CreateSprite("Dusty", 144, 124, 146, 530, 300, main.terrainHeights[main.screenWidth - 20] + 50, 2);
        DialogBoss("Prepare for total annihilation!!", bossDialogHeight);
        yield return main.StartCoroutine(DialogWaitCR(bf));
        DialogPanda("This should be fun!", pandaDialogHeight);
        yield return main.StartCoroutine(DialogWaitCR(bf));
        BossIntroCleanup();
    }

    IEnumerator SequenceIceBossCR() {
        main.gameLevel.paused = true;
        main.gameLevel.HideUI();
        CreateFonts();
        CreateDialogBubbles();
        InitSkipBossIntro();
        HidePetDialog();
        int pandaDialogHeight = 10;
        int bossDialogHeight = 20;
        smGameObjects.SortDrawingOrder();
        soBoss = new SpriteObject();
        soBoss.Init(main, smBaddies);
        // Same layout as the other bosses, 50 px above the sampled terrain height.
        soBoss.CreateSprite("Abominable", 121, 134, 25, 524, 300, main.terrainHeights[main.screenWidth - 20] + 50, 2);
        DialogBoss("Get off my lawn!!!", bossDialogHeight);
        yield return main.StartCoroutine(DialogWaitCR(bf));
        DialogPanda("It's time to turn up the heat!", pandaDialogHeight);
        yield return main.StartCoroutine(DialogWaitCR(bf));
        BossIntroCleanup();
    }

    IEnumerator SequenceRockValleyBossCR() {
        main.gameLevel.paused = true;
        main.gameLevel.HideUI();
        CreateFonts();
        CreateDialogBubbles();
        InitSkipBossIntro();
        HidePetDialog();
        int pandaDialogHeight = 20;
        int bossDialogHeight = 30;
        smGameObjects.SortDrawingOrder();
        soBoss = new SpriteObject();
        soBoss.Init(main, smBaddies);
        // Placed 60 px above the sampled terrain height.
        soBoss.CreateSprite("Rocky", 120, 137, 311, 657, 300, main.terrainHeights[main.screenWidth - 20] + 60, 2);
        DialogBoss("Rocky Crush You!!!", bossDialogHeight);
        yield return main.StartCoroutine(DialogWaitCR(bf));
        DialogPanda("Sorry pebbles, you're not my type", pandaDialogHeight);
        yield return main.StartCoroutine(DialogWaitCR(bf));
        BossIntroCleanup();
    }

    IEnumerator SequenceLavaBossCR() {
        main.gameLevel.paused = true;
        main.gameLevel.HideUI();
        CreateFonts();
        CreateDialogBubbles();
        InitSkipBossIntro();
        HidePetDialog();
        int pandaDialogHeight = 15;
        // Height 0 puts the boss bubble at the top of the screen for the longest boss line.
        int bossDialogHeight = 0;
        smGameObjects.SortDrawingOrder();
        soBoss = new SpriteObject();
        soBoss.Init(main, smBaddies);
        soBoss.CreateSprite("LavaPig", 131, 149, 164, 662, 300, main.terrainHeights[main.screenWidth - 20] + 30, 2);
        DialogBoss("My entire horde has been defeated and my plans have been foiled!", bossDialogHeight);
        yield return main.StartCoroutine(DialogWaitCR(bf));
        DialogPanda("It's been a busy day, thanks for noticing!", pandaDialogHeight);
        yield return main.StartCoroutine(DialogWaitCR(bf));
        DialogBoss("Now you must pay!", bossDialogHeight);
        yield return main.StartCoroutine(DialogWaitCR(bf));
        BossIntroCleanup();
    }

    public IEnumerator FadeBF(BitmapFont txt, int steps, bool cleanup) {
        // Waits until the font has letters and has finished typing, checking every 0.3 s.
        while (txt.rendering || txt.letters == null) {
            yield return new WaitForSeconds(0.3f);
        }
        for (int step = 0; step < steps; step++) {
            if (txt != null) {
                for (int n = 0; n < txt.letters.Count; n++) {
                    if (txt != null) {
                        SpriteObject s = txt.letters[n];
                        Color clr = s.sprMain.color;
                        // Alpha drops by 1/(steps-1) per step. With 80 steps each letter loses
                        // 1/79 every 0.04 s and reaches zero after 79 steps, about 3.2 s in all.
                        clr.a = clr.a - 1f / (steps - 1);
                        s.sprMain.SetColor(clr);
                    }
                }
            }
            yield return new WaitForSeconds(0.04f);
        }
        if (cleanup) {
            txt.Destroy();
            txt = null;
        }
    }

    public void CreateFonts() {
        // Both fonts get a 214 by 54 box, which fits inside the 244 by 74 bubble at the 10 px and
        // 8 px inset that the dialog helpers use.
        bf = new BitmapFont();
        bf.Init(main);
        bf.CreateAlphaFont(1, 180, 18, 14);
        bf.SetBounds(214, 54);
        bf.typeSpeed = 0.02f;
        bf.textJustify = TextJustify.center;
        bf.VCenter = true;
        bf2 = new BitmapFont();
        bf2.Init(main);
        bf2.CreateAlphaFont(1, 180, 18, 14);
        bf2.SetBounds(214, 54);
        bf2.typeSpeed = 0;
        bf2.textJustify = TextJustify.center;
        bf2.VCenter = true;
        // These last two lines set the typing speed for both fonts, overriding the values set
        // earlier in this method.
        bf.typeSpeed = 0.01f;
        bf2.typeSpeed = 0.01f;
    }

    public void DestroyFonts() {
        bf.Destroy();
        bf = null;
        bf2.Destroy();
        bf2 = null;
    }

    void CreateDialogBubbles() {
        // Both bubbles start at (5, 25), and both tails start at the origin. DialogBoss,
        // DialogPanda and DialogPet move them into place before each line.
        soDialog = new SpriteObject();
        soDialog.Init(main, smGameObjects);
        soDialog.CreateSprite("soDialogBox", 244, 74, 252, 185, 5, 25, 10);
        soDialog2 = new SpriteObject();
        soDialog2.Init(main, smGameObjects);
        soDialog2.CreateSprite("soDialogBox", 244, 74, 252, 185, 5, 25, 10);
        soArrow = new SpriteObject();
        soArrow.Init(main, smGameObjects);
        soArrow.CreateSprite("soDlgArrow", 64, 44, 321, 278, 0, 0, 9);
        soArrow2 = new SpriteObject();
        soArrow2.Init(main, smGameObjects);
        soArrow2.CreateSprite("soDlgArrow2", 64, 44, 321, 278, 0, 0, 9);
    }

    void DestroyDialogBubbles() {
        soDialog.DestroySprite();
        soDialog = null;
        soDialog2.DestroySprite();
        soDialog2 = null;
        soArrow.DestroySprite();
        soArrow = null;
        soArrow2.DestroySprite();
        soArrow2 = null;
    }


    public void BuyHearts(BuyHeartsList hearts) {
        saveHearts = hearts;
        // Pack prices in bucks are 500 for 1, 2000 for 5, 3500 for 10 and 7500 for 25.
        switch (hearts) {
            case BuyHeartsList.bh1:
                heartBuyCount = 1;
                iUpgradePrice = 500;
                break;
            case BuyHeartsList.bh5:
                heartBuyCount = 5;
                iUpgradePrice = 2000;
                break;
            case BuyHeartsList.bh10:
                heartBuyCount = 10;
                iUpgradePrice = 3500;
                break;
            case BuyHeartsList.bh25:
                heartBuyCount = 25;
                iUpgradePrice = 7500;
                break;
        }
        // A pack the player cannot afford gets an error sound and a message, and no alert is
        // shown.
        if (main.bullseyeBucks < iUpgradePrice) {
            main.gameAudio.PlaySound(SoundFX.error);
            sDlgText3 = "Not Enough Bullseye Bucks";
            return;
        }
        // The alert carries confirmBuyHeart as its state, and that answer leads to
        // ConfirmBuyHeart.
        main.AlertShow("Confirm Purchase", "Buy " + heartBuyCount + " heart(s) for " + iUpgradePrice + " BB?", AlertType.yesno, AlertState.confirmBuyHeart);
    }
    public void ConfirmBuyHeart() {
        BuyHeartsList hearts = saveHearts;
        // The balance is checked again because it can change while the alert is open.
        if (main.bullseyeBucks < iUpgradePrice) {
            main.gameAudio.PlaySound(SoundFX.error);
            sDlgText3 = "Not Enough Bullseye Bucks";
            return;
        }
        main.BucksSpend(iUpgradePrice);
        UpgradeUpdateBucks();
        main.gameAudio.PlaySound(SoundFX.register);
        main.hearts = main.hearts + heartBuyCount;
        // The new heart count is saved under the slot's "hearts" key right away.
        main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "hearts" , main.hearts);
        main.Flurry_Log("HeartsBuy", string.Empty + heartBuyCount);
        Debug.Log("BuyHearts: " + hearts + " Balance: " + main.hearts);
        UpgradeUpdateHearts();
    }

    public void UpgradeLoadTower() {
        // Reloads the tower art for its new level, hides the in-game tower and panda, then shows
        // the tower and moves it to its store position.
        main.gameLevel.LoadTower();
        main.gameLevel.HideTowerAndPanda();
        main.gameLevel.soTower.Show();
        main.gameLevel.UpgradeTowerMove();
    }

    public void ConfirmBuy() {
        // Affordability is checked before asking. The price comes from iUpgradePrice, which the
        // last UpgradeBuyClick set.
        int balance = main.bullseyeBucks;
        if (balance < iUpgradePrice) {
            main.gameAudio.PlaySound(SoundFX.error);
            DialogText2("Not Enough Bullseye Bucks", 130, 80, true);
            return;
        }
        string typeName = string.Empty;
        switch (atUpgradeType) {
            case ArrowType.normal:
                typeName = "Standard Arrow"; 
                break;
            case ArrowType.fire:
                typeName = "Fire Arrow";
                break;
            case ArrowType.frost:
                typeName = "Ice Arrow";
                break;
            case ArrowType.lightning:
                typeName = "Lightning Arrow";
                break;
            case ArrowType.volley:
                typeName = "Volley Arrow";
                break;
            case ArrowType.pandamonium:
                typeName = "Tower";
                break;
        }
        // A yes answer leads to ConfirmBuyUpgrade through AlertState.confirmBuy.
        main.AlertShow("Confirm Purchase", "Buy " + typeName + " upgrade for " + iUpgradePrice + " BB?", AlertType.yesno, AlertState.confirmBuy);
    }
    public void ConfirmBuyUpgrade() {
        // The balance is checked again because it can change while the alert is open.
        int balance = main.bullseyeBucks;
        if (balance < iUpgradePrice) {
            main.gameAudio.PlaySound(SoundFX.error);
            DialogText2("Not Enough Bullseye Bucks", 130, 80, true);
            return;
        }
        main.BucksSpend(iUpgradePrice);
        UpgradeUpdateBucks();
        main.gameAudio.PlaySoundWithStop(SoundFX.register);
        // The popup title is read before the level is raised below, so it names the level held
        // when the purchase started.
        main.ShowSocialPopup(SocialPopupType.upgrade,GetUpgradeTitle(atUpgradeType));
        switch (atUpgradeType) {
            case ArrowType.normal:
                main.gameLevel.normalLevel = main.gameLevel.normalLevel + 1;
                main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "normalLevel" , main.gameLevel.normalLevel);
                main.Flurry_Log("NormalBuy", string.Empty + main.gameLevel.normalLevel);
                // Standard arrows unlock their first achievement at level 2, and the other arrow
                // types at level 1. All arrow types unlock their max achievement at level 6.
                if (main.gameLevel.normalLevel == 2) {
                    main.OF_UnlockAchievement(Main.Achievements.StandardArrows, 100);
                }
                if (main.gameLevel.normalLevel == 6) {
                    main.OF_UnlockAchievement(Main.Achievements.StandardArrowsMax, 100);
                }
                break;
            case ArrowType.fire:
                main.gameLevel.fireLevel = main.gameLevel.fireLevel + 1;
                main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "fireLevel" , main.gameLevel.fireLevel);
                main.Flurry_Log("FireBuy", string.Empty + main.gameLevel.fireLevel);
                if (main.gameLevel.fireLevel == 1) {
                    main.OF_UnlockAchievement(Main.Achievements.FireArrows, 100);
                }
                if (main.gameLevel.fireLevel == 6) {
                    main.OF_UnlockAchievement(Main.Achievements.FireArrowsMax, 100);
                }
                break;
            case ArrowType.frost:
                main.gameLevel.frostLevel = main.gameLevel.frostLevel + 1;
                main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "frostLevel" , main.gameLevel.frostLevel);
                main.Flurry_Log("IceBuy", string.Empty + main.gameLevel.frostLevel);
                if (main.gameLevel.frostLevel == 1) {
                    main.OF_UnlockAchievement(Main.Achievements.IceArrows, 100);
                }
                if (main.gameLevel.frostLevel == 6) {
                    main.OF_UnlockAchievement(Main.Achievements.IceArrowsMax, 100);
                }
                break;
            case ArrowType.lightning:
                main.gameLevel.lightningLevel = main.gameLevel.lightningLevel + 1;
                main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "lightningLevel" , main.gameLevel.lightningLevel);
                main.Flurry_Log("LightningBuy", string.Empty + main.gameLevel.lightningLevel);
                if (main.gameLevel.lightningLevel == 1) {
                    main.OF_UnlockAchievement(Main.Achievements.LightningArrows, 100);
                }
                if (main.gameLevel.lightningLevel == 6) {
                    main.OF_UnlockAchievement(Main.Achievements.LightningArrowsMax, 100);
                }
                break;
            case ArrowType.volley:
                main.gameLevel.volleyLevel = main.gameLevel.volleyLevel + 1;
                main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "volleyLevel" , main.gameLevel.volleyLevel);
                main.Flurry_Log("VolleyBuy", string.Empty + main.gameLevel.volleyLevel);
                if (main.gameLevel.volleyLevel == 1) {
                    main.OF_UnlockAchievement(Main.Achievements.VolleyArrows, 100);
                }
                if (main.gameLevel.volleyLevel == 6) {
                    main.OF_UnlockAchievement(Main.Achievements.VolleyArrowsMax, 100);
                }
                break;
            case ArrowType.pandamonium:
                // Tower level is stored per land under its own key. Each land's max achievement
                // fires at level 3.
                switch (main.gameLevel.gameLand) {
                    case GameLand.mountains:
                        main.gameLevel.towerLevelMtn = main.gameLevel.towerLevelMtn + 1;
                        main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "TowerLevelMtn" , main.gameLevel.towerLevelMtn);
                        main.Flurry_Log("TowerBuy(Mountains)", string.Empty + main.gameLevel.towerLevelMtn);
                        if (main.gameLevel.towerLevelMtn == 3) {
                            main.OF_UnlockAchievement(Main.Achievements.MountainsTowerMax, 100);
                        }
                        break;
                    case GameLand.dunes:
                        main.gameLevel.towerLevelDunes = main.gameLevel.towerLevelDunes + 1;
                        main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "TowerLevelDunes" , main.gameLevel.towerLevelDunes);
                        main.Flurry_Log("TowerBuy(Dunes)", string.Empty + main.gameLevel.towerLevelDunes);
                        if (main.gameLevel.towerLevelDunes == 3) {
                            main.OF_UnlockAchievement(Main.Achievements.DunesTowerMax, 100);
                        }
                        break;
                    case GameLand.ice:
                        main.gameLevel.towerLevelIce = main.gameLevel.towerLevelIce + 1;
                        main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "TowerLevelIce" , main.gameLevel.towerLevelIce);
                        main.Flurry_Log("TowerBuy(Ice)", string.Empty + main.gameLevel.towerLevelIce);
                        if (main.gameLevel.towerLevelIce == 3) {
                            main.OF_UnlockAchievement(Main.Achievements.IceTowerMax, 100);
                        }
                        break;
                    case GameLand.rockvalley:
                        main.gameLevel.towerLevelRv = main.gameLevel.towerLevelRv + 1;
                        main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "TowerLevelRv" , main.gameLevel.towerLevelRv);
                        main.Flurry_Log("TowerBuy(RockValley)", string.Empty + main.gameLevel.towerLevelRv);
                        if (main.gameLevel.towerLevelRv == 3) {
                            main.OF_UnlockAchievement(Main.Achievements.RockValleyTowerMax, 100);
                        }
                        break;
                    case GameLand.lava:
                        main.gameLevel.towerLevelLava = main.gameLevel.towerLevelLava + 1;
                        main.PlayerPrefsCrypt_SetInt(string.Empty + main.slot + "TowerLevelLava" , main.gameLevel.towerLevelLava);
                        main.Flurry_Log("TowerBuy(Lava)", string.Empty + main.gameLevel.towerLevelLava);
                        if (main.gameLevel.towerLevelLava == 3) {
                            main.OF_UnlockAchievement(Main.Achievements.LavaTowerMax, 100);
                        }
                        break;
                }
                // The tower is reloaded so the new level's art shows at once. In HD mode it is
                // then moved back to y 100.
                UpgradeLoadTower();
                if (main.playMode == PlayMode.HD) {
                    main.gameLevel.soTower.MoveXYScreenInt(0, 100, true);
               }
                break;
        }
        // Reopens the same item's panel so it shows the new level and next price, then refreshes
        // the greyed buttons.
        UpgradeBuyClick(atUpgradeType);
        GreyOutUpgradeBuy();
    }

    void GreyOutUpgradeBuy() {
        // Each button sprite is destroyed and rebuilt. It uses texture x 977 once the item is
        // maxed (tower level 3, arrow level 6 or more) and 931 otherwise.
        if (main.gameLevel.GetTowerLevel() == 3) {
            btnTowerBuy.soNormal.DestroySprite();
            btnTowerBuy.CreateNormal(46, 32, 977, 184, 7, 51 , 3);
        } else {
            btnTowerBuy.soNormal.DestroySprite();
            btnTowerBuy.CreateNormal(46, 32, 931, 184, 7, 51, 3);
        }
        if (main.gameLevel.normalLevel >= 6) {
            btnNormalBuy.soNormal.DestroySprite();
            btnNormalBuy.CreateNormal(46, 32, 977, 184, 9, 250, 3);
        }else {
            btnNormalBuy.soNormal.DestroySprite();
            btnNormalBuy.CreateNormal(46, 32, 931, 184, 9, 250, 3);
        }
        if (main.gameLevel.fireLevel >= 6) {
            btnFireBuy.soNormal.DestroySprite();
            btnFireBuy.CreateNormal(46, 32, 977, 184, 57, 250, 3);
        }else {
            btnFireBuy.soNormal.DestroySprite();
            btnFireBuy.CreateNormal(46, 32, 931, 184, 57, 250, 3);
        }
        if (main.gameLevel.frostLevel >= 6) {
            btnIceBuy.soNormal.DestroySprite();
            btnIceBuy.CreateNormal(46, 32, 977, 184, 105, 250, 3);
        }else {
            btnIceBuy.soNormal.DestroySprite();
            btnIceBuy.CreateNormal(46, 32, 931, 184, 105, 250, 3);
        }
        if (main.gameLevel.lightningLevel >= 6) {
            btnLightningBuy.soNormal.DestroySprite();
            btnLightningBuy.CreateNormal(46, 32, 977, 184, 152, 250, 3);
        }else {
            btnLightningBuy.soNormal.DestroySprite();
            btnLightningBuy.CreateNormal(46, 32, 931, 184, 152, 250, 3);
        }
        if (main.gameLevel.volleyLevel >= 6) {
            btnVolleyBuy.soNormal.DestroySprite();
            btnVolleyBuy.CreateNormal(46, 32, 977, 184, 202, 250, 3);
        }else {
            btnVolleyBuy.soNormal.DestroySprite();
            btnVolleyBuy.CreateNormal(46, 32, 931, 184, 202, 250, 3);
        }
    }

    public void UpgradeBuyClick(ArrowType at) {
        main.gameAudio.PlaySound(SoundFX.btnClick);
        // Closes any open panel first, so its confirm button, icons and bf2 are destroyed before
        // new ones are made.
        UpgradeClearDialog();
        btnUpgradeConfirmBuy = new UIButton();
        btnUpgradeConfirmBuy.Init(main, smGameObjects, "btnUpgradeConfirmBuy");
        btnUpgradeConfirmBuy.CreateNormal(63, 45, 931, 216, 305, 190, 10);
        soUpgradeArrowType = new SpriteObject();
        soUpgradeArrowType.Init(main, main.smUI);
        soUpgradeCoin = new SpriteObject();
        soUpgradeCoin.Init(main, main.smOverlay);
        soUpgradeCoin.CreateSprite("soUpgradeBB", 36, 30, 454, 43, 133, 188, 1);
        // UpgradeClearDialog may have destroyed bf2, so it is rebuilt here with the store's 230 by
        // 131 box.
        if (bf2 == null) {
            bf2 = new BitmapFont();
            bf2.Init(main);
            bf2.CreateAlphaFont(1, 180, 18, 14);
            bf2.SetBounds(230, 131);
        }
        bf2.textJustify = TextJustify.left;
        bf2.VCenter = true;
        smGameObjects.SortDrawingOrder();
        int iLevel = 0;
        switch (at) {
            case ArrowType.normal:
                soUpgradeArrowType.CreateSprite("soUpgradeArrowType", 42, 38, 002, 001, 110, 65, 1);
                iLevel = main.gameLevel.normalLevel;
                break;
            case ArrowType.fire:
                soUpgradeArrowType.CreateSprite("soUpgradeArrowType", 42, 38, 047, 001, 110, 65, 1);
                iLevel = main.gameLevel.fireLevel;
                break;
            case ArrowType.frost:
                soUpgradeArrowType.CreateSprite("soUpgradeArrowType", 42, 38, 091, 001, 110, 65, 1);
                iLevel = main.gameLevel.frostLevel;
                break;
            case ArrowType.lightning:
                soUpgradeArrowType.CreateSprite("soUpgradeArrowType", 42, 38, 135, 000, 110, 65, 1);
                iLevel = main.gameLevel.lightningLevel;
                break;
            case ArrowType.volley:
                soUpgradeArrowType.CreateSprite("soUpgradeArrowType", 42, 38, 179, 000, 110, 65, 1);
                iLevel = main.gameLevel.volleyLevel;
                break;
            case ArrowType.pandamonium:
                soUpgradeArrowType.CreateSprite("soUpgradeArrowType", 42, 38, 439, 001, 110, 65, 1);
                iLevel = main.gameLevel.GetTowerLevel();
                break;
        }
        // Six small copies of the item icon are placed 37 px apart from x 130. Levels not yet
        // owned are dimmed and tagged 1. For example, fireLevel 2 leaves icons 0 and 1 bright and
        // dims icons 2 to 5. The tower shows only three icons.
        if (at != ArrowType.none) {
            SpriteObject so = soUpgradeArrowType;
            so.Hide();
            for (int i = 0; i < 6; i++) {
                soArrows[i] = new SpriteObject();
                soArrows[i].Init(main, main.smUI);
                soArrows[i].CreateSprite("soArrows" + i, so.screenWidth, so.screenHeight, so.texX, so.texY, 130 + (i * 37), 37, 1);
                soArrows[i].ScaleXY(0.7f, 0.7f);
                soArrows[i].sprMain.Transform();
                if (at == ArrowType.pandamonium && i >= 3) {
                    soArrows[i].Hide();
                } else {
                    if (iLevel <= i) {
                        soArrows[i].RemoveColor(0.5f);
                        soArrows[i].tag = 1;
                    }
                }
            }
            // The crown stays dimmed below level 6. It is hidden for the tower, which caps at 3.
            soCrown = new SpriteObject();
            soCrown.Init(main, main.smOverlay);
            soCrown.CreateSprite("soCrown", 24, 20, 238, 132, 325, 20, 1);
            if (at == ArrowType.pandamonium) {
                soCrown.Hide();
            }
            if (iLevel < 6) {
                soCrown.RemoveColor(0.5f);
            }
        }
        soUpgrade.Hide();
        // GetUpgradeTitle runs before the cost check below because it hides the confirm button and
        // coin for a maxed item.
        DialogText(GetUpgradeTitle(at), 155, 25, true);
        DialogText2(GetUpgradeDesc(at), 130, 80, true);
        atUpgradeType = at;
        // Maxed items have a hidden coin, so sDlgCost stays empty. iUpgradePrice is still set, to
        // 0 once past the price table.
        if (!soUpgradeCoin.hidden && atUpgradeType != ArrowType.none) {
            sDlgCost = string.Empty + GetUpgradePrice(at, 0);
        }
        iUpgradePrice = GetUpgradePrice(at, 0);
    }

    public void UpgradeClearDialog() {
        // These two buttons are hidden whenever any panel opens.
        btnEveryUpgrade.Hide();
        btnUnlimHearts.Hide();
        // btnUpgradeConfirmBuy marks an open item panel. Its icons, crown and bf2 are destroyed
        // together, and arrays and fields are set back to null.
        if (btnUpgradeConfirmBuy != null) {
            btnUpgradeConfirmBuy.Destroy();
            btnUpgradeConfirmBuy = null;
            soUpgradeArrowType.DestroySprite();
            soUpgradeArrowType = null;
            soUpgradeCoin.DestroySprite();
            soUpgradeCoin = null;
            for (int i = 0; i < 6; i++) {
                if (soArrows[i] != null) {
                    soArrows[i].DestroySprite();
                }
                soArrows[i] = null;
            }
            if (soCrown != null) {
                soCrown.DestroySprite();
            }
            soCrown = null;
            bf2.Destroy();
            bf2 = null;
        }
        sDlgText1 = string.Empty;
        sDlgText2 = string.Empty;
        sDlgText3 = string.Empty;
        sDlgCost = string.Empty;
        // The hearts and bucks panels share soTopTextBG. Only one of them is open at a time, so
        // the background is destroyed once.
        if (btnStoreHearts1 != null) {
            btnStoreHearts1.Destroy();
            btnStoreHearts1 = null;
            btnStoreHearts5.Destroy();
            btnStoreHearts5 = null;
            btnStoreHearts10.Destroy();
            btnStoreHearts10 = null;
            btnStoreHearts25.Destroy();
            btnStoreHearts25 = null;
            soTopTextBG.DestroySprite();
            soTopTextBG = null;
        }
        if (btnStoreBucks1 != null) {
            btnStoreBucks1.Destroy();
            btnStoreBucks1 = null;
            btnStoreBucks2.Destroy();
            btnStoreBucks2 = null;
            btnStoreBucks3.Destroy();
            btnStoreBucks3 = null;
            btnStoreBucks4.Destroy();
            btnStoreBucks4 = null;
            btnStoreBucks5.Destroy();
            btnStoreBucks5 = null;
            soTopTextBG.DestroySprite();
            soTopTextBG = null;
        }
    }

    public void UpgradeCreateTopText() {
        // Hides the store heading and puts a text background at the top, used by both the hearts
        // and bucks panels.
        soUpgrade.Hide();
        soTopTextBG = new SpriteObject();
        soTopTextBG.Init(main, smGameObjects);
        soTopTextBG.CreateSprite("soTopTextBG", 244, 74, 252, 185, 120, 2, 1);
    }
   
    public void UpgradeBuyBucks()
    {
        // Opens the buck-pack panel. The five buttons carry pack sizes in their names and are laid
        // out in two rows on the overlay.
        main.gameAudio.PlaySound(SoundFX.btnClick);
        UpgradeClearDialog();
        UpgradeCreateTopText();
        sDlgText3 = "BONUS!! Purchase any Bullseye Buck pack to remove level ads.";

        btnStoreBucks1 = new UIButton();
        btnStoreBucks1.Init(main, main.smOverlay, "btnStoreBucks1500");
        btnStoreBucks1.CreateNormal(46, 50, 272, 079, 144, 093, 10);
        btnStoreBucks2 = new UIButton();
        btnStoreBucks2.Init(main, main.smOverlay, "btnStoreBucks3500");
        btnStoreBucks2.CreateNormal(58, 50, 211, 079, 210, 093, 10);
        btnStoreBucks3 = new UIButton();
        btnStoreBucks3.Init(main, main.smOverlay, "btnStoreBucks9000");
        btnStoreBucks3.CreateNormal(78, 70, 130, 075, 280, 082, 10);
        btnStoreBucks4 = new UIButton();
        btnStoreBucks4.Init(main, main.smOverlay, "btnStoreBucks20000");
        btnStoreBucks4.CreateNormal(60, 56, 067, 075, 168, 158, 10);
        btnStoreBucks5 = new UIButton();
        btnStoreBucks5.Init(main, main.smOverlay, "btnStoreBucks50000");
        btnStoreBucks5.CreateNormal(62, 68, 002, 075, 249, 156, 10);
    }
    public void UpgradeBuyHearts() {
        main.gameAudio.PlaySound(SoundFX.btnClick);
        UpgradeClearDialog();
        // Owners of unlimited hearts get only a message, and no pack buttons are built.
        if (main.Owns_UnlimitedHearts) {
            sDlgText2 = "You own unlimited hearts!";
            return;
        }
        UpgradeCreateTopText();
        sDlgText3 = "Hearts will fully refill your health if you are about to die.";
        btnStoreHearts1 = new UIButton();
        btnStoreHearts1.Init(main, main.smOverlay, "btnStoreHearts1");
        btnStoreHearts1.CreateNormal(110, 72, 002, 002, 130, 082, 10);
        btnStoreHearts5 = new UIButton();
        btnStoreHearts5.Init(main, main.smOverlay, "btnStoreHearts5");
        btnStoreHearts5.CreateNormal(110, 72, 115, 1, 245, 082, 10);
        btnStoreHearts10 = new UIButton();
        btnStoreHearts10.Init(main, main.smOverlay, "btnStoreHearts10");
        btnStoreHearts10.CreateNormal(110, 76, 228, 1, 130, 152, 10);
        btnStoreHearts25 = new UIButton();
        btnStoreHearts25.Init(main, main.smOverlay, "btnStoreHearts25");
        btnStoreHearts25.CreateNormal(110, 76, 341, 1, 245, 152, 10);
    }

    string GetUpgradeTitle(ArrowType at) {
        int level = 0;
        string str = string.Empty;
        switch (at) {
            case ArrowType.normal:
                level = main.gameLevel.normalLevel;
                str = "Standard Arrow " + GetRomanLevel(level);
                break;
            case ArrowType.fire:
                level = main.gameLevel.fireLevel;
                str = "Fire Arrow " + GetRomanLevel(level);
                break;
            case ArrowType.frost:
                level = main.gameLevel.frostLevel;
                str = "Ice Arrow " + GetRomanLevel(level);
                break;
            case ArrowType.lightning:
                level = main.gameLevel.lightningLevel;
                str = "Lightning Arrow " + GetRomanLevel(level);
                break;
            case ArrowType.volley:
                level = main.gameLevel.volleyLevel;
                str = "Volley Arrows " + GetRomanLevel(level);
                break;
            case ArrowType.pandamonium:
                level = main.gameLevel.GetTowerLevel();
                str = "Tower " + GetRomanLevel(level);
                break;
        }
        // Arrows cap at level 6 and the tower at level 3. At the cap the confirm button and coin
        // are hidden, so an open panel from UpgradeBuyClick must exist whenever this is called for
        // a maxed item.
        if ((level >= 6 && at != ArrowType.pandamonium) || (level >= 3 && at == ArrowType.pandamonium)) {
            if (at == ArrowType.pandamonium) {
                str = "Tower III";
            }
            btnUpgradeConfirmBuy.Hide();
            soUpgradeCoin.Hide();
        }
        return str;
    }

    private string GetRomanLevel(int level) {
        // Shows the next level: the input is raised by one first, so 0 gives "I" and 2 gives
        // "III". Inputs 5 and 6 give "Max", and values with no case give "I".
        level++;
        switch (level) {
            case 1:
                return "I";
            case 2:
                return "II";
            case 3:
                return "III";
            case 4:
                return "IV";
            case 5:
                return "V";
            case 6:
                return "Max";
            case 7:
                return "Max";
            case 8:
                return "VIII";
            case 9:
                return "IX";
            case 10:
                return "X";

        }
        return "I";
    }

    string GetUpgradeDesc(ArrowType at) {
        // Dispatches on the item type with its current level. Types with no case return a single
        // space.
        string str = " ";
        switch (at) {
            case ArrowType.normal:
                int level = main.gameLevel.normalLevel;
                str = GetNormalDesc(level);
                break;
            case ArrowType.fire:
                level = main.gameLevel.fireLevel;
                str = GetFireDesc(level);
                break;
            case ArrowType.frost:
                level = main.gameLevel.frostLevel;
                str = GetIceDesc(level);
                break;
            case ArrowType.lightning:
                level = main.gameLevel.lightningLevel;
                str = GetLightningDesc(level);
                break;
            case ArrowType.volley:
                level = main.gameLevel.volleyLevel;
                str = GetVolleyDesc(level);
                break;
            case ArrowType.pandamonium:
                level = main.gameLevel.GetTowerLevel();
                str = GetTowerDesc(level);
                break;
        }
        return str;
    }
    string GetNormalDesc(int level) {
        // The level is raised by one, as in GetRomanLevel. Levels 0 to 4 share one text, 5 gets
        // the ultimate text, and 6 or more get the maximum message.
        level++;
        switch (level) {
            case 1:
                return "Standard arrows are used while waiting for more powerful arrows to recharge, so upgrading these arrows is a must!";
            case 2:
                return "Standard arrows are used while waiting for more powerful arrows to recharge, so upgrading these arrows is a must!";
            case 3:
                return "Standard arrows are used while waiting for more powerful arrows to recharge, so upgrading these arrows is a must!";
            case 4:
                return "Standard arrows are used while waiting for more powerful arrows to recharge, so upgrading these arrows is a must!";
            case 5:
                return "Standard arrows are used while waiting for more powerful arrows to recharge, so upgrading these arrows is a must!";
            case 6:
                return "The *ULTIMATE* Standard Arrow is in a league of its own. Decimate your enemies!";
            default:
                if (level > 6) {
                    return "You have upgraded this arrow to the maximum level.";
                }
                break;
        }
        return " ";
    }
    string GetFireDesc(int level) {
        level++;
        switch (level) {
            case 1:
                return "Burn Baby Burn! Light enemies on fire. These arrows do the most damage but fire takes time to burn.";
            case 2:
                return "Burn Baby Burn! Light enemies on fire. These arrows do the most damage but fire takes time to burn.";
            case 3:
                return "Burn Baby Burn! Light enemies on fire. These arrows do the most damage but fire takes time to burn.";
            case 4:
                return "Burn Baby Burn! Light enemies on fire. These arrows do the most damage but fire takes time to burn.";
            case 5:
                return "Burn Baby Burn! Light enemies on fire. These arrows do the most damage but fire takes time to burn.";
            case 6:
                return "The *ULTIMATE* Fire Arrow is in a league of its own. Decimate your enemies!";
            default:
                if (level > 6) {
                    return "You have upgraded this arrow to the maximum level.";
                }
                break;
        }
        return " ";
    }
    string GetIceDesc(int level) {
        level++;
        switch (level) {
            case 1:
                // The freeze time is GetDPSTotalDuration for the next frost level. Only the first
                // case rounds it to an integer.
                return "Brrrrr. Trap enemies in a block of ice for " + Util.Int(main.gameLevel.GetDPSTotalDuration(ArrowType.frost, main.gameLevel.frostLevel + 1)) + " seconds, slowly freezing them.";
            case 2:
                return "Brrrrr. Trap enemies in a block of ice for " + main.gameLevel.GetDPSTotalDuration(ArrowType.frost, main.gameLevel.frostLevel + 1) + " seconds, slowly freezing them.";
            case 3:
                return "Brrrrr. Trap enemies in a block of ice for " + main.gameLevel.GetDPSTotalDuration(ArrowType.frost, main.gameLevel.frostLevel + 1) + " seconds, slowly freezing them.";
            case 4:
                return "Brrrrr. Trap enemies in a block of ice for " + main.gameLevel.GetDPSTotalDuration(ArrowType.frost, main.gameLevel.frostLevel + 1) + " seconds, slowly freezing them.";
            case 5:
                return "Brrrrr. Trap enemies in a block of ice for " + main.gameLevel.GetDPSTotalDuration(ArrowType.frost, main.gameLevel.frostLevel + 1) + " seconds, slowly freezing them.";
            case 6:
                return "The *ULTIMATE* Ice Arrow is in a league of its own. Decimate your enemies!";
            default:
                if (level > 6) {
                    return "You have upgraded this arrow to the maximum level.";
                }
                break;
        }
        return " ";
    }

    string GetLightningDesc(int level) {
        level++;
        switch (level) {
            case 1:
                return "Zap Zap! Make their hair stand on end. While these arrows do a little less damage than fire, they do it instantly!";
            case 2:
                return "Zap Zap! Make their hair stand on end. While these arrows do a little less damage than fire, they do it instantly!";
            case 3:
                return "Zap Zap! Make their hair stand on end. While these arrows do a little less damage than fire, they do it instantly!";
            case 4:
                return "Zap Zap! Make their hair stand on end. While these arrows do a little less damage than fire, they do it instantly!";
            case 5:
                return "Zap Zap! Make their hair stand on end. While these arrows do a little less damage than fire, they do it instantly!";
            case 6:
                return "The *ULTIMATE* Lightning Arrow is in a league of its own. Decimate your enemies!";
            default:
                if (level > 6) {
                    return "You have upgraded this arrow to the maximum level.";
                }
                break;
        }
        return " ";
    }

    string GetVolleyDesc(int level) {
        level++;
        switch (level) {
            case 1:
                // Names the arrow count of the next level: volleyLevel plus 2, so level 1 shows 3
                // arrows.
                return "Shoot a volley of " + (main.gameLevel.volleyLevel + 2) + " arrows! Volley shoots standard arrows, so be sure to upgrade them too.";
            case 2:
                return "Shoot a volley of " + (main.gameLevel.volleyLevel + 2) + " arrows! Volley shoots standard arrows, so be sure to upgrade them too.";
            case 3:
                return "Shoot a volley of " + (main.gameLevel.volleyLevel + 2) + " arrows! Volley shoots standard arrows, so be sure to upgrade them too.";
            case 4:
                return "Shoot a volley of " + (main.gameLevel.volleyLevel + 2) + " arrows! Volley shoots standard arrows, so be sure to upgrade them too.";
            case 5:
                return "Shoot a volley of " + (main.gameLevel.volleyLevel + 2) + " arrows! Volley shoots standard arrows, so be sure to upgrade them too.";
            case 6:
                return "The *ULTIMATE* Volley Arrow is in a league of its own. Decimate your enemies!";
            default:
                if (level > 6) {
                    return "You have upgraded this arrow to the maximum level.";
                }
                break;
        }
        return " ";
    }
    string GetTowerDesc(int level) {
        // Only raised levels 2 and 3 have descriptions. Level 4 or more gets the maximum message,
        // and anything lower returns a single space.
        level++;
        switch (level) {
            case 2:
                return "A stronger tower keeps enemies at bay. This upgraded tower is twice as strong as your starting tower!";
            case 3:
                return "A stronger tower keeps enemies at bay. This upgraded tower is three times as strong as your starting tower!";
            default:
                if (level > 3) {
                    return "You have upgraded your tower to the maximum level.";
                }
                break;
        }
        return " ";
    }
    int GetUpgradePrice(ArrowType at, int iLevel) {
        // The raw table value is divided by 10 and rounded. Results above 50 are rounded again to
        // the nearest 50. Examples: fire 800 → 80 → 100; standard 1600 → 160 → 150; tower 650 → 65
        // → 50; tower 250 → 25, left as is.
        int n = GetUpgradePrice(at, iLevel, 0);
        n = Mathf.RoundToInt(n / 10f);
        if (n > 50) {
            n = Mathf.RoundToInt(n / 50f) * 50;
        }
        return n;
    }
    int GetUpgradePrice(ArrowType at, int iLevel, int old) {
        // iLevel 0 means the next level above the current one. Any level past the table, such as a
        // maxed item, falls through to 0.
        switch (at) {
            case ArrowType.normal:
                if (iLevel == 0) {
                    iLevel = main.gameLevel.normalLevel + 1;
                }
                switch (iLevel) {
                    case 1:
                        return 0;
                    case 2:
                        return 500;
                    case 3:
                        return 1600;
                    case 4:
                        return 3000;
                    case 5:
                        return 4500;
                    case 6:
                        return 9000;
                }
                break;
            case ArrowType.fire:
                if (iLevel == 0) {
                    iLevel = main.gameLevel.fireLevel + 1;
                }
                switch (iLevel) {
                    case 1:
                        return 800;
                    case 2:
                        return 1800;
                    case 3:
                        return 2500;
                    case 4:
                        return 5500;
                    case 5:
                        return 8000;
                    case 6:
                        return 16000;
                }
                break;
            case ArrowType.frost:
                if (iLevel == 0) {
                    iLevel = main.gameLevel.frostLevel + 1;
                }
                switch (iLevel) {
                    case 1:
                        return 800;
                    case 2:
                        return 1800;
                    case 3:
                        return 2500;
                    case 4:
                        return 5500;
                    case 5:
                        return 8000;
                    case 6:
                        return 16000;
                }
                break;
            case ArrowType.lightning:
                if (iLevel == 0) {
                    iLevel = main.gameLevel.lightningLevel + 1;
                }
                switch (iLevel) {
                    case 1:
                        return 800;
                    case 2:
                        return 1800;
                    case 3:
                        return 2500;
                    case 4:
                        return 5500;
                    case 5:
                        return 8000;
                    case 6:
                        return 16000;
                }
                break;
            case ArrowType.volley:
                if (iLevel == 0) {
                    iLevel = main.gameLevel.volleyLevel + 1;
                }
                switch (iLevel) {
                    case 1:
                        return 800;
                    case 2:
                        return 1800;
                    case 3:
                        return 2500;
                    case 4:
                        return 5500;
                    case 5:
                        return 8000;
                    case 6:
                        return 16000;
                }
                break;
            case ArrowType.pandamonium:
                if (iLevel == 0) {
                    iLevel = main.gameLevel.GetTowerLevel() + 1;
                }
                // The tower table starts at level 2, so only two tower purchases exist.
                switch (iLevel) {
                    case 2:
                        return 250;
                    case 3:
                        return 650;
                }
                break;
        }

        return 0;
    }
    IEnumerator WaitUpgradeDone() {
        // Polls every 0.015 s until another method sets the flag. Boss levels set it before this
        // starts, so they pass straight through.
        while (!bUpgradeDone) {
            yield return new WaitForSeconds(0.015f);
        }
        bUpgradeDone = false;
        main.gameLevel.bUpgrading = false;
        main.gameLevel.arrowBar.ResetStates(false);
        // The store is built only on normal levels. On the boss path btnStoreDone is null, so
        // there is nothing to destroy.
        if (btnStoreDone != null) {
            DestroyUpgradeScreen();
        }
        if (bf != null) {
            bf.Destroy();
            bf = null;
        }

        // Clears every per-level counter so the next level starts from zero. UpdateCombo then
        // refreshes the combo display.
        main.gameLevel.iBonusLevel = 0;
        main.gameLevel.combo = 0;
        main.gameLevel.hits = 0;
        main.gameLevel.totalhits = 0;
        main.gameLevel.misses = 0;
        main.gameLevel.bullseyes = 0;
        main.gameLevel.totalbullseye = 0;
        main.gameLevel.totalairtimes = 0;
        main.gameLevel.totalrunning = 0;
        main.gameLevel.totalshieldhits = 0;
        main.gameLevel.totalshieldhits = 0;
        main.gameLevel.totalshotdown = 0;
        main.gameLevel.pandamaniaused = 0;
        main.gameLevel.pLevel = 0;
        main.gameLevel.iPandamaniaLevel = 0;
        main.gameLevel.UpdateCombo();
        // After a death the level number drops by one, so the failed level is not counted as
        // passed, and the map opens on the failed level's land.
        if (main.gameLevel.died) {
            main.gameLevel.level--;
            main.LoadMapScreen(0);
        } else {
            // After a win, the five boss levels lead to their land's village scene, which later
            // loads the map itself. Every other level goes straight to the map.
            switch (main.gameLevel.level) {
                case 10:
                    ShowSequence(DialogSequence.mountainVillage);
                    break;
                case 20:
                    ShowSequence(DialogSequence.duneVillage);
                    break;
                case 30:
                    ShowSequence(DialogSequence.iceVillage);
                    break;
                case 40:
                    ShowSequence(DialogSequence.rockvalleyVillage);
                    break;
                case 50:
                    ShowSequence(DialogSequence.lavaVillage);
                    break;
                default:
                    main.LoadMapScreen(0);
                    break;
            }
        }
        main.gameLevel.died = false;
    }
    
    public IEnumerator WaitForClickCR() {
        // Both loops measure from the same start time, so waitsecs limits the whole press and
        // release. With waitsecs 8 and a press at 7.9 s, the release loop runs at most 0.1 s more.
        float time = main.time;
        while (!Input.GetMouseButtonDown(0) && main.time - time < waitsecs) {
            yield return new WaitForSeconds(0.0f);
        }
        while (!Input.GetMouseButtonUp(0) && main.time - time < waitsecs) {
            yield return new WaitForSeconds(0.0f);
        }
        // Restores the default timeout for the next wait.
        waitsecs = 8;
    }

    void DialogPandaVillage(string str) {
        // Panda bubble at a fixed (32, 120) with a green tint. The tail is placed and flipped as
        // in DialogPanda.
        soDialog.MoveXYScreenInt(32, 120, true);
        soArrow.MoveXYScreenInt(soDialog.screenX + 58, soDialog.screenY + soDialog.screenHeight - 8, true);
        soArrow.FlipHorizontal(true);
        soDialog.sprMain.Transform();
        soDialog.sprMain.SetColor(new Color(0, 0.6f, 0));
        bf.DisplayString(str, soDialog.screenX + 10, soDialog.screenY + 8, new Color(1, 1, 1), true);
    }

    void DialogVillage(string str) {
        // Villager bubble 10 px from the right edge at y 40 with a yellow tint. The tail is laid
        // out as in DialogBoss.
        soDialog.MoveXYScreenInt(main.screenWidth - soDialog.texWidth - 10, 40, true);
        soArrow.MoveXYScreenInt(soDialog.screenX + 70, soDialog.screenY + soDialog.screenHeight - 8, true);
        soDialog.sprMain.SetColor(new Color(0.7f, 0.7f, 0f));
        soArrow.RotateY(0f, true);
        bf.DisplayString(str, soDialog.screenX + 10, soDialog.screenY + 8, new Color(1f, 1f, 1f), true);
    }

    /// <summary>
    /// Uses the class fields i and fStep, so only one such move should run at a time. It always
    /// ends exactly on xTo.
    /// </summary>
    public IEnumerator MoveInXCR(SpriteObject so, float xFrom, float xTo) {
        so.MoveXScreenInt(xFrom, true);
        // Example: from -100 to 50 with 15 steps, fStep is 10, so the sprite moves 10 px every
        // 0.02 s for about 0.3 s before the final snap and a 0.1 s pause.
        fStep = (xTo - xFrom) / moveSteps;
        i = 0;
        while (i < moveSteps) {
            so.MoveXScreen(so.screenX + fStep, true);
            yield return new WaitForSeconds(0.02f);
            i++;
        }
        so.MoveXScreenInt(xTo, true);
        yield return new WaitForSeconds(0.1f);
    }

    void CreateVillageScene(int villageX, int villageY) {
        // All four bubble pieces start hidden. StartVillageCelebration or the intro sequence shows
        // them when the dialogue begins.
        soDialog2.Hide();
        soArrow2.Hide();
        soDialog.Hide();
        soArrow.Hide();
        soVillage = new SpriteObject();
        soVillage.Init(main, main.smBackground);
        // The village, panda and tap bubble sit on the background manager and start with
        // RemoveAlpha applied. The callers bring them in with FadeInCR.
        soVillage.CreateSprite("village", 224, 136, 0, 321, villageX, villageY, 1);
        soVillage.RemoveAlpha(1, false);
        soPanda = new SpriteObject();
        soPanda.Init(main, main.smBackground);
        soPanda.CreateSprite("pandaVillage", 46, 46, 0, 465, 55, 220, 1);
        soPanda.FlipHorizontal(true);
        soPanda.RemoveAlpha(1, false);
        soTapContinue = new SpriteObject();
        soTapContinue.Init(main, main.smBackground);
        soTapContinue.CreateSprite("comicBubble", 178, 48, 44, 460, 0, 0, 3);
        soTapContinue.MoveXYInt(main.screenWidth / 2, 25, true);
        soTapContinue.RemoveAlpha(1, false);
        main.smBackground.SortDrawingOrder();
        smGameObjects.SortDrawingOrder();
    }

    void DestroyVillageScene() {
        // Destroys fonts and bubbles too, so each village sequence must create them before
        // building the scene.
        DestroyDialogBubbles();
        DestroyFonts();
        soVillage.DestroySprite();
        soVillage = null;
        soPanda.DestroySprite();
        soPanda = null;
        soTapContinue.DestroySprite();
        soTapContinue = null;
    }

    void StartVillageCelebration() {
        main.gameLevel.HideUI();
        main.gameLevel.HideTowerAndPanda();
        main.StartCoroutine(main.storyScreen.FadeInCR(soPanda));
        main.StartCoroutine(main.storyScreen.FadeInCR(soVillage));
        soDialog.Show();
        soArrow.Show();
        // Three firework coroutines run at once. Each one clears bStopFireWorks as it starts, so a
        // stop set earlier no longer applies.
        main.StartCoroutine(fireworkCR());
        main.StartCoroutine(fireworkCR());
        main.StartCoroutine(fireworkCR());
    }

    public IEnumerator SequenceMountainVillageStartCR() {
        CreateFonts();
        CreateDialogBubbles();
        CreateVillageScene(255, 140);
        // All three fades run in parallel, and the sequence waits only for the tap bubble's fade.
        main.StartCoroutine(main.storyScreen.FadeInCR(soPanda));
        main.StartCoroutine(main.storyScreen.FadeInCR(soVillage));
        yield return main.StartCoroutine(main.storyScreen.FadeInCR(soTapContinue));
        soDialog.Show();
        soArrow.Show();
        DialogVillage("Heeeelllp!!! Our valley is under attack!");
        yield return main.StartCoroutine(DialogWaitCR(bf));
        DialogPandaVillage("Well I guess I could use a little target practice.");
        yield return main.StartCoroutine(DialogWaitCR(bf));
        yield return new WaitForSeconds(0.0f);
        DestroyVillageScene();
    }

    public IEnumerator fireworkCR() {
        // Clearing the flag here re-arms the fireworks each time a new celebration starts.
        bStopFireWorks = false;
        yield return new WaitForSeconds(1f);
        int x = UnityEngine.Random.Range(50, 450);
        // The first burst is placed low, at y 0 to 119. Later bursts use y 270 to 309;
        // Random.Range with ints excludes the maximum.
        int y = UnityEngine.Random.Range(0, 120);
        SpriteObject soFireGlow = new SpriteObject();
        soFireGlow.Init(main, main.smBackground);
        soFireGlow.CreateSprite("fireglow", 125, 115, 370, 340, x, y, 10);
        Color cl = GetFireWorkColor(soFireGlow.sprMain.color);
        soFireGlow.sprMain.SetColor(cl);
        SpriteObject soFirework = new SpriteObject();
        soFirework.Init(main, main.smBackground);
        soFirework.CreateSprite("firework", 116, 105, 250, 347, x, y, 12);
        soFirework.sprMain.SetColor(cl);
        while (!bStopFireWorks) {
            main.gameAudio.PlaySound(SoundFX.firework);
            // Each burst takes 20 steps of 0.015 s. The size grows to 19 × 0.11 = 2.09, and alpha
            // falls by 0.05 per step. The loop checks the stop flag every step.
            for (int step = 0; step < 20; step++) {
                if (bStopFireWorks) {
                    break;
                }
                soFireGlow.SetSize(step * 0.11f);
                soFirework.SetSize(step * 0.11f);
                cl.a = cl.a - 0.05f;
                soFirework.sprMain.SetColor(cl);
                soFireGlow.sprMain.SetColor(cl);
                yield return new WaitForSeconds(0.015f);
            }
            // Alpha is forced to 0 between bursts, then reset to 1 with a fresh colour and
            // position after a random 0.1 to 0.6 s pause.
            cl.a = 0;
            soFirework.sprMain.SetColor(cl);
            soFireGlow.sprMain.SetColor(cl);
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.6f));
            x = UnityEngine.Random.Range(50, 450);
            y = UnityEngine.Random.Range(270, 310);
            soFireGlow.MoveXY(x, y, true);
            soFirework.MoveXY(x, y, true);
            cl.a = 1;
            cl = GetFireWorkColor(cl);
            soFireGlow.sprMain.SetColor(cl);
            soFirework.sprMain.SetColor(cl);
        }
        soFireGlow.DestroySprite();
        soFirework.DestroySprite();
    }

    Color GetFireWorkColor(Color cl) {
        // Picks one of three channels and sets it to 1, with the other two between 0 and 0.3. The
        // alpha passed in is kept.
        switch (UnityEngine.Random.Range(0, 3)) {
            case 0:
                cl.r = 1;
                cl.g = UnityEngine.Random.Range(0f, 0.3f);
                cl.b = UnityEngine.Random.Range(0f, 0.3f);
                break;
            case 1:
                cl.g = 1;
                cl.r = UnityEngine.Random.Range(0f, 0.3f);
                cl.b = UnityEngine.Random.Range(0f, 0.3f);
                break;
            case 2:
                cl.b = 1;
                cl.g = UnityEngine.Random.Range(0f, 0.3f);
                cl.r = UnityEngine.Random.Range(0f, 0.3f);
                break;
        }
        return cl;
    }

    public IEnumerator SequenceMountainVillageEndCR() {
        // Village scenes switch to the menu music, hide the HUD, tower and panda, and start the
        // fireworks before the first line.
        main.gameAudio.MusicPlay(GameMusic.musicMenu);
        CreateFonts();
        CreateDialogBubbles();
        main.gameLevel.HideUI();
        main.gameLevel.HideTowerAndPanda();
        CreateVillageScene(255, 140);
        StartVillageCelebration();
        DialogVillage("Yay!! You have defeated our enemies and kept our valley safe!");
        yield return main.StartCoroutine(DialogWaitCR(bf));
        DialogPandaVillage("I'm just getting warmed up, who's next!");
        yield return main.StartCoroutine(DialogWaitCR(bf));
        yield return new WaitForSeconds(0.0f);
        // The 0.2 s wait gives the firework loops time to see the flag and destroy their own
        // sprites before the scene is removed.
        bStopFireWorks = true;
        yield return new WaitForSeconds(0.2f);
        DestroyVillageScene();
        // The level background fades out before the map loads, so the map does not appear over the
        // battlefield.
        yield return main.StartCoroutine(main.storyScreen.FadeOutCR(main.gameLevel.soBackground));
        main.gameAudio.StopSound();
        main.LoadMapScreen(0);
    }

    public IEnumerator SequenceDuneVillageEndCR() {
        main.gameAudio.MusicStop();
        main.gameAudio.MusicPlay(GameMusic.musicMenu);
        CreateFonts();
        CreateDialogBubbles();
        main.gameLevel.HideUI();
        main.gameLevel.HideTowerAndPanda();
        CreateVillageScene(255, 140);
        StartVillageCelebration();
        DialogVillage("A million thanks, you've saved this land!");
        yield return main.StartCoroutine(DialogWaitCR(bf));
        DialogPandaVillage("Lucky for you, land saving is my specialty.");
        yield return main.StartCoroutine(DialogWaitCR(bf));
        yield return new WaitForSeconds(0.0f);
        bStopFireWorks = true;
        yield return new WaitForSeconds(0.2f);
        DestroyVillageScene();
        yield return main.StartCoroutine(main.storyScreen.FadeOutCR(main.gameLevel.soBackground));
        main.gameAudio.StopSound();
        main.LoadMapScreen(0);
    }

    public IEnumerator SequenceIceVillageEndCR() {
        main.gameAudio.MusicStop();
        main.gameAudio.MusicPlay(GameMusic.musicMenu);
        CreateFonts();
        CreateDialogBubbles();
        main.gameLevel.HideUI();
        main.gameLevel.HideTowerAndPanda();
        CreateVillageScene(305, 123);
        StartVillageCelebration();
        DialogVillage("You have warmed our hearts with your heroism!");
        yield return main.StartCoroutine(DialogWaitCR(bf));
        DialogPandaVillage("Hero is my middle name. True Story");
        yield return main.StartCoroutine(DialogWaitCR(bf));
        yield return new WaitForSeconds(0.0f);
        bStopFireWorks = true;
        yield return new WaitForSeconds(0.2f);
        DestroyVillageScene();
        yield return main.StartCoroutine(main.storyScreen.FadeOutCR(main.gameLevel.soBackground));
        main.gameAudio.StopSound();
        main.LoadMapScreen(0);
    }

    public IEnumerator SequenceRockValleyVillageEndCR() {
        main.gameAudio.MusicStop();
        main.gameAudio.MusicPlay(GameMusic.musicMenu);
        CreateFonts();
        CreateDialogBubbles();
        main.gameLevel.HideUI();
        main.gameLevel.HideTowerAndPanda();
        CreateVillageScene(255, 140);
        StartVillageCelebration();
        DialogVillage("This valley has been terrorized for years, how can we repay you?");
        yield return main.StartCoroutine(DialogWaitCR(bf));
        DialogPandaVillage("There is no charge for awesomeness.");
        yield return main.StartCoroutine(DialogWaitCR(bf));
        yield return new WaitForSeconds(0.0f);
        bStopFireWorks = true;
        yield return new WaitForSeconds(0.2f);
        DestroyVillageScene();
        yield return main.StartCoroutine(main.storyScreen.FadeOutCR(main.gameLevel.soBackground));
        main.gameAudio.StopSound();
        main.LoadMapScreen(0);
    }

    public IEnumerator SequenceLavaVillageEndCR() {
        main.gameAudio.MusicStop();
        main.gameAudio.MusicPlay(GameMusic.musicMenu);
        CreateFonts();
        CreateDialogBubbles();
        main.gameLevel.HideUI();
        main.gameLevel.HideTowerAndPanda();
        CreateVillageScene(255, 140);
        StartVillageCelebration();
        DialogVillage("Our village is finally free, what an epic battle!!!");
        yield return main.StartCoroutine(DialogWaitCR(bf));
        DialogPandaVillage("I'm just an epic kind of guy!");
        yield return main.StartCoroutine(DialogWaitCR(bf));
        // The final land adds a third line before the end-game screen.
        DialogPandaVillage("And now it's time for an epic nap...");
        yield return main.StartCoroutine(DialogWaitCR(bf));
        yield return new WaitForSeconds(0.0f);
        bStopFireWorks = true;
        yield return new WaitForSeconds(0.2f);
        DestroyVillageScene();
        yield return main.StartCoroutine(main.storyScreen.FadeOutCR(main.gameLevel.soBackground));
        // ShowEndGame takes the place of LoadMapScreen here.
        main.storyScreen.ShowEndGame();
        yield return new WaitForSeconds(0.0f);
    }

    IEnumerator SequenceHelpBubbleCR(string str) {
        // main.helpbubble stays true from here until the bubble is destroyed.
        main.helpbubble = true;
        bf = new BitmapFont();
        bf.Init(main);
        bf.CreateAlphaFont(1, 180, 18, 14);
        bf.SetBounds(214, 54);
        bf.typeSpeed = 0.01f;
        bf.textJustify = TextJustify.center;
        bf.VCenter = true;
        soDialog = new SpriteObject();
        soDialog.Init(main, smGameObjects);
        // A green bubble at (118, 123). It is built in this method rather than by
        // CreateDialogBubbles, so only it and bf need destroying afterwards.
        soDialog.CreateSprite("soDialogBox", 244, 74, 252, 185, 118, 123, 10);
        smGameObjects.SortDrawingOrder();
        soDialog.sprMain.SetColor(new Color(0, 0.6f, 0));
        // If the store is open, DialogText only stores the text, and the wait that follows still
        // runs.
        DialogText(str, soDialog.screenX + 10, soDialog.screenY + 8, true);
        yield return main.StartCoroutine(DialogWaitCR(bf));
        soDialog.DestroySprite();
        soDialog = null;
        bf.Destroy();
        bf = null;
        main.helpbubble = false;
    }
}
