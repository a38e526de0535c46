/*
 * Shows a dimming overlay with an animated sprite and a translated "Loading..." label, and fades
 * the overlay in over half a second. Show puts the three nodes on stage, registers for touches and
 * subscribes Update to the per-frame event. Close takes them off and unregisters touch. Update
 * drives the fade toward the stored target alpha and unsubscribes itself once timer reaches 0.5.
 */
using UnityEngine;

public class LoadingScreen :  FSingleTouchableInterface, FCapturedTouchableInterface{
	protected FSprite overlay;
	protected FAnimatedSpriteInstance loadingsprite;
	protected FDFontLabel loadinglabel;
	protected float timer;
	protected float alpha;

	public LoadingScreen(){
		loadingsprite = new FAnimatedSpriteInstance("jeepanim");
		loadingsprite.x = Futile.screen.halfWidth;
		loadingsprite.y = Futile.screen.halfHeight;

		loadinglabel = new FDFontLabel(Main.Instance.MainFont, Language.Get("Loading")+"...", 32*Main.Instance.FontScale);
		loadinglabel.x = Futile.screen.halfWidth;
		loadinglabel.y = Futile.screen.halfHeight - loadingsprite.height*.75f;

		overlay = new FSprite("bgblack.png");
		overlay.anchorX = 0;
		overlay.anchorY = 0;
		// Offset by 5 and sized 10 larger so the overlay overhangs every screen edge.
		overlay.x = -5;
		overlay.y = -5;
		overlay.width = Futile.screen.width+10;
		overlay.height = Futile.screen.height+10;
		overlay.alpha = .5f;
	}

	public void Show(float alpha = .5f){
		timer = 0;
		this.alpha = alpha;

		// Removing before adding keeps each node on stage only once and stacks the overlay beneath
		// the sprite and label.
		Futile.stage.RemoveChild(loadinglabel);
		Futile.stage.RemoveChild(loadingsprite);
		Futile.stage.RemoveChild(overlay);

		Futile.stage.AddChild(overlay);
		Futile.stage.AddChild(loadingsprite);
		Futile.stage.AddChild(loadinglabel);

		loadingsprite.PlayAnim("cycle", true);

		Futile.touchManager.AddSingleTouchTarget(this);
		// Unsubscribing first keeps Update from being attached twice when Show is called again.
		EventManager.Instance.Update-=Update;
		EventManager.Instance.Update+=Update;
	}

	public void Close(){
		timer = 0;
		alpha = 0;

		Futile.stage.RemoveChild(loadingsprite);
		Futile.stage.RemoveChild(loadinglabel);
		Futile.stage.RemoveChild(overlay);

		Futile.touchManager.RemoveSingleTouchTarget(this);
		EventManager.Instance.Update-=Update;
		EventManager.Instance.Update+=Update;
	}

	protected void Update(float dt){
		timer+=dt;
		if(timer >= .5f){
			overlay.alpha = alpha;
			EventManager.Instance.Update-=Update;
			if(alpha == 0){
				Futile.stage.RemoveChild(overlay);
			}
			return;
		}

		// timer*2 reaches 1 at 0.5s; e.g. timer 0.25 with alpha 0.5 gives 0.25.
		overlay.alpha = Mathf.Lerp(0, alpha, timer*2);
	}

	public void Release(){
		Close();
	}

	#region FSingleTouchableInterface implementation
	public bool HandleSingleTouchBegan (FTouch touch){
		// Returning true takes every touch that begins here.
		return true;
	}
	
	public void HandleSingleTouchMoved (FTouch touch){}
	public void HandleSingleTouchEnded (FTouch touch){}
	public void HandleSingleTouchCanceled (FTouch touch){}
	
	public int touchPriority { get { return overlay.depth;}}
	#endregion
}
