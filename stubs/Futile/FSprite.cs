// Stand-in for Futile's FSprite and FSliceSprite: an atlas element's rectangle placed by its anchors (no pixels).
using UnityEngine;

public class FSprite : FFacetElementNode
{
	Rect _textureRect;
	float _anchorX = 0.5f, _anchorY = 0.5f;
	public Color color;

	// Non-standard: shown mirrored left-to-right.
	public bool Mirror;

	protected FSprite() { }

	public FSprite(string elementName) : this(Futile.atlasManager.GetElementOrPlaceholder(elementName)) { }

	public FSprite(FAtlasElement element)
	{
		Init(null, element, 1);
	}

	public override void HandleElementChanged()
	{
		if (_element == null) _element = Futile.atlasManager.GetElementOrPlaceholder(null);
		UpdateLocalVertices();
	}

	// Local rectangle from the element's size and the anchors.
	public virtual void UpdateLocalVertices()
	{
		Vector2 size = _element != null ? _element.sourceSize : Vector2.zero;
		SetLocalSize(size.x, size.y);
	}

	protected void SetLocalSize(float w, float h)
	{
		_textureRect = new Rect(-_anchorX * w, -_anchorY * h, w, h);
	}

	public Rect textureRect { get { return _textureRect; } }

	public virtual float width { get { return _scaleX * _textureRect.width; } set { _scaleX = _textureRect.width == 0 ? 0 : value / _textureRect.width; _isMatrixDirty = true; } }
	public virtual float height { get { return _scaleY * _textureRect.height; } set { _scaleY = _textureRect.height == 0 ? 0 : value / _textureRect.height; _isMatrixDirty = true; } }

	public virtual float anchorX { get { return _anchorX; } set { _anchorX = value; UpdateLocalVertices(); } }
	public virtual float anchorY { get { return _anchorY; } set { _anchorY = value; UpdateLocalVertices(); } }
}

// A sprite stretched to a given size (the insets only matter when drawing).
public class FSliceSprite : FSprite
{
	float _width, _height;

	public FSliceSprite(string elementName, float width, float height, float insetTop, float insetRight, float insetBottom, float insetLeft)
	{
		_width = width; _height = height;
		Init(null, Futile.atlasManager.GetElementOrPlaceholder(elementName), 9);
	}

	public override void UpdateLocalVertices() { SetLocalSize(_width, _height); }

	public override float width { get { return _width; } set { _width = value; UpdateLocalVertices(); } }
	public override float height { get { return _height; } set { _height = value; UpdateLocalVertices(); } }
}
