using System.IO;
using System.Linq;
using Xunit;

// The campaign and the tutorial, played through the player.
public class CampaignTests
{
	//-------------------------------------------------------------
	// A data folder whose profile holds this campaign progress ("tuto" done unless told otherwise).
	static string Profile(string alliedcamp = "{}")
	{
		return GamePlayer.DataWith("profile", "{\"user\":\"localuser\",\"alliedcamp\":" + alliedcamp + ",\"tuto\":true}");
	}

	//-------------------------------------------------------------
	// Runs frames until the output holds text (at most about 20 s of game time).
	static void Until(GamePlayer p, string text)
	{
		for (int i = 0; i < 120 && !p.Logged(text); i++)
			p.Send("wait 5");
		Assert.True(p.Logged(text), "never logged: " + text);
	}

	//-------------------------------------------------------------
	// Runs frames until a node with this name or text is visible (End Turn: the local player's turn again).
	static void UntilShown(GamePlayer p, string text)
	{
		for (int i = 0; i < 60 && !p.Shows(text); i++)
			p.Send("wait 5");
		Assert.True(p.Shows(text), "never shown: " + text);
	}

	//-------------------------------------------------------------
	static void Step(GamePlayer p, int n) { Until(p, "Tutorial UpdateStep " + n); }

	//-------------------------------------------------------------
	// Taps where no step target is, which moves on a bubble that shows NEXT.
	static void Next(GamePlayer p, int n)
	{
		p.Send("tap 900 60");
		p.Send("wait 5");
		Step(p, n);
	}

	//-------------------------------------------------------------
	[Fact]
	public void TheFirstVisitRunsTheTutorialFromItsFirstBubbleToItsLast()
	{
		using (GamePlayer p = new GamePlayer())
		{
			p.Tap("Campaign");
			Assert.True(p.Shows("Welcome, Commander! This\\ntraining will teach you the\\nbasics of war. Tap to continue."));
			Next(p, 2); Next(p, 3);
			p.Tap("Select Me"); Step(p, 4);
			Next(p, 5); Next(p, 6); Next(p, 7); Next(p, 8);
			p.Tap("Move here"); p.TapTile(5, 7); Step(p, 10);
			Next(p, 11);
			p.Tap("Select Me"); p.TapTile(6, 4); p.TapTile(6, 4); Step(p, 13);
			p.TapTile(7, 4); Step(p, 14);
			Next(p, 15);
			p.Tap("End Turn"); Step(p, 16);
			Next(p, 17); Step(p, 18);
			Next(p, 19);
			p.TapTile(5, 7); p.TapTile(7, 6); p.TapTile(7, 6); p.Send("wait 30");
			p.TapTile(7, 6); Step(p, 21);
			p.TapTile(7, 6); Step(p, 22);
			Next(p, 23);
			p.TapTile(2, 2); Step(p, 24);
			p.Tap("soldier-allied.png"); p.Tap("BUY"); Step(p, 25);
			p.TapTile(2, 8); Step(p, 26);
			p.Tap("apc-allied.png"); p.Tap("BUY"); Step(p, 27);
			p.Tap("End Turn"); Step(p, 28);
			Next(p, 29);
			p.TapTile(7, 6); Step(p, 30);
			p.TapTile(10, 6); p.TapTile(10, 6); Step(p, 31);
			Next(p, 32); Next(p, 33);
			p.Send("wait 15");
			Assert.DoesNotContain(p.Screen(), l => l.StartsWith("FToucheableLabel \"NEXT\""));
			Assert.Contains("\"tuto\":true", File.ReadAllText(Path.Combine(p.DataDir, "profile")));

			// Restarting from the pause menu releases the finished run (its Axis-turn handler) and brings PREV back.
			p.Tap("Menu", 10); p.Tap("Restart"); p.Tap("Ok", 10);
			Assert.True(p.Logged("quittutorial"));
			Assert.True(p.Shows("PREV"));
		}
	}

