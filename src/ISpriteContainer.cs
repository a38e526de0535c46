// A component that holds a GameObject's drawing: its sprite (may be null), its container, and the node the container hangs under.
public interface ISpriteContainer
{
	FSprite Sprite { get; }
	FContainer Container { get; }
	FContainer Parent { get; set; }
}
