using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;

namespace EldeRen.Builder
{
	/// <summary>
	/// Platform (target languages) specific commands
	/// </summary>
	public class PlatformBuilder
	{
		/// <summary>
		/// Entries here take precedence over the process environment in getenv.
		/// </summary>
		private ListDictionary vars;

		/// <summary>
		/// Initialize platform
		/// </summary>
		public PlatformBuilder(ListDictionary vars)
		{
			this.vars = vars;
		}

		/// <summary>
		/// Gets an initialized object description
		/// </summary>
		public virtual ObjectBuildDescription GetNewObjectBuildDescription (ObjectReferenceType type)
		{
			return GetNewObjectBuildDescription (type, null);
		}

		/// <summary>
		/// Gets an initialized object description
		/// </summary>
		public virtual ObjectBuildDescription GetNewObjectBuildDescription (ObjectReferenceType type, Object arguments)
		{
			return new ObjectBuildDescription();
		}

		/// <summary>
		/// Make target
		/// </summary>
		public virtual bool Make (ObjectBuildDescription target, ArrayList sourcesToInclude)
		{
            // The base platform builds nothing and reports failure, so each platform must override
            // Make.
            return false;
        }

		/// <summary>
		/// Perform platform dependent start build procedures
		/// </summary>
		public virtual void StartBuild (ObjectBuildDescription obd)
		{
		}

        /// <summary>
        /// Perform platform dependent end build procedures
        /// </summary>
        public virtual void EndBuild (ObjectBuildDescription obd)
        {
        }

		/// <summary>
		/// Execute shell command
		/// </summary>
		protected int exec(string file, string args, string wd, ref string output)
		{
			Process p;

			p = new Process();
			p.StartInfo.FileName = file;
			p.StartInfo.Arguments = args;
			p.StartInfo.WorkingDirectory = wd;
			p.StartInfo.CreateNoWindow = true;
			p.StartInfo.UseShellExecute = false;
			p.StartInfo.RedirectStandardOutput = true;

            // Standard output is read to the end before WaitForExit, so a child that fills the
            // output pipe is not left waiting for a reader. Standard error is not redirected.
            p.Start();
			output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			int exitCode = p.ExitCode;
			p.Close();
			return exitCode;
		}

		/// <summary>
		/// Gets a platform specific environment variable
		/// </summary>
		public string getenv(string name)
		{
			// A key present here wins even when it maps to null; getenv(name, def) then falls back
			// to def.
			if (vars.Contains(name))
			{
				return(string) vars[name];
			}
			else
			{
				return Environment.GetEnvironmentVariable(name);
			}
		}
		public string getenv(string name, string def)
		{
			string val = getenv(name);
			if (val == null)
				val = def;
			return(val);
		}

		/// <summary>
		/// Append a file contents in stream
		/// </summary>
		protected void appendFileToStream (StreamWriter sw, string file)
		{
			// A missing file appends nothing and raises no error.
			if (! File.Exists(file)) {
				return;
			}
			StreamReader sr = new StreamReader(file);
			string line;
			while ( (line = sr.ReadLine()) != null)
			{
				sw.WriteLine(line);
			}
			sr.Close();
		}
	}
}
