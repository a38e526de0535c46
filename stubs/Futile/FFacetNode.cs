// Stand-in for Futile's facet nodes (FFacetElementNode), FFacetType and FFacetRenderLayer: the internals Tile and FAnimatedSpriteInstance override; the render layer only holds arrays.
using System;
using UnityEngine;

public class FFacetType
{
	public static FFacetType defaultFacetType = new FFacetType();
}

public class FFacetRenderLayer
{
	public Vector3[] vertices = new Vector3[0];
	public Vector2[] uvs = new Vector2[0];
	public Color[] colors = new Color[0];
	int _facetCount;

	internal void Reset() { _facetCount = 0; }

	// Reserves one facet (4 vertices) and returns its index.
	internal int GetNextFacetIndex()
	{
		if (++_facetCount * 4 > vertices.Length)
		{
			int size = Math.Max(256, _facetCount * 8);
			Array.Resize(ref vertices, size);
			Array.Resize(ref uvs, size);
			Array.Resize(ref colors, size);
		}
		return _facetCount - 1;
	}

	public void HandleVertsChange() { }
}

public class FFacetElementNode : FNode
{
	protected FAtlasElement _element;
	protected int _firstFacetIndex = -1;
	protected FFacetRenderLayer _renderLayer;

	// Sets the element first, so an overriding HandleElementChanged can read it.
	protected void Init(FFacetType facetType, FAtlasElement element, int numberOfFacetsNeeded)
	{
		_element = element;
		HandleElementChanged();
	}

	// Called by the redraw pass: takes this node's slot in the stage's render layer.
	protected void UpdateFacets()
	{
		_renderLayer = _stage.renderLayer;
		_firstFacetIndex = _renderLayer.GetNextFacetIndex();
	}

	public FAtlasElement element
	{
		get { return _element; }
		set { if (_element != value) { _element = value; HandleElementChanged(); } }
	}

	public virtual void PopulateRenderLayer() { }

	public virtual void HandleElementChanged() { }
}
