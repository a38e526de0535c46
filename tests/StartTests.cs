using System.Linq;
using Xunit;

public class StartTests
{
	//-------------------------------------------------------------
	[Fact]
	public void PlayerStartsOnTheMainMenuAndAnswersItsCommands()
	{
		using (GamePlayer p = new GamePlayer())
		{
			Assert.True(p.Shows("Campaign"));
			Assert.True(p.Shows("Multiplayer"));
			Assert.Contains("unknown command: fly", p.Send("fly"));
			p.Send("wait 3");
			Assert.True(System.IO.File.Exists(System.IO.Path.Combine(p.DataDir, "PlayerPrefs.json")));
		}
	}
}
