using UnityEngine;
using Xunit;

public class LevelOneTests
{
	/// <summary>
	/// Drags from a point right of the panda, as far as the target's distance asks, so the arrow
	/// comes down near the baddie ahead of the tower.
	/// </summary>
	static void ShootAt(GameDriver game, Baddie baddie)
	{
		float x = baddie.soBaddie.trnMain.position.x - baddie.walkSpeed * 0.8f;
		float drag = Mathf.Max(14f, 40f + (x - 188f) / 3f);
		game.Shoot(drag, 0.1f);
	}

	public static void PlayToScoreScreen(GameDriver game)
	{
		for (int i = 0; i < 600 && !game.main.gameLevel.levelEnd; i++)
		{
			if (game.main.gameLevel.bLoaded && !game.main.gameLevel.paused && game.main.baddieList.Count > 0)
			{
				Baddie nearest = (Baddie)game.main.baddieList[0];
				foreach (Baddie baddie in game.main.baddieList)
				{
					if (!baddie.dead && baddie.soBaddie.trnMain.position.x < nearest.soBaddie.trnMain.position.x) nearest = baddie;
				}
				ShootAt(game, nearest);
			}
			else
			{
				game.Tap(360, 102);
			}
			game.Wait(0.4f);
		}
	}

	[Fact]
	public void NewGamePlaysLevelOneToItsScoreAndSavesIt()
	{
		GameDriver game = new GameDriver();
		game.Tap(361, 168);
		for (int i = 0; i < 12 && game.main.gameLevel.level == 0; i++)
		{
			game.Wait(2);
			game.Tap(240, 160);
		}
		Assert.Equal(1, game.main.gameLevel.level);

		PlayToScoreScreen(game);
		Assert.True(game.main.gameLevel.levelEnd);
		Assert.False(game.main.gameLevel.died);
		Assert.True(game.main.gameLevel.totalhits > 0);
		Assert.Equal(1, game.main.PlayerPrefsCrypt_GetInt("1highestLevel", -1));
		Assert.True(game.main.PlayerPrefsCrypt_GetInt("1gold", -1) > 0);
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
		Assert.False(game.Shows("arrowNormal"));
	}
}
