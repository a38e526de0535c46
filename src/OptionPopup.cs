// The settings popup: turns the fight animations on or off (PlayerPrefs "fightanimations", read by Data.Load); modal while shown.
using System;
using UnityEngine;

public class OptionPopup : MonoBehaviour
{
	public Action OnOk;

	protected ModalPopup popup;
	protected StdButton btnfight;

	//-------------------------------------------------------------
	void Awake()
	{
		popup = new ModalPopup();
		popup.AddBackground(600, 400);
		float cx = Futile.screen.halfWidth;
		float cy = Futile.screen.halfHeight;

		FDFontLabel title = new FDFontLabel(Main.Instance.MainFont, Language.Get("Settings"), 36 * Main.Instance.FontScale);
		title.SetPosition(cx, cy + 130 * Main.Instance.SpriteScale);
		popup.container.AddChild(title);

		btnfight = new StdButton(string.Empty);
		btnfight.SetPosition(cx, cy + 20 * Main.Instance.SpriteScale);
		// The setting is saved at once, and Ok only notifies the owner.
		btnfight.SignalRelease += b =>
		{
			Data.fightanimations = !Data.fightanimations;
			// The setting is stored as 1 or 0.
			PlayerPrefs.SetInt("fightanimations", Data.fightanimations ? 1 : 0);
			PlayerPrefs.Save();
			UpdateCaption();
		};
		popup.container.AddChild(btnfight);

		popup.AddButton("Ok", 0, -120, () =>
		{
			if (OnOk != null)
				OnOk();
		});
	}

	//-------------------------------------------------------------
	protected void UpdateCaption()
	{
		btnfight.label.text = Language.Get("Fight animations") + ": " + Language.Get(Data.fightanimations ? "On" : "Off");
	}

	//-------------------------------------------------------------
	public void Show()
	{
		// Awake never sets the caption, so the button is blank until Show, which picks up the
		// current setting.
		UpdateCaption();
		popup.Show();
	}

	//-------------------------------------------------------------
	public void Close()
	{
		popup.Close();
	}

	//-------------------------------------------------------------
	void OnDestroy()
	{
		Close();
	}
}
