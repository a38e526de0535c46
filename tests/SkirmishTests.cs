using System.IO;
using System.Linq;
using Xunit;

// A skirmish on map1 (Allied soldiers at 2,4 3,3 3,5, light tank 2,5, factory 2,7) against the AI, played through the player.
public class SkirmishTests
{
	//-------------------------------------------------------------
	// Campaign then Skirmish then Select, on a profile whose tutorial is done (else Campaign starts it).
	static GamePlayer StartSkirmish()
	{
		string dir = Directory.CreateTempSubdirectory("game").FullName;
		File.WriteAllText(Path.Combine(dir, "profile"), "{\"user\":\"localuser\",\"email\":\"\",\"fbid\":\"\",\"alliedcamp\":{},\"tuto\":true}");
		GamePlayer p = new GamePlayer(dir);
		p.Tap("Campaign");
		p.Tap("Skirmish");
		p.Tap("Select");
		Assert.True(p.Shows("headquarters-axis.png"));
		return p;
	}

	//-------------------------------------------------------------
	static void TapTile(GamePlayer p, int x, int y, int frames = 5)
	{
		p.Send("tap " + (x * 48 + 24) + " " + (y * 48 + 24));
		p.Send("wait " + frames);
	}

	//-------------------------------------------------------------
	static bool ShowsAt(GamePlayer p, string element, int x, int y)
	{
		return p.Screen().Any(l => l.Contains("\"" + element + "\" x=" + x * 48 + " y=" + y * 48 + " "));
	}

	//-------------------------------------------------------------
	static void EndTurn(GamePlayer p)
	{
		p.Tap("End Turn", 600);
		Assert.True(p.Shows("End Turn"));
	}

	//-------------------------------------------------------------
	[Fact]
	public void SelectAndMoveAUnitWithinItsRange()
	{
		using (GamePlayer p = StartSkirmish())
		{
			TapTile(p, 2, 4);
			Assert.True(p.Shows("highlighttile.png"));
			// Four tiles is one more than a soldier's range: two taps there move nothing.
			TapTile(p, 6, 4);
			TapTile(p, 6, 4, 30);
			Assert.False(p.Logged("Move Unit"));
			TapTile(p, 2, 4);
			TapTile(p, 5, 4);
			TapTile(p, 5, 4, 30);
			Assert.True(p.Logged("Move Unit Soldier(0) from 2,4  to 5,4"));
			Assert.True(ShowsAt(p, "soldier-allied.png", 5, 4));
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void EndTurnLetsTheAIPlayAndKeepsTheGame()
	{
		using (GamePlayer p = StartSkirmish())
		{
			EndTurn(p);
			Assert.True(p.Logged("PlayerAI buy unit"));
			Assert.True(p.Logged("Begin StepAI"));
			Assert.True(p.Logged("Move Unit"));
			Assert.True(p.Shows("PLAYER1"));
			string profile = File.ReadAllText(Path.Combine(p.DataDir, "profile"));
			Assert.Contains("\"localgames\"", profile);
			Assert.Contains("\"map\":\"map1\"", profile);
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void AttackShowsTheFightPageAndDamagesBothUnits()
	{
		using (GamePlayer p = StartSkirmish())
		{
			// The AI moves at random: the light tank drives next to the first axis soldier it can reach and fires.
			EndTurn(p);
			var soldiers = p.Screen().Select(l => System.Text.RegularExpressions.Regex.Match(l, "\"soldier-axis.png\" x=(\\d+) y=(\\d+) w=48"))
				.Where(m => m.Success).Select(m => (x: int.Parse(m.Groups[1].Value) / 48, y: int.Parse(m.Groups[2].Value) / 48)).OrderBy(t => t.x).ToList();
			foreach (var t in soldiers)
			{
				TapTile(p, 2, 5);
				TapTile(p, t.x - 1, t.y);
				TapTile(p, t.x - 1, t.y, 60);
				if (p.Logged("Move Unit LightTank(3)"))
				{
					Assert.True(ShowsAt(p, "target.png", t.x, t.y));
					TapTile(p, t.x, t.y, 30);
					break;
				}
				TapTile(p, 2, 5);
			}
			Assert.True(p.Logged("goto UnitFightPage"));
			p.Send("wait 300");
			Assert.True(p.Logged("LightTank(3) Attack Unit Soldier("));
			Assert.True(p.Logged("HealthComponent Received {"));
			Assert.True(p.Shows("End Turn"));
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void BuyAUnitAtTheFactory()
	{
		using (GamePlayer p = StartSkirmish())
		{
			// The HeadQuarters builds nothing; the factory opens the buy menu.
			TapTile(p, 1, 4);
			Assert.False(p.Shows("BUY"));
			TapTile(p, 2, 7);
			Assert.True(p.Shows("BUY"));
			p.Tap("lighttank-allied.png", 3);
			p.Tap("BUY", 10);
			Assert.False(p.Shows("BUY"));
			Assert.True(ShowsAt(p, "lighttank-allied.png", 2, 7));
			Assert.True(p.Shows("300"));
		}
	}

	//-------------------------------------------------------------
	[Fact]
	public void SurrenderFromThePauseMenuShowsDefeat()
	{
		using (GamePlayer p = StartSkirmish())
		{
			p.Tap("Menu", 20);
			Assert.True(p.Shows("Continue"));
			p.Tap("Surrender", 10);
			p.Tap("Ok", 30);
			Assert.True(p.Logged("OnSurrender"));
			Assert.True(p.Shows("Defeat..."));
			Assert.True(p.Shows("Turns taken: 1"));
		}
	}
}
