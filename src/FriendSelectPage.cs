// Lists the Facebook friends who have the game; picking one starts a game against them. Back returns to the game type page.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FriendSelectPage : Page
{
	/// <summary>
	/// Set by whoever opens the page and given the chosen friend's id; when it is null, tapping a
	/// friend does nothing.
	/// </summary>
	public Action<string> OnFriendSelected;

	protected StdButton btnback;
	protected FContainer list;

	//-------------------------------------------------------------
	public FriendSelectPage()
	{
		btnback = new StdButton(Language.Get("Back"));
		btnback.SignalRelease += b => OnBtnBack();
		// Positions are centres, so half the button's width and height away from the left and top
		// edges puts it in the top-left corner.
		btnback.SetPosition(btnback.GetWidth() / 2, Futile.screen.height - btnback.GetHeight() / 2);
		AddChild(btnback);
	}

	//-------------------------------------------------------------
	// Rebuilds the list from the profile's Facebook friends that have the game installed.
	public void DisplayPlayingFriends()
	{
		// Removing the old container drops every previous row at once, so each call rebuilds the
		// list from scratch.
		if (list != null)
			RemoveChild(list);
		list = new FContainer();
		AddChild(list);
		// focuslist is rebuilt alongside the rows, with the Back button appended last.
		focuslist.Clear();
		// Rows start one and a half button heights below the top and step down 1.1 row heights
		// each; once y falls below 0 the remaining friends are skipped as off screen.
		float y = Futile.screen.height - btnback.GetHeight() * 1.5f;
		foreach (object o in Main.Instance.Profile.FbFriends)
		{
			Dictionary<string, object> friend = o as Dictionary<string, object>;
			// Only the presence of the "installed" key is tested, not its value; entries that are
			// not dictionaries are skipped.
			if (friend == null || !friend.ContainsKey("installed") || y < 0)
				continue;
			// id is captured per row, so each button reports its own friend.
			string id = friend.GetFieldValue<string>("id");
			StdButton row = new StdButton(friend.GetFieldValue<string>("name").Clamp(20, "..."));
			row.SignalRelease += b =>
			{
				if (OnFriendSelected != null)
					OnFriendSelected(id);
			};
			row.SetPosition(Futile.screen.halfWidth, y);
			y -= row.GetHeight() * 1.1f;
			list.AddChild(row);
			focuslist.Add(row);
		}
		// Checked before Back is added, so the count covers friend rows only.
		if (focuslist.Count == 0)
		{
			FDFontLabel none = new FDFontLabel(Main.Instance.MainFont, Language.Get("No friends are playing yet"), 32 * Main.Instance.FontScale);
			none.SetPosition(Futile.screen.halfWidth, Futile.screen.halfHeight);
			list.AddChild(none);
		}
		focuslist.Add(btnback);
	}

	//-------------------------------------------------------------
	protected void OnBtnBack()
	{
		Main.Instance.GoToPage(Main.Instance.Gametypeselectpage, PageTransitionType.Immediate);
	}

	//-------------------------------------------------------------
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		// Subscribed only while the page is on stage, so the back action reaches it only when it
		// is shown; HandleRemovedFromStage undoes this.
		EventManager.Instance.OnBack += OnBtnBack;
	}

	//-------------------------------------------------------------
	public override void HandleRemovedFromStage()
	{
		EventManager.Instance.OnBack -= OnBtnBack;
		base.HandleRemovedFromStage();
	}
}
