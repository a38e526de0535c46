using System.IO;
using System.Linq;
using Xunit;

// Rules reachable only through the scene, driven through the player.
public class UiTests
{
	//-------------------------------------------------------------
	// Main.Start asks for CheckReceipt in 3 s of frame time; a newer released version than this build's brings up its Ok/Cancel box.
	[Fact]
	public void UpdateBoxComesThreeSecondsAfterStartIsModalAndCancelClosesIt()
	{
		string dir = GamePlayer.DataWith("PlayerPrefs.json", "{\"lastversion\":\"1.0.5\"}");
		using (GamePlayer p = new GamePlayer(dir))
		{
			p.Send("wait 85");
			Assert.DoesNotContain(p.Screen(), l => l.Contains("A new version"));
			p.Send("wait 10");
			Assert.Contains(p.Screen(), l => l.Contains("A new version"));

			p.Tap("Campaign");
			Assert.False(p.Logged("goto CampaignPage"));
			p.Tap("Cancel");
			Assert.DoesNotContain(p.Screen(), l => l.Contains("A new version") || l.Contains("\"Cancel\""));
			p.Tap("Campaign");
			Assert.True(p.Logged("goto CampaignPage"));
		}
	}

	//-------------------------------------------------------------
	// The language picked on the language page is the one the next start comes up in.
	[Fact]
	public void ChosenLanguageIsKeptAcrossStarts()
	{
		string dir;
		using (GamePlayer p = new GamePlayer())
		{
			dir = p.DataDir;
			p.Tap(" EN");
			p.Tap("Fran\u00e7ais");
			Assert.True(p.Shows("Campagne") && p.Shows(" FR"));
		}
		using (GamePlayer p = new GamePlayer(dir))
			Assert.True(p.Shows("Campagne") && p.Shows(" FR"));
	}

	//-------------------------------------------------------------
	// A user who never logged in meets the login popup on Multiplayer; Escape leaves the page and the popup with it.
	[Fact]
	public void EscapeFromTheMultiplayerPageTakesItsLoginPopupAlong()
	{
		using (GamePlayer p = new GamePlayer())
		{
			p.Tap("Multiplayer");
			Assert.True(p.Shows("Password"));
			p.Send("key Escape");
			Assert.False(p.Shows("Password"));
			p.Tap("Campaign");
			Assert.True(p.Logged("goto CampaignPage"));
		}
	}

	//-------------------------------------------------------------
	// A profile file that isn't JSON is replaced by the default profile, whose tutorial isn't done.
	[Fact]
	public void ADamagedProfileGivesTheDefaultOne()
	{
		using (GamePlayer p = new GamePlayer(GamePlayer.DataWith("profile", "not json {")))
		{
			Assert.True(p.Logged("CreateDefaultProfile"));
			p.Tap("Campaign");
			Assert.True(p.Logged("Tutorial UpdateStep 1"));
		}
	}

