/*
 * Declares the enums behind game modes, on-screen feedback, alert kinds and states, music, arrow
 * types, click and menu states, purchase lists, social sharing flows, dialog sequences, screen
 * states, analytics event names and keys, and sound effects. Each is a plain list with no logic.
 * Values come from declaration order, except MapButtonState, which starts at 1.
 */
using UnityEngine;

public enum PlayMode {Classic, HD, Android};
public enum FeedbackType { nice, great, excellent, pandaMonium5x, pandaMonium, bullseye, airtime, blocked, running, lucky, shotdown, hit30, hit50, hit80, hit100, hit150, bullsx3, bullsx5 }
public enum AlertType{ none, ok, yesno, rate, todo }
public enum AlertState{ none, exit, quitLevel, quitToMain, twitterPost, deathBuyUseHeart, mapQuitToMain, socialEarnFB, socialEarnTW, socialEarnEM, socialSubscribe, socialSubscribeManual, socialSubscribeTryAgain, confirmBuy, confirmBuyHeart, sendSupportEmail, rateApp, confirmNewGame}
public enum GameMusic { none, musicLevel, musicBoss, fireworks, musicMenu, musicLevel2 }
/// <summary>
/// none sits last, so normal is 0 and none is 6; a default ArrowType is normal, not none.
/// </summary>
public enum ArrowType { normal, fire, frost, lightning, volley, pandamonium, none }
public enum ClickState {none,down,selected,disabled}
public enum TextJustify { left, right, center }
public enum LoadItem {none, start, level, map, upgrade, manual}
/// <summary>
/// TwitterPostState and FacebookPostState list the same four steps in the same order, so their
/// ordinals line up one for one.
/// </summary>
public enum TwitterPostState {none,login,prompt,post};
public enum FacebookPostState {none,login,prompt,post};
public enum MenuClick { none, newgame, continuegame, options, howtoplay, morelevels, moregames };
public enum IAPErrorType {none,normal,cancel,validate}
/// <summary>
/// Starting at 1 gives green 1, grey 2 and locked 3; a default or unset value is 0, which matches
/// no member.
/// </summary>
public enum MapButtonState { green = 1, grey,locked}
public enum BuyHeartsList {bh1,bh5,bh10,bh25}
public enum BuyBucksList {bb1500,bb3500,bb9000,bb20000,bb50000}
public enum MobclixPosition {none,left,center,right}
public enum EarnFreeBucksType {none,facebook,twitter,email,shareAchievement,shareScore}
/// <summary>
/// Boss and village entries alternate in GameLand order, so land ordinal k maps to its boss at 2k
/// and its village at 2k+1. For example, ice (2) gives iceBoss 4 and iceVillage 5; levelEnd is 10
/// and levelDeath is 11.
/// </summary>
public enum DialogSequence {mountainBoss,mountainVillage,duneBoss,duneVillage,iceBoss,iceVillage,rockvalleyBoss,rockvalleyVillage,lavaBoss,lavaVillage,levelEnd,levelDeath}
public enum SocialPopupType {upgrade, boss1,boss2,boss3,boss4,boss5}

/// <summary>
/// none is 0, so a default MouseState is none rather than any screen.
/// </summary>
public enum MouseState {none,menuScreen,loadingScreen,gameLevel,mapScreen,upgradeScreen,storyScreen,gameOverScreen,howto,options,liteupgrade,featuredApp,socialPopup,socialEarn,unlockScreen1};

