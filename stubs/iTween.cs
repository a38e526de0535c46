// Stand-in for iTween: each tween is an iTween component on the target GameObject, run by its Update on the frame loop; onupdate/oncomplete are sent by name.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	/// <summary>
	/// Only some of iTween's ease types; the real enum also has quad, back, elastic and spring
	/// curves, among others.
	/// </summary>
	public enum EaseType { linear, easeInSine, easeOutSine, easeInOutSine, easeInCubic, easeOutExpo, easeOutBounce }
	public enum LoopType { none, loop, pingPong }

	enum Kind { Move, Punch, Shake, Rotate, RotateBy, Scale, Value, Audio }

	Kind kind;
	Hashtable args;
	float delay, duration = 1, elapsed;
	EaseType ease = EaseType.easeOutExpo;
	LoopType loop = LoopType.none;
	bool running, stopped, reverse;
	Vector3 from, to;
	AudioSource audioSource;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable h = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) h[args[i].ToString().ToLowerInvariant()] = args[i + 1];
		return h;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move); }
	public static void PunchPosition(GameObject target, Hashtable args) { Launch(target, args, Kind.Punch); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, Kind.Shake); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Rotate); }
	public static void RotateBy(GameObject target, Hashtable args) { Launch(target, args, Kind.RotateBy); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Value); }
	public static void AudioTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Audio); }

	// Stops every tween on the object.
	public static void Stop(GameObject target)
	{
		if (target == null) return;
		foreach (iTween t in target.GetComponents<iTween>()) t.Finish();
	}

	// Eases toward the target each frame, snapping once within 0.1.
	public static float FloatUpdate(float current, float target, float speed)
	{
		float diff = target - current;
		// iTween's own FloatUpdate neither snaps nor caps the step; it adds diff * speed *
		// deltaTime.
		if (Mathf.Abs(diff) < 0.1f) return target;
		return current + diff * Mathf.Min(1, speed * Time.deltaTime);
	}

	static void Launch(GameObject target, Hashtable args, Kind kind)
	{
		if (target == null) return;
		// A new move, rotation or scale replaces one of the same kind already on the object.
		if (kind != Kind.Value && kind != Kind.Audio)
			foreach (iTween t in target.GetComponents<iTween>()) if (t.kind == kind && !t.stopped) t.Finish();
		iTween tween = target.AddComponent<iTween>();
		tween.kind = kind;
		tween.args = args;
		// A speed key, which iTween uses in place of time, is not read here.
		if (args.ContainsKey("time")) tween.duration = Convert.ToSingle(args["time"]);
		if (args.ContainsKey("delay")) tween.delay = Convert.ToSingle(args["delay"]);
		if (args.ContainsKey("easetype")) tween.ease = (EaseType)args["easetype"];
		if (args.ContainsKey("looptype")) tween.loop = (LoopType)args["looptype"];
	}

	void Finish()
	{
		stopped = true;
		Destroy(this);
	}

	Vector3 Arg(string key, Vector3 fallback) { return args.ContainsKey(key) ? (Vector3)args[key] : fallback; }

	// Start values are taken when the delay has passed.
	void Begin()
	{
		running = true;
		Transform tr = transform;
		switch (kind)
		{
			case Kind.Move: from = tr.position; to = Arg("position", from); break;
			case Kind.Punch: case Kind.Shake: from = tr.position; to = Arg("amount", Vector3.zero); break;
			// Starts from zero angles rather than from the object's current rotation, where
			// iTween's RotateTo begins.
			case Kind.Rotate: from = Vector3.zero; to = Arg("rotation", Vector3.zero); break;
			case Kind.RotateBy: from = Vector3.zero; to = Arg("amount", Vector3.zero) * 360; break;
			case Kind.Scale: from = tr.localScale; to = Arg("scale", from); break;
			case Kind.Value: from.x = Convert.ToSingle(args["from"]); to.x = Convert.ToSingle(args["to"]); break;
			case Kind.Audio:
				audioSource = GetComponent<AudioSource>();
				from.x = audioSource != null ? audioSource.volume : 0;
				// Only volume is tweened; iTween's AudioTo can also change pitch and take its
				// source from an audiosource key.
				to.x = args.ContainsKey("volume") ? Convert.ToSingle(args["volume"]) : from.x;
				break;
		}
	}

	void Update()
	{
		if (stopped) return;
		if (!running)
		{
			delay -= Time.deltaTime;
			if (delay > 0) return;
			Begin();
		}
		elapsed += Time.deltaTime;
		bool done = elapsed >= duration;
		float t = duration <= 0 ? 1 : Mathf.Clamp01(elapsed / duration);
		Apply(reverse ? 1 - t : t);
		if (args.ContainsKey("onupdate"))
		{
			string name = (string)args["onupdate"];
			if (kind == Kind.Value) gameObject.SendMessage(name, Ease(from.x, to.x, reverse ? 1 - t : t));
			else gameObject.SendMessage(name);
		}
		if (!done || stopped) return;
		if (loop == LoopType.none)
		{
			Finish();
			// iTween also sends onstart and honours the target and params keys of its callbacks;
			// only onupdate and oncomplete are read here.
			if (args.ContainsKey("oncomplete")) gameObject.SendMessage((string)args["oncomplete"]);
			return;
		}
		elapsed = 0;
		if (loop == LoopType.pingPong) reverse = !reverse;
	}

	void Apply(float t)
	{
		Transform tr = transform;
		switch (kind)
		{
			case Kind.Move: tr.position = new Vector3(Ease(from.x, to.x, t), Ease(from.y, to.y, t), Ease(from.z, to.z, t)); break;
			// A punch swings out and back with shrinking swings; a shake jitters randomly, less and less; both end where they began.
			case Kind.Punch: tr.position = from + to * (Mathf.Sin(t * Mathf.PI * 4) * (1 - t)); break;
			case Kind.Shake:
				tr.position = t >= 1 ? from : from + new Vector3(to.x * UnityEngine.Random.Range(-1f, 1f), to.y * UnityEngine.Random.Range(-1f, 1f), to.z * UnityEngine.Random.Range(-1f, 1f)) * (1 - t);
				break;
			case Kind.Rotate: case Kind.RotateBy:
				tr.localRotation = Quaternion.Euler(new Vector3(Ease(from.x, to.x, t), Ease(from.y, to.y, t), Ease(from.z, to.z, t)));
				break;
			case Kind.Scale: tr.localScale = new Vector3(Ease(from.x, to.x, t), Ease(from.y, to.y, t), Ease(from.z, to.z, t)); break;
			case Kind.Audio: if (audioSource != null) audioSource.volume = Ease(from.x, to.x, t); break;
		}
	}

	float Ease(float start, float end, float t)
	{
		float d = end - start;
		switch (ease)
		{
			case EaseType.linear: return start + d * t;
			case EaseType.easeInSine: return start + d * (1 - Mathf.Cos(t * Mathf.PI / 2));
			case EaseType.easeOutSine: return start + d * Mathf.Sin(t * Mathf.PI / 2);
			case EaseType.easeInOutSine: return start + d * (1 - Mathf.Cos(t * Mathf.PI)) / 2;
			case EaseType.easeInCubic: return start + d * t * t * t;
			case EaseType.easeOutExpo: return t >= 1 ? end : start + d * (1 - Mathf.Pow(2, -10 * t));
			default:
				// easeOutBounce
				if (t < 1 / 2.75f) return start + d * 7.5625f * t * t;
				if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return start + d * (7.5625f * t * t + 0.75f); }
				if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return start + d * (7.5625f * t * t + 0.9375f); }
				t -= 2.625f / 2.75f;
				return start + d * (7.5625f * t * t + 0.984375f);
		}
	}
}
