/// <summary>
/// How the AI handles a unit: stay in place, or go out and fight; 0 (stay) is the default.
/// </summary>
public enum AIUnitBehavior
{
	BehaviorStay = 0x0,
	BehaviorActive = 0x1,
	BehaviorAggressive = 0x2,
}
