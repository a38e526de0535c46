// Stand-in for Futile's FContainer: an ordered list of child nodes (later children draw in front).
using System.Collections.Generic;
using System.Linq;

public class FContainer : FNode
{
	List<FNode> _childNodes = new List<FNode>();
	public bool shouldSortByZ;

	// Adding a node that is already a child only moves it to the top.
	public void AddChild(FNode node) { AddChildAtIndex(node, int.MaxValue); }

	public void AddChildAtIndex(FNode node, int index)
	{
		if (node == null || node == this) return;
		bool wasChild = node.container == this;
		if (wasChild) _childNodes.Remove(node);
		else node.HandleAddedToContainer(this);
		_childNodes.Insert(System.Math.Max(0, System.Math.Min(index, _childNodes.Count)), node);
		if (_stage != null) _stage.depthsDirty = true;
		if (!wasChild && _isOnStage) node.HandleAddedToStage();
	}

	// Removing a node that is not a child does nothing.
	public void RemoveChild(FNode node)
	{
		if (node == null || node.container != this) return;
		node.HandleRemovedFromContainer();
		_childNodes.Remove(node);
		if (_isOnStage) node.HandleRemovedFromStage();
	}

	public void RemoveAllChildren()
	{
		foreach (FNode node in _childNodes.ToArray()) RemoveChild(node);
	}

	public FNode GetChildAt(int index) { return _childNodes[index]; }
	internal List<FNode> children { get { return _childNodes; } }

	public override void HandleAddedToStage()
	{
		if (_isOnStage) return;
		base.HandleAddedToStage();
		foreach (FNode node in _childNodes.ToArray()) if (node.container == this) node.HandleAddedToStage();
	}

	public override void HandleRemovedFromStage()
	{
		if (!_isOnStage) return;
		base.HandleRemovedFromStage();
		foreach (FNode node in _childNodes.ToArray()) if (node.container == this) node.HandleRemovedFromStage();
	}

	// Children are redrawn in order after the container, so they get larger depths; with shouldSortByZ a larger sortZ goes in front.
	public override void Redraw(bool shouldForceDirty, bool shouldUpdateDepth)
	{
		bool wasDirty = _isMatrixDirty || _isAlphaDirty;
		UpdateDepthMatrixAlpha(shouldForceDirty, shouldUpdateDepth);
		if (shouldSortByZ) _childNodes = _childNodes.OrderBy(n => n.sortZ).ToList();
		foreach (FNode node in _childNodes.ToArray()) node.Redraw(shouldForceDirty || wasDirty, shouldUpdateDepth);
	}
}
