public enum CouponType
{
	UNKNOWN,
	INVALID,
	ALREADY_USED,
	GEMS,
	CHEAT
}
