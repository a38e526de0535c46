/*
 * A singleton debug menu: AddCommand turns each action into a numbered, translucent row stacked
 * down from the top of a shared container, and Toggle attaches that container to the Futile stage
 * or detaches it. While the menu is shown, a command runs either from HandleKeyEvent, where keys 1
 * to 5 pick the first five rows in the order they were registered, or from a tap on its row. Both
 * paths then call Close. The active flag is the only record of whether the container is on stage,
 * so Toggle and Close keep it in step with the stage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Console
{
	protected bool active;

	protected FContainer consolecontainer = new FContainer();
	protected List<ConsoleCommand> commandlist = new List<ConsoleCommand>();

	private static Console m_instance = new Console();

	public static Console Instance {
		get {
			return m_instance;
		}
	}

	public FContainer Container {
		get {
			return this.consolecontainer;
		}
	}

	public void AddCommand(string name,Action a)
	{
		// The label number is Count+1 taken before the add, so the first command shows "1",
		// matching key 1 and index 0 in HandleKeyEvent.
		ConsoleCommand c = new ConsoleCommand(commandlist.Count +1,name,a);
		commandlist.Add(c);

		// Rows are 60 high and anchored at their bottom-left, so on a 768-high screen the first
		// row sits at y 708 and the second at 648, each directly below the last.
		c.SetPosition(0,Futile.screen.height-commandlist.Count*60);
		consolecontainer.AddChild(c);
	}

	public void HandleKeyEvent()
	{
		if(Input.GetKeyDown(KeyCode.Alpha1))
		{
			this.commandlist[0].Command();
			Instance.Close();
		}
		if(Input.GetKeyDown(KeyCode.Alpha2))
		{
			this.commandlist[1].Command();
			Instance.Close();
		}
		if(Input.GetKeyDown(KeyCode.Alpha3))
		{
			this.commandlist[2].Command();
			Instance.Close();
		}
		if(Input.GetKeyDown(KeyCode.Alpha4))
		{
			this.commandlist[3].Command();
			Instance.Close();
		}
		if(Input.GetKeyDown(KeyCode.Alpha5))
		{
			this.commandlist[4].Command();
			Instance.Close();
		}
	}

	public void Toggle()
	{
		if(!active)
		{
			Futile.stage.AddChild(Container);
		}
		else
		{
			Futile.stage.RemoveChild(Container);
		}

		active = !active;

		ConsoleLog.Log(active ? "Console ON" : "Console OFF");
	}

	public void Close()
	{
		// Removes the container only when it is open, so calling Close on a closed console does
		// nothing.
		if(active)
		{
			Futile.stage.RemoveChild(Container);
			active = false;
		}
	}
}

public class ConsoleCommand : FContainer,FSingleTouchableInterface, FCapturedTouchableInterface
{
	protected string name;

	protected FSprite overlay;

	protected Action action;

	public ConsoleCommand(int number,string n,Action a)
	{
		name = n;
		action = a;

		overlay = new FSprite("bgblack.png");
		overlay.anchorX = 0;
		overlay.anchorY = 0;
		overlay.width = 250;
		overlay.height = 60;
		overlay.alpha = 0.5f;
		AddChild(overlay);

		FDFontLabel l = new FDFontLabel("Arial Narrow",number + "  " + name,20);
		l.anchorY = 0.5f;
		l.alignment = FLabelAlignment.Left;
		l.x = 10;
		l.y = 40;
		l.color = Color.white;
		AddChild(l);
	}

	public Action Command
	{
		get {
				return this.action;
			}
	}

	override public void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Touch registration follows the stage, so rows only take taps while the console is shown.
		Futile.touchManager.AddSingleTouchTarget(this);
	}

	override public void HandleRemovedFromStage()
	{
		Futile.touchManager.RemoveSingleTouchTarget(this);
		base.HandleRemovedFromStage();
	}

	// TOUCH
	/// <summary>
	/// Handles the single touch began.
	/// </summary>
	/// <returns><c>true</c>, if single touch began was handled, <c>false</c> otherwise.</returns>
	/// <param name="touch">Touch.</param>
	public bool HandleSingleTouchBegan(FTouch touch)
	{
		// Returning true claims the touch so this row receives the matching ended call; hidden or
		// detached rows decline it.
		if(!this.isVisible || overlay.stage == null)
			return false;

		Vector2 localpoint = overlay.StageToLocal(touch.position);
		if(overlay.textureRect.Contains(localpoint))
			return true;

		return false;
	}

	/// <summary>
	/// Handles the single touch moved.
	/// </summary>
	/// <param name="touch">Touch.</param>
	public void HandleSingleTouchMoved(FTouch touch)
	{

	}
	
	/// <summary>
	/// Handles the single touch ended.
	/// </summary>
	/// <param name="touch">Touch.</param>
	public void HandleSingleTouchEnded(FTouch touch) 
	{
		if(this.action != null)
			this.action();

		// Closes the menu after the action, as the key path does.
		Console.Instance.Close();
	}

	/// <summary>
	/// Handles the single touch cancelled.
	/// </summary>
	/// <param name="touch">Touch.</param>
	public void HandleSingleTouchCanceled(FTouch touch) 
	{

	}
}
