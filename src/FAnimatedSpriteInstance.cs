/*
 * Displays a sprite that is either an animation from FAnimatedSpriteManager's library or, as a
 * fallback, a static atlas element named after the id plus ".png". While on stage, Update runs on
 * every StepLogic tick and turns elapsed time into a frame index at 30 frames per second. Redraw
 * then swaps the displayed element when that index or the animation has changed. Frame events are
 * one-shot: once their frame is reached they are queued through EventManager for the next frame
 * and removed from the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class FAnimatedSpriteInstance:FSprite
{
	private FAnimatedSprite sprite;
	private FAnimation currentAnim;
	private FAnimation displayedAnim;
	private int frameIndex;
	private int curframeIndex;
	private float time;
	private bool playing,animated=true,loopanim=true;
	private List<FrameEvent> animevents=new List<FrameEvent>(),executedevents=new List<FrameEvent>();
	private FrameEvent endevent;
	public List<FrameEvent> AnimEvents{
		get{return animevents;}
		set{animevents=value;}
	}
	public delegate void EndAnimDelegate();
	public event EndAnimDelegate OnEndAnim;
	public FAnimation CurrentAnim{
		get{return currentAnim;}
		set{currentAnim=value;}
	}
	public bool IsAnimated{
		get{return animated;}
	}
	public FAnimatedSpriteInstance(string spriteid)
	{
		// TryGetValue leaves sprite null for an unknown id, which selects the static-element
		// branch below.
		FAnimatedSpriteManager.Get().SpriteLibrary.TryGetValue(spriteid,out sprite);
		FAtlasElement element=null;

		if(sprite==null)
		{
			//Load static sprites from atlas

			element=Futile.atlasManager.GetElementWithName(spriteid+".png");
			if(element==null)
			{
				throw new System.Exception("Could not find sprite "+spriteid);
			}
			animated=false;
		}
		else
		{
			// The default animation is whichever entry the dictionary enumerates first, and
			// display starts on its frame 0.
			foreach(FAnimation val in sprite.animations.Values)
			{
				currentAnim=val;
				break;
			}
			element=currentAnim.frames[0].element;
		}

		base.Init(FFacetType.defaultFacetType,element,1);
		
		_isAlphaDirty = true;
		UpdateLocalVertices();

	}

	public void ChangeElement(string spriteid)
	{
		if(animated)
		{
			FAnimatedSpriteManager.Get().SpriteLibrary.TryGetValue(spriteid,out sprite);
			if(sprite==null)
			{
				throw new System.Exception("Could not find sprite "+spriteid);
			}
			frameIndex=0;

			foreach(FAnimation val in sprite.animations.Values)
			{
				currentAnim=val;
				break;
			}

			element=currentAnim.frames[frameIndex].element;
		}
		else
		{
			if(element.name!=spriteid+".png") //static sprites
			{
				element=Futile.atlasManager.GetElementWithName(spriteid+".png");
				HandleElementChanged();
			}
		}
	}

	public override void Redraw (bool shouldForceDirty, bool shouldUpdateDepth)
	{
		// Checking displayedAnim as well as the index catches a switch to another animation that
		// lands on the same frame number, such as both at 0.
		if(frameIndex!=curframeIndex||displayedAnim!=currentAnim)
		{
			curframeIndex=frameIndex;
			displayedAnim=currentAnim;
			element=currentAnim.frames[frameIndex].element;
		}

		base.Redraw (shouldForceDirty, shouldUpdateDepth);
	}
	
	public void Update(float dt)
	{
		if(!playing) 	return;

		time+=dt;
		int oldframeIndex=frameIndex;
		// The frame is derived from total elapsed time, not incremented: at 0.5 s it is frame 15,
		// so a long dt can skip frames.
		frameIndex=(int)(time*30);

		foreach(FrameEvent e in animevents)
		{
			// An event fires when its frame lies in the range crossed this tick (after the old
			// index, up to the new one), so skipped frames still fire.
			if(oldframeIndex<e.frame && frameIndex>=e.frame)
			{
				EventManager.Instance.InvokeNextFrame(e.action);
				executedevents.Add(e);	
			}
		}

		// Removal happens after the loop because changing a List inside its own foreach throws
		// InvalidOperationException.
		foreach(FrameEvent e in executedevents)
		{
			animevents.Remove(e);
		}

		executedevents.Clear();

		if(loopanim)
		{
			// Looping wraps the index: with 12 frames a raw index of 14 shows frame 2.
			frameIndex=frameIndex % currentAnim.frames.Count;
		}
		else
		{
			// Non-looping animations hold on the last frame, but playing stays true until
			// StopAnim.
			frameIndex=System.Math.Min(frameIndex,currentAnim.frames.Count-1);
		}                
	}

	private void ClearEndAnimEvents()
	{
		if(OnEndAnim==null) return;

		foreach(EndAnimDelegate ed in OnEndAnim.GetInvocationList())
		{
			OnEndAnim-=ed;
		}
	}

	/// <summary>
	/// Restarts from frame 0. endanimaction is queued as a one-shot event on the last frame, so it
	/// runs once even when looping; an end action of the previous animation that has not run yet is dropped.
	/// </summary>
	public void PlayAnim(string animname,bool loop=true,System.Action endanimaction=null)
	{
		if(!animated) return;

		FAnimation anim;
		if(sprite.animations.TryGetValue(animname,out anim))
		{
			anim.name=animname;
			currentAnim=anim;
			frameIndex=0;
			time=0;
			loopanim=loop;
			playing=true;
			
			element=currentAnim.frames[frameIndex].element;
			
			animevents.Remove(endevent);
			if(endanimaction!=null)
			{
				// The end action is bound to the last frame index: with 8 frames, frame 7.
				endevent=new FrameEvent{frame=currentAnim.frames.Count-1,action=endanimaction};
				animevents.Add(endevent);
			}
		}
		else
		{
			ConsoleLog.Log("Could not find animation named "+animname);
		}

	}
	
	public void StopAnim()
	{
		playing=false;
	}

	/// <summary>
	/// Shows one frame of the named animation and stops playback; frame must be a valid index into
	/// its frames or the lookup below throws.
	/// </summary>
	public void SetAnimFrame(string animname,int frame)
	{
		if(!animated)  return;


		FAnimation anim;
		if(sprite.animations.TryGetValue(animname,out anim))
		{
			anim.name=animname;
			currentAnim=anim;
			frameIndex=frame;
			time=currentAnim.frames.Count/30*frame;
			playing=false;

			
			element=currentAnim.frames[frameIndex].element;

		}
		else
		{
			ConsoleLog.Log("Could not find animation named "+animname);
		}
	}

	/// <summary>
	/// Update is only subscribed while on stage, so off-stage sprites do not advance; the removal
	/// handler unsubscribes it.
	/// </summary>
	public override void HandleAddedToStage ()
	{
		EventManager.Instance.StepLogic+=Update;

		base.HandleAddedToStage ();
	}

	public override void HandleRemovedFromStage ()
	{
		EventManager.Instance.StepLogic-=Update;

		base.HandleRemovedFromStage ();
	}
}
