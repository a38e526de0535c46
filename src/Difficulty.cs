/// <summary>
/// AI strength, in rising order from Easy to Hard; stored as an int ("dif") in GameInfo.
/// </summary>
public enum Difficulty
{
	DifficultyEasy = 0x0,
	DifficultyNormal = 0x1,
	DifficultyHard = 0x2,
}
