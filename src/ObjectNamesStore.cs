using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;

namespace EldeRen.Builder
{
	/// <summary>
	/// The model's object lists: "common", "web" and "win". Each is a text file in the working
	/// directory named by list, generator and model (for example "common11_1.gxp"), with one
	/// object a line: class letter, id and name, for example "p 7 pcalc".
	/// </summary>
	public class ObjectNamesStore
	{
		private short modelNo, generatorNo;
		private StringCollection names;
		private Hashtable namesById;

		public ObjectNamesStore(short modelNo, short generatorNo)
		{
			this.modelNo = modelNo;
			this.generatorNo = generatorNo;
			this.names = new StringCollection();
		}

		public StringCollection Names
		{
			get {
				return names;
			}
		}

		public void loadAllGXPCommon()
		{
			loadNames("common");
		}

		public void loadAllGXPWeb()
		{
			loadNames("web");
		}

		public void loadAllGXPWin()
		{
			loadNames("win");
		}

		/// <summary>
		/// Looks the object up in all three lists.
		/// </summary>
		public string FindName(string classLetter, string id)
		{
			if (namesById == null)
			{
				namesById = new Hashtable();
				foreach (string list in new string[] {"common", "web", "win"})
				{
					foreach (string[] entry in readList(list))
					{
						namesById[entry[0] + " " + entry[1]] = entry[2];
					}
				}
			}
			string name = (string) namesById[classLetter + " " + id.Trim()];
			if (name == null)
				throw new Exception("Object " + classLetter + " " + id + " is not in the object lists");
			return name;
		}

		private void loadNames(string list)
		{
			foreach (string[] entry in readList(list))
			{
				names.Add(entry[2]);
			}
		}

		/// <summary>
		/// A missing list reads as empty.
		/// </summary>
		private ArrayList readList(string list)
		{
			ArrayList entries = new ArrayList();
			string path = list + generatorNo + "_" + modelNo + ".gxp";
			if (!File.Exists(path))
				return entries;

			StreamReader sr = new StreamReader(path);
			string line;
			while ((line = sr.ReadLine()) != null)
			{
				string[] entry = line.Trim().Split(new char[] {' ', '\t'}, 3, StringSplitOptions.RemoveEmptyEntries);
				if (entry.Length == 3)
					entries.Add(entry);
			}
			sr.Close();
			return entries;
		}
	}
}
