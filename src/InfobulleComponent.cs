/*
 * Shows a text label above the object inside its sprite container and shakes the GameObject up and
 * down with a looping iTween punch that is stopped on disable. Awake creates the label from the
 * current text. Start sets the text again, so a value assigned between Awake and Start is shown.
 */
using UnityEngine;

public class InfobulleComponent : MonoBehaviour
{
    protected FDFontLabel label;
    public string text = "test";

    // Use this for initialization
    void Awake()
    {
        FTextParams textparams = new FTextParams() { lineHeightOffset = 2 * Main.Instance.SpriteScale };

        label = new FDFontLabel(Main.Instance.AlternateFont, text, 15 * Main.Instance.FontScale, textParams: textparams);
        label.x = 0;
        // Outside HD the offset scales with SpriteScale; in HD it is a fixed 88.
        label.y = (!Main.Instance.IsHD) ? 35 * Main.Instance.SpriteScale : 88;
        label.color = Color.white;
        label.anchorX = 0.5f;
        label.anchorY = 0.5f;
        // Needs an ISpriteContainer component on the same GameObject, since the label is added to
        // its container.
        ISpriteContainer spritecontainer = gameObject.GetComponent(typeof(ISpriteContainer)) as ISpriteContainer;
        spritecontainer.Container.AddChild(label);
    }

    void Start()
    {
        iTween.PunchPosition(gameObject, iTween.Hash("amount", new Vector3(0, 10, 0), "time", 1.0f, "looptype", iTween.LoopType.loop));
        label.text = text;
    }

    public void OnDisable()
    {
        iTween.Stop(gameObject);
    }
}
