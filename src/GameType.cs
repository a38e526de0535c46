/// <summary>
/// Kind of match; stored as an int ("gt") in GameInfo.
/// </summary>
public enum GameType
{
	Campaign = 0x0,
	Tutorial = 0x1,
	Skirmish = 0x2,
	PassAndPlay = 0x3,
	MultiPlayer = 0x4,
	MultiPlayerGameCenter = 0x5,
}
