public class pcalc {
	public static void call(String[] args) {
		acalc.main(args);
	}
}
