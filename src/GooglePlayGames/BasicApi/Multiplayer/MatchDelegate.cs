namespace GooglePlayGames.BasicApi.Multiplayer
{
	/// <summary>
	/// Callback for the <see cref="TurnBasedMultiplayerClient.RegisterMatchDelegate"/> method.
	/// </summary>
	/// <param name="match">The turn-based match we received, or null if none.</param>
	/// <param name="shouldAutoLaunch">
	/// This flag indicates whether the notification shown was a prompt for the user
	/// (false) or a request to launch immediately without prompting the user
	/// (true).
	/// </param>
	public delegate void MatchDelegate(TurnBasedMatch match, bool shouldAutoLaunch);
}
