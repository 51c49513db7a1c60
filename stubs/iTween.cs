// Stand-in for the iTween tweening plug-in. This is a stand-in, not the plug-in: it does only the
// calls the game makes (MoveTo/MoveFrom/ScaleTo/ScaleFrom, Hash) with real tweens of position and
// scale over game time, delay, the ease and loop types the code names, and "oncomplete" sent to
// "oncompletetarget" (default: the tweened object). Each tween is an iTween component on the
// tweened object, driven by its own Update; it removes itself when done.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour {
	public enum EaseType { linear, easeOutQuad, easeOutCubic, easeOutSine, easeInOutSine, easeOutExpo, easeOutElastic, easeOutBounce }
	public enum LoopType { none, loop, pingPong }

	enum Kind { move, scale }

	// Live tweens, so that a tween starting on an object ends an older one of the same kind there.
	static readonly List<iTween> live = new List<iTween>();

	Kind kind;
	bool fromGiven;
	Vector3 from;
	Vector3 to;
	float duration;
	float delay;
	EaseType ease;
	LoopType loop;
	string oncomplete;
	GameObject oncompletetarget;
	float created;
	bool running;

	public static void MoveTo(GameObject target, Hashtable args) {
		Launch(target, args, Kind.move, "position", false);
	}

	public static void MoveFrom(GameObject target, Hashtable args) {
		Launch(target, args, Kind.move, "position", true);
	}

	public static void ScaleTo(GameObject target, Hashtable args) {
		Launch(target, args, Kind.scale, "scale", false);
	}

	public static void ScaleFrom(GameObject target, Hashtable args) {
		Launch(target, args, Kind.scale, "scale", true);
	}

	public static Hashtable Hash(params object[] args) {
		Hashtable ht = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) {
			ht[args[i]] = args[i + 1];
		}
		return ht;
	}

	static void Launch(GameObject target, Hashtable args, Kind kind, string key, bool isFrom) {
		iTween tw = (iTween)target.AddComponent(typeof(iTween));
		tw.kind = kind;
		Vector3 current = tw.Value();
		Vector3 given = ToVector3(args[key], current);
		tw.duration = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		tw.delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
		tw.ease = ParseEnum(args["easetype"], EaseType.easeOutExpo);
		tw.loop = ParseEnum(args["looptype"], LoopType.none);
		tw.oncomplete = args["oncomplete"] as string;
		tw.oncompletetarget = args["oncompletetarget"] as GameObject;
		if (tw.oncompletetarget == null) tw.oncompletetarget = target;
		tw.created = Time.time;
		if (isFrom) {
			// The object jumps to the given value now and tweens back to where it was.
			tw.fromGiven = true;
			tw.from = given;
			tw.to = current;
			tw.Apply(given);
		} else {
			tw.to = given;
		}
		live.Add(tw);
	}

	static Vector3 ToVector3(object value, Vector3 current) {
		if (value is Vector3) return (Vector3)value;
		if (value is Vector2) {
			Vector2 v = (Vector2)value;
			return new Vector3(v.x, v.y, current.z);
		}
		return current;
	}

	static T ParseEnum<T>(object value, T fallback) where T : struct {
		if (value is T) return (T)value;
		T parsed;
		if (value is string && Enum.TryParse((string)value, true, out parsed)) return parsed;
		return fallback;
	}

	Vector3 Value() {
		return kind == Kind.move ? transform.position : transform.localScale;
	}

	void Apply(Vector3 v) {
		if (kind == Kind.move) transform.position = v;
		else transform.localScale = v;
	}

	void Update() {
		float now = Time.time;
		float startAt = created + delay;
		if (now < startAt) return;
		if (!running) {
			running = true;
			if (!fromGiven) from = Value();
			EndOthers();
		}
		float p = duration > 0f ? (now - startAt) / duration : 1f;
		if (loop == LoopType.none) {
			if (p >= 1f) {
				Apply(to);
				Finish();
				return;
			}
		} else {
			int cycle = (int)Math.Floor(p);
			p -= cycle;
			if (loop == LoopType.pingPong && cycle % 2 == 1) p = 1f - p;
		}
		float e = Ease(ease, p);
		Apply(new Vector3(from.x + (to.x - from.x) * e, from.y + (to.y - from.y) * e, from.z + (to.z - from.z) * e));
	}

	// A starting tween replaces any running tween of the same kind on the same object.
	void EndOthers() {
		live.RemoveAll(t => t == null);
		foreach (iTween t in live.ToArray()) {
			if (t != this && t.running && t.kind == kind && t.gameObject == gameObject) {
				live.Remove(t);
				Destroy(t);
			}
		}
	}

	void Finish() {
		live.Remove(this);
		Destroy(this);
		if (!string.IsNullOrEmpty(oncomplete) && oncompletetarget != null) {
			oncompletetarget.SendMessage(oncomplete);
		}
	}

	static float Ease(EaseType type, float p) {
		switch (type) {
			case EaseType.linear: return p;
			case EaseType.easeOutQuad: return -p * (p - 2f);
			case EaseType.easeOutCubic: p -= 1f; return p * p * p + 1f;
			case EaseType.easeOutSine: return (float)Math.Sin(p * Math.PI / 2);
			case EaseType.easeInOutSine: return (float)(-0.5 * (Math.Cos(Math.PI * p) - 1));
			case EaseType.easeOutElastic:
				if (p <= 0f) return 0f;
				if (p >= 1f) return 1f;
				return (float)(Math.Pow(2, -10 * p) * Math.Sin((p - 0.075) * (2 * Math.PI) / 0.3) + 1);
			case EaseType.easeOutBounce:
				if (p < 1f / 2.75f) return 7.5625f * p * p;
				if (p < 2f / 2.75f) { p -= 1.5f / 2.75f; return 7.5625f * p * p + 0.75f; }
				if (p < 2.5f / 2.75f) { p -= 2.25f / 2.75f; return 7.5625f * p * p + 0.9375f; }
				p -= 2.625f / 2.75f;
				return 7.5625f * p * p + 0.984375f;
			default: return p >= 1f ? 1f : (float)(1 - Math.Pow(2, -10 * p));
		}
	}
}
