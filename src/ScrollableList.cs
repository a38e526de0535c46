/*
 * Implements a vertically scrolling list of ScrollItems for Futile. Items are stacked downward
 * inside an inner container, and scrolling moves that container's y between 0 and the content
 * height minus the touch region's height. The container takes single touches while on stage. A
 * press only counts as a tap if the finger moves less than 12 units vertically. Otherwise it
 * becomes a drag, and the pressed item gets ontouchcancel. Bounds2D is the inclusive rectangle
 * used for both the touch region and item hit tests.
 */
using UnityEngine;
using System.Collections.Generic;

public class Bounds2D
{
	protected Vector2 min,max;


	/// <summary>
	/// Both corners default to zero, so an unset region only contains the point (0,0) and the list
	/// ignores touches until TouchRegion is set.
	/// </summary>
	public Bounds2D ()
	{
	}

	public Bounds2D(float xmin,float ymin,float xmax,float ymax)
	{
		min=new Vector2(xmin,ymin);
		max=new Vector2(xmax,ymax);
	}

	public float xMin{get{return min.x;}}
	public float xMax{get{return max.x;}}
	public float yMin{get{return min.y;}}
	public float yMax{get{return max.y;}}

	public float Height{get{return max.y-min.y;}}
	public float Width{get{return max.x-min.x;}}

	public bool Contains(Vector2 p)
	{
		if(p.x>=min.x && p.x<=max.x && p.y>=min.y && p.y<=max.y) return true;
		return false;
	}

}

public abstract class ScrollItem:FContainer
{
	public System.Action ontouchup,ontouchdown,ontouchcancel;
	/// <summary>
	/// Bounds are tested against points converted into the inner container's space, so they must be
	/// expressed there, including the item's y.
	/// </summary>
	public abstract Bounds2D Bounds{get;}

}

public class FScrollableContainer : FContainer,FSingleTouchableInterface,FCapturedTouchableInterface
{
	protected float height;
	public List<ScrollItem> Items
	{
		get{return items;}
	}
	protected List<ScrollItem> items=new List<ScrollItem>();
	protected FContainer incontainer=new FContainer();

	protected bool dragging;
	protected Vector2 touchpos=new Vector2();

	protected Vector2 scroll=new Vector2();

	protected ScrollItem toucheditem;
	protected float scrollto;

	protected int touchpriority=1;
	protected Bounds2D touchRegion=new Bounds2D();

	public Bounds2D TouchRegion
	{
		get{return touchRegion;}
		set {touchRegion=value;}
	}

	public FScrollableContainer ()
	{
		AddChild(incontainer);
	}

	public override void HandleAddedToStage ()
	{
		base.HandleAddedToStage ();
		Futile.touchManager.AddSingleTouchTarget(this);
	}

	public override void HandleRemovedFromStage ()
	{
		Futile.touchManager.RemoveSingleTouchTarget(this);

		base.HandleRemovedFromStage ();
	}

	public void Clear()
	{
		items.Clear();
		incontainer.RemoveAllChildren();
		height=0;
	}

	public void ResetScroll()
	{
		incontainer.y=0;
	}

	public void ScrollTo(ScrollItem item)
	{
		// The scroll range is the overflow: content 500 tall in a 300-tall region gives 0 to 200,
		// and shorter content gives 0.
		float limit=Mathf.Max(height-touchRegion.Height,0);
		// Items sit at negative y, so an item at -250 needs an offset of 250, which clamps to 200
		// above.
		scrollto=Mathf.Clamp(-item.y,0,limit);

		// Removing before adding keeps repeated calls from subscribing scrollupdate twice.
		EventManager.Instance.Update-=scrollupdate;
		EventManager.Instance.Update+=scrollupdate;
	}

	protected void scrollupdate(float dt)
	{
		// Eases toward the target each frame, snapping and unsubscribing once within 0.1.
		incontainer.y=iTween.FloatUpdate(incontainer.y,scrollto,10);
		if(Mathf.Abs(incontainer.y-scrollto)<=0.1f)
		{
			incontainer.y=scrollto;
			EventManager.Instance.Update-=scrollupdate;
		}
	}
	
