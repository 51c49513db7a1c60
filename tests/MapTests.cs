/*
 * Map-screen tests on a continued save that has reached level 3, with 700 bucks, 2 hearts and fire
 * level 1. The tests cover loading that save, the locked and open level cards, and backing out
 * from the world map to the title.
 */
using UnityEngine;
using Xunit;

public class MapTests
{
	/// <summary>
	/// A save that has reached level 3, with bucks, hearts and a fire upgrade.
	/// </summary>
	static GameDriver ContinueSavedGame()
	{
		GameDriver game = new GameDriver();
		game.ContinueSave(("1highestLevel", 3), ("bullseyeBucks", 700), ("1hearts", 2), ("1fireLevel", 1));
		return game;
	}

	[Fact]
	public void SavedGameContinuesOnItsMapAfterARestart()
	{
		GameDriver game = ContinueSavedGame();
		Assert.Equal(MouseState.mapScreen, game.main.mouseState);
		// A restart must bring back the bucks, hearts, fire level and highest level saved before
		// it.
		Assert.Equal(700, game.main.bullseyeBucks);
		Assert.Equal(2, game.main.hearts);
		Assert.Equal(1, game.main.gameLevel.fireLevel);
		Assert.Equal(3, game.main.gameLevel.highestLevel);

		// After level 4 is won and the score and store screens are left, the next card loads level
		// 5 with baddies.
		game.GoToLevelFour();
		game.PlayToScoreScreen();
		game.Wait(8);
		game.Tap(390, 25);
		game.Wait(3);
		game.Tap(240, 105);
		game.Tap(415, 27);
		game.Wait(3);
		game.Tap(233, 114);
		game.Wait(2);
		game.Tap(333, 124);
		game.Wait(3);
		game.Tap(360, 102);
		game.Wait(5);
		Assert.Equal(5, game.main.gameLevel.level);
		Assert.NotEmpty(game.main.baddieList);
	}

	[Fact]
	public void LockedLevelsRefuseAndAnOpenOneLoadsFromItsCard()
	{
		GameDriver game = ContinueSavedGame();
		Engine.Sounds.Clear();
		// Tapping a locked level plays "error" and shows a "Level Locked" alert. The tap at
		// 240,105 dismisses it.
		game.Tap(233, 122);
		game.Wait(0.5f);
		Assert.Contains("error", Engine.Sounds);
		Assert.True(game.Says("Level Locked"));
		game.Tap(240, 105);

		game.Tap(170, 146);
		game.Wait(2);
		// An open level shows its card with the Go button, and Go starts the level.
		Assert.True(game.Shows("btnScoreGo"));
		game.Tap(333, 124);
		game.Wait(3);
		Assert.Equal(4, game.main.gameLevel.level);
		Assert.Equal(MouseState.gameLevel, game.main.mouseState);
	}

	[Fact]
	public void WorldMapBackAsksAndYesGoesToTheTitle()
	{
		GameDriver game = ContinueSavedGame();
		// The first back tap opens the global map, where a locked land is refused.
		game.Tap(66, 290);
		game.Wait(2);
		Assert.True(game.main.mapScreen.globalMap);
		game.Tap(240, 111);
		game.Wait(0.5f);
		Assert.True(game.Says("Land Locked"));
		game.Tap(240, 105);

		game.Tap(66, 290);
		game.Wait(1);
		// A second back tap asks before quitting. Tapping 310,105 dismisses the question and stays
		// on the map, while 170,105 goes to the title.
		Assert.Equal(AlertState.mapQuitToMain, game.main.alertState);
		game.Tap(310, 105);
		Assert.Equal(MouseState.mapScreen, game.main.mouseState);
		game.Tap(66, 290);
		game.Tap(170, 105);
		game.Wait(2);
		Assert.Equal(MouseState.menuScreen, game.main.mouseState);
		Assert.True(game.Shows("btnNewGame"));
	}
}
