/*
 * Java build platform that holds the settings the description classes read: web mode, destination
 * and static paths, and the package prefix. It creates a compiled or copy-only description for
 * each reference type and hands Make to that description. StartBuild adds the configured external
 * classes as leaf references. In web or distributed mode it also queues static files and config
 * files for copying after the build.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace EldeRen.Builder
{
	public class JavaPlatformBuilder : PlatformBuilder
	{
		protected const string PACKAGE = "PATHPACK";
		protected const string CLIENT_CFG = "client.cfg";
		protected const string SERVER_CFG = "server.cfg";
		
		public bool isWebApp;
        public string destinationPath;
        public string staticPath;
        public bool distributedExecution;
		public string webStaticFiles;
        public string additionalClasses;
        public string package;

		public JavaPlatformBuilder(short generatorNo, string destinationPath, string staticPath, bool distributedExecution, string webStaticFiles, string additionalClasses, bool isReorg, ListDictionary vars) : base(vars)
		{
			// Web mode needs generator 12 and a run that is not a reorganization.
			isWebApp = ((generatorNo == 12) && !isReorg);
			this.destinationPath = destinationPath;
			this.staticPath = staticPath;
			this.distributedExecution = distributedExecution;
			this.webStaticFiles = webStaticFiles;
            this.additionalClasses = additionalClasses;			
			// PATHPACK defaults to empty, in which case names get no prefix.
			this.package = getenv(PACKAGE, "");
		}

		public override bool Make(ObjectBuildDescription target, ArrayList sourcesToInclude)
		{
			// The cast throws if the target is not a Java description.
			return ((JavaObjectBuildDescriptionBase)target).Make(sourcesToInclude);	
		}

		public override ObjectBuildDescription GetNewObjectBuildDescription(ObjectReferenceType type, object arguments)
		{
			switch(type)
			{
				case ObjectReferenceType.Leaf:
				case ObjectReferenceType.InnerRef:
					return new JavaObjectBuildDescription(this, type);
				default:
					// Copy gets a copy-only description, with arguments cast to string as its
					// target path.
					return new JavaCopyObjectBuildDescription(this, type, (string)arguments);
			}	
		} 
		
		public override void StartBuild(ObjectBuildDescription obd)
		{
			base.StartBuild(obd);
					
			// Empty entries are dropped, so an empty list adds no reference.
			string[] externalClasses = this.additionalClasses.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);

			// Empty entries are removed by the split, so "a;;b" adds only a and b as leaf
			// references.
			foreach(string externalClass in externalClasses)
			{
				obd.addReference(new ObjectReference(externalClass, ObjectReferenceType.Leaf));
			}

			if (isWebApp || distributedExecution)
			{
				// Static web files go to staticPath, while client.cfg goes to destinationPath in
				// both web and distributed modes.
				string[] webFiles = this.webStaticFiles.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);

				foreach(string webFile in webFiles)
				{
					obd.addPostBuildReference(new ObjectReference(webFile, staticPath, ObjectReferenceType.Copy));	
				}

				obd.addPostBuildReference(new ObjectReference(package + CLIENT_CFG, destinationPath, ObjectReferenceType.Copy));
			}

			if (distributedExecution)
			{
				// server.cfg is copied only for distributed execution, not for a plain web app.
				obd.addPostBuildReference(new ObjectReference(package + SERVER_CFG, destinationPath, ObjectReferenceType.Copy));
			}
		}

		public override void EndBuild(ObjectBuildDescription obd)
		{
			base.EndBuild(obd);
		}		
	}
}
