// Damage sent to a unit's HealthComponent; immediate skips the explosion effect.
public class DamageInfo
{
	public int damage;
	public bool immediate;
}
