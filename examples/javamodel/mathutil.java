public class mathutil {
	public static int add(int a, int b) {
		return a + b;
	}
}
