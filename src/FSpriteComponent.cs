/*
 * Shows one static sprite in a container that follows the GameObject and sorts by position each
 * frame. Awake creates the sprite from the serialized id, angle and anchors. Assigning Parent
 * moves the container from its old parent to the new one. The scale and rotate animations run
 * iTween on the GameObject's transform, and callbacks copy the animated transform values into the
 * sprite.
 */
using UnityEngine;

public class FSpriteComponent : MonoBehaviour, ISpriteContainer
{
    protected FSprite sprite;
    protected FContainer container = new FContainer();
    protected FContainer parent;
    public string spriteID = "Futile_White";
    public float angle;
    public float anchorX;
    public float anchorY;

    public FSprite shadowsprite;

    /// <summary>
    /// The sprite's y when StartScaleAnim ran; UpdateHeight offsets from it, and StopScaleAnim
    /// restores it.
    /// </summary>
    private float height;

    public FSprite Sprite { get { return sprite; } }

    public FContainer Container { get { return container; } }

    public FContainer Parent
    {
        get { return parent; }
        set
        {
            // Detaching first keeps the container from being a child of two parents when Parent is
            // reassigned.
            if (parent != null)
                parent.RemoveChild(container);
            parent = value;
            parent.AddChild(container);
        }
    }

    public bool Mirror { get; set; }

    private void Awake()
    {
        sprite = SpriteManager.Instance.CreateSprite<FSprite>(spriteID);
        sprite.rotation = angle;
        sprite.anchorX = anchorX;
        sprite.anchorY = anchorY;
        container.SetPosition(gameObject.transform.position.x, gameObject.transform.position.y + gameObject.transform.position.z);
        container.AddChild(sprite);
        container.isVisible = true;
    }

    public void ChangeSprite(string spriteid)
    {
        // Re-applies the stored angle and calls HandleElementChanged so the sprite takes on the
        // new element's size.
        sprite.element = Futile.atlasManager.GetElementWithName(spriteid);
        sprite.rotation = angle;
        sprite.HandleElementChanged();
    }

    public void Start()
    {
        container.SetPosition(gameObject.transform.position.x, gameObject.transform.position.y + gameObject.transform.position.z);
        container.isVisible = true;
        sprite.Mirror = Mirror;
    }

    public void OnDisable()
    {
        container.RemoveChild(sprite);
        if (parent != null)
            parent.RemoveChild(container);
    }

    public void OnEnable()
    {
        container.AddChildAtIndex(sprite, 0);
        if (parent != null)
            parent.AddChild(container);
    }

    public void StartScaleAnim()
    {
        height = sprite.y;
        // Ping-pongs the transform scale between its current value and 1.1 over one second, and
        // iTween calls updatescaleanim by name on each step. That callback also scales
        // shadowsprite, so shadowsprite must be set first.
        iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(1.1f, 1.1f, 1f), "time", 1.0f, "onupdate", "updatescaleanim", "looptype", iTween.LoopType.pingPong, "easetype", iTween.EaseType.easeInOutSine));
        // A second tween bobs the sprite upward between 0 and 7 units above the saved height
        // through UpdateHeight.
        iTween.ValueTo(gameObject, iTween.Hash("from", 0.0f, "to", 7.0f, "time", 1.0f, "easetype", iTween.EaseType.easeInOutSine, "looptype", iTween.LoopType.pingPong, "onupdate", "UpdateHeight"));

    }

    public void StopScaleAnim()
    {
        // Stops every iTween on the GameObject, so a running rotate animation ends too; the values
        // are then reset directly.
        iTween.Stop(gameObject);
        sprite.scale = 1;
        if (shadowsprite != null)
            shadowsprite.scale = 1;
        sprite.y = height;
    }

    public void StartRotateAnim(float delay)
    {
        // Ping-pongs a rotation of the transform about y after the given delay; updaterotateanim
        // copies the result into the sprite.
        iTween.RotateBy(gameObject, iTween.Hash("amount", new Vector3(0, 0.5f, 0), "delay", delay, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "updaterotateanim", "looptype", iTween.LoopType.pingPong));
    }

    public void StopRotateAnim()
    {
        iTween.Stop(gameObject);
        sprite.rotation = 0;
    }

    protected void updatescaleanim()
    {
        sprite.scale = gameObject.transform.localScale.x;
        shadowsprite.scale = gameObject.transform.localScale.x;
    }

    protected void updaterotateanim()
    {
        // Copies the y component of the transform's localRotation quaternion into the sprite's
        // rotation.
        sprite.rotation = gameObject.transform.localRotation.y;
    }

    private void UpdateHeight(float h)
    {
        sprite.y = height + h;
    }

    void Update()
    {
        // Objects lower on screen get a higher sortZ; for example y 3 and z 2 give -5, and y 1 and
        // z 0 give -1.
        container.sortZ = -gameObject.transform.position.y - gameObject.transform.position.z;
        container.SetPosition(gameObject.transform.position.x, gameObject.transform.position.y + gameObject.transform.position.z);
    }
}
