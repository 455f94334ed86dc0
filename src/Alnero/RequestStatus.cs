namespace Alnero {
	/// <summary>
	/// STATUS_OK must stay 0: a request that has not set its status holds it.
	/// </summary>
	public enum RequestStatus {
		STATUS_OK = 0,
		FAIL_BAD,
		FAIL_AUTH,
		FAIL_FORBIDDEN,
		FAIL_NOT_FOUND,
		FAIL_CONFLICT,
		FAIL_UNKNOWN
	}
}
