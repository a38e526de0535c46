// The standard labelled button: a button sprite with a text label centred on it.
using UnityEngine;

public class StdButton : FButton
{
	public FDFontLabel label;

	//-------------------------------------------------------------
	public StdButton(string text) : this(text, "btnNormal.png", "btnClicked.png", Main.Instance.MainFont, new Color(0.96862745f, 0.79607844f, 0.51764706f), 32)
	{
	}

	//-------------------------------------------------------------
	public StdButton(string text, string upElement, string downElement, string font, Color color, int fontSize) : base(upElement, downElement, "Click")
	{
		label = new FDFontLabel(font, text, fontSize * Main.Instance.FontScale);
		label.color = color;
		AddChild(label);
	}

	//-------------------------------------------------------------
	public float GetWidth()
	{
		// Only this button's own scale counts, so End Turn grows by up to 1.2 while bumped.
		return sprite.width * scale;
	}

	//-------------------------------------------------------------
	public float GetHeight()
	{
		return sprite.height * scale;
	}
}
