/*
 * Drives gamepad and keyboard navigation over a list of on-screen elements. When the container is
 * added to the stage in pad mode, it subscribes a per-frame input handler and highlights the first
 * entry of focuslist. Each frame the handler moves the focus index with wraparound on stick or
 * arrow input, unhighlighting the old entry and highlighting the new one. A confirm press becomes
 * an emulated touch at the focused element's screen origin. MenuPage and InGamePage put the shared
 * splash background on or off the stage before running this base setup.
 */
using System.Collections.Generic;
using UnityEngine;

public class FocustListContainer : FContainer
{
	protected int focusindex = 0;
	protected float cursortimer = 0;
	/// <summary>
	/// Entries of any type other than StdButton, FButton, FSliceSprite, GameObject or FDFontLabel
	/// are skipped by the focus and trigger methods.
	/// </summary>
	protected List<object> focuslist = new List<object>();
	/// <summary>
	/// OnUpdateInputs does nothing while this returns false.
	/// </summary>
	virtual public bool HasFocus
	{
		get { return true; }
	}
	
	/// <summary>
	/// Repeat interval in seconds for a held stick, so a tilt kept past 0.8 moves focus about every
	/// 0.15 s.
	/// </summary>
	protected float scrolldelay = 0.15f;

	public override void HandleAddedToStage ()
	{
		base.HandleAddedToStage ();
		focusindex = 0;
		if (focuslist.Count == 0)
			return;

		// With an empty list, or outside pad mode, there is no input subscription and no initial
		// highlight.
		if (Data.padcontroller == true)
		{
			EventManager.Instance.Update += OnUpdateInputs;
			FocusOn(focuslist[focusindex]);
		}

	}

	public override void HandleRemovedFromStage ()
	{
		if (focuslist.Count > 0)
		{
			// Resets the highlighted element to normal before the page leaves the stage.
			FocusOff (focuslist[focusindex]);
		}

		// Removing a handler that was never added is allowed for C# events, so this runs even
		// outside pad mode.
		EventManager.Instance.Update -= OnUpdateInputs;
		
		base.HandleRemovedFromStage ();
	}

	protected void OnUpdateInputs(float dt)
	{
		if (HasFocus == false)
			return;

		if (focuslist.Count == 0)
			return;

		if (cursortimer > 0)
			cursortimer -= dt;

		float x = Input.GetAxis("Horizontal");
		float y = Input.GetAxis("Vertical");


		// Key and button presses ignore the timer and move once per press. The stick moves only
		// after the timer runs out.
		if ((x > 0.8f && cursortimer <= 0) || (Input.GetKeyDown(KeyCode.JoystickButton9) || Input.GetKeyDown(KeyCode.RightArrow)))
		{

				cursortimer = scrolldelay;
				FSoundManager.PlaySound("Click");
				FocusOff(focuslist[focusindex]);
				// Wraps forward: with 4 entries, index 3 becomes 0.
				focusindex = (focusindex + 1) % focuslist.Count;
				FocusOn(focuslist[focusindex]);

		}
		else
		if ((x < -0.8f && cursortimer <= 0) || (Input.GetKeyDown(KeyCode.JoystickButton11) || Input.GetKeyDown(KeyCode.LeftArrow)))
		{

				cursortimer = scrolldelay;
				FSoundManager.PlaySound("Click");
				FocusOff(focuslist[focusindex]);
				// Wraps backward: with 4 entries, index 0 becomes 3.
				focusindex = (focusindex - 1 < 0 ? focuslist.Count - 1 : focusindex - 1) % focuslist.Count;
				FocusOn(focuslist[focusindex]);

		}

		// Vertical input is checked separately from horizontal, so a diagonal tilt can move twice
		// in one frame. Up steps backward like left.
		if ((y > 0.8f && cursortimer <= 0) || (Input.GetKeyDown(KeyCode.JoystickButton8) || Input.GetKeyDown(KeyCode.UpArrow)))
		{
				cursortimer = scrolldelay;
				FSoundManager.PlaySound("Click");
				FocusOff(focuslist[focusindex]);
				focusindex = (focusindex - 1 < 0 ? focuslist.Count - 1 : focusindex - 1) % focuslist.Count;
				FocusOn(focuslist[focusindex]);

		}
		else
		if ((y < -0.8f && cursortimer <= 0) || (Input.GetKeyDown(KeyCode.JoystickButton10) || Input.GetKeyDown(KeyCode.DownArrow)))


		{

				cursortimer = scrolldelay;
				FSoundManager.PlaySound("Click");
				FocusOff(focuslist[focusindex]);
				focusindex = (focusindex + 1) % focuslist.Count;
				FocusOn(focuslist[focusindex]);
		}

		// Confirm is turned into a touch so the element's own touch handling runs.
		if (Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown(KeyCode.JoystickButton2) || Input.GetKeyDown(KeyCode.JoystickButton3) || Input.GetKeyDown(KeyCode.Y))
		{
			TriggerFocusedObject(focuslist[focusindex]);
		}

		if (Input.GetKeyDown(KeyCode.JoystickButton1))
		{
			EventManager.Instance.Back();
		}
	}

