// Kind of a turn action, stored as an int ("type") in the action dictionaries of a GameTurn.
public enum ActionType
{
	ActionSpawnUnit,
	ActionMoveUnit,
	ActionAttackUnit,
	ActionCapture,
	ActionRepair,
}
