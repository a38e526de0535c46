// Stand-in for Futile's FButton: a sprite that registers itself as a touch target while on stage and hit-tests its own bounds.
using UnityEngine;

public class FButton : FContainer, FSingleTouchableInterface
{
	public delegate void ButtonSignalDelegate(FButton button);
	public event ButtonSignalDelegate SignalPress;
	public event ButtonSignalDelegate SignalRelease;

	readonly FSprite _sprite;
	FAtlasElement _upElement, _downElement;
	bool _isTouchDown;
	public string ClickSoundName;
	public float expansionAmount = 10;

	/// <summary>
	/// The third argument is the click sound here, while Futile's FButton takes an over element
	/// name third and the click sound fourth, so a positional call with three names means something
	/// else in each.
	/// </summary>
	public FButton(string upElementName, string downElementName = null, string clickSoundName = null)
	{
		_upElement = Futile.atlasManager.GetElementOrPlaceholder(upElementName);
		_downElement = downElementName == null ? _upElement : Futile.atlasManager.GetElementOrPlaceholder(downElementName);
		ClickSoundName = clickSoundName;
		_sprite = new FSprite(_upElement);
		AddChild(_sprite);
		EnableSingleTouch();
	}

	public FSprite sprite { get { return _sprite; } }

	// There is no hover on a touch screen: the over element is not used.
	public void SetElements(string upElementName, string downElementName, string overElementName)
	{
		_upElement = Futile.atlasManager.GetElementOrPlaceholder(upElementName);
		_downElement = downElementName == null ? _upElement : Futile.atlasManager.GetElementOrPlaceholder(downElementName);
		_sprite.element = _isTouchDown ? _downElement : _upElement;
	}

	public float anchorX { get { return _sprite.anchorX; } set { _sprite.anchorX = value; } }
	public float anchorY { get { return _sprite.anchorY; } set { _sprite.anchorY = value; } }

	public void ClearSignalPress() { SignalPress = null; }
	public void ClearSignalRelease() { SignalRelease = null; }

	bool IsInside(FTouch touch, float expansion)
	{
		return _sprite.textureRect.CloneWithExpansion(expansion).Contains(_sprite.StageToLocal(touch.position));
	}

	public virtual bool HandleSingleTouchBegan(FTouch touch)
	{
		_isTouchDown = false;
		if (!IsAncestryVisible() || !IsInside(touch, 0)) return false;
		_isTouchDown = true;
		_sprite.element = _downElement;
		if (SignalPress != null) SignalPress(this);
		return true;
	}

	public virtual void HandleSingleTouchMoved(FTouch touch)
	{
		_isTouchDown = IsInside(touch, expansionAmount);
		_sprite.element = _isTouchDown ? _downElement : _upElement;
	}

	public virtual void HandleSingleTouchEnded(FTouch touch)
	{
		_isTouchDown = false;
		_sprite.element = _upElement;
		if (IsInside(touch, expansionAmount))
		{
			if (ClickSoundName != null) FSoundManager.PlaySound(ClickSoundName);
			if (SignalRelease != null) SignalRelease(this);
		}
	}

	public virtual void HandleSingleTouchCanceled(FTouch touch)
	{
		_isTouchDown = false;
		_sprite.element = _upElement;
	}
}
