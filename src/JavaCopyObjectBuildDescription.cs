/*
 * Describes a copy-only target. Load only records the name and marks it as a target with no
 * calling stub. Make queues each given source for copying into targetPath and then copies them
 * all.
 */
using System;
using System.Collections;

namespace EldeRen.Builder
{
	public class JavaCopyObjectBuildDescription : JavaObjectBuildDescriptionBase
	{
		private string targetPath;

		public JavaCopyObjectBuildDescription(JavaPlatformBuilder platformBuilder, ObjectReferenceType type, string targetPath) : base(platformBuilder, type) 
		{
			this.targetPath = targetPath;
		}

		public override bool Load (string objName, string path, AssemblyBuilderMonitor monitor, ObjectNamesStore objNames, MainInfoStore mains, bool isWebGenerator)
		{
			name = objName;
			isTarget = true;
			callingStubName = "";
			this.isWebGenerator = isWebGenerator;

			return true;
        }

        /// <summary>
        /// targetPath is joined with no separator, so a path "out/" and the name "a.js" give
        /// "out/a.js".
        /// </summary>
        protected override string buildTargetName(string name, string targetType) { return this.targetPath + name.Trim(); }

        protected override string buildSourceName(string name) { return name.Trim(); }

		public override bool Make(ArrayList sourcesToInclude)
		{
			foreach (string currentSource in sourcesToInclude)
			{
				this.addFileToCopy(currentSource, this.targetPath);
			}
			
			return this.copyFiles();	
		}
	}
}
