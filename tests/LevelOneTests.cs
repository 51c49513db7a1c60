/*
 * Starts a new game, taps through its intro into level 1, plays the level to its end, checks what
 * the win saved, then leaves through the store to the map.
 */
using UnityEngine;
using Xunit;

public class LevelOneTests
{
	[Fact]
	public void NewGamePlaysLevelOneToItsScoreAndSavesIt()
	{
		GameDriver game = new GameDriver();
		game.Tap(361, 168);
		// Each round waits 2 seconds and taps the centre. Up to 12 rounds run, until level 1 has
		// loaded.
		for (int i = 0; i < 12 && game.main.gameLevel.level == 0; i++)
		{
			game.Wait(2);
			game.Tap(240, 160);
		}
		Assert.Equal(1, game.main.gameLevel.level);

		game.PlayToScoreScreen();
		Assert.True(game.main.gameLevel.levelEnd);
		Assert.False(game.main.gameLevel.died);
		Assert.True(game.main.gameLevel.totalhits > 0);
		Assert.Equal(1, game.main.PlayerPrefsCrypt_GetInt("1highestLevel", -1));
		Assert.True(game.main.PlayerPrefsCrypt_GetInt("1gold", -1) > 0);
		// The score and its rating (1 to 4) are saved only after eight more seconds, later than
		// the highest level and the gold.
		game.Wait(8);
		Assert.True(game.main.PlayerPrefsCrypt_GetInt("11score", -1) > 0);
		Assert.InRange(game.main.PlayerPrefsCrypt_GetInt("11rating", -1), 1, 4);

		game.Tap(390, 25);
		game.Wait(3);
		Assert.True(game.Shows("btnStoreDone"));
		game.Tap(240, 105);
		game.Tap(415, 27);
		game.Wait(3);
		Assert.Equal(MouseState.mapScreen, game.main.mouseState);
		Assert.True(game.Shows("btnMapLevel2"));
		// Level 2's button is shown and no normal arrows remain on screen.
		Assert.False(game.Shows("arrowNormal"));
	}
}
