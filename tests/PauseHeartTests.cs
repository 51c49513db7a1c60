/*
 * Pause, abort, quit and heart tests on level 4, continued from a save with chosen bucks and
 * hearts. DamageTower calls TowerDamage directly to put the tower at a set health.
 */
using UnityEngine;
using Xunit;

public class PauseHeartTests
{
	static GameDriver LevelFour(int bucks, int hearts)
	{
		GameDriver game = new GameDriver();
		game.ContinueSave(("1highestLevel", 3), ("bullseyeBucks", bucks), ("1hearts", hearts));
		game.GoToLevelFour();
		game.Wait(2);
		game.Tap(360, 102);
		game.Wait(4);
		return game;
	}

	static void DamageTower(GameDriver game, float below)
	{
		GameLevel level = game.main.gameLevel;
		while (level.towerHitPoints > level.towerHitPointsMax * below && !level.levelEnd && !level.paused) level.TowerDamage(BaddieType.mtnKnight);
		game.Wait(1);
	}

	[Fact]
	public void PauseFreezesPlayAndAbortEndsTheLevelAsLost()
	{
		GameDriver game = LevelFour(0, 0);
		game.Tap(155, 306);
		// Pausing sets timeScale to 0, and Time.time stays the same through two seconds of frames.
		// Resuming sets timeScale back to 1.
		Assert.Equal(0f, Time.timeScale);
		Assert.True(game.Shows("Paused"));
		float time = Time.time;
		game.Wait(2);
		Assert.Equal(time, Time.time);
		game.Tap(240, 186);
		Assert.Equal(1f, Time.timeScale);

		game.Tap(155, 306);
		game.Tap(240, 133);
		// Aborting asks through quitLevel. Confirming ends the level as lost and leaves
		// highestLevel at 3.
		Assert.Equal(AlertState.quitLevel, game.main.alertState);
		game.Tap(170, 105);
		game.Wait(3);
		Assert.True(game.main.gameLevel.died);
		game.Tap(415, 27);
		game.Wait(3);
		Assert.Equal(MouseState.mapScreen, game.main.mouseState);
		Assert.Equal(3, game.main.PlayerPrefsCrypt_GetInt("1highestLevel", -1));
	}

	[Fact]
	public void PauseQuitAsksThenGoesToTheTitle()
	{
		GameDriver game = LevelFour(0, 0);
		game.Tap(155, 306);
		game.Tap(240, 80);
		Assert.Equal(AlertState.quitToMain, game.main.alertState);
		game.Tap(170, 105);
		game.Wait(2);
		Assert.Equal(MouseState.menuScreen, game.main.mouseState);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void AHeartRefillsTheTowerAndIsSpent()
	{
		GameDriver game = LevelFour(0, 1);
		GameLevel level = game.main.gameLevel;
		level.TowerDamage(BaddieType.mtnKnight);
		level.TowerDamage(BaddieType.dnMummy);
		// An mtnKnight costs 5 points and a dnMummy costs 8.
		Assert.Equal(level.towerHitPointsMax - 5 - 8, level.towerHitPoints);
		DamageTower(game, 0.3f);
		// With the tower below 30% health the heart button shows. Using it refills the tower and
		// spends the heart, both in memory and in the save.
		Assert.False(game.main.gameLevel.btnUseHeart.hidden);
		Vector3 heart = game.main.gameLevel.btnUseHeart.soNormal.trnMain.position;
		game.Tap(heart.x, heart.y);
		game.Wait(3);
		Assert.Equal(game.main.gameLevel.towerHitPointsMax, game.main.gameLevel.towerHitPoints);
		Assert.Equal(0, game.main.hearts);
		Assert.Equal(0, game.main.PlayerPrefsCrypt_GetInt("1hearts", -1));
	}

	[Fact]
	public void AtZeroWithBucksTheAlertSellsAHeartElseTheTowerFalls()
	{
		GameDriver game = LevelFour(600, 0);
		DamageTower(game, 0f);
		// At zero health with 600 bucks, the alert offers a heart. Buying it costs 500, leaving
		// 100, refills the tower and lets the level go on.
		Assert.Equal(AlertState.deathBuyUseHeart, game.main.alertState);
		game.Tap(170, 105);
		game.Wait(3);
		Assert.Equal(game.main.gameLevel.towerHitPointsMax, game.main.gameLevel.towerHitPoints);
		Assert.Equal(100, game.main.bullseyeBucks);
		Assert.False(game.main.gameLevel.levelEnd);

		// With only 100 bucks left, the tower falls. Fifteen seconds later the game-over screen
		// shows, and from there the taps lead back to the map with level 3.
		DamageTower(game, 0f);
		Assert.True(game.main.gameLevel.died);
		game.Wait(15);
		Assert.Equal(MouseState.gameOverScreen, game.main.mouseState);
		game.Tap(240, 160);
		game.Wait(2);
		Assert.True(game.Shows("btnStoreDone"));
		Assert.False(game.Shows("soDialogBox"));
		game.Tap(415, 27);
		game.Wait(3);
		Assert.Equal(MouseState.mapScreen, game.main.mouseState);
		Assert.Equal(3, game.main.gameLevel.level);
	}
}
