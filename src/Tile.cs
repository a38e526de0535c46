/*
 * Draws one square cell of a tile sheet as a single textured quad in Futile's facet rendering.
 * HandleElementChanged turns the tile index into a UV sub-rectangle of the atlas element and
 * builds a quad of side tileSize. Redraw decides from the dirty flags whether the mesh must be
 * rewritten, and PopulateRenderLayer writes the four vertices, UVs and colours into the render
 * layer.
 */
using UnityEngine;

public class Tile :FFacetElementNode
{
    protected Vector2 _uvTopLeft;
    protected Vector2 _uvTopRight;
    protected Vector2 _uvBottomRight;
    protected Vector2 _uvBottomLeft;

	protected Color _color = Color.white;
	protected Color _alphaColor = Color.white;
	
	protected Rect _boundsRect;

	protected bool _isMeshDirty;
	
	protected Vector2[] _localVertices = new Vector2[4];
    protected int _tileSize;
    protected int _tileIndex;

    public Tile(string atlasElementName, int tileSize, int tileIndex) {
        _tileSize = tileSize; _tileIndex = tileIndex;
        // The tile fields are set before Init, so they already hold their values when the element
        // is assigned.
        Init(FFacetType.defaultFacetType,Futile.atlasManager.GetElementWithName(atlasElementName),1);

		_isAlphaDirty = true;
		HandleElementChanged();
    }
	
	//change the elements content
	public void SetElementByName(string elementName)
	{
		element = Futile.atlasManager.GetElementWithName(elementName);
	}
	
	public override void HandleElementChanged()
	{
        int i = _tileIndex;
        // The index is read row by row from the top of the sheet. With tileSize 32, a 256-wide
        // element gives 8 columns, so index 10 is column 2, row 1.
        int horizontalTiles = (int)_element.sourceSize.x / _tileSize;
        float normalizedTileWidth = _tileSize;
        Vector2 textureSize = _element.atlas.textureSize;
        float normalizedTileHeight = _tileSize;
        // These are fractions of the whole atlas texture, offset from the element's own uvRect so
        // that the tile stays inside its element.
        float normalizedTileX = normalizedTileWidth / textureSize.x;
        float normalizedTileY = normalizedTileHeight / textureSize.y;
        
        int tileColumn = i % horizontalTiles;
        int tileRow = i / horizontalTiles;

        // UV y grows upward, so rows are counted down from the element's top edge. Row 1 starts
        // two tile heights below it.
        Rect pUVRect = new Rect(_element.uvRect.x + (tileColumn * normalizedTileX), 
            _element.uvRect.y + _element.uvRect.height - ((tileRow + 1) * normalizedTileY), 
            normalizedTileX, normalizedTileY);
		
		_uvTopLeft.Set(pUVRect.xMin,pUVRect.yMax);
		_uvTopRight.Set(pUVRect.xMax,pUVRect.yMax);
		_uvBottomRight.Set(pUVRect.xMax,pUVRect.yMin);
		_uvBottomLeft.Set(pUVRect.xMin,pUVRect.yMin);

		// The quad spans 0 to tileSize, so the node's origin is the tile's bottom-left corner
		// rather than its centre.
		_boundsRect.width = _tileSize;
		_boundsRect.height = _tileSize;
		_boundsRect.x = 0.0f;
		_boundsRect.y = 0.0f;
		
		_localVertices[0].Set(_boundsRect.xMin,_boundsRect.yMax);
		_localVertices[1].Set(_boundsRect.xMax,_boundsRect.yMax);
		_localVertices[2].Set(_boundsRect.xMax,_boundsRect.yMin);
		_localVertices[3].Set(_boundsRect.xMin,_boundsRect.yMin);
	}
	
	public override void Redraw (bool shouldForceDirty, bool shouldUpdateDepth)
	{
		// The dirty flags are read before UpdateDepthMatrixAlpha, so changes made before this call
		// still trigger a mesh rewrite.
		bool wasMatrixDirty = _isMatrixDirty;
		bool wasAlphaDirty = _isAlphaDirty;
		
		this.UpdateDepthMatrixAlpha(shouldForceDirty,shouldUpdateDepth);
		
        if (shouldUpdateDepth)
		{
			this.UpdateFacets();
		}
        
		if(wasMatrixDirty || shouldForceDirty || shouldUpdateDepth)
		{
			_isMeshDirty = true;
        }
        
		if(wasAlphaDirty || shouldForceDirty)
		{
			_isMeshDirty = true;
			
			// The stored colour is combined with the alpha concatenated down the node tree. A
			// color setter change reaches here through _isAlphaDirty.
			_alphaColor = _color.CloneWithMultipliedAlpha(_concatenatedAlpha);
		}
        
		if(_isMeshDirty)
		{
			PopulateRenderLayer();
		}
	}
	
	public override void PopulateRenderLayer()
	{
		// Nothing is written until the node is on stage and has a facet slot. _isMeshDirty then
		// stays set, so a later call can retry.
		if(_isOnStage && _firstFacetIndex != -1)
		{
			_isMeshDirty = false;
			
			// Each facet is four consecutive vertices, in the same order as the UV corners:
			// top-left, top-right, bottom-right, bottom-left.
			int facetIndex = _firstFacetIndex*4;
			
			Vector3[] verts = _renderLayer.vertices;
			Vector2[] uvs = _renderLayer.uvs;
			Color[] cols = _renderLayer.colors;
			
			_concatenatedMatrix.ApplyVector3FromLocalVector2(ref verts[facetIndex],_localVertices[0],0.0f);
			_concatenatedMatrix.ApplyVector3FromLocalVector2(ref verts[facetIndex+1],_localVertices[1],0.0f);
			_concatenatedMatrix.ApplyVector3FromLocalVector2(ref verts[facetIndex+2],_localVertices[2],0.0f);
			_concatenatedMatrix.ApplyVector3FromLocalVector2(ref verts[facetIndex+3],_localVertices[3],0.0f);
			
			uvs[facetIndex] = _uvTopLeft;
			uvs[facetIndex+1] = _uvTopRight;
			uvs[facetIndex+2] = _uvBottomRight;
			uvs[facetIndex+3] = _uvBottomLeft;
			
			cols[facetIndex] = _alphaColor;
			cols[facetIndex+1] = _alphaColor;
			cols[facetIndex+2] = _alphaColor;
			cols[facetIndex+3] = _alphaColor;
			
			_renderLayer.HandleVertsChange();
		}
	}
	
	//accessors
	public virtual Rect boundsRect { get { return _boundsRect; }}
	
    public virtual Color color
    {
        get { return _color; }
        set { if(_color!=value) { _color = value; _isAlphaDirty = true;} }
    }

    public virtual float width {
        get { return _tileSize; }
    }

    public virtual float height {
        get { return _tileSize; }
    }
}