	//-------------------------------------------------------------
	// The settings popup turns the fight animations off for this start and the next; the music icon mutes.
	[Fact]
	public void SettingsKeepTheFightAnimationsChoiceAndTheMusicIconMutes()
	{
		string dir;
		using (GamePlayer p = new GamePlayer())
		{
			dir = p.DataDir;
			p.Tap("settingsicon.png");
			p.Tap("Fight animations: On");
			p.Tap("Ok");
			Assert.False(p.Shows("Fight animations: Off"));
			Assert.False(p.Shows("crossicon.png"));
			p.Tap("musicicon.png");
			Assert.Contains(p.Screen(), l => l.StartsWith("FSprite \"crossicon.png\" x=912 y=48 "));
		}
		using (GamePlayer p = new GamePlayer(dir))
		{
			p.Tap("settingsicon.png");
			Assert.True(p.Shows("Fight animations: Off"));
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void CreditsOfferAMailToSupportAndGoBack()
	{
		using (GamePlayer p = new GamePlayer(GamePlayer.DataWith("profile", "{\"gcid\":\"gc42\"}")))
		{
			p.Tap("Credits");
			Assert.True(p.Shows("Send Feedback"));
			p.Tap("mailicon.png");
			// The body names the profile's Game Center id.
			Assert.Contains(p.Output, l => l.StartsWith("OpenURL mailto:") && l.Contains("gc42"));
			p.Tap("Back");
			Assert.True(p.Shows("Campaign"));
		}
	}

	//-------------------------------------------------------------
	// The focused button is drawn 1.1 times larger; Right and Down move to the next one, Left back; Y presses it.
	[Fact]
	public void KeysMoveTheFocusDownTheMenuAndOpenTheFocusedPage()
	{
		using (GamePlayer p = new GamePlayer())
		{
			Assert.Contains(p.Screen(), l => l.StartsWith("FDFontLabel \"Campaign\" x=480 y=410 w=105.6 "));
			p.Send("key RightArrow");
			Assert.Contains(p.Screen(), l => l.StartsWith("FDFontLabel \"Multiplayer\" x=480 y=348.4 w=145.2 "));
			p.Send("key LeftArrow");
			Assert.Contains(p.Screen(), l => l.StartsWith("FDFontLabel \"Campaign\" x=480 y=410 w=105.6 "));
			p.Send("key DownArrow");
			Assert.Contains(p.Screen(), l => l.StartsWith("FDFontLabel \"Multiplayer\" x=480 y=348.4 w=145.2 "));
			p.Send("key DownArrow");
			Assert.Contains(p.Screen(), l => l.StartsWith("FDFontLabel \"Credits\" x=480 y=286.8 w=92.4 "));
			p.Send("key Y");
			p.Send("wait 5");
			Assert.True(p.Shows("Send Feedback"));
			p.Send("key Escape");
			p.Send("wait 5");
			Assert.True(p.Shows("Campaign"));
		}
	}

	//-------------------------------------------------------------
	// A briefing left with the focus on its third button (Easy); the next one, of a mission saved mid-game, has two.
	[Fact]
	public void ABriefingLeftOnEasyLetsASavedMissionOpenOnContinue()
	{
		string save = "{\"gid\":\"m2\",\"cp\":0,\"ct\":1,\"lt\":3,\"gt\":0,\"map\":\"allies_mission_02\",\"turns\":[],\"dif\":1}";
		string camp = "{\"allies_mission_01\":true,\"allies_mission_01stars\":3,\"allies_mission_02save\":" + save + "}";
		using (GamePlayer p = new GamePlayer(GamePlayer.DataWith("profile", "{\"user\":\"localuser\",\"alliedcamp\":" + camp + ",\"tuto\":true}")))
		{
			p.Tap("Campaign");
			p.Tap("missionchecked.png");
			p.Send("key DownArrow");
			p.Send("key DownArrow");
			Assert.Contains(p.Screen(), l => l.StartsWith("FDFontLabel \"Easy\" x=480 y=320 w=52.8 "));
			p.Send("key Escape");
			p.Tap("target.png");
			Assert.Contains(p.Screen(), l => l.StartsWith("FDFontLabel \"Continue\" x=480 y=245 w=105.6 "));
		}
	}

	//-------------------------------------------------------------
	// The pause menu left for the main menu takes no more keys or Back, so it reopens with Continue focused.
	[Fact]
	public void ThePauseMenuLeftForTheMainMenuNoLongerTakesKeys()
	{
		using (GamePlayer p = new GamePlayer(GamePlayer.DataWith("profile", "{\"user\":\"localuser\",\"alliedcamp\":{},\"tuto\":true}")))
		{
			p.Tap("Campaign");
			p.Tap("Skirmish");
			p.Tap("Select", 20);
			p.Tap("Menu", 20);
			p.Tap("Main Menu", 10);
			p.Send("key DownArrow");
			p.Send("key Escape");
			p.Send("wait 30");
			Assert.False(p.Logged("dohide continue"));
			p.Tap("Campaign");
			p.Tap("Skirmish");
			p.Tap("Select", 20);
			p.Tap("Menu", 20);
			Assert.Contains(p.Screen(), l => l.StartsWith("FDFontLabel \"Continue\" x=480 y=381.6 w=105.6 "));
			p.Send("key RightArrow");
			Assert.Contains(p.Screen(), l => l.StartsWith("FDFontLabel \"Surrender\" x=480 y=320 w=118.8 "));
		}
	}

	//-------------------------------------------------------------
	// With the console switches set as a local build has them: Q shows its rows, Get Coins adds 50000 credits (the
	// HUD shows credits / 10) in a skirmish, and the in-game log shows the latest logged lines.
	[Fact]
	public void TheDebugConsoleGivesCoinsAndTheLogShowsOnScreen()
	{
		string dir = GamePlayer.DataWith("profile", "{\"user\":\"localuser\",\"tuto\":true}");
		using (GamePlayer p = new GamePlayer(dir, ("DOTNET_STARTUP_HOOKS", typeof(StartupHook).Assembly.Location), ("DEV_SWITCH", "console")))
		{
			p.Tap("Campaign");
			p.Tap("Skirmish");
			p.Tap("Select", 20);
			Assert.True(p.Shows("1000"));
			p.Send("key Q");
			Assert.True(p.Shows("3  Get Coins"));
			p.Tap("3  Get Coins");
			Assert.True(p.Shows("6000"));
			Assert.False(p.Shows("3  Get Coins"));
			Assert.True(p.Shows("Log: Console ON"));
		}
	}
}
