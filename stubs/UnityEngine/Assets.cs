// Stand-in for the Unity engine (headless, for running the game's scripts here): Resources and the
// assets it loads. The art and sounds are not here: every name but a prefab file in Resources/
// loads as a blank placeholder of the asked type. A texture's blank may be marked by a file
// Resources/<name>.texture: one rectangle a line, "x y width height r g b", in the art's pixel
// coordinates from its top-left corner, filled with that colour (what the code reads off the art).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		const string PrefabExtension = ".prefab";
		const string TextureExtension = ".texture";
		// The game's font assets, which it loads by name alone and casts to Font.
		static readonly string[] fontNames = { "Huggable", "ActionMan" };
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();
		static string folder;
		static bool searched;

		// Without a type: the prefab if its file exists, a Material for "mat..." names, a Font for
		// the game's fonts, else a Texture2D.
		public static Object Load(string path)
		{
			return Load(path, null);
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			if (type == null || type == typeof(Object))
			{
				type = DefaultType(path);
			}
			else if (type == typeof(Texture))
			{
				type = typeof(Texture2D);
			}
			string key = path + "|" + type.FullName;
			Object asset;
			if (loaded.TryGetValue(key, out asset) && asset != null)
			{
				return asset;
			}
			asset = type == typeof(GameObject) ? LoadPrefab(path) : Placeholder(path, type);
			if (asset != null)
			{
				loaded[key] = asset;
			}
			return asset;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return Engine.FindAll(type);
		}

		// Nothing is freed: placeholders are kept so that loading a name again gives the same one.
		public static void UnloadUnusedAssets()
		{
		}

		internal static void Forget()
		{
			loaded.Clear();
		}

		static Type DefaultType(string path)
		{
			if (ResourceFile(path, PrefabExtension) != null)
			{
				return typeof(GameObject);
			}
			if (path.StartsWith("mat", StringComparison.Ordinal))
			{
				return typeof(Material);
			}
			foreach (string font in fontNames)
			{
				if (path.StartsWith(font, StringComparison.Ordinal))
				{
					return typeof(Font);
				}
			}
			return typeof(Texture2D);
		}

		static Object Placeholder(string path, Type type)
		{
			if (!typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				return null;
			}
			Object asset = type == typeof(Texture2D) ? BlankTexture(path) : (Object)Activator.CreateInstance(type, true);
			asset.name = path;
			Material material = asset as Material;
			if (material != null)
			{
				material.mainTexture = (Texture)Placeholder(path, typeof(Texture2D));
			}
			return asset;
		}

		static Texture2D BlankTexture(string path)
		{
			Texture2D texture = new Texture2D(1024, 1024, TextureFormat.ARGB32, false);
			string file = ResourceFile(path, TextureExtension);
			if (file == null)
			{
				return texture;
			}
			foreach (string line in File.ReadAllLines(file))
			{
				string[] n = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (n.Length != 7 || n[0].StartsWith("#", StringComparison.Ordinal))
				{
					continue;
				}
				int x0 = int.Parse(n[0]), top = int.Parse(n[1]), w = int.Parse(n[2]), h = int.Parse(n[3]);
				Color colour = new Color32(byte.Parse(n[4]), byte.Parse(n[5]), byte.Parse(n[6]), 255);
				for (int y = texture.height - top - h; y < texture.height - top; y++)
				{
					for (int x = x0; x < x0 + w; x++)
					{
						texture.SetPixel(x, y, colour);
					}
				}
			}
			return texture;
		}

		// A prefab file lists its component types, one class name a line. The prefab's object is
		// not live; Instantiate makes a live copy.
		static GameObject LoadPrefab(string path)
		{
			string file = ResourceFile(path, PrefabExtension);
			if (file == null)
			{
				return null;
			}
			GameObject prefab = new GameObject(path, false);
			foreach (string line in File.ReadAllLines(file))
			{
				string typeName = line.Trim();
				if (typeName.Length == 0 || typeName.StartsWith("#", StringComparison.Ordinal))
				{
					continue;
				}
				Type type = ComponentType(typeName);
				if (type == null)
				{
					Debug.LogWarning("Resources: no component class " + typeName + " for prefab " + path);
				}
				else
				{
					prefab.AddComponent(type);
				}
			}
			return prefab;
		}

		static string ResourceFile(string path, string extension)
		{
			if (!searched)
			{
				searched = true;
				folder = FindFolder(Directory.GetCurrentDirectory()) ?? FindFolder(AppContext.BaseDirectory);
			}
			if (folder == null)
			{
				return null;
			}
			string file = Path.Combine(folder, path + extension);
			return File.Exists(file) ? file : null;
		}

		// The first Resources/ folder found walking up from start.
		static string FindFolder(string start)
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				string candidate = Path.Combine(dir.FullName, "Resources");
				if (Directory.Exists(candidate))
				{
					return candidate;
				}
			}
			return null;
		}

		static Type ComponentType(string typeName)
		{
			Type found;
			if (componentTypes.TryGetValue(typeName, out found))
			{
				return found;
			}
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
				{
					if (t != null && t.Name == typeName && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
					{
						found = t;
						break;
					}
				}
				if (found != null)
				{
					break;
				}
			}
			if (found != null)
			{
				componentTypes[typeName] = found;
			}
			return found;
		}
	}

	public class Texture : Object
	{
		internal int textureWidth;
		internal int textureHeight;

		internal Texture()
		{
		}

		public int width
		{
			get { return textureWidth; }
		}

		public int height
		{
			get { return textureHeight; }
		}
	}

	public enum TextureFormat
	{
		ARGB32 = 5,
		RGBA32 = 4
	}

	// Readable pixels, one opaque colour until set. The art is missing, so the blank is the colour
	// the baddie code reads as a body hit (255,0,0): an arrow in a baddie's rect hits it. The
	// storage is made at the first SetPixel, so the many 1024x1024 placeholders cost nothing.
	public class Texture2D : Texture
	{
		static readonly Color32 BlankColour = new Color32(255, 0, 0, 255);
		Color32[] pixels;

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			textureWidth = width;
			textureHeight = height;
			Engine.assets.Add(this);
		}

		// Coordinates outside the texture clamp to its edge.
		public Color GetPixel(int x, int y)
		{
			return pixels == null ? BlankColour : pixels[Index(x, y)];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (pixels == null)
			{
				pixels = Blank();
			}
			pixels[Index(x, y)] = color;
		}

		// Nothing to upload: reads see SetPixel at once.
		public void Apply(bool updateMipmaps)
		{
		}

		// Row-major from the bottom row: index y * width + x.
		public Color32[] GetPixels32()
		{
			return pixels == null ? Blank() : (Color32[])pixels.Clone();
		}

		int Index(int x, int y)
		{
			x = x < 0 ? 0 : x >= textureWidth ? textureWidth - 1 : x;
			y = y < 0 ? 0 : y >= textureHeight ? textureHeight - 1 : y;
			return y * textureWidth + x;
		}

		Color32[] Blank()
		{
			Color32[] blank = new Color32[textureWidth * textureHeight];
			Array.Fill(blank, BlankColour);
			return blank;
		}
	}

	public class Material : Object
	{
		public Material()
		{
			Engine.assets.Add(this);
		}

		public Texture mainTexture { get; set; }

		public Texture GetTexture(string propertyName)
		{
			return propertyName == "_MainTex" ? mainTexture : null;
		}
	}

	public class Renderer : Component
	{
		internal Renderer()
		{
		}

		public Material material { get; set; }
	}

	// Placeholder clips last one second.
	public class AudioClip : Object
	{
		internal AudioClip()
		{
			Engine.assets.Add(this);
		}

		public float length
		{
			get { return 1f; }
		}
	}

	public class Font : Object
	{
		internal Font()
		{
			Engine.assets.Add(this);
		}
	}

	public class Mesh : Object
	{
		internal Mesh()
		{
			Engine.assets.Add(this);
		}
	}
}
