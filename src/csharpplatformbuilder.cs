/*
 * Compiles a C# target by writing a response file of options, output path and sources, then
 * running the compiler named by the "csc" variable.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;

namespace EldeRen.Builder
{
	/// <summary>
	/// Insert platform's specific targets and dependencies
	/// </summary>
	public class CSharpPlatformBuilder: PlatformBuilder
	{
		public CSharpPlatformBuilder(ListDictionary vars) : base(vars)
		{
        }

		public override bool Make(ObjectBuildDescription target, ArrayList sourcesToInclude)
		{
			bool valid = true;

			buildRSP (target, sourcesToInclude);

			string output = "";
			// A non-zero exit code fails the make and prints the compiler's captured standard
			// output.
			if ( compile(target.Name, ref output) != 0 )
			{
				valid = false;
                Console.WriteLine (output);
			}

			return valid;
		}


		private int compile (string objName, ref string output)
		{
			Console.Write ("Building " + objName + "...");
			// Runs in the current directory with the response file as argument, so name "foo"
			// gives @"foo.rsp"; quotes are stripped from the name first. The compiler path comes
			// from vars, or else from the environment.
			int retval = exec (getenv("csc"), " @\"" + objName.Replace("\"", "") + ".rsp\"", ".", ref output);
			if (retval == 0)
				Console.WriteLine ("success");
			else
				Console.WriteLine ("failed ( error code=" + retval.ToString() + ")");
			return retval;
		}

		/// <summary>
		/// Builds RSP for csharp target
		/// </summary>
		private void buildRSP (ObjectBuildDescription obj, ArrayList sourcesToInclude)
		{
			// The file is "<name>.rsp" in the current directory and is overwritten each time.
			// Options from "<targetType>.bld" come first if that file exists, then /out, then one
			// source per line.
			StreamWriter sw = new StreamWriter(obj.Name + ".rsp", false);
			
			addCompileOptions(obj, sw);
			sw.WriteLine ("/out:" + obj.AssemblyName);
			foreach (string source in sourcesToInclude)
			{
				sw.WriteLine (source);
			}
			sw.Close();
		}

		private void addCompileOptions (ObjectBuildDescription obj, StreamWriter sw)
		{
			appendFileToStream (sw, obj.TargetType + ".bld");
		}
	
		public override ObjectBuildDescription GetNewObjectBuildDescription (ObjectReferenceType type, Object arguments)
		{
			// Type and arguments are ignored here.
			return new CSharpObjectBuildDescription();
		}

		/// <summary>
		/// Perform platform dependent start build procedures
		/// </summary>
		public override void StartBuild (ObjectBuildDescription obd)
		{
			base.StartBuild(obd);
		}

        /// <summary>
        /// Perform platform dependent end build procedures
        /// </summary>
        public override void EndBuild (ObjectBuildDescription obd)
        {
            base.EndBuild(obd);
        }
    }
}
