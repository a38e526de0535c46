// Kind of match; stored as an int ("gt") in GameInfo.
public enum GameType
{
	Campaign,
	Tutorial,
	Skirmish,
	PassAndPlay,
	MultiPlayer,
	MultiPlayerGameCenter,
}
