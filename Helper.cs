public static class Helper
{
	/// <summary>
	/// Brings an angle within one turn: the remainder of angle / turn, which keeps the angle's
	/// sign, so the result lies in (-turn, turn). Only its sine and cosine are used.
	/// </summary>
	public static void ClampRotation (ref float angle, float turn)
	{
		angle %= turn;
	}
}
