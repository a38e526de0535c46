// The modal message box: a text and an Ok button ("simplemessage") or Ok and Cancel ("stdmessagebox"); while shown it takes every touch outside its buttons.
using System;
using System.Collections.Generic;
using UnityEngine;

public class StdMessageBox : MonoBehaviour
{
	protected ModalPopup popup;
	protected FSliceSprite background;
	protected float fontsize;
	protected float boxwidth;
	protected Dictionary<string, FDFontLabel> labels = new Dictionary<string, FDFontLabel>();
	protected Dictionary<string, StdButton> buttons = new Dictionary<string, StdButton>();
	protected Dictionary<string, Action> actions = new Dictionary<string, Action>();

	//-------------------------------------------------------------
	void Awake()
	{
		popup = new ModalPopup();

		fontsize = 28 * Main.Instance.FontScale;
		labels["txt"] = new FDFontLabel(Main.Instance.AlternateFont, string.Empty, fontsize);
		// Both buttons are built once and reused by every Show.
		AddButton("btnok");
		AddButton("btncancel");
	}

	//-------------------------------------------------------------
	protected void AddButton(string id)
	{
		StdButton button = new StdButton(string.Empty);
		// The action is looked up on release, so SetActionOnButton can change it while the box is
		// shown. A missing or null action does nothing.
		button.SignalRelease += b =>
		{
			Action action;
			if (actions.TryGetValue(id, out action) && action != null)
				action();
		};
		buttons[id] = button;
	}

	//-------------------------------------------------------------
	public void Show(string layout, float width, float height)
	{
		// Clearing first lets Show be called while a box is already up.
		Close();
		boxwidth = width * Main.Instance.SpriteScale;
		float boxheight = height * Main.Instance.SpriteScale;
		float cx = Futile.screen.halfWidth;
		float cy = Futile.screen.halfHeight;

		// AddBackground takes the unscaled size; boxwidth is scaled and drives Wrap.
		background = popup.AddBackground(width, height);

		FDFontLabel txt = labels["txt"];
		// Set the text with SetText after Show, so it wraps to this box's width.
		txt.text = string.Empty;
		txt.SetPosition(cx, cy + boxheight * 0.15f);
		popup.container.AddChild(txt);

		StdButton ok = buttons["btnok"];
		StdButton cancel = buttons["btncancel"];
		// The buttons sit three quarters of a button height above the bottom edge.
		float by = cy - boxheight / 2 + ok.GetHeight() * 0.75f;
		// Show resets both actions to Close, so custom actions must be set after Show.
		SetActionOnButton("btnok", Language.Get("Ok"), Close);
		popup.container.AddChild(ok);
		// Any other layout name gives the Ok-only box.
		if (layout == "stdmessagebox")
		{
			SetActionOnButton("btncancel", Language.Get("Cancel"), Close);
			// The two buttons sit a quarter of the box width either side of the centre.
			ok.SetPosition(cx - boxwidth / 4, by);
			cancel.SetPosition(cx + boxwidth / 4, by);
			popup.container.AddChild(cancel);
		}
		else
		{
			ok.SetPosition(cx, by);
		}

		popup.Show();
	}

	//-------------------------------------------------------------
	public void SetText(string id, string text)
	{
		FDFontLabel label;
		if (labels.TryGetValue(id, out label))
			label.text = Wrap(text);
	}

	//-------------------------------------------------------------
	public void SetActionOnButton(string id, string text, Action action)
	{
		StdButton button;
		if (!buttons.TryGetValue(id, out button))
			return;
		button.label.text = text;
		actions[id] = action;
	}

	//-------------------------------------------------------------
	public void Close()
	{
		popup.Close();
		if (background != null)
			popup.container.RemoveChild(background);
		popup.container.RemoveChild(labels["txt"]);
		popup.container.RemoveChild(buttons["btnok"]);
		popup.container.RemoveChild(buttons["btncancel"]);
	}

	//-------------------------------------------------------------
	void OnDestroy()
	{
		Close();
	}

	//-------------------------------------------------------------
	// Breaks the text into lines that fit the box, at about half the font size per character.
	protected string Wrap(string text)
	{
		// For a 600 px box and 28 px font: 540 / 14 gives 38 characters, never fewer than 8.
		int max = Mathf.Max(8, (int)(boxwidth * 0.9f / (fontsize * 0.5f)));
		string result = string.Empty;
		string line = string.Empty;
		foreach (string word in text.Split(' '))
		{
			// A word longer than the limit stays whole on its own line.
			if (line.Length > 0 && line.Length + word.Length + 1 > max)
			{
				result += line + "\n";
				line = word;
			}
			else
			{
				line = line.Length > 0 ? line + " " + word : word;
			}
		}
		return result + line;
	}
}
