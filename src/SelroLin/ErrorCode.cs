namespace SelroLin
{
	/// <summary>
	/// Server error codes (ReqError.errors.code). Int constants, not an enum: FlyRewMgr uses them
	/// as case labels of an int switch. Several names share a number.
	/// </summary>
	public static class ErrorCode
	{
		// The token belongs to another user or login: sign out and quit.
		public const int MULTI_CONNECT = 4;
		public const int Multiple_Login = 4;
		// The request contradicts the stored values.
		public const int INVALID_REQUEST = 6;
		public const int SYS_INVALID_REQUEST = 6;
		// Not enough dia.
		public const int Not_Enough_Fee = 7;
		// Invalid data, or the thing asked for does not exist (no character, no mail, no shop item).
		public const int SYS_INVALID_DATA = 9;
		public const int NOT_FOUND_SHOP = 9;
	}
}
