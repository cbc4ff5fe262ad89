/*
 * Command-line entry point that requires -f as the first argument and strips a trailing .mak or
 * .java from the target name. It reads trace levels from the trace and consoleTrace environment
 * variables and collects the remaining arguments as upper-cased name/value pairs. It then builds
 * every target (for developermenu) or just the named one through an AssemblyBuilder. The monitor's
 * trace is written to runtimeBuildTrace.txt, and the program returns 0 on success and 1 otherwise.
 */
using System;
using System.IO;
using System.Collections.Specialized;

namespace EldeRen.Builder
{
	class Exec
	{
		[STAThread]
		static int Main(string[] args) 
		{
			// parse command line arguments
			Console.WriteLine("EldeRen Java Make v1.0");

			if (args.Length < 2 || !args[0].ToLower().Equals("-f"))
			{
                Console.WriteLine("Usage: JavaBuilder -f main_target [-cp Classpath]");
				return(1);
			}

            ListDictionary vars = new ListDictionary();
			string mainTarget = args[1];
			if (mainTarget.ToLower().EndsWith(".mak") || mainTarget.ToLower().EndsWith(".java"))
			{
				// LastIndexOf cuts only the final extension, so "app.main.mak" becomes "app.main".
				mainTarget = mainTarget.Substring(0, mainTarget.LastIndexOf('.'));
			}

			// Generator 12 is picked when the working directory path ends in \web, and 11
			// otherwise. JavaPlatformBuilder treats 12 as a web app unless this is a
			// reorganization run.
			short generatorNo = (short) 
				(Directory.GetCurrentDirectory().ToLower().EndsWith("\\web") 
				? 12 
				: 11);

			short trace = 3;
			string env = Environment.GetEnvironmentVariable("trace");
			if (env!=null)
			{
				// short.Parse throws on a non-numeric value, and this runs outside the try.
				trace = short.Parse(env);
			}

			short consoleTrace = 1; //console trace on
			env = Environment.GetEnvironmentVariable("consoleTrace");
			if (env!=null)
			{
				consoleTrace = short.Parse(env);
			}

			// Pairs start at index 2, and a trailing odd argument is ignored. ListDictionary.Add
			// throws if the same name is given twice, for example -cp twice.
			for (int i = 2; i < args.Length-1; i+=2)
				vars.Add(args[i].ToUpper(), args[i+1]);
				
			if (vars.Contains("-CP"))
			{
				// A jvc compiler gets the "/cp:p " prefix and any other gets "-classpath ". The
				// result is stored under the "-classpath" key that the compile step appends to the
				// flags.
				if (vars.Contains("JAVAC") && vars["JAVAC"].ToString().ToLower().StartsWith("jvc"))
				{
					vars.Add("-classpath", "/cp:p "+vars["-CP"]);
				}
				else
				{
					vars.Add("-classpath", "-classpath "+vars["-CP"]);
				}
			}
					
			// start build
			Console.WriteLine("Target: " + mainTarget + " - Generator: " + generatorNo + " - Trace: " + trace);
			bool isReorg = false;

			if (mainTarget.ToLower().Equals("reorganization")) isReorg = true;

			AssemblyBuilder builder = new AssemblyBuilder(vars, generatorNo, trace, consoleTrace, isReorg);

            bool buildOk = false;
			try
			{
				if (mainTarget.ToLower().Equals("developermenu"))
					buildOk = builder.BuildAll("exe");
				else
					buildOk = builder.Build(mainTarget, "exe");
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
			// This runs after the try/catch, so the trace file is written even when the build
			// throws.
			builder.Monitor.ExplainToFile("runtimeBuildTrace.txt");

			// finish building
			Console.WriteLine("Build " + (buildOk ? "succeeded." : "failed."));

			if (!buildOk) return 1;

            return 0;
		}
	}
}
