/*
 * Shows a floating score label. Start builds a label centred horizontally and anchored at its
 * bottom inside its own container, then uses iTween to drift the GameObject upward while fading
 * the label's alpha from 1 to 0 over one second. Update keeps the container on the GameObject's
 * position, and the end of the fade destroys the object. Parent must be assigned before the
 * component is disabled, because OnDisable detaches the container from it.
 */
using UnityEngine;

public class ScoreTextComponent : MonoBehaviour, ISpriteContainer  {

	protected FDFontLabel label;
	
	protected FContainer container = new FContainer();
	protected FContainer parent;

	protected Color color = new Color(1, 1, 1, 1);
	
	public string score = "1000";

	#region ISpriteContainer implementation 
	public FSprite Sprite
	{
		get {return null;}
	}
	
	public FContainer Container
	{
		get {return container;}
	}
	
	public FContainer Parent
	{
		get {return parent;}

		// Assigning a parent attaches this container to it at once, so a null value throws here.
		set {
			parent = value;
			parent.AddChild(container);
		}
	}

	#endregion
	
	private void Start() {
        // SpriteScale is truncated to an int first, so a scale of 1.5 gives size 32 and a scale of
        // 2 gives 64.
        label = new FDFontLabel(Main.Instance.AlternateFont, score, 32 * (int)Main.Instance.SpriteScale);

        label.color = Color.white;
        label.anchorX = 0.5f;
        label.anchorY = 0;

        container.SetPosition(gameObject.transform.position.x, gameObject.transform.position.y + gameObject.transform.position.z);

        container.AddChild(label);
		container.isVisible = true;
		
		iTween.MoveTo(gameObject, iTween.Hash("position", gameObject.transform.position + new Vector3(0, 60, 0), "easetype", iTween.EaseType.linear));  
       	iTween.ValueTo(gameObject, iTween.Hash("from", 1f, "to", 0f, "time", 1f, "easetype", iTween.EaseType.linear , "onupdate", "UpdateAlpha", "oncomplete", "onfadecomplete"));
	}
	
	public void OnDisable() {
		iTween.Stop(gameObject);
        
        container.RemoveChild(label);
        parent.RemoveChild(container);
	}
	
	protected void onfadecomplete() {
		Destroy(gameObject);
	}
	
	private void UpdateAlpha(float a) {
        label.color = new Color(label.color.r, label.color.g, label.color.b, a);
	}
	
	private void Update() {
        // Like Start, z is folded into the on-screen y while the label floats up.
        container.SetPosition(gameObject.transform.position.x, gameObject.transform.position.y + gameObject.transform.position.z);
	}
}
