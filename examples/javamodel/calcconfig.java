public class calcconfig {
	public static final String TITLE = "calc";
}
