// Stand-in for Futile's facet nodes (FFacetNode, FFacetElementNode), FFacetType and FFacetRenderLayer: the internals Tile and FAnimatedSpriteInstance override; the render layer only holds arrays.
using System;
using UnityEngine;

public class FFacetType
{
	public static FFacetType Quad = new FFacetType("Quad");
	public static FFacetType defaultFacetType = Quad;
	public string name;
	public FFacetType(string name) { this.name = name; }
}

public class FFacetRenderLayer
{
	public Vector3[] vertices = new Vector3[0];
	public Vector2[] uvs = new Vector2[0];
	public Color[] colors = new Color[0];
	int _facetCount;

	internal void Reset() { _facetCount = 0; }

	// Reserves facets (4 vertices each) and returns the first one's index.
	internal int GetNextFacetIndex(int count)
	{
		int first = _facetCount;
		_facetCount += count;
		if (_facetCount * 4 > vertices.Length)
		{
			int size = Math.Max(256, _facetCount * 8);
			Array.Resize(ref vertices, size);
			Array.Resize(ref uvs, size);
			Array.Resize(ref colors, size);
		}
		return first;
	}

	public void HandleVertsChange() { }
}

public class FFacetNode : FNode
{
	protected FFacetType _facetType;
	protected int _numberOfFacetsNeeded;
	protected int _firstFacetIndex = -1;
	protected FFacetRenderLayer _renderLayer;

	protected void Init(FFacetType facetType, int numberOfFacetsNeeded)
	{
		_facetType = facetType;
		_numberOfFacetsNeeded = numberOfFacetsNeeded;
	}

	// Called by the redraw pass: takes this node's slots in the stage's render layer.
	protected void UpdateFacets()
	{
		if (_isOnStage && _stage != null)
		{
			_renderLayer = _stage.renderLayer;
			_firstFacetIndex = _renderLayer.GetNextFacetIndex(Math.Max(1, _numberOfFacetsNeeded));
		}
		else
		{
			_renderLayer = null;
			_firstFacetIndex = -1;
		}
	}

	public virtual void PopulateRenderLayer() { }

	public override void HandleRemovedFromStage()
	{
		if (!_isOnStage) return;
		base.HandleRemovedFromStage();
		_renderLayer = null;
		_firstFacetIndex = -1;
	}
}

public class FFacetElementNode : FFacetNode
{
	protected FAtlasElement _element;

	protected FFacetElementNode() { }

	// Sets the element first, so an overriding HandleElementChanged can read it.
	protected void Init(FFacetType facetType, FAtlasElement element, int numberOfFacetsNeeded)
	{
		_element = element;
		Init(facetType, numberOfFacetsNeeded);
		HandleElementChanged();
	}

	public FAtlasElement element
	{
		get { return _element; }
		set { if (_element != value) { _element = value; HandleElementChanged(); } }
	}

	public void SetElementByName(string elementName) { element = Futile.atlasManager.GetElementWithName(elementName); }

	public virtual void HandleElementChanged() { }
}