	//-------------------------------------------------------------
	// Mission 1: the squad at (10,5) steps onto the Axis headquarters (11,5) and captures it over two turns.
	[Fact]
	public void MissionOneIsLaunchedWonAndShownWithItsStarsThenMissionTwoOpens()
	{
		using (GamePlayer p = new GamePlayer(Profile()))
		{
			p.Tap("Campaign");
			p.Tap("target.png");
			Assert.True(p.Shows("Baptism of Fire"));
			p.Tap("Hard", 10);
			p.TapTile(10, 5); p.TapTile(11, 5); p.TapTile(11, 5, 30);
			p.Tap("capturetarget.png");
			// a full squad takes 10 of the headquarters' 20 capture points (the label on its badge): the game goes on
			Assert.Contains(p.Screen(), l => l.StartsWith("FDFontLabel \"10\" x=538 y=278 "));
			Assert.False(p.Shows("Victory!"));
			p.Tap("End Turn");
			UntilShown(p, "End Turn");
			p.TapTile(11, 5);
			p.Tap("capturetarget.png");
			Assert.True(p.Shows("Victory!"));
			Assert.True(p.Shows("Turns taken: 3"));
			p.Send("wait 80");
			p.Tap("Ok", 10);
			string[] screen = p.Screen().ToArray();
			Assert.Contains(screen, l => l.StartsWith("FSprite \"missionchecked.png\" x=291 y=491.75 "));
			Assert.Equal(3 + 1, screen.Count(l => l.StartsWith("FSprite \"armystarfull.png\"")));
			Assert.Contains(screen, l => l.StartsWith("FDFontLabel \"3/78\""));
			Assert.Contains(screen, l => l.StartsWith("FSprite \"target.png\" x=291 y=293 "));
			p.Tap("target.png");
			Assert.True(p.Shows("Holding the Line"));
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void ASavedMissionContinuesInALaterSessionAndItsRestartStartsAfresh()
	{
		string dir = Profile();
		using (GamePlayer p = new GamePlayer(dir))
		{
			p.Tap("Campaign");
			p.Tap("target.png");
			p.Tap("Normal", 10);
			p.TapTile(10, 5); p.TapTile(11, 5); p.TapTile(11, 5, 30);
			p.Tap("End Turn");
			UntilShown(p, "End Turn");
		}
		using (GamePlayer p = new GamePlayer(dir))
		{
			p.Tap("Campaign");
			p.Tap("target.png");
			Assert.False(p.Shows("Easy"));
			p.Tap("Continue", 30);
			Assert.Contains(p.Screen(), l => l.StartsWith("FSprite \"soldier-allied.png\" x=528 y=240 "));
			p.Tap("Menu", 10);
			p.Tap("Main Menu");
			p.Tap("target.png");
			p.Tap("Restart");
			Assert.False(p.Shows("Continue"));
			p.Tap("Easy", 10);
			Assert.Contains(p.Screen(), l => l.StartsWith("FSprite \"soldier-allied.png\" x=480 y=240 "));
		}
	}

	//-------------------------------------------------------------
	// Missions 1, 2 and 4 done with 3, 2 and 1 stars: the target waits at the gap (mission 3), nothing beyond it opens.
	[Fact]
	public void MarkersStarsAndTheCampaignRestartFollowTheSavedProgress()
	{
		string camp = "{\"allies_mission_01\":true,\"allies_mission_01stars\":3,\"allies_mission_02\":true,\"allies_mission_02stars\":2,"
			+ "\"allies_mission_04\":true,\"allies_mission_04stars\":1}";
		using (GamePlayer p = new GamePlayer(Profile(camp)))
		{
			p.Tap("Campaign");
			string[] screen = p.Screen().ToArray();
			Assert.Equal(3, screen.Count(l => l.StartsWith("FSprite \"missionchecked.png\"")));
			Assert.Equal(6 + 1, screen.Count(l => l.StartsWith("FSprite \"armystarfull.png\"")));
			Assert.Contains(screen, l => l.StartsWith("FDFontLabel \"6/78\""));
			Assert.Single(screen, l => l.StartsWith("FSprite \"target.png\" x=381 y=484.25 "));
			Assert.DoesNotContain(screen, l => l.Contains("\"Axis\""));

			p.Tap("Restart");
			p.Tap("Ok", 10);
			screen = p.Screen().ToArray();
			Assert.DoesNotContain(screen, l => l.StartsWith("FSprite \"missionchecked.png\""));
			Assert.Single(screen, l => l.StartsWith("FSprite \"target.png\" x=291 y=491.75 "));
			Assert.Contains(screen, l => l.StartsWith("FDFontLabel \"0/78\""));

			p.Tap("Back");
			Assert.True(p.Shows("Multiplayer"));
		}
	}

	//-------------------------------------------------------------
	// With the developer switch Data.axiscampaign set, the Axis button shows behind its purchase, which billing refuses.
	[Fact]
	public void TheAxisCampaignStaysLockedWhenItsPurchaseFails()
	{
		string offer = "New: the Axis campaign! Command the other\\nside in 15 new missions. Unlock it now?";
		using (GamePlayer p = new GamePlayer(Profile(), ("DOTNET_STARTUP_HOOKS", typeof(StartupHook).Assembly.Location), ("DEV_SWITCH", "axiscampaign")))
		{
			p.Tap("Campaign");
			Assert.True(p.Shows("lockicon.png"));
			p.Tap("Axis");
			Assert.True(p.Shows(offer));
			p.Tap("Unlock", 10);
			Assert.True(p.Shows("Purchase Failed, Try again?"));
			p.Tap("Cancel");
			p.Tap("Axis");
			Assert.True(p.Shows(offer));
			Assert.False(p.Shows("Allied"));
			Assert.DoesNotContain("\"ula\"", File.ReadAllText(Path.Combine(p.DataDir, "profile")));
		}
	}
}
