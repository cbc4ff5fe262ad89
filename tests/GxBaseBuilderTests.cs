/*
 * Tests GxBaseBuilder.CompileAll through SampleBuilder, whose three build lists, ToBuild answer
 * and compile hooks each test sets through public fields. Each test instance copies the csharp
 * example into a fresh temporary folder with Model and makes that folder current. The tests check
 * that text resources become a resource dll, that existing targets are skipped unless ToBuild
 * answers true, that the runtime list compiles once, and what a failing compile or a failing
 * BeforeCompile leaves behind.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;
using Xunit;

namespace EldeRen.Builder.Tests
{
	/// <summary>
	/// A build program as generated, with lists set by each test. CompileAll runs in the working
	/// directory, so these tests change it and run one after another in this class.
	/// </summary>
	public class SampleBuilder : GxBaseBuilder
	{
		/// <summary>
		/// These are the lists returned by the three Get...BuildList overrides; each test fills
		/// only the one it exercises and leaves the others empty.
		/// </summary>
		public ItemCollection Resources = new ItemCollection();
		public ItemCollection Assemblies = new ItemCollection();
		public ItemCollection Runtime = new ItemCollection();
		/// <summary>
		/// Rebuild is the answer ToBuild gives for every target, FailBefore makes BeforeCompile
		/// throw, and AfterRan records that AfterCompile was called.
		/// </summary>
		public bool Rebuild, FailBefore, AfterRan;

		public SampleBuilder()
		{
			SetMainSourceFile("bldSample.cs");
			// Loads the single variable csc=mcs in place of command-line arguments.
			LoadVariables(new string[] {"csc=mcs"});
		}

		public override ItemCollection GetResBuildList()
		{
			return Resources;
		}

		public override ItemCollection GetBuildList()
		{
			return Assemblies;
		}

		public override ItemCollection GetRuntimeBuildList()
		{
			return Runtime;
		}

		/// <summary>
		/// The target name is ignored, so every existing target gets the same answer.
		/// </summary>
		public override bool ToBuild(string st)
		{
			return Rebuild;
		}

		public override void BeforeCompile()
		{
			if (FailBefore)
				throw new Exception("stop");
		}

		public override void AfterCompile()
		{
			AfterRan = true;
		}
	}

	public class GxBaseBuilderTests
	{
		private Model model;

		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own model copy and its
		/// own current directory.
		/// </summary>
		public GxBaseBuilderTests()
		{
			model = new Model("csharp");
			Directory.SetCurrentDirectory(model.Dir);
		}

		[Fact]
		public void TextResourcesBecomeADll()
		{
			SampleBuilder b = new SampleBuilder();
			b.Resources.Add("bin/messages.eng.dll", "messages.eng.txt");
			b.CompileAll();
			// Loading from bytes rather than from the path leaves the dll file unlocked.
			Assembly dll = Assembly.Load(File.ReadAllBytes(model.Path("bin/messages.eng.dll")));
			// The embedded resource is expected to be named after messages.eng.txt, with
			// .resources in place of .txt.
			ResourceReader reader = new ResourceReader(dll.GetManifestResourceStream("messages.eng.resources"));
			Hashtable strings = new Hashtable();
			foreach (DictionaryEntry entry in reader)
				strings[entry.Key] = entry.Value;
			// Each name=value line of messages.eng.txt should come back as one string, keyed by
			// its trimmed name.
			Assert.Equal("Welcome to the calculator", strings["Welcome"]);
			Assert.Equal("Total", strings["Total"]);
		}

		[Fact]
		public void ExistingTargetIsRebuiltOnlyWhenToBuildSaysSo()
		{
			SampleBuilder b = new SampleBuilder();
			b.Assemblies.Add("bin\\calcutil.dll", "calcutil.rsp");
			// The first run creates the missing dll; the second, with Rebuild false, must leave
			// its write time unchanged.
			b.CompileAll();
			string dll = model.Path("bin\\calcutil.dll");
			DateTime first = File.GetLastWriteTime(dll);
			b.CompileAll();
			Assert.Equal(first, File.GetLastWriteTime(dll));
			// The existing dll is compiled again only once ToBuild answers true, which gives it a
			// later write time.
			b.Rebuild = true;
			b.CompileAll();
			Assert.True(File.GetLastWriteTime(dll) > first);
		}

		[Fact]
		public void RuntimeListCompilesMainWithCalledProcedureOnce()
		{
			SampleBuilder b = new SampleBuilder();
			b.Runtime.Add("bin\\acalc.exe", "acalc.rsp");
			b.CompileAll();
			string exe = model.Path("bin\\acalc.exe");
			Assert.True(File.Exists(exe));
			// The response file must name ptax.cs, the procedure that acalc.cs calls.
			Assert.Contains("ptax.cs", File.ReadAllLines(model.Path("acalc.rsp")));
			DateTime first = File.GetLastWriteTime(exe);
			// Rebuild is still false, so a second CompileAll must not touch the existing exe.
			b.CompileAll();
			Assert.Equal(first, File.GetLastWriteTime(exe));
		}

		[Fact]
		public void SuccessRunsAfterCompileAndFailureDatesMainSourceAhead()
		{
			SampleBuilder b = new SampleBuilder();
			b.Runtime.Add("bin\\acalc.exe", "acalc.rsp");
			b.CompileAll();
			Assert.True(b.AfterRan);
			// Appending text leaves ptax.cs unable to compile.
			File.AppendAllText(model.Path("ptax.cs"), "broken");
			b.AfterRan = false;
			b.CompileAll();
			Assert.False(b.AfterRan);
			// After the failure, bldSample.cs, the main source file, is expected to carry a write
			// time in the future.
			Assert.True(File.GetLastWriteTime(model.Path("bldSample.cs")) > DateTime.Now);
		}

		[Fact]
		public void FailingBeforeCompileCompilesNothing()
		{
			SampleBuilder b = new SampleBuilder();
			b.FailBefore = true;
			b.Assemblies.Add("bin\\calcutil.dll", "calcutil.rsp");
			// BeforeCompile throws before anything is compiled, yet CompileAll must return without
			// throwing, leaving no dll and without running AfterCompile.
			b.CompileAll();
			Assert.False(File.Exists(model.Path("bin\\calcutil.dll")));
			Assert.False(b.AfterRan);
		}
	}
}