/// <summary>
/// _unset comes first, so it is 0 and is what a default LogEvents value holds.
/// </summary>
public enum LogEvents
{
	_unset,
	ReviewVocab_Start,
	ReviewVocab_Click,
	ScoreVocab_Click,
	ListenVocab_Click,
	FB_Like,
	Email_Challenge,
	Email_Share_Score,
	Level_Start,
	Song_Purchase,
	Question_Answered,
	Tutorial_Complete,
	Coins_Panel_Open,
	Coins_Panel_Click,
	IAP_PurchaseStart,
	IAP_PurchaseSuccess,
	TJ_Open,
	TJ_Awarded,
	Coins_Received,
	Bundle_Purchase,
	Preview_Song,
	Preview_Play,
	Song_Credits,
	Buy_iTunes,
	IAP_PurchaseError,
	IAP_PurchaseCanceled,
	IAP_PurchaseInvalid,
	IAP_ValidateError,
	Listen_Session,
	Play_Session,
	TapTap_Session,
	JetPhones_Session,
	Assess_Session,
	Listen_End,
	Play_End,
	TapTap_End,
	JetPhones_End,
	Assess_End,
	Level_End_Main,
	Level_End_Scores,
	DailyCoins,    
	Test_Event,
	Video_Tutorial,
    Song_Download,
    Song_Download_Canceled,
	IAP_PurchaseRetry,
	IAP_ProductListFailed,
	Tutorial_Complete_OneSession,
	Stars_Complete,
	Promo_Code_Redeemed,
	AmazonLog_Error,
	MixPanelLog_Error,
	Session_Start,
	Session_End,
	Practice_Open,
	Practice_Start,
	Account_Creation,
	Facebook_Share_Score,
	Twitter_Share_Score
}

public enum LogKeys
{
	CurrentSongName,
	SongName,
	WordorPhrase,
	Language,
	PanelSource,
	Level,
	Score,
	ScoreAccuracy,
	Difficulty,
	LanguageFrom,
	LanguageTo,
	WordsTotal,
	PhrasesTotal,
	WordsCorrect,
	PhrasesCorrect,
	WordsIncorrect,
	PhrasesIncorrect,
	CoinsEarned,
	FirstSongPurchased,
	CoinsRemaining,
	BundlePurchase,
	TimeInSession,
	TimeInLevel,
	Type,
	CorrectAnswer,
	Result,
	BubbleColor,
	DeviceLanguage,
	Coins,
	Click,
	ProductID,
	TransactionID,
	Source,
	Balance,
	Songs,
	Price,
	FirstSongPreviewed,
	LanguageSetting,
    PreviewMode,
	Error,
	Day,
	Finished,
	Promo_Code,
	Sessions,
	Revenue,
	FirstTime,
	UserID
}

/// <summary>
/// length is last, so its value, 78, equals the count of effects before it; new sounds must go
/// above it or that count no longer holds.
/// </summary>
public enum SoundFX
{
	buy,
	error,
	LevelStart,
	firework,
	gallop,
	arrowrain,
	arrowClick,
	btnClick,
	pandamania5x,
	gunshot,
	victoryhorn,
	shootBow,
	register,
	grunt1,
	grunt2,
	grunt3,
	shieldHit,
	thunderHit,
	fireHit,
	iceHit,
	snakeHit,
	snakeAttack,
	battyHit,
	towerSwordHit1,
	towerSwordHit2,
	towerSpearHit,
	towerAxeHit,
	spearThrow,
	bossTowerCrash,
	bossSheepHit,
	pandaHit,
	orchestraCombo,
	choir,
	sheepBah,
	levelComplete,
	gameOver,
	fireworks,
	dnSandChickAttack,
	dnSandChickHurt,
	dnBigRedAttack,
	dnMummyAttack,
	dnMummyHurt,
	dnDustyAttack,
	dnDustyHurt,
	dnVultureThrow,
	dnVultureHurt,
	dnVultureHurt2,
	iceSnowmanAttack,
	iceSnowmanHurt,
	icePenguinAttack,
	icePenguinHurt,
	iceFoxAttack,
	iceFoxHurt,
	iceYettiAttack,
	iceYettiHurt,
	iceYettiBreak,
	rvBatHurt,
	rvCyclopsAttack,
	rvCyclopsHurt,
	rvPebblesAttack,
	rvPebblesHurt,
	rvRockyAttack,
	rvRockyHurt,
	rvRockyEmerge,
	rvRockyBreak,
	lvBatHurt,
	lvDevilAttack,
	lvDevilHurt,
	lvPigAttack,
	lvPigHurt,
	lvPigBreak,
	lvLichAttack,
	lvLichHurt,
	airtime,
	bullseye,
	lucky,
	running,
	scoreCount3,
	length
}
