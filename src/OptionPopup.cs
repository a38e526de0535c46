// The settings popup: turns the fight animations on or off (PlayerPrefs "fightanimations", read by Data.Load); modal while shown.
using System;
using UnityEngine;

public class OptionPopup : MonoBehaviour, FSingleTouchableInterface, FCapturedTouchableInterface
{
	public Action OnOk;

	protected FContainer container = new FContainer();
	protected FSprite overlay;
	protected StdButton btnfight;

	//-------------------------------------------------------------
	void Awake()
	{
		overlay = new FSprite("bgblack.png");
		overlay.anchorX = 0;
		overlay.anchorY = 0;
		overlay.width = Futile.screen.width;
		overlay.height = Futile.screen.height;
		overlay.alpha = 0.5f;
		container.AddChild(overlay);

		float cx = Futile.screen.halfWidth;
		float cy = Futile.screen.halfHeight;
		FSliceSprite background = new FSliceSprite("slice1.png", 600 * Main.Instance.SpriteScale, 400 * Main.Instance.SpriteScale, 50, 50, 50, 50);
		background.SetPosition(cx, cy);
		container.AddChild(background);

		FDFontLabel title = new FDFontLabel(Main.Instance.MainFont, Language.Get("Settings"), 36 * Main.Instance.FontScale);
		title.SetPosition(cx, cy + 130 * Main.Instance.SpriteScale);
		container.AddChild(title);

		btnfight = new StdButton(string.Empty);
		btnfight.SetPosition(cx, cy + 20 * Main.Instance.SpriteScale);
		btnfight.SignalRelease += b =>
		{
			Data.fightanimations = !Data.fightanimations;
			PlayerPrefs.SetInt("fightanimations", Data.fightanimations ? 1 : 0);
			PlayerPrefs.Save();
			UpdateCaption();
		};
		container.AddChild(btnfight);

		StdButton btnok = new StdButton(Language.Get("Ok"));
		btnok.SetPosition(cx, cy - 120 * Main.Instance.SpriteScale);
		btnok.SignalRelease += b =>
		{
			if (OnOk != null)
				OnOk();
		};
		container.AddChild(btnok);
	}

	//-------------------------------------------------------------
	protected void UpdateCaption()
	{
		btnfight.label.text = Language.Get("Fight animations") + ": " + Language.Get(Data.fightanimations ? "On" : "Off");
	}

	//-------------------------------------------------------------
	public void Show()
	{
		UpdateCaption();
		Futile.stage.AddChild(container);
		Futile.touchManager.AddSingleTouchTarget(this);
	}

	//-------------------------------------------------------------
	public void Close()
	{
		container.RemoveFromContainer();
		Futile.touchManager.RemoveSingleTouchTarget(this);
	}

	//-------------------------------------------------------------
	void OnDestroy()
	{
		Close();
	}

	//-------------------------------------------------------------
	public bool HandleSingleTouchBegan(FTouch touch)
	{
		return true;
	}

	public void HandleSingleTouchMoved(FTouch touch) { }
	public void HandleSingleTouchEnded(FTouch touch) { }
	public void HandleSingleTouchCanceled(FTouch touch) { }

	//-------------------------------------------------------------
	public int touchPriority { get { return overlay.depth; } }
}
