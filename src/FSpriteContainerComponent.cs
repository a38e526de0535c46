/*
 * Provides an empty container that follows the GameObject and sorts by its position each frame,
 * for other components to draw into. It has no sprite of its own. Awake hides the container and
 * Start shows it once it is placed with z drawn as extra height. Assigning Parent moves the
 * container from any old parent to the new one.
 */
using UnityEngine;

public class FSpriteContainerComponent : MonoBehaviour, ISpriteContainer
{
    protected FContainer container = new FContainer();
    protected FContainer parent;

    public FSprite Sprite { get { return null; } }

    public FContainer Container { get { return container; } }

    public FContainer Parent
    {
        get { return parent; }
        set
        {
            if (parent != null)
                parent.RemoveChild(container);
            parent = value;
            parent.AddChild(container);
        }
    }

    private void Awake()
    {
        container.isVisible = false;
        // Uses the raw transform position, which ignores z; Start corrects this with y plus z
        // before showing the container.
        container.SetPosition(gameObject.transform.position);
    }

    public void Start()
    {
        container.SetPosition(gameObject.transform.position.x, gameObject.transform.position.y + gameObject.transform.position.z);
        container.isVisible = true;
    }

    public void OnDisable()
    {
        if (parent != null)
            parent.RemoveChild(container);
    }

    /// <summary>
    /// Same depth rule as FSpriteComponent: a lower y plus z gives a higher sortZ.
    /// </summary>
    void Update()
    {
        container.sortZ = -gameObject.transform.position.y - gameObject.transform.position.z;
        container.SetPosition(gameObject.transform.position.x, gameObject.transform.position.y + gameObject.transform.position.z);
    }
}
