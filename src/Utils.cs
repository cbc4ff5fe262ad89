using System;
using System.Diagnostics;

namespace EldeRen.Builder
{
	public class Utils
	{
		/// <summary>
		/// Runs a program, waits for it and returns its exit code.
		/// </summary>
		public static int ExecuteAndWait(string file, string args, string workingDir)
		{
			Process p = new Process();
			p.StartInfo.FileName = file;
			p.StartInfo.Arguments = args;
			p.StartInfo.WorkingDirectory = workingDir;
			p.StartInfo.UseShellExecute = false;
			p.Start();
			p.WaitForExit();
			int exitCode = p.ExitCode;
			p.Close();
			return exitCode;
		}
	}
}
