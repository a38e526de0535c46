// Stand-in for Futile's FStage (the root container) and FScreen (960 x 640, origin bottom-left).
using UnityEngine;

public class FStage : FContainer
{
	public int nextNodeDepth;
	internal bool depthsDirty = true;
	internal FFacetRenderLayer renderLayer = new FFacetRenderLayer();

	public FStage()
	{
		_stage = this;
		_isOnStage = true;
	}

	public override void Redraw(bool shouldForceDirty, bool shouldUpdateDepth)
	{
		nextNodeDepth = 0;
		depthsDirty = false;
		renderLayer.Reset();
		base.Redraw(shouldForceDirty, shouldUpdateDepth);
	}
}

public class FScreen
{
	/// <summary>
	/// These sizes are fixed here, while Futile's FScreen works them out from the device screen and
	/// the resolution level.
	/// </summary>
	public float width = 960, height = 640, halfWidth = 480, halfHeight = 320;
	public int pixelWidth = 960, pixelHeight = 640;
	public float originX, originY;
}
