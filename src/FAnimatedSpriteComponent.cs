/*
 * Shows an animated sprite in a container that follows the GameObject's position every frame,
 * drawing its z as extra screen height. PlayAnim only records the requested animation index, loop
 * flag and end callback. Update starts the animation only when that request differs from the one
 * last applied, so repeating the same request does not restart it. Animation indices point into
 * animnames, and an entry named "loop" or "cycle" at index 0 starts automatically.
 */
using System;
using UnityEngine;

public class FAnimatedSpriteComponent : MonoBehaviour, ISpriteContainer
{
    /// <summary>
    /// Holds an animation request. Equality compares the state and loop flag only, so two requests
    /// that differ just in their end callback count as equal.
    /// </summary>
    protected class AnimState
    {
        public int state;
        public bool loop;
        public Action endEvent;

        /// <summary>
        /// Both the requested and the applied state start at -1 with looping on, so they compare
        /// equal and Update plays nothing until PlayAnim asks for something else.
        /// </summary>
        public AnimState()
        {
            this.Set(-1, true, null);
        }

        public AnimState(int _state, bool _loop, Action _endEvent)
        {
            this.Set(_state, _loop, _endEvent);
        }

        public void Set(int _state, bool _loop, Action _endEvent)
        {
            this.state = _state;
            this.loop = _loop;
            this.endEvent = _endEvent;
        }

        public void Set(AnimState state)
        {
            this.Set(state.state, state.loop, state.endEvent);
        }

        public override bool Equals(object obj)
        {
            if (obj is AnimState)
                return this == (AnimState)obj;
            else
                return false;
        }

        public override int GetHashCode()
        {
            // Built from the same two fields that equality uses, which keeps equal states hashing
            // alike.
            return this.state.GetHashCode() * this.loop.GetHashCode();
        }

        public static bool operator ==(AnimState a, AnimState b)
        {
            return a.state == b.state &&
                a.loop == b.loop;
        }

        public static bool operator !=(AnimState a, AnimState b)
        {
            return a.state != b.state ||
                a.loop != b.loop;
        }
    };

    protected FAnimatedSpriteInstance sprite;
    protected FContainer container = new FContainer();
    protected FContainer parent;
    /// <summary>
    /// Indexed by the state passed to PlayAnim, so every requested index must be within this array.
    /// </summary>
    public string[] animnames = { string.Empty };
    public string spriteID;
    public float angle;
    public float scale = 1;
    protected AnimState anim_state = new AnimState();
    protected AnimState current_anim_state = new AnimState();

    public FSprite Sprite { get { return sprite; } }

    public FContainer Container { get { return container; } }

    public FContainer Parent
    {
        get { return parent; }
        set
        {
            parent = value;
            // Setting the parent adds the container to it immediately; OnDisable later needs this
            // parent to be set.
            parent.AddChild(container);
        }

    }
    public bool Mirror { get; set; }

    public void PlayAnim(int anim, bool loop = true, Action endanimaction = null)
    {
        anim_state.Set(anim, loop, endanimaction);
    }

    public void Start()
    {
        // Created in Start, so PlayAnim calls made earlier are recorded and applied by the first
        // Update.
        sprite = SpriteManager.Instance.CreateSprite<FAnimatedSpriteInstance>(spriteID);
        sprite.rotation = angle;
        sprite.scale = scale;

        if (animnames.Length > 0)
        {
            if (animnames[0] == "loop" || animnames[0] == "cycle")
                PlayAnim(0, true);
        }
        sprite.Mirror = Mirror;
        container.AddChildAtIndex(sprite, 0);
        // Adding z to y draws height off the ground as upward screen offset.
        container.SetPosition(gameObject.transform.position.x, gameObject.transform.position.y + gameObject.transform.position.z);
    }

    public void OnDisable()
    {
        if (sprite != null)
            container.RemoveChild(sprite);
        // Assumes Parent was assigned, since the container is removed from it without a null
        // check.
        parent.RemoveChild(container);
    }

    public void OnEnable()
    {
        if (sprite != null)
            container.AddChildAtIndex(sprite, 0);
        if (parent != null)
            parent.AddChild(container);
    }

    void Update()
    {
        container.SetPosition(gameObject.transform.position.x, gameObject.transform.position.y + gameObject.transform.position.z);
        // Replays only when the index or loop flag changed, then copies the request so the next
        // frame sees no change.
        if (current_anim_state != anim_state)
        {
            sprite.PlayAnim(animnames[anim_state.state], anim_state.loop, anim_state.endEvent);
            current_anim_state.Set(anim_state);
        }
    }
}
