/*
 * Parses two terms from one line. The quoted 'b, c' stays one token with its comma, nested lists
 * and terms become sublists headed by their opening mark, and the closing periods are skipped.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using EldeRen.SpecFileReader;
using Xunit;

namespace EldeRen.Builder.Tests
{
	public class SReaderTests
	{
		[Fact]
		public void ParsesOneNestedListPerTerm()
		{
			StringCollection lines = new StringCollection();
			lines.Add("head(a, 'b, c', [x, y], f(z)).  next([]).");
			SReader reader = new SReader();
			reader.LoadStringCollection(lines);
			ArrayList terms = reader.Parse();

			Assert.Equal(2, terms.Count);
			ArrayList head = (ArrayList) terms[0];
			Assert.Equal(new object[] {"head(", "a", "'b, c'"}, head.GetRange(0, 3).ToArray());
			Assert.Equal(new object[] {"[", "x", "y"}, ((ArrayList) head[3]).ToArray());
			Assert.Equal(new object[] {"f(", "z"}, ((ArrayList) head[4]).ToArray());
			// next([]) gives a sublist holding only its "[" mark, at index 1 after "next(".
			Assert.Equal(new object[] {"["}, ((ArrayList) ((ArrayList) terms[1])[1]).ToArray());
		}
	}
}
