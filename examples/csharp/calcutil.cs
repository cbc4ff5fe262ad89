/// <summary>
/// Doubles an amount by multiplying it by two: Twice(21) returns 42.
/// </summary>
public class calcutil
{
	public static int Twice(int amount)
	{
		return amount * 2;
	}
}
