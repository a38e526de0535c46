// AI strength, ordered Easy < Normal < Hard; stored as an int ("dif") in GameInfo.
public enum Difficulty
{
	DifficultyEasy,
	DifficultyNormal,
	DifficultyHard,
}
