using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Starts the game as the host does, on a save file of its own, and plays it by taps and waits.
/// </summary>
public class GameDriver
{
	public Main main;

	public GameDriver()
	{
		Engine.Reset();
		string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		PlayerPrefs.FilePath = folder;
		main = Host.StartGame();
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
}
