// Stand-in for the Futile animation add-on data: FAnimatedSprite (a sprite holding named animations), FAnimation (its frames) and FrameEvent (an action at a frame).
using System;
using System.Collections.Generic;

public class FAnimatedSprite : FSprite
{
	public Dictionary<string, FAnimation> animations = new Dictionary<string, FAnimation>();
}

public class FAnimation
{
	public string name;
	public FFrameList frames = new FFrameList();
}

// The frames are the game's FFrame structs, a type this library cannot name: they are held as objects and read dynamically.
public class FFrameList
{
	readonly List<object> _frames = new List<object>();

	public dynamic this[int index] { get { return _frames[index]; } }
	public int Count { get { return _frames.Count; } }
	public void Add(object frame) { _frames.Add(frame); }

	// comparer: an IComparer<FFrame>.
	public void Sort(object comparer)
	{
		dynamic c = comparer;
		_frames.Sort((a, b) => (int)c.Compare((dynamic)a, (dynamic)b));
	}
}

public class FrameEvent
{
	public int frame;
	public Action action;
}
