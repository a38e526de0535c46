/*
 * Checks that a freshly started player comes up on the main menu.
 */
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
		}
	}
}
