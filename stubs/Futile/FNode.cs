// Stand-in for Futile's FNode: position, scale, rotation, alpha, visibility, stage membership, depth and coordinate conversion (nothing is drawn).
using UnityEngine;

public class FNode
{
	protected float _x, _y, _scaleX = 1, _scaleY = 1, _rotation, _alpha = 1;
	protected bool _isMatrixDirty = true, _isAlphaDirty = true, _isOnStage;
	protected float _concatenatedAlpha = 1;
	protected FMatrix _concatenatedMatrix = new FMatrix();
	FContainer _container;
	protected FStage _stage;
	protected int _depth;
	bool _isSingleTouchEnabled;

	public float x { get { return _x; } set { _x = value; _isMatrixDirty = true; } }
	public float y { get { return _y; } set { _y = value; _isMatrixDirty = true; } }
	public float scaleY { get { return _scaleY; } set { _scaleY = value; _isMatrixDirty = true; } }
	public float scale { get { return _scaleX; } set { _scaleX = _scaleY = value; _isMatrixDirty = true; } }
	public float rotation { get { return _rotation; } set { _rotation = value; _isMatrixDirty = true; } }
	public float alpha { get { return _alpha; } set { _alpha = Mathf.Clamp01(value); _isAlphaDirty = true; } }
	public float sortZ;
	public bool isVisible = true;
	public FContainer container { get { return _container; } }
	public FStage stage { get { return _stage; } }
	public int depth { get { return _depth; } }
	public virtual int touchPriority { get { return _depth; } }

	public void SetPosition(float newX, float newY) { x = newX; y = newY; }
	public void SetPosition(Vector2 p) { SetPosition(p.x, p.y); }
	public Vector2 GetPosition() { return new Vector2(_x, _y); }

	public void RemoveFromContainer() { if (_container != null) _container.RemoveChild(this); }
	public void MoveToBack() { if (_container != null) _container.AddChildAtIndex(this, 0); }

	public bool IsAncestryVisible() { return isVisible && (_container == null || _container.IsAncestryVisible()); }

	// Local to stage (= screen: the origin is the bottom-left corner) through every parent's scale, rotation and position.
	public FMatrix GetFullMatrix()
	{
		FMatrix m = new FMatrix();
		m.SetScaleThenRotate(_x, _y, _scaleX, _scaleY, _rotation);
		if (_container != null) m.ConcatAndCopyValues(m, _container.GetFullMatrix());
		return m;
	}
	public Vector2 StageToLocal(Vector2 p) { return GetFullMatrix().InverseTransform(p); }
	public Vector2 LocalToScreen(Vector2 p) { return GetFullMatrix().Transform(p); }
	public Vector2 GetLocalTouchPosition(FTouch touch) { return StageToLocal(touch.position); }

	// Makes this node (an FSingleTouchableInterface) a single-touch target whenever it is on stage.
	public void EnableSingleTouch()
	{
		_isSingleTouchEnabled = true;
		if (_isOnStage && this is FSingleTouchableInterface) Futile.touchManager.AddSingleTouchTarget((FSingleTouchableInterface)this);
	}

	internal void HandleAddedToContainer(FContainer c)
	{
		if (_container != null && _container != c) _container.RemoveChild(this);
		_container = c;
	}
	internal void HandleRemovedFromContainer() { _container = null; }

	public virtual void HandleAddedToStage()
	{
		if (_isOnStage) return;
		_isOnStage = true;
		_stage = _container != null ? _container.stage : _stage;
		_isMatrixDirty = _isAlphaDirty = true;
		if (_stage != null) _stage.depthsDirty = true;
		if (_isSingleTouchEnabled && this is FSingleTouchableInterface) Futile.touchManager.AddSingleTouchTarget((FSingleTouchableInterface)this);
	}

	public virtual void HandleRemovedFromStage()
	{
		if (!_isOnStage) return;
		if (_isSingleTouchEnabled && this is FSingleTouchableInterface) Futile.touchManager.RemoveSingleTouchTarget((FSingleTouchableInterface)this);
		if (_stage != null) _stage.depthsDirty = true;
		_isOnStage = false;
		_stage = null;
	}

	// The redraw pass: numbers depths in draw order and refreshes the concatenated matrix and alpha.
	public virtual void Redraw(bool shouldForceDirty, bool shouldUpdateDepth)
	{
		UpdateDepthMatrixAlpha(shouldForceDirty, shouldUpdateDepth);
	}

	protected virtual void UpdateDepthMatrixAlpha(bool shouldForceDirty, bool shouldUpdateDepth)
	{
		if (shouldUpdateDepth && _stage != null) _depth = _stage.nextNodeDepth++;
		if (_isMatrixDirty || shouldForceDirty)
		{
			_isMatrixDirty = false;
			_concatenatedMatrix.SetScaleThenRotate(_x, _y, _scaleX, _scaleY, _rotation);
			if (_container != null) _concatenatedMatrix.ConcatAndCopyValues(_concatenatedMatrix, _container._concatenatedMatrix);
		}
		if (_isAlphaDirty || shouldForceDirty)
		{
			_isAlphaDirty = false;
			_concatenatedAlpha = _container != null ? _container._concatenatedAlpha * _alpha : _alpha;
		}
	}
}
