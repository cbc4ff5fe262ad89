/*
 * Fills in the C# results of loading a state file: whether the object is a separate target, its
 * calling stub, exe or library output, and its bin\ file names.
 */
using System;

namespace EldeRen.Builder
{
	/// <summary>
	/// CSharpBuildDescription sets CSharp-specific build operations over a Generic ObjectBuildDescription
	/// </summary>
	public class CSharpObjectBuildDescription : ObjectBuildDescription
	{
		/// <summary>
		/// Web and trn objects and main objects are targets, and only mains of other types get a
		/// stub. Names ending "_bc" are never targets; this check comes last so it wins. Only a
		/// main with type "CLINE" becomes an exe.
		/// </summary>
		protected override void endStateLoad (string path, string objType, string id, ObjectNamesStore objNames, MainInfoStore mains, string mainType, AssemblyBuilderMonitor monitor)
		{
			try {
				bool isMain = mains.IsMainObjectByTypeId(objType, id);
                if (isMain || (objType == "web") || (objType == "trn"))
				{
					this.isTarget = true;
                }

				if (isMain && (objType != "web") && (objType != "trn") )
				{
					this.callingStubName = buildStubName (objType, this.name);
				}
				else
				{
					this.callingStubName = "";
				}

				if (this.name.EndsWith ("_bc"))
				{
					this.isTarget = false;
				}

				if (isMain && (mainType == "CLINE"))
				{
					this.targetType = "exe";
				}
				else
				{
					this.targetType = "library";
				}
			}
			catch 
			{
				throw (new Exception ("Failed to load" + path + "."));
			}
		}

		protected override string buildTargetName (string name, string targetType)
		{
			if (targetType == "exe")
			{
				return "bin\\" + name.Trim() + ".exe";
			}
			else
			{
				return "bin\\" + name.Trim() + ".dll";
			}
		}

		protected override string buildSourceName (string name)
		{
			return name.Trim() + ".cs";
		}

		/// <summary>
		/// Keeps the name but swaps its first letter for the non-main class letter, so type "proc"
		/// and name "afoo" give "pfoo.cs".
		/// </summary>
		protected override string buildStubName (string objType, string name)
		{
			return classLetter(objType, false, isWebGenerator) + name.Substring(1) + ".cs";
		}
	}
}
