// How the AI handles a unit: stay in place, or go out and fight; 0 (stay) is the default.
public enum AIUnitBehavior
{
	BehaviorStay,
	BehaviorActive,
	BehaviorAggressive,
}
