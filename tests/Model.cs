using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace EldeRen.Builder.Tests
{
	/// <summary>
	/// A copy of one of the example models in a temporary folder of its own, where the
	/// JavaBuilder command runs as a user runs it.
	/// </summary>
	public class Model
	{
		public string Dir;
		public string Output;

		public Model(string example) : this(example, "model")
		{
		}

		public Model(string example, string folderName)
		{
			Dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "jb-" + Guid.NewGuid().ToString("N"), folderName);
			Directory.CreateDirectory(Dir);
			string source = AppContext.BaseDirectory;
			while (!Directory.Exists(System.IO.Path.Combine(source, "examples")))
				source = Directory.GetParent(source).FullName;
			foreach (string file in Directory.GetFiles(System.IO.Path.Combine(source, "examples", example)))
			{
				string name = System.IO.Path.GetFileName(file);
				// Outputs of an earlier run of the example are left behind.
				if (!name.EndsWith(".class") && !name.StartsWith("bin\\") && name != "runtimeBuildTrace.txt")
					File.Copy(file, Path(name));
			}
		}

		public string Path(string name)
		{
			return System.IO.Path.Combine(Dir, name);
		}

		public int Run(params string[] args)
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet");
			info.ArgumentList.Add(typeof(AssemblyBuilder).Assembly.Location);
			foreach (string arg in args)
				info.ArgumentList.Add(arg);
			info.WorkingDirectory = Dir;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			Process p = Process.Start(info);
			Task<string> errors = p.StandardError.ReadToEndAsync();
			Output = p.StandardOutput.ReadToEnd() + errors.Result;
			p.WaitForExit();
			return p.ExitCode;
		}

		public int Count(string text)
		{
			return Output.Split(text).Length - 1;
		}
	}
}