	/// <summary>
	/// Exchanges both the list slots and the y positions, so the display follows the new order
	/// without a relayout.
	/// </summary>
	public void Swap(int i,int j)
	{
		ScrollItem a=items[i];
		float ay=items[i].y;
		
		items[i].y=items[j].y;
		items[j].y=ay;
		
		items[i]=items[j];
		items[j]=a;
	}

	public void Sort(System.Comparison<ScrollItem> cmp)
	{
		for(int i=0;i<Items.Count;i++)
		{
			for(int j=0;j<Items.Count;j++)
			{
				if(i==j) continue;
				if(cmp(items[i], items[j])<0)
				{
					Swap(i,j);
				}
			}
		}
	}

	/// <summary>
	/// Overloads the container's AddChild for ScrollItems and re-stacks every item: heights 40 and
	/// 60 give y -40 and -100 and a total height of 100.
	/// </summary>
	public void AddChild(ScrollItem item)
	{
		items.Add(item);
		incontainer.AddChild(item);
		height=0;
		float y=0;
		for(int i=0;i<items.Count;i++)
		{
			float offset=items[i].Bounds.Height;
			y-=offset;
			height+=offset;
			items[i].y=y;
		}
	}

	public bool HandleSingleTouchBegan(FTouch touch)
	{
		// Touches outside the region return false so other targets can take them.
		if(touchRegion.Contains(touch.position))
		{
			touchpos=touch.position;
			// The current offset is saved as the origin that move deltas are added to.
			scroll.y=incontainer.y;
			dragging=false;
			toucheditem=null;
			Vector2 local=incontainer.StageToLocal(touch.position);
			for(int i=0;i<items.Count;i++)
			{
				ScrollItem item=items[i];
				if(item.Bounds.Contains(local))
				{
					toucheditem=item;
					if(item.ontouchdown!=null) item.ontouchdown();
					break;
				}
			}
			return true;
		}
		return false;
	}
	
	public void HandleSingleTouchMoved(FTouch touch)
	{
		Vector2 delta=touch.position-touchpos;

		float limit=Mathf.Max(height-touchRegion.Height,0);

		// Offset is the position saved when this touch began plus this drag's delta, clamped to
		// the range. Dragging also stops any ScrollTo easing.
		incontainer.y=Mathf.Clamp(scroll.y+delta.y,0,limit);
		EventManager.Instance.Update-=scrollupdate;
		// A vertical move of 12 or more turns the press into a drag.
		if(dragging==false && Mathf.Abs(delta.y)>=12)
		{
			dragging=true;
			if(toucheditem!=null && toucheditem.ontouchcancel!=null) toucheditem.ontouchcancel(); // Drag= no event
			toucheditem=null;
		}

	}
	
	public void HandleSingleTouchEnded(FTouch touch)
	{
		scroll.y=incontainer.y;
		Vector2 delta=touch.position-touchpos;

		// Repeats the drag threshold in case no move event crossed it.
		if(dragging==false && Mathf.Abs(delta.y)>=12)
		{
			ConsoleLog.Log("HandleSingleTouchEnded dragging");
			dragging=true;
			if(toucheditem!=null && toucheditem.ontouchcancel!=null) toucheditem.ontouchcancel(); // Drag= no event
			toucheditem=null;
		}

		// A tap calls ontouchup on the first item under the finger that has one.
		if(dragging==false)
		{
			ConsoleLog.Log("HandleSingleTouchEnded Not dragging");
			Vector2 local=incontainer.StageToLocal(touch.position);
			for(int i=0;i<items.Count;i++)
			{
				ScrollItem item=items[i];
				if(item.Bounds.Contains(local) && item.ontouchup!=null)
				{
					item.ontouchup();
					break;
				}
			}
		}
	}
	
	public void HandleSingleTouchCanceled(FTouch touch)
	{
		ConsoleLog.Log("HandleSingleTouchCanceled");
		if(toucheditem!=null && toucheditem.ontouchcancel!=null) toucheditem.ontouchcancel();
		toucheditem=null;
	}
	
	public override int touchPriority {
		get {
			return touchpriority;
		}
	}

}
