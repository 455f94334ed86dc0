/// <summary>
/// Spell data stores the number.
/// </summary>
public enum SpellPhase
{
	WindUp = 0,
	Projectile = 1,
	Impact = 2
}
