using System;

namespace EldeRen.Builder
{
	/// <summary>
	/// A reference from one object to another, by name. Copy references carry the destination
	/// folder as their arguments.
	/// </summary>
	public class ObjectReference
	{
		private string reference;
		private string arguments;
		private ObjectReferenceType type;
		private bool isPostBuild;

		public ObjectReference(string reference, ObjectReferenceType type) : this(reference, null, type)
		{
		}

		public ObjectReference(string reference, string arguments, ObjectReferenceType type)
		{
			this.reference = reference;
			this.arguments = arguments;
			this.type = type;
			this.isPostBuild = false;
		}

		public string Reference
		{
			get {
				return reference;
			}
		}

		public string Arguments
		{
			get {
				return arguments;
			}
		}

		public ObjectReferenceType Type
		{
			get {
				return type;
			}
		}

		public bool IsPostBuild
		{
			get {
				return isPostBuild;
			}
			set {
				isPostBuild = value;
			}
		}

		/// <summary>
		/// Two references are the same when name, type and arguments match, so reference lists
		/// can be kept as sets.
		/// </summary>
		public override bool Equals(object obj)
		{
			ObjectReference other = obj as ObjectReference;
			if (other == null)
				return false;
			return reference == other.reference && type == other.type && arguments == other.arguments;
		}

		public override int GetHashCode()
		{
			return (reference == null ? 0 : reference.GetHashCode()) ^ type.GetHashCode();
		}
	}
}
