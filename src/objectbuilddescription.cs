/*
 * Holds what the builder knows about one object: its name, whether it is built as a separate
 * target, and the objects it references, all read from its state file in Load. Platforms subclass
 * it to add their own handling through endStateLoad and stateLineLoad. They also override how
 * source, output and stub file names are formed.
 */
using System;
using System.Collections;

namespace EldeRen.Builder
{
	public class ObjectBuildDescription
	{
		protected string name, callingStubName;
		protected bool isTarget, isPostBuild;
		protected ArrayList references;
		protected string targetType;	//exe, library
		/// <summary>
		/// Set in Load and used by classLetter to choose transaction letters.
		/// </summary>
		public bool isWebGenerator;

		public ObjectBuildDescription()
		{
			references = new ArrayList();
			this.callingStubName = "";
			this.isPostBuild = false;
		}

		public bool Load (string objName, string path, ObjectNamesStore objNames, MainInfoStore mainInfo, bool isWebGenerator)
		{
			// Same as the full Load but with no monitor, so errors reach only the console.
			return Load (objName, path, null, objNames, mainInfo, isWebGenerator);
		}

		public virtual bool Load (string objName, string path, AssemblyBuilderMonitor monitor, ObjectNamesStore objNames, MainInfoStore mains, bool isWebGenerator)
		{
			bool valid = true;
			
			string objType = "";
			string id = "";
			string mainType = "";
			
			this.isWebGenerator = isWebGenerator;

			StateFileParser state = new StateFileParser();
			ArrayList fparse = state.Parse (path);

			// A missing or empty state file is not an error. Only the name is set, the object is
			// not a target and has no references, and endStateLoad is skipped, so subclass fields
			// keep their defaults.
			if (fparse == null || fparse.Count == 0) {
				if (monitor != null)
					monitor.Msg(3, "State loader: Loading " + objName + "...not found", 1, -1);
				this.name = objName;
				return true;
			} else {
				if (monitor != null) {
					monitor.stateLoadCount++;
					monitor.Msg(3, "State loader: Loading " + objName + "...found", 1, -1);
				}
			}

			foreach (ArrayList predlist in fparse)
			{
				try 
				{
					// Each entry is a parsed predicate whose first element is its functor text;
					// the fields used are picked by position.
					if ((string) predlist[0] == "ij_object_dependency(")
					{
						this.name = (string) predlist[1];
					}
					else if ((string) predlist[0] == "current_obj_i(")
					{
						objType = (string) predlist[2];
						id = (string) predlist[3];
					}
					else if ((string) predlist[0] == "ij_main_object(")
					{
						this.isTarget = true;
						mainType = (string) predlist[5];
					}
					else if ((string) predlist[0] == "called_tree_i(")
					{
						// Classes without a non-main letter are skipped. A main callee gets the
						// main letter plus the looked-up name minus its first letter, so if
						// FindName gave "pfoo" for a main procedure the reference is "afoo".
						// Business component classes add "_bc".
						string classLet = classLetter((string) predlist[3], false, isWebGenerator);
						if ( classLet.Length != 0 ) {
							string referenceName;
							if (mains.IsMainObjectByClassId((string) predlist[3], (string) predlist[4])) {
								referenceName = classLetter ((string) predlist[3], true, isWebGenerator) + objNames.FindName(classLet, (string) predlist[4]).Substring(1);
							} else {
								referenceName = objNames.FindName(classLet, (string) predlist[4]);
							}
							if (isBusinessComponent ((string) predlist[3]))
							{
								referenceName += "_bc";
							}
							addReference (references, new ObjectReference (referenceName, ObjectReferenceType.InnerRef));
						}
					}
					else if ((string) predlist[0] == "upd_red_proc_i(")
					{
						addReference (references, new ObjectReference(((string) predlist[1]).ToLower(), ObjectReferenceType.InnerRef));
					}
				} catch (Exception ex) {
					string vals = (string) predlist[0];
					for (int i=1; i < predlist.Count-1; i++) {
						vals = vals + (string) predlist[i] + ", ";
					}
					vals = vals + (string) predlist[predlist.Count-1] + ")";

					if (monitor != null) {
						monitor.Msg(1, "Error processing '" + objName + "' state file [parsing '" + vals + "']", 4, -4);
						monitor.Msg(1, "Exception: " + ex.Message, 8, -8);
					}
					Console.WriteLine ("Could not process " + objName + " successfully" + " [parsing '" + vals + "']");
					valid = false;
				}

				// Subclasses see every entry, including ones that failed above.
				stateLineLoad (predlist);
			}

			// Runs after all entries so subclasses can use the collected type, id and main type.
			endStateLoad (path, objType, id, objNames, mains, mainType, monitor);

			return valid;
		}

