using System;
using System.Collections;

namespace EldeRen.Builder
{
	/// <summary>
	/// The targets of a build list, each with the source it is built from.
	/// </summary>
	public class ItemCollection : ArrayList
	{
		public void Add(string target, string source)
		{
			base.Add(new ItemToBuild(target, source));
		}
	}

	public class ItemToBuild
	{
		public string target;
		public string source;

		public ItemToBuild(string target, string source)
		{
			this.target = target;
			this.source = source;
		}
	}
}
