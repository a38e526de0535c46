// Stand-in for the Futile add-ons FDFontLabel, FDynamicFont and FToucheableLabel (a label that is a touch target while on stage).
using System;

public class FDFontLabel : FLabel
{
	public FDFontLabel(string fontName, string text, float size, FTextParams textParams = null) : base(fontName, text, textParams)
	{
		_fontSize = size;
	}
}

public static class FDynamicFont
{
	public static void LoadDynamicFont(string name) { }
}

public class FToucheableLabel : FLabel, FSingleTouchableInterface
{
	public event Action<FToucheableLabel> SignalPress, SignalRelease;
	public float expansionAmount = 10;
	string _clickSoundName;

	public FToucheableLabel(string fontName, string text, int size, string clickSoundName) : base(fontName, text)
	{
		_fontSize = size;
		_clickSoundName = clickSoundName;
		EnableSingleTouch();
	}

	public bool HandleSingleTouchBegan(FTouch touch)
	{
		if (!IsAncestryVisible() || !textRect.Contains(GetLocalTouchPosition(touch))) return false;
		if (SignalPress != null) SignalPress(this);
		return true;
	}

	public void HandleSingleTouchMoved(FTouch touch) { }

	public void HandleSingleTouchEnded(FTouch touch)
	{
		if (!textRect.CloneWithExpansion(expansionAmount).Contains(GetLocalTouchPosition(touch))) return;
		if (_clickSoundName != null) FSoundManager.PlaySound(_clickSoundName);
		if (SignalRelease != null) SignalRelease(this);
	}
}
