/// <summary>
/// Cheats a coupon can toggle. Names equal the server's "cheat" value; UNKNOWN (0) is what an
/// unknown name parses to and is never stored.
/// </summary>
public enum Cheat
{
	UNKNOWN = 0,
	LANGUAGES
}
