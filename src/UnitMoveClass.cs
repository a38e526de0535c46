/// <summary>
/// Six movement classes numbered 0 to 5, and NumMoveClass is 6, the count of values before it.
/// </summary>
public enum UnitMoveClass
{
	Infantry = 0x0,
	HeavyInfantry = 0x1,
	Tires = 0x2,
	Tread = 0x3,
	Air = 0x4,
	Sea = 0x5,
	NumMoveClass = 0x6,
}
