// Stand-in for the Unity engine (headless, for running the game's scripts here): the frame loop,
// the registry of live objects, engine messages, coroutines, Invoke and Destroy. Engine is the
// control API the host and the tests drive the game with; it is not part of Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		// What OnGUI drew in the last frame: "x,y,w,h text", bottom-left screen pixels.
		public static readonly List<string> GuiLabels = new List<string>();
		// Clip names of non-looping AudioSource.Play calls, appended; the host clears it.
		public static readonly List<string> Sounds = new List<string>();
		public static readonly List<string> OpenedUrls = new List<string>();
		// Every Debug.Log / LogWarning line, and "Error: ..." for exceptions thrown by the game's
		// engine messages, coroutines and invokes (the engine logs them and goes on, as Unity does).
		public static readonly List<string> Log = new List<string>();

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Object> assets = new List<Object>();

		const double FrameTime = 1.0 / 60.0;
		const double Epsilon = 1e-5;

		sealed class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public double due;
			public float rate;
			public bool repeat;
			public bool cancelled;
		}

		sealed class TimedDestroy
		{
			public Object target;
			public double due;
		}

		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<TimedDestroy> timedDestroys = new List<TimedDestroy>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static int frame;
		static bool inFrame;
		static bool inEndOfFrame;
		static Camera mainCamera;
		static Vector3 pointer;
		static bool pointerDown;

		public static void RunFrame()
		{
			frame++;
			inFrame = true;
			try
			{
				Time.now += FrameTime * Time.timeScale;
				Time.real += FrameTime;
				Input.Apply(pointer, pointerDown);
				MonoBehaviour[] current = behaviours.ToArray();
				foreach (MonoBehaviour b in current)
				{
					if (!b.started && !b.destroyed)
					{
						b.started = true;
						MethodInfo start = FindMethod(b.GetType(), "Start");
						IEnumerator routine = start != null ? Call(b, start) as IEnumerator : null;
						if (routine != null)
						{
							StartCoroutine(b, routine);
						}
					}
				}
				foreach (MonoBehaviour b in current)
				{
					if (!b.destroyed)
					{
						Send(b, "Update");
					}
				}
				RunInvokes();
				RunCoroutines(false);
				GuiLabels.Clear();
				GUILayout.row = 0;
				foreach (MonoBehaviour b in current)
				{
					if (!b.destroyed)
					{
						GUI.Begin();
						Send(b, "OnGUI");
					}
				}
				RunCoroutines(true);
				ProcessDestroys();
			}
			finally
			{
				inFrame = false;
			}
		}

		// Types text into the open on-screen keyboard and closes it.
		public static void TypeOnKeyboard(string text)
		{
			if (TouchScreenKeyboard.open == null)
			{
				Debug.Log("[keyboard stand-in] no keyboard is open");
				return;
			}
			TouchScreenKeyboard.open.text = text;
			TouchScreenKeyboard.open.done = true;
			TouchScreenKeyboard.open = null;
		}

		// The pointer in screen pixels, origin bottom-left; it becomes the input of the next frame.
		public static void SetPointer(float x, float y, bool down)
		{
			pointer = new Vector3(x, y, 0f);
			pointerDown = down;
		}

		// Forgets every object, coroutine and invoke without callbacks, and restarts time, input,
		// the random sequence and the records. PlayerPrefs are left alone.
		public static void Reset()
		{
			objects.Clear();
			behaviours.Clear();
			assets.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			timedDestroys.Clear();
			frame = 0;
			inFrame = false;
			inEndOfFrame = false;
			mainCamera = null;
			Time.now = 0;
			Time.real = 0;
			Time.timeScale = 1f;
			pointer = Vector3.zero;
			pointerDown = false;
			Input.Reset();
			TouchScreenKeyboard.open = null;
			Random.Reseed();
			GUI.Reset();
			Resources.Forget();
			GuiLabels.Clear();
			Sounds.Clear();
			OpenedUrls.Clear();
			Log.Clear();
		}

		// Clip names of the live sources playing in a loop.
		public static List<string> Music()
		{
			List<string> names = new List<string>();
			foreach (GameObject go in objects)
			{
				foreach (Component c in go.components)
				{
					AudioSource source = c as AudioSource;
					if (source != null && source.loop && source.isPlaying && source.clip != null)
					{
						names.Add(source.clip.name);
					}
				}
			}
			return names;
		}

		internal static void Write(string line)
		{
			Log.Add(line);
			Console.WriteLine(line);
		}

		internal static void Error(string message)
		{
			Log.Add("Error: " + message);
			Console.Error.WriteLine("Error: " + message);
		}

		static void Error(Exception e)
		{
			Log.Add("Error: " + e.GetType().Name + ": " + e.Message);
			Console.Error.WriteLine("Error: " + e);
		}

		internal static Camera MainCamera()
		{
			if (mainCamera == null)
			{
				mainCamera = null;
				foreach (GameObject go in objects)
				{
					Camera c = go.GetComponent(typeof(Camera)) as Camera;
					if (c != null)
					{
						mainCamera = c;
						break;
					}
				}
			}
			return mainCamera;
		}

		internal static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in objects)
			{
				if (type.IsInstanceOfType(go))
				{
					return go;
				}
				foreach (Component c in go.components)
				{
					if (type.IsInstanceOfType(c))
					{
						return c;
					}
				}
			}
			return null;
		}

		internal static Object[] FindAll(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in objects)
			{
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				foreach (Component c in go.components)
				{
					if (type.IsInstanceOfType(c))
					{
						found.Add(c);
					}
				}
			}
			foreach (Object asset in assets)
			{
				if (type.IsInstanceOfType(asset))
				{
					found.Add(asset);
				}
			}
			return found.ToArray();
		}

		// Engine messages and invokes: an instance method without parameters, any visibility,
		// declared on the class or a base class.
		internal static MethodInfo FindMethod(Type type, string name)
		{
			MethodInfo m;
			if (methods.TryGetValue((type, name), out m))
			{
				return m;
			}
			for (Type t = type; t != null && m == null; t = t.BaseType)
			{
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			}
			methods[(type, name)] = m;
			return m;
		}

		// Calls the method if the behaviour has it; false when it has none.
		internal static bool Send(MonoBehaviour b, string name)
		{
			MethodInfo m = FindMethod(b.GetType(), name);
			if (m == null)
			{
				return false;
			}
			Call(b, m);
			return true;
		}

		static object Call(MonoBehaviour b, MethodInfo m)
		{
			try
			{
				return m.Invoke(b, null);
			}
			catch (TargetInvocationException e)
			{
				Error(e.InnerException ?? e);
				return null;
			}
		}

		// Coroutines. The first step runs at once; then each waits for what it yielded.
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine(owner, routine);
			if (routine == null || owner.destroyed)
			{
				c.done = true;
				return c;
			}
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in coroutines)
			{
				if (ReferenceEquals(c.owner, owner))
				{
					c.done = true;
				}
			}
		}

		static void Step(Coroutine c)
		{
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				Error(e);
				more = false;
			}
			if (c.done)
			{
				return;
			}
			if (!more)
			{
				c.done = true;
				// Those waiting for it go on at once.
				foreach (Coroutine waiting in coroutines.ToArray())
				{
					if (ReferenceEquals(waiting.waitFor, c) && !waiting.done && !waiting.owner.destroyed)
					{
						Step(waiting);
					}
				}
				return;
			}
			object yielded = c.routine.Current;
			c.readyFrame = frame + 1;
			c.readyTime = 0;
			c.endOfFrame = false;
			c.waitFor = null;
			c.www = null;
			if (yielded is WaitForSeconds)
			{
				c.readyTime = Time.now + ((WaitForSeconds)yielded).seconds;
			}
			else if (yielded is WaitForEndOfFrame)
			{
				c.endOfFrame = true;
				c.readyFrame = inFrame && !inEndOfFrame ? frame : frame + 1;
			}
			else if (yielded is Coroutine)
			{
				c.waitFor = (Coroutine)yielded;
			}
			else if (yielded is IEnumerator)
			{
				c.waitFor = StartCoroutine(c.owner, (IEnumerator)yielded);
			}
			else if (yielded is WWW)
			{
				c.www = (WWW)yielded;
			}
		}

		static bool Ready(Coroutine c, bool endPass)
		{
			if (c.endOfFrame != endPass || frame < c.readyFrame)
			{
				return false;
			}
			if (c.waitFor != null)
			{
				return c.waitFor.done;
			}
			if (c.www != null)
			{
				return c.www.isDone;
			}
			return Time.now >= c.readyTime - Epsilon;
		}

		static void RunCoroutines(bool endPass)
		{
			inEndOfFrame = endPass;
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (!c.done && c.owner.destroyed)
				{
					c.done = true;
				}
				if (!c.done && Ready(c, endPass))
				{
					Step(c);
				}
			}
			coroutines.RemoveAll(c => c.done);
			inEndOfFrame = false;
		}

		// Invoke and InvokeRepeating, in scaled game time.
		internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float rate, bool repeat)
		{
			invokes.Add(new Invocation { owner = owner, method = method, due = Time.now + delay, rate = rate, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			foreach (Invocation i in invokes)
			{
				if (ReferenceEquals(i.owner, owner) && (method == null || i.method == method))
				{
					i.cancelled = true;
				}
			}
			invokes.RemoveAll(i => i.cancelled);
		}

		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (i.cancelled || Time.now < i.due - Epsilon)
				{
					continue;
				}
				if (i.owner.destroyed)
				{
					i.cancelled = true;
					continue;
				}
				if (i.repeat)
				{
					i.due += i.rate;
				}
				else
				{
					i.cancelled = true;
				}
				MethodInfo m = FindMethod(i.owner.GetType(), i.method);
				if (m == null)
				{
					Error("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
				}
				else
				{
					Call(i.owner, m);
				}
			}
			invokes.RemoveAll(i => i.cancelled);
		}

		// Destroy: after t seconds of game time, else at the end of this frame, or at once when
		// called between frames.
		internal static void Destroy(Object target, float t)
		{
			if (target == null)
			{
				return;
			}
			if (t > 0f)
			{
				timedDestroys.Add(new TimedDestroy { target = target, due = Time.now + t });
			}
			else if (inFrame)
			{
				destroyQueue.Add(target);
			}
			else
			{
				Remove(target);
			}
		}

		static void ProcessDestroys()
		{
			double now = Time.now + Epsilon;
			foreach (TimedDestroy td in timedDestroys)
			{
				if (td.due <= now)
				{
					destroyQueue.Add(td.target);
				}
			}
			timedDestroys.RemoveAll(td => td.due <= now);
			while (destroyQueue.Count > 0)
			{
				Object target = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				Remove(target);
			}
		}

		static void Remove(Object target)
		{
			if (ReferenceEquals(target, null) || target.destroyed)
			{
				return;
			}
			GameObject go = target as GameObject;
			Component component = target as Component;
			if (go != null)
			{
				RemoveObject(go);
			}
			else if (component is Transform)
			{
				Error("Destroying the transform component is not allowed.");
			}
			else if (component != null)
			{
				Disable(component);
				if (component.owner != null)
				{
					component.owner.components.Remove(component);
				}
			}
			else
			{
				target.destroyed = true;
				assets.Remove(target);
			}
		}

		// The object, its components and the objects of its child transforms.
		static void RemoveObject(GameObject go)
		{
			if (go.removing || go.destroyed)
			{
				return;
			}
			go.removing = true;
			foreach (Component c in go.components.ToArray())
			{
				Disable(c);
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				RemoveObject(child.gameObject);
			}
			Transform parent = go.transform.parentTransform;
			if (!ReferenceEquals(parent, null))
			{
				parent.children.Remove(go.transform);
			}
			go.destroyed = true;
			objects.Remove(go);
		}

		static void Disable(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && behaviours.Remove(b))
			{
				Send(b, "OnDisable");
				StopCoroutines(b);
				CancelInvoke(b, null);
			}
			c.destroyed = true;
		}
	}
}
