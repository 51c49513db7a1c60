// Stand-in for the Unity engine (headless, for running the game's scripts here): objects, game
// objects, components, transforms, behaviours, coroutine types and the camera. The frame loop and
// the registry of live objects are in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		string objectName = "";
		internal bool destroyed;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public static Object Instantiate(Object original)
		{
			return Clone(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, true, position, rotation);
		}

		public static void Destroy(Object obj)
		{
			Engine.Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			Engine.Destroy(obj, t);
		}

		public static Object FindObjectOfType(Type type)
		{
			return Engine.FindObjectOfType(type);
		}

		// Unity's comparison: a destroyed object equals null.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		// Identity, so that lists and tables of objects find the right one even once destroyed.
		public override bool Equals(object o)
		{
			return ReferenceEquals(this, o);
		}

		public override int GetHashCode()
		{
			return RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		// A game object (or a component's object) is cloned with fresh components of the same
		// types, added in the same order, so Awake and OnEnable run. Other objects are copied.
		static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			Component component = original as Component;
			GameObject source = component != null ? component.gameObject : original as GameObject;
			if (source == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				Engine.assets.Add(copy);
				return copy;
			}
			Dictionary<Component, Component> map = new Dictionary<Component, Component>();
			Transform from = source.transform;
			GameObject clone = CloneObject(source, source.name + "(Clone)", placed ? position : from.position, placed ? rotation : from.rotation, map);
			if (component == null)
			{
				return clone;
			}
			Component result;
			return map.TryGetValue(component, out result) ? result : clone;
		}

		static GameObject CloneObject(GameObject source, string cloneName, Vector3 position, Quaternion rotation, Dictionary<Component, Component> map)
		{
			GameObject clone = new GameObject(cloneName);
			Transform from = source.transform;
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			clone.transform.localScale = from.localScale;
			map[from] = clone.transform;
			foreach (Component c in source.components.ToArray())
			{
				if (!(c is Transform))
				{
					map[c] = clone.AddComponent(c.GetType());
				}
			}
			foreach (Transform child in from.children.ToArray())
			{
				GameObject copy = CloneObject(child.gameObject, child.gameObject.name, child.localPosition, child.rotation, map);
				copy.transform.parent = clone.transform;
				copy.transform.localPosition = child.localPosition;
			}
			return clone;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly bool live;
		internal bool removing;
		internal Renderer rendererInstance;
		readonly Transform trans;

		public GameObject(string name) : this(name, true)
		{
		}

		// A prefab's object is not live: no engine messages, not found, not updated.
		internal GameObject(string name, bool live)
		{
			this.name = name;
			this.live = live;
			trans = new Transform();
			trans.owner = this;
			components.Add(trans);
			if (live)
			{
				Engine.objects.Add(this);
			}
		}

		public Transform transform
		{
			get { return trans; }
		}

		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.owner = this;
			components.Add(c);
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && live && !destroyed)
			{
				Engine.behaviours.Add(b);
				Engine.Send(b, "Awake");
				if (!b.destroyed)
				{
					Engine.Send(b, "OnEnable");
				}
			}
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		// Matches the component's class name or the name of any of its base classes.
		public Component GetComponent(string type)
		{
			foreach (Component c in components)
			{
				for (Type t = c.GetType(); t != null; t = t.BaseType)
				{
					if (t.Name == type)
					{
						return c;
					}
				}
			}
			return null;
		}

		// Calls the parameterless method of that name, whatever its visibility, on every behaviour.
		public void SendMessage(string methodName)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null && !b.destroyed && Engine.Send(b, methodName))
				{
					received = true;
				}
			}
			if (!received)
			{
				Engine.Error("SendMessage " + methodName + " has no receiver!");
			}
		}
	}

	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject
		{
			get { return owner; }
		}

		public Transform transform
		{
			get { return owner.transform; }
		}

		// One Renderer per game object, made when first asked for.
		public Renderer renderer
		{
			get
			{
				if (owner.rendererInstance == null)
				{
					owner.rendererInstance = new Renderer();
					owner.rendererInstance.owner = owner;
				}
				return owner.rendererInstance;
			}
		}

		// A component's name is its game object's name.
		public override string name
		{
			get { return owner != null ? owner.name : base.name; }
			set
			{
				if (owner != null)
				{
					owner.name = value;
				}
				else
				{
					base.name = value;
				}
			}
		}

		public Component GetComponent(Type type)
		{
			return owner.GetComponent(type);
		}

		public Component GetComponent(string type)
		{
			return owner.GetComponent(type);
		}
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}

		public Coroutine StartCoroutine_Auto(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}

		public void StopAllCoroutines()
		{
			Engine.StopCoroutines(this);
		}

		public void Invoke(string methodName, float time)
		{
			Engine.AddInvoke(this, methodName, time, 0f, false);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Engine.AddInvoke(this, methodName, time, repeatRate, true);
		}

		public void CancelInvoke(string methodName)
		{
			Engine.CancelInvoke(this, methodName);
		}
	}

	// Position only follows the parent's position (no parent rotation or scale), which is all the
	// game's flat scene uses.
	public class Transform : Component
	{
		Vector3 local;
		Vector3 scale = new Vector3(1f, 1f, 1f);
		Quaternion rot = Quaternion.identity;
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		internal Transform()
		{
		}

		public Vector3 position
		{
			get { return parentTransform == null ? local : parentTransform.position + local; }
			set { local = parentTransform == null ? value : value - parentTransform.position; }
		}

		public Vector3 localPosition
		{
			get { return local; }
			set { local = value; }
		}

		public Vector3 localScale
		{
			get { return scale; }
			set { scale = value; }
		}

		public Quaternion rotation
		{
			get { return rot; }
			set { rot = value; }
		}

		// Setting the parent keeps the world position.
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 world = position;
				if (!ReferenceEquals(parentTransform, null))
				{
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (!ReferenceEquals(value, null))
				{
					value.children.Add(this);
				}
				position = world;
			}
		}

		public void Rotate(Vector3 eulerAngles)
		{
			rot = rot * Quaternion.Euler(eulerAngles);
		}
	}

	// Orthographic, one world unit to one screen pixel, the camera's centre at the screen's centre.
	public class Camera : Behaviour
	{
		public static Camera main
		{
			get { return Engine.MainCamera(); }
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			return new Vector3(position.x + c.x - Screen.width / 2f, position.y + c.y - Screen.height / 2f, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			return new Vector3(position.x - c.x + Screen.width / 2f, position.y - c.y + Screen.height / 2f, position.z - c.z);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	// A running coroutine and what it waits for; stepped by Engine.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool done;
		internal int readyFrame;
		internal double readyTime;
		internal bool endOfFrame;
		internal Coroutine waitFor;
		internal WWW www;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}
	}
}
