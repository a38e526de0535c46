/*
 * Builds a header from a mirrored, half-scale team background, a star icon and a right-aligned
 * stars counter starting at "0/24". Width and Height report the background's size.
 */
using UnityEngine;


public class MapHeader : FContainer
{
    public FSprite background;
    public FSprite star;
    public FDFontLabel txtstars;

    public MapHeader()
        : base()
    {
        background = new FSprite("bgteaminfo-allied.png");
        background.Mirror = true;
        background.anchorX = 0;
        background.anchorY = 0;
        background.scale = 0.5f;
        AddChild(background);

        star = new FSprite("armystarfull.png");
        star.x = 115*Main.Instance.SpriteScale;
        star.y = 40*Main.Instance.SpriteScale;
        star.scale = 0.30f;
        AddChild(star);

        txtstars = new FDFontLabel(Main.Instance.MainFont, "0/24", 32.0f*Main.Instance.FontScale);
        txtstars.alignment = FLabelAlignment.Right;
        // The counter is placed relative to the background's right and top edges, 50 and 25 scaled
        // units inside them.
        txtstars.x = background.GetWidth() - 50*Main.Instance.SpriteScale;
        txtstars.y = background.GetHeight() - 25*Main.Instance.SpriteScale;
        // Divides 0 to 255 channel values by 255 to get Unity's 0 to 1 color range.
        txtstars.color = new Color(0x55/255.0f, 0x40/255.0f, 0x2F/255.0f);
        AddChild(txtstars);
    }

    public float Width { get { return background.GetWidth(); } }
    public float Height { get { return background.GetHeight(); } }
}