		protected virtual void endStateLoad (string path, string objType, string id, ObjectNamesStore objNames, MainInfoStore mains, string mainType, AssemblyBuilderMonitor monitor)
		{
		}

		protected virtual void stateLineLoad (ArrayList pred)
		{
		}

		protected void addReference (ArrayList references, string objClass, string name, bool isMain)
		{
			// Class "rpt", name "sales" and not main give "rsales"; an equal entry already present
			// is not added again.
			string fullName = buildObjName(objClass, name, isMain);

			if (!references.Contains(fullName))
				references.Add (fullName);
		}

		protected void addReference (ArrayList references, ObjectReference reference)
		{
			if (!references.Contains(reference))
				references.Add (reference);
		}

		public void addReference (ObjectReference reference)
		{
			if (!references.Contains(reference))
				references.Add (reference);
		}

		protected void addPostBuildReference (ArrayList references, ObjectReference reference)
		{
			// Sets the flag on the reference passed in, so AssemblyBuilder builds it after this
			// object's Make.
			reference.IsPostBuild = true;
			addReference (references, reference);
		}

		public void addPostBuildReference (ObjectReference reference)
		{
			reference.IsPostBuild = true;
			addReference (reference);
		}

		private string buildObjName (string objClass, string name, bool isMain)
		{
			return classLetter(objClass, isMain, isWebGenerator) + name;
		}

		protected virtual bool isBusinessComponent (string objClass)
		{
			return objClass.Equals("1000");
		}

		protected virtual string classLetter (string objClass, bool isMain, bool isWebGenerator)
		{
            // Main and non-main objects of the same class get different letters: "2" gives "o" for
            // a main and "r" otherwise. Unknown classes give "", which Load treats as a class to
            // skip. Class "1000" has a letter only when not main.
            if (isMain)
            {
                switch (objClass)
				{
					case "0" : case "trn" : return isWebGenerator ? "t" : "n";	//transactions
					case "1" : case "proc" : return "a";						//procedures
					case "2" : case "rpt" : return "o";						//reports
					case "13" : case "wbp" : return "h";						//web panels
					case "4" : case "scr" : return "u";						//windows
                    case "14": return ""; //external objects
				}
            }
            else
            {
				switch (objClass)
				{
					case "0": case "1000" : case "trn" : return "t";		//transactions
					case "1" : case "proc" : return "p";		//procedures
					case "2" : case "rpt" : return "r";		//reports
					case "13" : case "wbp" : return "h";		//web panels
					case "4" : case "scr" : return "w";		//windows
                    case "14": return "p"; //external objects
                }
            }

            return "";
        }

		public string Name
		{
			get {
				return name;
			}
		}

		public bool IsTarget
		{
			get {
				return isTarget;
			}
		}

		public ArrayList References
		{
			get {
				return references;
			}
		}

		public string SourceName
		{
			get {
				return buildSourceName(Name);
			}
		}

		public string AssemblyName
		{
			get {
				// Computed on each read, so changing TargetType changes the name.
				return buildTargetName(Name, targetType);
			}
		}

		public string CallingStubName
		{
			get {
				return callingStubName;
			}
		}

		public string TargetType
		{
			get {
				return targetType;
			}
			set {
				targetType = value;
			}
		}

		protected virtual string buildTargetName (string name, string targetType)
		{
			// The base forms only wrap the trimmed name, as in "assembly(foo)"; platforms override
			// these to give real file names.
			return "assembly(" + name.Trim() + ")";
		}

		protected virtual string buildSourceName (string name)
		{
			return "source(" + name.Trim() + ")";
		}

		protected virtual string buildStubName (string objType, string name)
		{
			return "stub(" + name.Trim() + ")";
		}
	}
}
