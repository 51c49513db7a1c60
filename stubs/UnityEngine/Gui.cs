// Stand-in for the Unity engine (headless, for running the game's scripts here): the immediate
// mode GUI. Nothing is drawn; each label and texture is recorded in Engine.GuiLabels as
// "x,y,w,h text" in bottom-left screen pixels, after GUI.matrix.
using System.Globalization;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; }
	}

	public class GUIStyle
	{
		public GUIStyle()
		{
			normal = new GUIStyleState();
			normal.textColor = Color.black;
		}

		public GUIStyle(GUIStyle other)
		{
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			stretchWidth = other.stretchWidth;
			stretchHeight = other.stretchHeight;
			normal = new GUIStyleState();
			normal.textColor = other.normal.textColor;
		}

		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public bool stretchWidth { get; set; }
		public bool stretchHeight { get; set; }
		public GUIStyleState normal { get; set; }
	}

	public class GUISkin
	{
		public Font font { get; set; }
		public GUIStyle label { get; set; }
	}

	public static class GUI
	{
		static GUISkin defaultSkin = DefaultSkin();
		static GUISkin currentSkin;

		// Each OnGUI call starts with the default skin (changes made to it stay), white and identity.
		public static GUISkin skin
		{
			get { return currentSkin ?? defaultSkin; }
			set { currentSkin = value; }
		}

		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void Label(Rect position, string text)
		{
			Record(position, text);
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			Record(position, text);
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			Record(position, "[texture:" + (image == null ? "" : image.name) + "]");
		}

		internal static void Record(Rect position, string text)
		{
			Vector3 s = matrix.scale, t = matrix.translation;
			float x = position.x * s.x + t.x, y = position.y * s.y + t.y;
			float w = position.width * s.x, h = position.height * s.y;
			Engine.GuiLabels.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3} {4}",
				Mathf.RoundToInt(x), Mathf.RoundToInt(Screen.height - (y + h)), Mathf.RoundToInt(w), Mathf.RoundToInt(h), text));
		}

		internal static void Begin()
		{
			currentSkin = null;
			color = Color.white;
			matrix = Matrix4x4.identity;
		}

		internal static void Reset()
		{
			defaultSkin = DefaultSkin();
			Begin();
		}

		static GUISkin DefaultSkin()
		{
			GUISkin s = new GUISkin();
			s.label = new GUIStyle();
			s.label.wordWrap = true;
			s.label.normal.textColor = Color.white;
			return s;
		}
	}

	public static class GUILayout
	{
		internal static int row;

		// Stacked down from the top-left, 20 pixels a line.
		public static void Label(string text)
		{
			GUI.Record(new Rect(0f, 20f * row, 200f, 20f), text);
			row++;
		}
	}

	// Editor drawing aid: nothing draws here.
	public static class Gizmos
	{
		public static Color color { get; set; }

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}
}
