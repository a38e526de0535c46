// Stand-in for Futile's FSprite and FSliceSprite: an atlas element's rectangle placed by its anchors (no pixels).
using UnityEngine;

public class FSprite : FFacetElementNode
{
	protected Color _color = Color.white;
	protected Color _alphaColor = Color.white;
	protected Vector2[] _localVertices = new Vector2[4];
	protected Rect _localRect, _textureRect;
	protected float _anchorX = 0.5f, _anchorY = 0.5f;
	protected bool _isMeshDirty;

	// Non-standard: shown mirrored left-to-right.
	public bool Mirror { get; set; }

	protected FSprite() { }

	public FSprite(string elementName) : this(Futile.atlasManager.GetElementOrPlaceholder(elementName)) { }

	public FSprite(FAtlasElement element)
	{
		Init(FFacetType.Quad, element, 1);
		_isAlphaDirty = true;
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
		_localRect = _textureRect = new Rect(-_anchorX * w, -_anchorY * h, w, h);
		_localVertices[0].Set(_textureRect.xMin, _textureRect.yMax);
		_localVertices[1].Set(_textureRect.xMax, _textureRect.yMax);
		_localVertices[2].Set(_textureRect.xMax, _textureRect.yMin);
		_localVertices[3].Set(_textureRect.xMin, _textureRect.yMin);
		_isMeshDirty = true;
	}

	public override void Redraw(bool shouldForceDirty, bool shouldUpdateDepth)
	{
		bool wasAlphaDirty = _isAlphaDirty;
		UpdateDepthMatrixAlpha(shouldForceDirty, shouldUpdateDepth);
		if (wasAlphaDirty || shouldForceDirty) _alphaColor = _color.CloneWithMultipliedAlpha(_concatenatedAlpha);
	}

	public virtual Rect textureRect { get { return _textureRect; } }
	public virtual Rect localRect { get { return _localRect; } }

	public virtual Color color { get { return _color; } set { _color = value; _isAlphaDirty = true; } }

	public virtual float width { get { return _scaleX * _textureRect.width; } set { _scaleX = _textureRect.width == 0 ? 0 : value / _textureRect.width; _isMatrixDirty = true; } }
	public virtual float height { get { return _scaleY * _textureRect.height; } set { _scaleY = _textureRect.height == 0 ? 0 : value / _textureRect.height; _isMatrixDirty = true; } }

	public virtual float anchorX { get { return _anchorX; } set { _anchorX = value; UpdateLocalVertices(); } }
	public virtual float anchorY { get { return _anchorY; } set { _anchorY = value; UpdateLocalVertices(); } }
}

// A sprite stretched to a given size whose borders (insets) keep their size.
public class FSliceSprite : FSprite
{
	float _width, _height;
	public float insetTop, insetRight, insetBottom, insetLeft;

	public FSliceSprite(string elementName, float width, float height, float insetTop, float insetRight, float insetBottom, float insetLeft)
	{
		_width = width; _height = height;
		this.insetTop = insetTop; this.insetRight = insetRight; this.insetBottom = insetBottom; this.insetLeft = insetLeft;
		Init(FFacetType.Quad, Futile.atlasManager.GetElementOrPlaceholder(elementName), 9);
		_isAlphaDirty = true;
	}

	public override void UpdateLocalVertices() { SetLocalSize(_width, _height); }

	public override float width { get { return _width; } set { _width = value; UpdateLocalVertices(); } }
	public override float height { get { return _height; } set { _height = value; UpdateLocalVertices(); } }
}
