/// <summary>
/// Returns a fifth of the amount by integer division: Of(12) returns 2.
/// </summary>
public class ptax
{
	public static int Of(int amount)
	{
		return amount / 5;
	}
}
