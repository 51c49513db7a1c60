using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Starts the game as the host does, on a save file of its own, and plays it by taps and waits.
/// </summary>
public class GameDriver
{
	public Main main;

	string folder;

	public GameDriver()
	{
		folder = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		Restart();
	}

	/// <summary>
	/// Ends the program and starts it again on the same save file.
	/// </summary>
	public void Restart()
	{
		Engine.Reset();
		PlayerPrefs.FilePath = folder;
		main = Host.StartGame();
		Wait(3);
	}

	/// <summary>
	/// Writes the save keys, restarts, and continues that save on its map (New Game, then No).
	/// </summary>
	public void ContinueSave(params (string key, int value)[] save)
	{
		foreach ((string key, int value) in save) main.PlayerPrefsCrypt_SetInt(key, value);
		Restart();
		Tap(361, 168);
		Wait(1);
		Xunit.Assert.Equal(AlertState.confirmNewGame, main.alertState);
		Tap(310, 105);
		Wait(4);
	}

	/// <summary>
	/// On the mountains map with level 3 beaten, opens level 4's card and goes.
	/// </summary>
	public void GoToLevelFour()
	{
		Tap(170, 146);
		Wait(2);
		Tap(333, 124);
		Wait(3);
	}

	/// <summary>
	/// Presses right of the panda, drags drag pixels to the right, holds, and lets go: the shot.
	/// </summary>
	public void Shoot(float drag, float hold)
	{
		Engine.SetPointer(100, 150, true);
		Engine.RunFrame();
		Engine.SetPointer(100 + drag / 2, 150, true);
		Engine.RunFrame();
		Engine.SetPointer(100 + drag, 150, true);
		Wait(hold);
		Engine.SetPointer(100 + drag, 150, false);
		Engine.RunFrame();
	}

	public bool Says(string text)
	{
		return Engine.GuiLabels.Any(label => label.EndsWith(" " + text));
	}

	public void Wait(float seconds)
	{
		for (int i = 0; i < Mathf.RoundToInt(seconds * 60); i++) Engine.RunFrame();
	}

	public void Tap(float x, float y)
	{
		Engine.SetPointer(x, y, true);
		Engine.RunFrame();
		Engine.SetPointer(x, y, false);
		Engine.RunFrame();
	}

	public bool Shows(string spriteName)
	{
		return SpriteManager.Report().Any(line => line.Contains(" so_trn_" + spriteName + " "));
	}

	/// <summary>
	/// Drags from a point right of the panda, as far as the target's distance asks, so the arrow
	/// comes down near the baddie ahead of the tower.
	/// </summary>
	void ShootAt(Baddie baddie)
	{
		float x = baddie.soBaddie.trnMain.position.x - baddie.walkSpeed * 0.8f;
		float drag = Mathf.Max(14f, 40f + (x - 188f) / 3f);
		Shoot(drag, 0.1f);
	}

	/// <summary>
	/// Plays the level by shooting at the nearest baddie, tapping through intros, until it ends.
	/// </summary>
	public void PlayToScoreScreen()
	{
		for (int i = 0; i < 600 && !main.gameLevel.levelEnd; i++)
		{
			if (main.gameLevel.bLoaded && !main.gameLevel.paused && main.baddieList.Count > 0)
			{
				Baddie nearest = (Baddie)main.baddieList[0];
				foreach (Baddie baddie in main.baddieList)
				{
					if (!baddie.dead && baddie.soBaddie.trnMain.position.x < nearest.soBaddie.trnMain.position.x) nearest = baddie;
				}
				ShootAt(nearest);
			}
			else
			{
				Tap(360, 102);
			}
			Wait(0.4f);
		}
	}
}
