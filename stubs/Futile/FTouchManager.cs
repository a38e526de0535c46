// Stand-in for Futile's touch handling: FTouch, the touchable interfaces and FTouchManager (queued touches dispatched once a frame).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FTouch
{
	public Vector2 position;
	public TouchPhase phase;
}

public interface FSingleTouchableInterface
{
	bool HandleSingleTouchBegan(FTouch touch);
	void HandleSingleTouchMoved(FTouch touch);
	void HandleSingleTouchEnded(FTouch touch);
}

public interface FCapturedTouchableInterface
{
	int touchPriority { get; }
}

public interface FMultiTouchableInterface
{
	void HandleMultiTouch(FTouch[] touches);
}

public class FTouchManager
{
	readonly List<FSingleTouchableInterface> _singleTargets = new List<FSingleTouchableInterface>();
	readonly List<FMultiTouchableInterface> _multiTargets = new List<FMultiTouchableInterface>();
	readonly List<FTouch> _queue = new List<FTouch>();
	FSingleTouchableInterface _capturer;

	public void AddSingleTouchTarget(FSingleTouchableInterface target) { if (!_singleTargets.Contains(target)) _singleTargets.Add(target); }
	public void RemoveSingleTouchTarget(FSingleTouchableInterface target)
	{
		_singleTargets.Remove(target);
		if (_capturer == target) _capturer = null;
	}
	public void AddMultiTouchTarget(FMultiTouchableInterface target) { if (!_multiTargets.Contains(target)) _multiTargets.Add(target); }
	public void RemoveMultiTouchTarget(FMultiTouchableInterface target) { _multiTargets.Remove(target); }

	// One touch event (stage coordinates) for the next frame.
	public void QueueTouch(Vector2 position, TouchPhase phase) { _queue.Add(new FTouch { position = position, phase = phase }); }

	// A tap: Began then Ended at the point.
	public void EmulateTouch(Vector2 p)
	{
		QueueTouch(p, TouchPhase.Began);
		QueueTouch(p, TouchPhase.Ended);
	}

	internal bool HasQueuedTouches { get { return _queue.Count > 0; } }

	// Each queued event in order: single-touch targets, then multi-touch targets.
	internal void Update()
	{
		// Touches come only from QueueTouch here, while Futile's touch manager reads Unity's Input
		// touches, or the mouse, each frame.
		FTouch[] events = _queue.ToArray();
		_queue.Clear();
		foreach (FTouch e in events)
		{
			DispatchSingle(new FTouch { position = e.position, phase = e.phase });
			FTouch[] touches = { new FTouch { position = e.position, phase = e.phase } };
			foreach (FMultiTouchableInterface t in _multiTargets.ToArray())
				if (_multiTargets.Contains(t)) t.HandleMultiTouch(touches);
		}
	}

	bool IsLive(FSingleTouchableInterface t)
	{
		return _singleTargets.Contains(t) && (!(t is FNode) || ((FNode)t).stage != null);
	}

	static int PriorityOf(FSingleTouchableInterface t)
	{
		if (t is FCapturedTouchableInterface) return ((FCapturedTouchableInterface)t).touchPriority;
		return t is FNode ? ((FNode)t).touchPriority : 0;
	}

	void DispatchSingle(FTouch touch)
	{
		if (touch.phase == TouchPhase.Began)
		{
			_capturer = null;
			// Highest priority first; among equal priorities the latest registered first.
			List<FSingleTouchableInterface> snapshot = Enumerable.Reverse(_singleTargets).Where(IsLive).ToList();
			int[] priorities = snapshot.Select(PriorityOf).ToArray();
			int[] order = Enumerable.Range(0, snapshot.Count).OrderByDescending(i => priorities[i]).ToArray();
			foreach (int i in order)
			{
				FSingleTouchableInterface t = snapshot[i];
				if (!IsLive(t)) continue;
				if (t.HandleSingleTouchBegan(touch))
				{
					_capturer = t;
					break;
				}
			}
			return;
		}
		FSingleTouchableInterface c = _capturer;
		if (touch.phase == TouchPhase.Ended) _capturer = null;
		if (c == null || !IsLive(c)) return;
		// This interface has no HandleSingleTouchCanceled, unlike Futile's, so a Canceled touch
		// reaches HandleSingleTouchEnded here and FButton's cancel handler is never called through
		// the manager.
		if (touch.phase == TouchPhase.Moved) c.HandleSingleTouchMoved(touch);
		else c.HandleSingleTouchEnded(touch);
	}
}
