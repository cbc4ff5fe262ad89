/*
 * Runs JavaBuilder on javamodel copies set up for deployment and checks which files land in the
 * destination and static folders. AssertFiles fails on the first missing file and reports the
 * command output. The tests cover a generator 12 web model, distributed execution with an emptied
 * list, and sources moved into a package folder.
 */
using System;
using System.IO;
using Xunit;

namespace EldeRen.Builder.Tests
{
	public class JavaDeploymentTests
	{
		private static void AssertFiles(Model m, params string[] names)
		{
			foreach (string name in names)
				Assert.True(File.Exists(m.Path(name)), name + " missing:\n" + m.Output);
		}

		[Fact]
		public void WebApplicationCopiesClassesScriptsAndStaticFiles()
		{
			Model m = new Model("javamodel", "model\\web");
			// Renaming the build info from 11 to 12, together with the state file below, switches
			// the model to generator 12, which the output must report.
			File.Move(m.Path("bld11.info"), m.Path("bld12.info"));
			// Going by the asserted files, classes and client.cfg go to DESTPATH, while hpanel.js
			// and the WEBSTATICFILES entry go to STATICPATH.
			File.AppendAllText(m.Path("bld12.info"), "DESTPATH=deploy/\nSTATICPATH=static/\nWEBSTATICFILES=calc.css\n");
			File.Move(m.Path("state11_1_acalc.ari"), m.Path("state12_1_acalc.ari"));
			// The added called_tree_i term, and hpanel with its own web list entry and state file,
			// bring hpanel's class into the deployment.
			File.AppendAllText(m.Path("state12_1_acalc.ari"), "called_tree_i(_, _, 13, 5).\n");
			File.WriteAllText(m.Path("web12_1.gxp"), "h 5 hpanel\n");
			File.WriteAllText(m.Path("state12_1_hpanel.ari"), "ij_object_dependency(hpanel, [], [], []).\n");
			File.WriteAllText(m.Path("hpanel.java"), "public class hpanel { }");
			foreach (string name in new string[] {"hpanel.js", "calc.css", "client.cfg"})
				File.WriteAllText(m.Path(name), name);

			Assert.Equal(0, m.Run("-f", "acalc"));
			Assert.Contains("Generator: 12", m.Output);
			AssertFiles(m, "deploy/acalc.class", "deploy/pcalc.class", "deploy/mathutil.class", "deploy/hpanel.class",
				"deploy/client.cfg", "static/hpanel.js", "static/calc.css");
		}

		[Fact]
		public void DistributedExecutionWithEmptyListsCopiesClassesAndConfigs()
		{
			Model m = new Model("javamodel");
			// Removes calcconfig from the build info, then turns on distributed execution with an
			// empty WEBSTATICFILES list.
			File.WriteAllText(m.Path("bld11.info"), File.ReadAllText(m.Path("bld11.info")).Replace("calcconfig", "")
				+ "DESTPATH=deploy/\nDISTRIBUTEDEXECUTION=yes\nWEBSTATICFILES=\n");
			File.WriteAllText(m.Path("client.cfg"), "client");
			File.WriteAllText(m.Path("server.cfg"), "server");

			Assert.Equal(0, m.Run("-f", "acalc"));
			AssertFiles(m, "deploy/acalc.class", "deploy/pcalc.class", "deploy/mathutil.class", "deploy/client.cfg", "deploy/server.cfg");
		}

		[Fact]
		public void PackagedSourcesBuildWithTheirStub()
		{
			Model m = new Model("javamodel");
			Directory.CreateDirectory(m.Path("com/x"));
			foreach (string name in new string[] {"acalc", "pcalc", "mathutil", "calcconfig"})
			{
				// Each source moves into com/x with a package com.x line added on top.
				File.WriteAllText(m.Path("com/x/" + name + ".java"), "package com.x;\n" + File.ReadAllText(m.Path(name + ".java")));
				File.Delete(m.Path(name + ".java"));
			}

			// PATHPACK and com/x/ follow the target as a name and value pair, and the classes must
			// appear under com/x.
			Assert.Equal(0, m.Run("-f", "acalc", "PATHPACK", "com/x/"));
			AssertFiles(m, "com/x/acalc.class", "com/x/pcalc.class");
		}
	}
}
