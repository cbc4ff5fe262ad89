/*
 * Splits lines of spec text into string tokens. Separator characters become tokens of their own,
 * quoted text stays whole with its quotes and may run onto following lines, and spaces outside
 * quotes are dropped.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Specialized;

namespace EldeRen.SpecFileReader
{
	public class Tokenizer
	{
		string separators;
		string delimiters;
		string ignored;

		public Tokenizer ()
		{
			separators = ",[]()";
			delimiters = "\"'";
			ignored = " ";
		}

		public Tokenizer (string separators, string delimiters, string ignored)
		{
			this.separators = separators;
			this.delimiters = delimiters;
			this.ignored = ignored;
		}

		public ArrayList Split (StringCollection nl)
		{
			ArrayList token = new ArrayList();
			int pos;

			// Each pass yields one token list; a quoted token that runs past its line advances
			// npos inside Next, so one list can cover several lines.
			for (int npos=0; npos < nl.Count; npos++)
			{
				StringCollection tline = new StringCollection ();
				pos = 0;
				while ( (npos < nl.Count) && (pos < nl[npos].Length) )
				{
					tline.Add (Next (nl, ref npos, ref pos));
				}
				token.Add (tline);
			}
			return token;
		}
	
		public string Next (StringCollection nl, ref int npos, ref int pos)
		{
			char delim = (char) 0;
			StringBuilder sb = new StringBuilder();

			while (npos < nl.Count)
			{
				string curline = nl[npos];
				int i;
				for (i = pos; (i < curline.Length) && (npos < nl.Count); i++)
				{
					pos++;	//it is equivalent to i + 1
					char c = curline[i];
					if (delim != 0)
					{
						sb.Append (c);
						if (c == delim)
						{
							delim = (char) 0;
						}
					}
					else
					{
						if (ignored.IndexOf (c) != -1)
						{
							continue;
						}
						else if (separators.IndexOf (c) != -1)
						{
							// Text already gathered ends here, and moving pos back makes the
							// separator the next call's token, so "a, b" gives "a", ",", "b".
							if (sb.Length > 0)
							{
								pos--;
							}
							else
							{
								sb.Append (c);
							}
							break;
						}
						else if (delimiters.IndexOf(c) != -1)
						{
							delim = c;
						}
						sb.Append (c);
					}
				}
				// Only a quote still open at the end of a line continues onto the next line,
				// joined with no line break in between.
				if (i < curline.Length || delim == (char) 0)
				{
					break;
				}
				else
				{
					npos++;
					pos = 0;
				}
			}
			return sb.ToString();
		}
	}
}
