/*
 * Builds a fully transparent white sprite the size of one map tile, replacing FSpriteComponent's
 * sprite setup with fixed size and zero alpha.
 */
using UnityEngine;

public class InvisibleSpriteComponent : FSpriteComponent
{
    public InvisibleSpriteComponent() : base()
    {
         spriteID = "Futile_White";
    }

    // Use this for initialization
    private void Awake()
    {
        sprite = SpriteManager.Instance.CreateSprite<FSprite>(spriteID);
        sprite.width = TileMap.Instance.TileSize;
        sprite.height = TileMap.Instance.TileSize;
        sprite.alpha = 0f;
        // Uses the raw position without z; the inherited Start repositions the container using y
        // plus z.
        container.SetPosition(gameObject.transform.position);
        container.AddChild(sprite);
    }
}
