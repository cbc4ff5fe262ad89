/*
 * Decides which objects need rebuilding and drives their builds, using file timestamps and the
 * references in each object's state file. The constructor reads settings from a build info file
 * and picks a platform builder. Build(name) loads a description and NeedBuild works out its status
 * recursively. The private Build then gathers sources: it builds referenced targets first and
 * pulls in non-target sources through IncludeReferences, then calls the platform's Make. Status
 * memos, the set of built targets and a cache of loaded descriptions are shared by every call on
 * one instance.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;

namespace EldeRen.Builder
{
	public class AssemblyBuilder
	{
		/// <summary>
		/// Trimming in loadCached starts only once the cache holds more than this, that is from
		/// 1001 entries.
		/// </summary>
		public const int STATE_CACHE_SIZE = 1000;

		private ListDictionary vars;
		/// <summary>
		/// mainReferencesChecked keeps each target's BuildStatus for the whole run; processedItems
		/// makes each referenced target build at most once.
		/// </summary>
		private Hashtable mainReferencesChecked, processedItems;
		private string statePath, mmPath;
		private short modelNo, generatorNo, traceLevel;
		private Hashtable stateCache;
		private ObjectNamesStore objectNames;
		private AssemblyBuilderMonitor monitor;
		private PlatformBuilder platformBuilder;
		private MainInfoStore mainInfo;
		//for java platforms
		private string destinationPath, staticPath, webStaticFiles, additionalClasses;
		private bool distributedExecution, isReorg;


		public AssemblyBuilder (ListDictionary vars, short generatorNo, short traceLevel, short consoleLevel, bool isReorg)
		{
			this.vars = vars;
			this.generatorNo = generatorNo;
			this.traceLevel = traceLevel;
			this.isReorg = isReorg;

			// Must run first, because the platform builder and the name and main stores take
			// modelNo, mmPath and the Java settings read here; a TRACELEVEL entry also replaces
			// the traceLevel argument before the monitor is made.
			loadBuildInfo (generatorNo);

			mainReferencesChecked = new Hashtable ();
			processedItems = new Hashtable ();
			
			monitor = new AssemblyBuilderMonitor(this.traceLevel, consoleLevel);

			stateCache = new Hashtable();

			// Generators 15 and 18 get the C# builder and 11 and 12 the Java one; any other number
			// fails construction.
			if (generatorNo == 15 || generatorNo == 18) 
			{
				platformBuilder = new CSharpPlatformBuilder (vars);
			}
			else if (generatorNo == 11 || generatorNo == 12) 
			{
				platformBuilder = new JavaPlatformBuilder (generatorNo, destinationPath, staticPath, distributedExecution, webStaticFiles, additionalClasses, isReorg, vars);
			}
			else 
			{
				throw (new Exception ("Invalid target platform specification"));
			}

			objectNames = new ObjectNamesStore(modelNo, generatorNo);
			mainInfo = new MainInfoStore (modelNo, mmPath);
		}

		private void loadBuildInfo (short generatorNo)
		{
			// For generator 15 this opens "bld15.info", or "bld15reorg.info" when isReorg is set,
			// from the current directory.
			StreamReader sr = new StreamReader("bld" + generatorNo.ToString() + (isReorg ? "reorg.info" : ".info"));

			try
			{
				string line;
				while ((line = sr.ReadLine()) != null)
				{
					// Each line is KEY=value with a case-insensitive key; the value is the text
					// after the first '=' up to any next '='. Unknown keys are skipped.
					string[] vals = line.Split('=');
					switch (vals[0].ToUpper())
					{
						case "MODELNUMBER" : 
							modelNo = Convert.ToInt16(vals[1]);
							break;
						case "STATEPATH" :
							statePath = vals[1];
							break;
						case "TRACELEVEL" :
							traceLevel = Convert.ToInt16(vals[1]);
							break;
						case "MODELPATH" :
							mmPath = vals[1];
							break;

						case "DESTPATH" :
							destinationPath = vals[1];
							break;

						case "STATICPATH" :
							staticPath = vals[1];
							break;
						case "DISTRIBUTEDEXECUTION" :
							distributedExecution = vals[1].ToUpper().Trim().Equals("YES");
							break;
						case "WEBSTATICFILES" :
							webStaticFiles = vals[1];
							break;
						case "ADDITIONALCLASSES" :
							additionalClasses = vals[1];
							break;
						default :
							break;
					}
				}
			}
			finally
			{
				sr.Close();
			}
		}

		public bool isWebGenerator()
		{
			return ((generatorNo == 12) || (generatorNo == 15));
		}

		public bool isWinGenerator()
		{
			return ((generatorNo == 11) || (generatorNo == 18));
		}

		public bool BuildAll (string targetType)
		{
			// Uses its own name store, loaded with the common names plus the web or Windows set,
			// not objectNames.
			ObjectNamesStore objNames = new ObjectNamesStore(modelNo, generatorNo);
			objNames.loadAllGXPCommon();
			if (isWebGenerator())
				objNames.loadAllGXPWeb();
			if (isWinGenerator())
				objNames.loadAllGXPWin();

            // Blank names are skipped and the first failed build returns false, so "developermenu"
            // is built only after all others succeeded.
            foreach (String name in objNames.Names)
            {
                if (name.Trim().Length != 0 && !Build(name, targetType))
                    return false;
            }

            return Build("developermenu", targetType);
        }

		public bool Build (string objName, string targetType)
		{
			ObjectBuildDescription obd = platformBuilder.GetNewObjectBuildDescription (ObjectReferenceType.InnerRef);
			// With the C# description, Load replaces TargetType whenever a state file is found, so
			// this argument only lasts when the state file is missing.
			obd.TargetType = targetType;
            platformBuilder.StartBuild(obd);
            obd.Load (objName, buildInfoPath(objName), objectNames, mainInfo, isWebGenerator());
            
            bool res = Build (obd);

            platformBuilder.EndBuild(obd);
            return res;
        }

		private bool Build (ObjectBuildDescription target)
		{
			bool stateValid = true;

			// A fresh source table is used for each target, while target statuses go through the
			// shared mainReferencesChecked.
			BuildStatus result = NeedBuild (target, target, new Hashtable(), ref stateValid);

			switch (result)
			{
				case BuildStatus.UpToDate :
					return true;
				case BuildStatus.SourceUnavailable :
					monitor.Msg (1, target.SourceName + " is unavailable", 2, -2);
					return false;
				// Reached for Required and ReferenceRequired; both process pre-build references,
				// but only Required compiles this target.
				default :
					
					monitor.Msg (2, "Start building " + target.Name, 0, 1);

					ArrayList sourcesToInclude = new ArrayList();
					sourcesToInclude.Add (target.SourceName);

					foreach (ObjectReference reference in target.References)
					{
						if (!reference.IsPostBuild)
						{
							string itemName = reference.Reference;
							ObjectBuildDescription item = loadCached (reference, 
								buildInfoPath(itemName), monitor, ref stateValid);
							
							// A referenced target is built on its own and adds only its calling
							// stub here; a non-target source is compiled in along with everything
							// it references.
							if (item.IsTarget)
							{
								monitor.Msg (3, "Reference to assembly " + item.Name, 0, 0);
								if (processedItems.Contains(itemName))
								{
									monitor.Msg (3, "Already processed " + item.Name, 1, -1);
								}
								else
								{
									processedItems[itemName] = true;
									stateValid &= Build (item);	//build recursively if it is a target
								}
								if (item.CallingStubName.Trim().Length > 0)
								{
									addUnique (sourcesToInclude, item.CallingStubName);
								}
							}
							else
							{
								monitor.Msg (3, "Reference to source " + item.Name, 0, 0);
								//add references to compilation
								stateValid &= IncludeReferences (item, sourcesToInclude);
							}
						} 
					}

					// With ReferenceRequired only the references needed work, so Make is not
					// called for this target.
					if (result == BuildStatus.Required)
					{
						monitor.MsgBuildPlan (target.Name, sourcesToInclude);
						stateValid &= makeTarget (target, sourcesToInclude);
					}

					//Post-build references
					foreach (ObjectReference reference in target.References)
					{
						if (reference.IsPostBuild)
						{
							string itemName = reference.Reference;
							ObjectBuildDescription item = loadCached (reference, 
								buildInfoPath(itemName), monitor, ref stateValid);

							//all postbuild references must be targets
							monitor.Msg (3, "Reference to assembly " + item.Name, 0, 0);
							if (processedItems.Contains(itemName))
							{
								monitor.Msg (3, "Already processed " + item.Name, 1, -1);
							}
							else
							{
								processedItems[itemName] = true;
								stateValid &= Build (item);	//build recursively if it is a target
							}					
						}
					}

					// Marking success as up to date lets later NeedBuild calls in this run return
					// at once; after a failure the status from NeedBuild stays.
					if (stateValid)
					{
						mainReferencesChecked[target.Name] = BuildStatus.UpToDate;
					}
					monitor.Msg (2, "End building " + target.Name, -1, 0);
					return stateValid;
			}
		}

		/// <summary>
		/// Decides which files are to be included when building new assemblies
		/// </summary>
        /// <returns>
        /// True if references could be successfully computed, false otherwise
		/// </returns>
        public bool IncludeReferences (ObjectBuildDescription item, ArrayList sourcesToInclude)
		{
			bool valid = true;

			// Finding the source already listed also ends recursion when sources reference each
			// other in a cycle.
			if (sourcesToInclude.Contains (item.SourceName))
			{
				monitor.Msg (3, "Reference " + item.Name + " already included", 0, 0);
				return true;
			}

			monitor.Msg (2, "Start including references for " + item.Name, 0, 1);

			addUnique (sourcesToInclude, item.SourceName);
			
			if (item.References.Count == 0)
			{
				monitor.Msg (3, item.Name + " has no references", 0, 0);
			}

			foreach (ObjectReference reference in item.References)
			{
				string refName = reference.Reference;
				ObjectBuildDescription objRef = loadCached (reference, 
					buildInfoPath(refName), monitor, ref valid);

				monitor.Msg (3, "Solving reference " + item.Name + "->" + objRef.Name, 0, 0);
				if (objRef.IsTarget)
				{
					if (processedItems.Contains(refName))
					{
						monitor.Msg (3, "Already processed " + objRef.Name, 1, -1);
					}
					else
					{
						processedItems[refName] = true;
						valid &= Build (objRef);	//build recursively if it is a target
					}
					if (objRef.CallingStubName.Trim().Length > 0)
					{
						addUnique (sourcesToInclude, objRef.CallingStubName);
					}
				}
				else
				{
					valid &= IncludeReferences (objRef, sourcesToInclude);
				}
			}
			monitor.Msg (2, "End including references for " + item.Name, -1, 0);
			return valid;
		}

		public BuildStatus NeedBuild (ObjectBuildDescription item, 
			ObjectBuildDescription target, Hashtable sourceReferencesChecked, ref bool stateValid)
		{
			DateTime itemTime, targetTime;
			
			// A missing assembly yields DateTime.MinValue, so any existing source is newer and the
			// item becomes Required.
			targetTime = getFileTimeStamp (target.AssemblyName);

			// Sources are memoized in the caller's table because they are judged against that
			// target's assembly; targets are memoized for the whole run.
			if (sourceReferencesChecked.Contains (item.Name))
			{
				return (BuildStatus) sourceReferencesChecked[item.Name];
			}
			
			if (item.IsTarget && mainReferencesChecked.Contains (item.Name))
			{
				return (BuildStatus) mainReferencesChecked[item.Name];
			}

			// Storing UpToDate before checking references makes a cycle leading back here return
			// instead of recursing forever; the real status replaces it at the end.
			if (item.IsTarget)
			{
				mainReferencesChecked [item.Name] = BuildStatus.UpToDate;
			}
			else
			{
				sourceReferencesChecked [item.Name] = BuildStatus.UpToDate;
			}

			monitor.Msg (3, 
				"Checking build status for " + item.Name + " (" 
				+ item.SourceName + " <-> " + target.AssemblyName + ")", 0, 1);
			
			BuildStatus r = BuildStatus.UpToDate;
			itemTime = getFileTimeStamp (item.SourceName);
			// Example: a source written at 10:05 against an assembly from 10:00 gives Required; a
			// missing source gives SourceUnavailable and its references go unchecked.
			if (itemTime == DateTime.MinValue)
			{
				r = BuildStatus.SourceUnavailable;
			}
			else if ( itemTime > targetTime )
			{
				r = BuildStatus.Required;
			}
			else 
			{
				if (item.References.Count > 0)
				{
					monitor.Msg (3, "Checking " + item.References.Count.ToString() + " references for " + item.Name, 0, 1);
					foreach (ObjectReference reference in item.References)
					{
						string refName = reference.Reference;
						ObjectBuildDescription objRef = loadCached (reference, buildInfoPath(refName), monitor, ref stateValid);
						
						// A referenced target is judged against its own assembly. If it is not up
						// to date this item gets ReferenceRequired and checking goes on, so a
						// later source reference can still replace that status.
						if (objRef.IsTarget)
						{
							if (NeedBuild (objRef, objRef, new Hashtable(), ref stateValid) != BuildStatus.UpToDate)
							{
								r = BuildStatus.ReferenceRequired;
							}
						}
						else
						{
							// A referenced source is judged against the current target's assembly
							// using this target's table; its first non-up-to-date status is passed
							// on and ends the loop.
							BuildStatus refr = NeedBuild (objRef, target, sourceReferencesChecked, ref stateValid);
							if (refr != BuildStatus.UpToDate)
							{
								r = refr;
								break;
							}
						}
					}	
					monitor.Msg (3, "End checking references for " + item.Name, -1, 0);
				}
			}
			if (r == BuildStatus.UpToDate)
			{
				monitor.Msg (3, item.Name + " up to date", -1, 0);
			}
			else if (r == BuildStatus.ReferenceRequired)
			{
				monitor.Msg (3, item.Name + " reference needs build", -1, 0);
			}
			else
			{
				monitor.Msg (3, item.Name + " needs build", -1, 0);
			}

			if (item.IsTarget)
			{
				mainReferencesChecked[item.Name] = r;
			}
			else
			{
				sourceReferencesChecked[item.Name] = r;
			}
			return r;
		}

		private DateTime getFileTimeStamp (string name)
		{
			if (File.Exists(name))
				return File.GetLastWriteTime(name);
			else
				return DateTime.MinValue;
		}

		private string buildInfoPath(string name)
		{
			// Example: statePath "st\", generator 15, model 3 and name "foo" give
			// "st\state15_3_foo.ari"; statePath is joined as is, so it needs its trailing
			// separator.
			return statePath+"state"+generatorNo.ToString()+"_"+modelNo.ToString()+"_"+ name + ".ari";
		}

		private void addUnique (ArrayList al, string s)
		{
			if (!al.Contains(s))
				al.Add(s);
		}

		public AssemblyBuilderMonitor Monitor
		{
			get {
				return monitor;
			}
		}

		private ObjectBuildDescription loadCached (ObjectReference objRef, string path, AssemblyBuilderMonitor monitor, ref bool stateValid)
		{
			string name = objRef.Reference;
			// Keyed by reference name only, so a hit returns the description first loaded under
			// that name, whatever path or type is passed now.
			if (stateCache.Contains (name))
			{
				monitor.Msg (3, "Using cached copy for " + name + " state info", 1, -1);
				((StateCacheItem)stateCache[name]).LastHit = DateTime.Now;
				return ((StateCacheItem)stateCache[name]).State;
			}
			else
			{
				// The cutoff lies midway between the oldest and newest hit, so 10:00:00 and
				// 10:00:40 give 10:00:20. At most 20 older entries are dropped, collected first so
				// the Hashtable is not changed while it is enumerated.
				if (stateCache.Count > STATE_CACHE_SIZE)
				{
					DateTime newest, oldest;
					newest = DateTime.MinValue;
					oldest = DateTime.MaxValue;
					
					foreach (StateCacheItem sci in stateCache.Values)
					{
						if (sci.LastHit < oldest)
						{
							oldest = sci.LastHit;
						}
						if (sci.LastHit > newest)
						{
							newest = sci.LastHit;
						}
					}
	
					DateTime avg = oldest + TimeSpan.FromSeconds ((newest - oldest).TotalSeconds / 2);
					ArrayList removeNames = new ArrayList();

					int removed = 0;
					foreach (StateCacheItem sci in stateCache.Values)
					{
						if (sci.LastHit < avg)
						{
							removeNames.Add (sci.State.Name);
							removed++;
						}
						if (removed == 20)
						{
							break;
						}
					}

					foreach (string s in removeNames)
					{
						stateCache.Remove(s);
					}
				}
				// The description is cached even when Load fails; only this first load clears
				// stateValid, and later hits do not.
				ObjectBuildDescription ob = platformBuilder.GetNewObjectBuildDescription (objRef.Type, objRef.Arguments);
				if ( ! ob.Load (name, path, monitor, objectNames, mainInfo, isWebGenerator() ) )
					stateValid = false;

				stateCache[name] = new StateCacheItem (DateTime.Now, ob);
				return ob;
			}
		}

		private bool makeTarget (ObjectBuildDescription target, ArrayList sourcesToInclude)
		{
			return platformBuilder.Make (target, sourcesToInclude);
		}
	}
}
