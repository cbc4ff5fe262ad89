using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using EldeRen.SpecFileReader;

namespace EldeRen.Builder
{
	/// <summary>
	/// Reads an object's state file into one list per term.
	/// </summary>
	public class StateFileParser
	{
		/// <summary>
		/// Returns null when there is no such file.
		/// </summary>
		public ArrayList Parse(string path)
		{
			if (!File.Exists(path))
				return null;

			StringCollection lines = new StringCollection();
			StreamReader sr = new StreamReader(path);
			string line;
			while ((line = sr.ReadLine()) != null)
			{
				lines.Add(line);
			}
			sr.Close();

			SReader reader = new SReader();
			reader.LoadStringCollection(lines);
			return reader.Parse();
		}
	}
}
