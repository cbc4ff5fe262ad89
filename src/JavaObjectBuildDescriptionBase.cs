/*
 * Shared base for Java object descriptions that stores the platform builder and reference type.
 * compile runs javac synchronously for one source and returns its exit code. A list of
 * file/destination pairs is filled by addFileToCopy and copied in insertion order by copyFiles.
 * Subclasses implement Make with these two steps.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;

namespace EldeRen.Builder
{
	public abstract class JavaObjectBuildDescriptionBase : ObjectBuildDescription
	{
		protected JavaPlatformBuilder platformBuilder;
		protected ObjectReferenceType type;
		/// <summary>
		/// Each entry is a two-element string array holding the source file name, then the
		/// destination prefix.
		/// </summary>
		private ArrayList filesToCopy = new ArrayList();

        public JavaObjectBuildDescriptionBase(JavaPlatformBuilder platformBuilder, ObjectReferenceType type)
            : this(platformBuilder, type, true) { }

        public JavaObjectBuildDescriptionBase(JavaPlatformBuilder platformBuilder, ObjectReferenceType type, bool isTarget)
        {
            this.platformBuilder = platformBuilder;
            this.type = type;
            this.isTarget = isTarget;
        }

        public abstract bool Make(ArrayList sourcesToInclude);

        protected int compile(string objName, string sources)
        {
            Console.Write("Building " + objName + "...");
            // The compiler and flags come from the platform variables, defaulting to "javac" and
            // "-O"; the classpath part is empty unless -cp was given.
            string javac = platformBuilder.getenv("JAVAC", "javac");
            string flags = platformBuilder.getenv("CFLAGS", "-O") + " " + platformBuilder.getenv("-classpath", "");

            // The compiler runs in the current directory without the shell and without
            // redirection, so its messages go to this console. WaitForExit blocks until it ends.
            Process process = exec(javac, (flags + " " + sources), ".");
            process.Start();
            process.WaitForExit();

            int exitCode = process.ExitCode;
            process.Close();

            if (exitCode == 0)
            {
                Console.WriteLine("success");
            }
            else
            {
                Console.WriteLine("failed (" + " error code=" + exitCode + ")");
            }

            return exitCode;
        }

        protected Process exec(string file, string args, string wd)
        {
            Process p = new Process();
            p.StartInfo.FileName = file;
            p.StartInfo.Arguments = args;
            p.StartInfo.WorkingDirectory = wd;
            p.StartInfo.CreateNoWindow = false;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = false;
            p.StartInfo.RedirectStandardError = false;

            return p;
        }

		protected bool copyFiles()
		{
			ArrayList filesToCopy = getFilesToCopy();
			for (int i = 0; i < filesToCopy.Count; i++)
			{
				string fileName = ((string[])(filesToCopy[i]))[0];
				string destPath = ((string[])(filesToCopy[i]))[1];

				// The target is destPath + fileName, so subfolders in the file name are kept. The
				// parent folder is created first because File.Copy does not create directories.
				string parentDirName = System.IO.Directory.GetParent(destPath + fileName).FullName;

				if (!System.IO.Directory.Exists(parentDirName))
				{
					System.IO.Directory.CreateDirectory(parentDirName);												  
				}

				Console.WriteLine("Copying: " + fileName + " to " + destPath + fileName);
				// Existing files are overwritten. An IO error throws out of the loop, so true is
				// returned only after every copy completes.
				File.Copy(fileName, destPath + fileName, true);
			}

			return true;
		}

		public void addFileToCopy(string file, string destPath)
		{
			this.filesToCopy.Add(new string[] { file, destPath });
		}

		public ArrayList getFilesToCopy()
		{
			return this.filesToCopy;
		}

	}
}
