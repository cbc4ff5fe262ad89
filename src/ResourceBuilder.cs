using System;
using System.IO;
using System.Resources;

namespace EldeRen.Builder
{
	public class ResourceBuilder
	{
		/// <summary>
		/// Turns a text file of name=value lines into a .resources file and returns its path.
		/// Lines without '=' are skipped; the value is everything after the first '='.
		/// </summary>
		public static string Build(string sourceFile, string resourcesFile)
		{
			ResourceWriter writer = new ResourceWriter(resourcesFile);
			StreamReader sr = new StreamReader(sourceFile);
			string line;
			while ((line = sr.ReadLine()) != null)
			{
				int pos = line.IndexOf('=');
				if (pos > 0)
					writer.AddResource(line.Substring(0, pos).Trim(), line.Substring(pos + 1));
			}
			sr.Close();
			writer.Close();
			return resourcesFile;
		}
	}
}
