// The host plays the engine's part: it builds the scene's one camera object (Camera, Main,
// Main_StoreKit), then runs frames as standard input asks, one command a line:
//   down X Y | move X Y | up X Y | tap X Y   the pointer, screen pixels, origin bottom-left
//   wait S                                   S seconds of game time, frames of 1/60 s
//   type TEXT                                types TEXT into the open keyboard and closes it
//   screen                                   what the renderer would show
// The save file is playerprefs.save in the current folder, or in GAME_SAVE_DIR when set.
using System;
using System.Globalization;
using UnityEngine;

public static class Host
{
	/// <summary>
	/// What the scene would hold: one camera object with Main and Main_StoreKit on it.
	/// </summary>
	public static Main StartGame()
	{
		GameObject camera = new GameObject("Main Camera");
		camera.AddComponent(typeof(Camera));
		Main main = (Main)camera.AddComponent(typeof(Main));
		camera.AddComponent(typeof(Main_StoreKit));
		Engine.RunFrame();
		return main;
	}

	public static void Main()
	{
		StartGame();

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			if (words[0] == "type")
			{
				Engine.TypeOnKeyboard(line.Trim().Substring(4).Trim());
				continue;
			}
			float a = words.Length > 1 ? float.Parse(words[1], CultureInfo.InvariantCulture) : 0;
			float b = words.Length > 2 ? float.Parse(words[2], CultureInfo.InvariantCulture) : 0;
			switch (words[0])
			{
			case "down": Engine.SetPointer(a, b, true); Engine.RunFrame(); break;
			case "move": Engine.SetPointer(a, b, true); Engine.RunFrame(); break;
			case "up": Engine.SetPointer(a, b, false); Engine.RunFrame(); break;
			case "tap":
				Engine.SetPointer(a, b, true); Engine.RunFrame();
				Engine.SetPointer(a, b, false); Engine.RunFrame();
				break;
			case "wait":
				for (int i = 0; i < Mathf.RoundToInt(a * 60); i++) Engine.RunFrame();
				break;
			case "screen": PrintScreen(); break;
			default: Console.WriteLine("unknown command: " + line); break;
			}
		}
	}

	static void PrintScreen()
	{
		Console.WriteLine("== screen (sprites: manager name x,y,w,h layer)");
		foreach (string sprite in SpriteManager.Report()) Console.WriteLine("sprite " + sprite);
		foreach (string label in Engine.GuiLabels) Console.WriteLine("text " + label);
		foreach (string music in Engine.Music()) Console.WriteLine("music " + music);
		foreach (string sound in Engine.Sounds) Console.WriteLine("sound " + sound);
		foreach (string url in Engine.OpenedUrls) Console.WriteLine("url " + url);
		Engine.Sounds.Clear();
		Engine.OpenedUrls.Clear();
		Console.WriteLine("== end");
	}
}
