using System;
using System.Collections;
using System.Collections.Specialized;

namespace EldeRen.SpecFileReader
{
	/// <summary>
	/// Reads terms such as "head(a, b, [c, d])" into nested lists: ["head(", "a", "b", ["[", "c", "d"]].
	/// Element 0 keeps the opening mark; commas and closing marks are dropped.
	/// </summary>
	public class SReader
	{
		StringCollection lines = new StringCollection();

		public void LoadStringCollection(StringCollection lines)
		{
			this.lines = lines;
		}

		/// <summary>
		/// Returns one list per top-level term. Tokens outside a term, such as a closing '.', are
		/// skipped.
		/// </summary>
		public ArrayList Parse()
		{
			ArrayList tokens = new ArrayList();
			foreach (StringCollection line in new Tokenizer().Split(lines))
			{
				foreach (string token in line)
				{
					if (token.Length > 0)
						tokens.Add(token);
				}
			}

			ArrayList terms = new ArrayList();
			int pos = 0;
			while (pos < tokens.Count)
			{
				if (opensTerm(tokens, pos) && (string) tokens[pos] != "[")
					terms.Add(readTerm(tokens, ref pos));
				else
					pos++;
			}
			return terms;
		}

		private bool opensTerm(ArrayList tokens, int pos)
		{
			return (string) tokens[pos] == "[" || (pos + 1 < tokens.Count && (string) tokens[pos + 1] == "(");
		}

		private ArrayList readTerm(ArrayList tokens, ref int pos)
		{
			ArrayList term = new ArrayList();
			string head = (string) tokens[pos++];
			if (head != "[")
				head += (string) tokens[pos++];
			term.Add(head);

			while (pos < tokens.Count)
			{
				string token = (string) tokens[pos];
				if (token == ")" || token == "]")
				{
					pos++;
					break;
				}
				if (token == ",")
					pos++;
				else if (opensTerm(tokens, pos))
					term.Add(readTerm(tokens, ref pos));
				else
				{
					term.Add(token);
					pos++;
				}
			}
			return term;
		}
	}
}
