// Stand-in for the Unity engine (headless, for running the game's scripts here): time, screen,
// input, application, log and saved preferences. Engine.RunFrame advances time and delivers input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Time
	{
		internal static double now;
		internal static double real;

		public static float time
		{
			get { return (float)now; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)real; }
		}

		public static float timeScale { get; set; } = 1f;
	}

	// The layout the game's coordinates are drawn for.
	public static class Screen
	{
		public static int width
		{
			get { return 480; }
		}

		public static int height
		{
			get { return 320; }
		}

		// A phone has no pointer to show; the flag is only kept.
		public static bool showCursor = true;
	}

	// One pointer, button 0, origin bottom-left.
	public static class Input
	{
		static Vector3 pointer;
		static bool held;
		static bool pressed;
		static bool released;

		public static Vector3 mousePosition
		{
			get { return pointer; }
		}

		// True only in the frame the button went down.
		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && pressed;
		}

		// True only in the frame the button went up.
		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && released;
		}

		internal static void Apply(Vector3 position, bool down)
		{
			pointer = position;
			pressed = down && !held;
			released = !down && held;
			held = down;
		}

		internal static void Reset()
		{
			pointer = Vector3.zero;
			held = pressed = released = false;
		}
	}

	public enum TouchScreenKeyboardType
	{
		EmailAddress
	}

	// The device's on-screen keyboard. Only Engine.TypeOnKeyboard (the host's `type TEXT`) types
	// into the open one and closes it.
	public class TouchScreenKeyboard
	{
		internal static TouchScreenKeyboard open;

		public string text;
		public bool done;

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType)
		{
			open = new TouchScreenKeyboard { text = text };
			Debug.Log("[keyboard stand-in] open (" + keyboardType + ")");
			return open;
		}
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public enum SystemLanguage
	{
		English
	}

	// A device, never the editor. OpenURL records and prints the address; nothing opens.
	public static class Application
	{
		public static bool isEditor
		{
			get { return false; }
		}

		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		public static void OpenURL(string url)
		{
			Engine.OpenedUrls.Add(url);
			Debug.Log("OpenURL: " + url);
		}
	}

	// Lines go to Engine.Log and to standard output as they happen.
	public static class Debug
	{
		public static void Log(object message)
		{
			Engine.Write(message == null ? "Null" : message.ToString());
		}

		public static void LogWarning(object message)
		{
			Engine.Write("Warning: " + (message == null ? "Null" : message.ToString()));
		}
	}

	// Kept in a file, written at every change: one "key<TAB>int|string<TAB>value" a line, with
	// backslash escapes for backslash, tab, newline and carriage return.
	public static class PlayerPrefs
	{
		const string FileName = "playerprefs.save";
		static string path;
		static SortedDictionary<string, object> prefs;

		// Default: $GAME_SAVE_DIR, else the current folder, then playerprefs.save. Setting a folder
		// puts the file in it; the file is read again at the next use.
		public static string FilePath
		{
			get
			{
				if (path == null)
				{
					string dir = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
					path = Path.Combine(string.IsNullOrEmpty(dir) ? Directory.GetCurrentDirectory() : dir, FileName);
				}
				return path;
			}
			set
			{
				path = value != null && Directory.Exists(value) ? Path.Combine(value, FileName) : value;
				prefs = null;
			}
		}

		public static int GetInt(string key, int defaultValue)
		{
			object value;
			return Prefs.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Prefs[key] = value;
			Write();
		}

		public static string GetString(string key, string defaultValue)
		{
			object value;
			return Prefs.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Prefs[key] = value ?? "";
			Write();
		}

		public static bool HasKey(string key)
		{
			return Prefs.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			if (Prefs.Remove(key))
			{
				Write();
			}
		}

		public static void DeleteAll()
		{
			Prefs.Clear();
			Write();
		}

		public static void Save()
		{
			Write();
		}

		static SortedDictionary<string, object> Prefs
		{
			get
			{
				if (prefs == null)
				{
					prefs = new SortedDictionary<string, object>(StringComparer.Ordinal);
					if (File.Exists(FilePath))
					{
						foreach (string line in File.ReadAllLines(FilePath))
						{
							string[] part = line.Split('\t');
							int number;
							if (part.Length != 3)
							{
								continue;
							}
							if (part[1] == "int" && int.TryParse(part[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
							{
								prefs[Unescape(part[0])] = number;
							}
							else if (part[1] == "string")
							{
								prefs[Unescape(part[0])] = Unescape(part[2]);
							}
						}
					}
				}
				return prefs;
			}
		}

		static void Write()
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in Prefs)
			{
				text.Append(Escape(pair.Key)).Append('\t');
				if (pair.Value is int)
				{
					text.Append("int\t").Append(((int)pair.Value).ToString(CultureInfo.InvariantCulture));
				}
				else
				{
					text.Append("string\t").Append(Escape((string)pair.Value));
				}
				text.Append('\n');
			}
			string file = Path.GetFullPath(FilePath);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			string temporary = file + ".tmp";
			File.WriteAllText(temporary, text.ToString());
			File.Move(temporary, file, true);
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder result = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					char next = s[++i];
					result.Append(next == 't' ? '\t' : next == 'n' ? '\n' : next == 'r' ? '\r' : next);
				}
				else
				{
					result.Append(c);
				}
			}
			return result.ToString();
		}
	}
}