	public void FocusOn(object o)
	{
		// Matching uses the exact runtime type, so subclasses of these types get no highlight.
		if (o.GetType() == typeof(StdButton))
		{
			var btn = o as StdButton;
			btn.scale = 1.1f;
		}

		else
			if (o.GetType() == typeof(FButton))
		{
			var btn = o as FButton;
			btn.scale = 1.1f;
		}
		else
			if (o.GetType() == typeof(FSliceSprite))
		{
			var spr = o as FSliceSprite;
			// Slice sprites show focus by swapping their element instead of scaling. FocusOff
			// restores slice4.png.
			spr.ChangeElement("slice5.png");
		}

		else
			if (o.GetType() == typeof(GameObject))
		{
			var go = o as GameObject;
			FSpriteComponent spr = go.GetComponent<FSpriteComponent>();
			// Scales the plain sprite component if present, otherwise the animated one.
			if (spr == null)
			{
				var anim = go.GetComponent<FAnimatedSpriteComponent>();
				anim.Sprite.scale = 1.1f;
			}
			else
			{
				spr.Sprite.scale = 1.1f;
			}
		}
		else
			if (o.GetType() == typeof(FDFontLabel))
				{
					var txt = o as FDFontLabel;
					txt.scale = 1.1f;
					
				}
	}

	public void FocusOff(object o)
	{
		if (o.GetType() == typeof(StdButton))
		{
			var btn = o as StdButton;
			btn.scale = 1f;
		}
		else
			if (o.GetType() == typeof(FButton))
		{
			var btn = o as FButton;
			btn.scale = 1f;
		}
		else
			if (o.GetType() == typeof(FSliceSprite))
		{
			var spr = o as FSliceSprite;
			spr.ChangeElement("slice4.png");
		}
		else
			if (o.GetType() == typeof(GameObject))
		{
			var go = o as GameObject;
			FSpriteComponent spr = go.GetComponent<FSpriteComponent>();
			if (spr == null)
			{
				var anim = go.GetComponent<FAnimatedSpriteComponent>();
				anim.Sprite.scale = 1f;
			}
			else
			{
				spr.Sprite.scale = 1f;
			}
		}
		else
			if (o.GetType() == typeof(FDFontLabel))
		{
			var txt = o as FDFontLabel;
			txt.scale = 1f;
					
		}
	}

	void TriggerFocusedObject(object o)
	{
		if (o.GetType() == typeof(StdButton))
		{
			var btn = o as StdButton;
			Futile.touchManager.EmulateTouch(btn.LocalToScreen(Vector2.zero));
		}
		else
			if (o.GetType() == typeof(FButton))
		{
			var btn = o as FButton;
			Futile.touchManager.EmulateTouch(btn.LocalToScreen(Vector2.zero));
		}
		else
			if (o.GetType() == typeof(FSliceSprite))
		{
			var spr = o as FSliceSprite;
			Futile.touchManager.EmulateTouch(spr.LocalToScreen(Vector2.zero));
		}
		else
			if (o.GetType() == typeof(GameObject))
			{
				var go = o as GameObject;

				// Finds the sprite through the ISpriteContainer interface rather than the two
				// concrete component types used for highlighting.
				ISpriteContainer sp = go.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;
				ConsoleLog.Log(sp.Sprite.LocalToScreen(Vector2.zero).ToString());
				Futile.touchManager.EmulateTouch(sp.Sprite.LocalToScreen(Vector2.zero));
			}
			else
				if (o.GetType() == typeof(FDFontLabel))
					{
						var txt = o as FDFontLabel;
						Futile.touchManager.EmulateTouch(txt.LocalToScreen(Vector2.zero));
					
				}
	}




}

public class Page : FocustListContainer
{

}

public class MenuPage : Page
{
	
	public override void HandleAddedToStage ()
	{
		// Inserts at index 0 so the background draws behind the page, and only when it is not
		// already on the stage.
		if (Main.Instance.Splashbg.container != Futile.stage)
		{
			Futile.stage.AddChildAtIndex(Main.Instance.Splashbg, 0);
		}

		base.HandleAddedToStage ();
	}

	public override void HandleRemovedFromStage ()
	{
		base.HandleRemovedFromStage ();
	}
}


public class InGamePage : Page
{
	public override void HandleAddedToStage ()
	{
		// In-game pages take the splash background off the stage.
		Futile.stage.RemoveChild(Main.Instance.Splashbg);

		base.HandleAddedToStage ();

	}

	public override void HandleRemovedFromStage ()
	{
		base.HandleRemovedFromStage ();
	}

}
