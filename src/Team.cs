/// <summary>
/// Three sides, Allied 0, Axis 1 and Neutral 2, and NumTeams is 3, the count of values before it.
/// </summary>
public enum Team
{
	Allied = 0x0,
	Axis = 0x1,
	Neutral = 0x2,
	NumTeams = 0x3,
}
