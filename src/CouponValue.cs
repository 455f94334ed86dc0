public struct CouponValue
{
	public CouponType Type;
	public int Value;
	public string Code;
	public string CheatCode;

	/// <summary>
	/// A new coupon starts as UNKNOWN with zero value and no cheat code.
	/// </summary>
	public CouponValue( string code ) {
		Code = code;
		Type = CouponType.UNKNOWN;
		CheatCode = string.Empty;
		Value = 0;
	}
	
	/// <summary>
	/// Code followed by type and payload in angle brackets, e.g. "ABC&lt;GEMS 50&gt;".
	/// </summary>
	public override string ToString ()
	{
		switch (Type) {
		case CouponType.CHEAT:
			return Code + "<" + Type.ToString() + " " + CheatCode + ">";
		case CouponType.GEMS:
			return Code + "<" + Type.ToString() + " " + Value + ">";
		default:
			return Code + "<" + Type.ToString() + ">";
		}
	}
}
