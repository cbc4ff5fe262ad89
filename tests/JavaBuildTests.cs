/*
 * Runs the JavaBuilder command end to end on fresh copies of the javamodel example and checks its
 * exit codes, printed progress, class files and build trace. The tests cover usage errors,
 * building dependencies, rebuilding after a source's time changes, compile failures, the classpath
 * option, the developer menu and reorganization.
 */
using System;
using System.IO;
using Xunit;

namespace EldeRen.Builder.Tests
{
	public class JavaBuildTests
	{
		/// <summary>
		/// Each text's first occurrence must come after the previous one's. Since last starts at
		/// -1, a missing text (IndexOf gives -1) also fails. For example, positions 10, 40, 25 fail
		/// on the third text.
		/// </summary>
		private static void AssertInOrder(Model m, params string[] texts)
		{
			int last = -1;
			foreach (string text in texts)
			{
				int pos = m.Output.IndexOf(text);
				Assert.True(pos > last, text + " out of order in:\n" + m.Output);
				last = pos;
			}
		}

		[Fact]
		public void WrongArgumentsPrintUsage()
		{
			Model m = new Model("javamodel");
			// Without -f the command exits with 1 and prints its usage line.
			Assert.Equal(1, m.Run("acalc"));
			Assert.Contains("Usage: JavaBuilder -f main_target", m.Output);
		}

		[Fact]
		public void BuildsMainObjectWithStubDependenciesAndAdditionalClasses()
		{
			Model m = new Model("javamodel");
			Assert.Equal(0, m.Run("-f", "acalc"));
			Assert.Contains("Build succeeded.", m.Output);
			// The dependencies calcconfig and mathutil must be built before the main object acalc.
			AssertInOrder(m, "Building calcconfig...success", "Building mathutil...success", "Building acalc...success");
			foreach (string name in new string[] {"acalc", "pcalc", "mathutil", "calcconfig"})
				Assert.True(File.Exists(m.Path(name + ".class")), name);
			string trace = File.ReadAllText(m.Path("runtimeBuildTrace.txt"));
			Assert.Contains("** Build plan for acalc", trace);
			// The trace records the build plan for acalc and that exactly one state file was
			// loaded.
			Assert.Contains("State files loaded\t:1", trace);
		}

		[Fact]
		public void SecondRunCompilesOnlyTheTouchedDependency()
		{
			Model m = new Model("javamodel");
			Assert.Equal(0, m.Run("-f", "acalc"));
			Assert.Equal(0, m.Run("-f", "acalc"));
			// Nothing changed between the first two runs, so the latest output has no Building
			// line.
			Assert.Equal(0, m.Count("Building "));
			// Dating mathutil.java a minute ahead makes it newer than its class file, so only
			// mathutil is rebuilt.
			File.SetLastWriteTime(m.Path("mathutil.java"), DateTime.Now.AddMinutes(1));
			Assert.Equal(0, m.Run("-f", "acalc"));
			Assert.Contains("Building mathutil...success", m.Output);
			Assert.Equal(1, m.Count("Building "));
			// A dependency whose source is gone fails the build, though its class is still there.
			File.Delete(m.Path("mathutil.java"));
			Assert.Equal(1, m.Run("-f", "acalc"));
		}

		[Fact]
		public void SourceThatDoesNotCompileFailsTheBuild()
		{
			Model m = new Model("javamodel");
			File.AppendAllText(m.Path("mathutil.java"), "broken");
			// javac rejects the broken source, so the command exits with 1.
			Assert.Equal(1, m.Run("-f", "acalc"));
			Assert.Contains("Build failed.", m.Output);
		}

		[Fact]
		public void ClasspathReachesJavac()
		{
			Model m = new Model("javamodel");
			Directory.CreateDirectory(m.Path("lib"));
			File.WriteAllText(m.Path("lib/greeting.java"), "public class greeting { public static final String TEXT = \"hi\"; }");
			File.WriteAllText(m.Path("calcconfig.java"), "public class calcconfig { public static final String TITLE = greeting.TEXT; }");
			// calcconfig now needs greeting from lib, so the build fails without -cp and succeeds
			// with lib:. passed to javac.
			Assert.Equal(1, m.Run("-f", "acalc"));
			Assert.Equal(0, m.Run("-f", "acalc", "-cp", "lib:."));
		}

		[Fact]
		public void DeveloperMenuBuildsCommonAndWinListsFirst()
		{
			Model m = new Model("javamodel");
			// The name win11_1.gxp gives the win list for generator 11 and model 1, in the same
			// class letter, id and name line format as the other lists.
			File.WriteAllText(m.Path("win11_1.gxp"), "w 9 wmenu\n");
			File.WriteAllText(m.Path("wmenu.java"), "public class wmenu { }");
			// Generator 11 is no web generator: this object, with no source, stays out of the build.
			File.WriteAllText(m.Path("web11_1.gxp"), "h 3 hpanel\n");
			File.WriteAllText(m.Path("developermenu.java"), "public class developermenu { }");
			Assert.Equal(0, m.Run("-f", "developermenu"));
			// developermenu must be built after both pcalc and wmenu.
			AssertInOrder(m, "Building pcalc...success", "Building wmenu...success", "Building developermenu...success");
		}

		[Fact]
		public void ReorganizationReadsItsOwnBuildInfo()
		{
			Model m = new Model("javamodel");
			// Renaming bld11.info leaves only bld11reorg.info, which the reorganization target
			// must read.
			File.Move(m.Path("bld11.info"), m.Path("bld11reorg.info"));
			File.WriteAllText(m.Path("reorganization.java"), "public class reorganization { }");
			Assert.Equal(0, m.Run("-f", "reorganization"));
			Assert.Contains("Building reorganization...success", m.Output);
		}
	}
}
