public class acalc {
	public static void main(String[] args) {
		System.out.println(calcconfig.TITLE + ": 2 + 3 = " + mathutil.add(2, 3));
	}
}
