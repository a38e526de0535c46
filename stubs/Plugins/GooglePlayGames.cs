// Stands in for Google Play Games' Invitation and TurnBasedMatch (named only by the game's delegates; never signed in, so none is ever made).
namespace GooglePlayGames.BasicApi.Multiplayer
{
	public class Invitation
	{
	}

	public class TurnBasedMatch
	{
	}
}
