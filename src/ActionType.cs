/// <summary>
/// Kind of a turn action, stored as an int ("type") in the action dictionaries of a GameTurn.
/// </summary>
public enum ActionType
{
	ActionSpawnUnit = 0x0,
	ActionMoveUnit = 0x1,
	ActionAttackUnit = 0x2,
	ActionCapture = 0x3,
	ActionRepair = 0x4,
}
