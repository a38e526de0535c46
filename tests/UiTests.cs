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
}
