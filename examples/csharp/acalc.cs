/// <summary>
/// Prints ptax.Of(100), the tax on 100: 100 / 5 gives 20.
/// </summary>
public class acalc
{
	public static void Main(string[] args)
	{
		System.Console.WriteLine("Tax on 100: " + ptax.Of(100));
	}
}
