/*
 * Declares the reference kinds and build states shared by the builder types.
 */
namespace EldeRen.Builder
{
	public enum ObjectReferenceType
	{
		InnerRef,
		Leaf,
		Copy
	}

	public enum BuildStatus
	{
		UpToDate,
		Required,
		ReferenceRequired,
		SourceUnavailable
	}

}
