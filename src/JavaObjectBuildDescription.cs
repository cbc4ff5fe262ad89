/*
 * Describes a compiled Java object. Load records its name, queues its own .class copy for web or
 * distributed builds, and for inner references continues with the base loader. stateLineLoad turns
 * dependency records into leaf references and queued copies, and endStateLoad marks the object a
 * target and sets its calling stub. Make queues class copies for the extra sources, compiles every
 * source with javac, and in web mode copies the files queued with addFileToCopy.
 */
using System;
using System.Collections;

namespace EldeRen.Builder
{
	public class JavaObjectBuildDescription : JavaObjectBuildDescriptionBase
	{
        private string package;

        public JavaObjectBuildDescription(JavaPlatformBuilder platformBuilder, ObjectReferenceType type)
            : base(platformBuilder, type)
        {
            // The package is read once from the platform and prefixes every class, java, js and
            // stub name built here; for example, "x/" and "a" give "x/a.class".
            this.package = platformBuilder.package;
        }

		public override bool Load (string objName, string path, AssemblyBuilderMonitor monitor, ObjectNamesStore objNames, MainInfoStore mains, bool isWebGenerator)
		{
			name = objName;

			if (platformBuilder.isWebApp || platformBuilder.distributedExecution)
			{
				// This sits before the type check, so Leaf objects also queue a copy of their own
				// class file.
				addPostBuildReference(references, new ObjectReference(package + objName + ".class", platformBuilder.destinationPath, ObjectReferenceType.Copy));
			}

			// Only InnerRef objects go on to the base loader; leaves return true with just the
			// name and copy set.
			if (type == ObjectReferenceType.InnerRef)
			{
				return (base.Load(objName, path, monitor, objNames, mains, isWebGenerator));
			}
			else return true;
        		
		}

        public override bool Make(ArrayList sourcesToInclude)
		{	
			// Starts at 1 because the first source is the object itself, already queued in Load.
			// Length-5 strips ".java": "pkgA.java" gives "pkgA.class". Source names already
			// carry the package.
			for (int i = 1; i < sourcesToInclude.Count; i++) 
			{								
				string currentReference = (string)sourcesToInclude[i];
				addPostBuildReference(references, new ObjectReference(currentReference.Substring(0, currentReference.Length-5)+".class", platformBuilder.destinationPath, ObjectReferenceType.Copy));
			}

            // Every source is compiled even after one fails, so all compiler errors are shown;
            // success becomes false if any exit code is nonzero.
            bool success = true;

            foreach (string source in sourcesToInclude)
            {
                int result = compile(this.Name, source);

                if (result != 0) success = false;
            }

            // Distributed-only builds copy nothing here. Only web apps run copyFiles, which
            // handles entries added with addFileToCopy, not post-build references.
            if (success && (platformBuilder.isWebApp || platformBuilder.distributedExecution))
			{
                if (platformBuilder.isWebApp)
                    success = this.copyFiles();
			} 
			
			return success;
        }

        protected override void endStateLoad(string path, string objType, string id, ObjectNamesStore objNames, MainInfoStore mains, string mainType, AssemblyBuilderMonitor monitor)
        {
            try
            {
                isTarget = true;

                // mains decides from the type and id whether this object is a main program.
                bool isMain = mains.IsMainObjectByTypeId(objType, id);

                // Main objects other than the "web" and "trn" types add themselves as an InnerRef.
                if (isMain && objType != "web" && objType != "trn")
                {
                    addReference(this.References, new ObjectReference(this.Name, ObjectReferenceType.InnerRef));
                }

                if (isMain)
                {
                    callingStubName = buildStubName(objType, name);
                }
                else
                {
                    callingStubName = "";
                }
            }
            catch
            {
                // Any failure in this block, including one from mains, is rethrown as a plain
                // Exception carrying only the path text.
                throw new Exception("Failed to load" + path + ".");
            }
        }

        protected override void stateLineLoad(ArrayList pred)
        {
            // Only ij_object_dependency( records add references. Elements 2 to 4 of pred are lists
            // whose first entry is skipped.
            if (((string)pred[0]) == "ij_object_dependency(")
            {
                // Names in elements 3 and 4 become leaf references, starting from index 1 of each
                // list.
                for (int z = 3; z <= 4; z++)
                {
                    ArrayList list = (ArrayList)pred[z];
                    for (int k = 1; k < list.Count; k++)
                    {
                        addReference(references, new ObjectReference((string)list[k], ObjectReferenceType.Leaf));
                        if (platformBuilder.isWebApp || platformBuilder.distributedExecution)
                        {
                            addPostBuildReference(references, new ObjectReference(package + list[k] + ".class", platformBuilder.destinationPath, ObjectReferenceType.Copy));
                        }
                    }
                }

                if (platformBuilder.isWebApp || platformBuilder.distributedExecution)
                {
                    // Names in element 2 get no reference, but in web or distributed builds their
                    // class files are still queued for copying.
                    for (int k = 1; k < ((ArrayList)pred[2]).Count; k++)
                    {
                        addPostBuildReference(references, new ObjectReference(package + (string)((ArrayList)pred[2])[k] + ".class", platformBuilder.destinationPath, ObjectReferenceType.Copy));
                    }
                }
            }

            // This runs for every line passed in, not only dependency records. Names starting with
            // t or h that do not end in _bc get their .js queued for the static path.
            if (platformBuilder.isWebApp)
            {
                if (name[0] == 't' || name[0] == 'h')
                {
                    if (!name.EndsWith("_bc"))
                    {
                        addPostBuildReference(references, new ObjectReference(package + name + ".js", platformBuilder.staticPath, ObjectReferenceType.Copy));
                    }
                }
            }
        }

        protected override string buildTargetName(string name, string targetType) { return this.package + name.Trim() + ".class"; }

        protected override string buildSourceName(string name) { return this.package + name.Trim() + ".java"; }

        /// <summary>
        /// The stub replaces the first character of the name with classLetter's result, so "xabc"
        /// becomes package + letter + "abc.java".
        /// </summary>
        protected override string buildStubName(string objType, string name) { return this.package + classLetter(objType, false, isWebGenerator) + name.Substring(1) + ".java"; }
    }
}
