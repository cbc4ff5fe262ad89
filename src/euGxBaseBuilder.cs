/*
 * Builds .NET assemblies and resource libraries by running the C# compiler over lists of targets,
 * and only rebuilds an existing target when a subclass hook says it is out of date.
 * GxBaseBuilder.CompileAll runs BeforeCompile, then the resource list, the two assembly lists and
 * the runtime list, and combines every result into one flag; AfterCompile runs only when all of
 * them succeed. Variables loaded by LoadVariables take precedence over environment variables in
 * getenv, which also supplies the compiler. AssemblyBuilderMonitor gathers indented trace lines
 * and counters that can be dumped to a file, and MainInfoStore records which class and id pairs a
 * model file declares as mains.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using EldeRen.SpecFileReader;

namespace EldeRen.Builder {
	public class AssemblyBuilderMonitor {
		public int stateLoadCount;
		public int objsBuilt;
		public ArrayList buildPlanDescription;
		public int indentLevel;
		public int consoleIndentLevel;
		int messageLevelToShow;
		int consoleLevelToShow;

		public AssemblyBuilderMonitor(int messageLevelToShow)
			:this(messageLevelToShow,0) {
		}
		public AssemblyBuilderMonitor(int messageLevelToShow, int consoleLevelToShow) {
			this.stateLoadCount = 0;
			this.objsBuilt = 0;
			this.buildPlanDescription = new ArrayList();
			this.indentLevel = 0;
			this.messageLevelToShow = messageLevelToShow;
			this.consoleLevelToShow = consoleLevelToShow;
		}
		/// <summary>
		/// Only messages whose level is at or below messageLevelToShow are stored. indentBefore is
		/// applied before the line is written and indentAfter after it, so matching positive and
		/// negative values open and close nested blocks. A hidden message also leaves the indent
		/// unchanged.
		/// </summary>
		public void Msg(int level, string s, int indentBefore, int indentAfter) {
			if (this.messageLevelToShow >= level) {
				this.indentLevel = this.indentLevel + indentBefore;
				this.buildPlanDescription.Add(new String(' ', this.indentLevel * 2) + s);
				this.indentLevel = this.indentLevel + indentAfter;
			}
		}
		/// <summary>
		/// consoleIndentLevel is not set in the constructors, so it starts at 0. The one-argument
		/// constructor sets consoleLevelToShow to 0, so only messages of level 0 or lower are
		/// printed.
		/// </summary>
		public void ConsoleMsg(int level, string s, int indentBefore, int indentAfter) {
			if (this.consoleLevelToShow >= level) {
				this.consoleIndentLevel = this.consoleIndentLevel + indentBefore;
				Console.WriteLine(new String(' ', this.consoleIndentLevel * 2) + s);
				this.consoleIndentLevel = this.consoleIndentLevel + indentAfter;
			}
		}
		/// <summary>
		/// The header adds 4 to the indent, "Sources:" adds 2 and the closing line removes 6, so
		/// the indent ends where it began. Each console echo indents by 2 and then restores it.
		/// objsBuilt is incremented even when the level hides every message.
		/// </summary>
		public void MsgBuildPlan(string name, ArrayList sourcesToInclude) {
			Msg(1, "** Build plan for " + name + " =======================", 0, 4);
			Msg(1, "Sources: ", 0, 2);
			foreach (string m in sourcesToInclude) {
				Msg(1, m, 0, 0);
				ConsoleMsg(1, m, 2, -2);
			}
			Msg(1, "** End build plan for " + name + " ===================", -6, 0);
			this.objsBuilt++;
		}

		public void ExplainToFile(string path) {
			// The append flag is false, so an existing file is overwritten.
			StreamWriter file = new StreamWriter(path, false);
			foreach(string line in this.buildPlanDescription) {
				file.WriteLine(line);
			}
			file.WriteLine("Summary ==================================");
			file.WriteLine("State files loaded\t:" + this.stateLoadCount);
			file.WriteLine("Objs built\t\t\t:" + this.objsBuilt);
			file.Close();
		}
	}

	public class MainInfoStore {
		Hashtable mains;
		public MainInfoStore(short modelNo, string mmPath) {
			mains = new Hashtable();
			// The parts are joined by plain concatenation, so mmPath must already end with a
			// separator; for example "C:\m\" and 5 give "C:\m\MM5.ari". When the file is missing,
			// the store stays empty and every lookup returns false.
			string mmFile = mmPath + "MM" + modelNo + ".ari";
			if (!File.Exists(mmFile))
				return;
			StringCollection mmpgms = new StringCollection();
			StreamReader mmReader = new StreamReader(mmFile);
			String line;
			while ((line = mmReader.ReadLine()) != null) {
				if (line.Trim().StartsWith("pgm_main_i"))
					mmpgms.Add(line);
			}
			mmReader.Close();
			SReader reader = new SReader();
			reader.LoadStringCollection(mmpgms);
			ArrayList arrays = reader.Parse();
			foreach (ArrayList array in arrays) {
				// Each parsed entry is cast on the assumption that element 0 is the call head and
				// elements 1 and 2 are the class name and the id.
				if ((string) array[0] == "pgm_main_i(") {
					this.mains[mainId((string) array[1], (string) array[2])] = true;
				}
			}
		}

		/// <summary>
		/// The id is trimmed and zero-padded on the left to 4 characters, so "trn" with " 7" gives
		/// "trn0007". Longer ids are kept as they are.
		/// </summary>
		string mainId(string clsName, string id) {
			return clsName + id.Trim().PadLeft(4, '0');
		}
		public bool IsMainObjectByClassId(string clsNum, string id) {
			if (this.mains.Contains(mainId(convertClsNumToClsName(clsNum), id)))
				return true;
			return false;
		}
		public bool IsMainObjectByTypeId(string clsName, string id) {
			if (this.mains.Contains(mainId(clsName, id)))
				return true;
			return false;
		}
		private string convertClsNumToClsName(string clsNum) {
			switch (clsNum) {
				case "0" :
					return "trn";
				case "1" :
					return "proc";
				case "2" :
					return "rpt";
				case "13" :
					return "wbp";
				case "4" :
					return "scr";
			}
			// Unlisted numbers map to an empty prefix, so the lookup then uses only the padded id.
			return "";
		}
	}

	public abstract class GxBaseBuilder {
		public enum BUILD_TYPE {RESOURCE, ASSEMBLY};
		ListDictionary vars;

		string args;
		string compilerpath;

		string mainsourcefile;
		short trace;

		public GxBaseBuilder() {
			this.args = "";
			this.vars = new ListDictionary();
			this.mainsourcefile = "";
		}

		public void SetArgs(string value) {
			this.args = value;
		}

		public void SetCompilerPath(string compiler) {
			this.compilerpath = Path.GetDirectoryName(compiler);
		}

		public void SetMainSourceFile(string value) {
			this.mainsourcefile = value;
		}

		public void SetTrace(short value) {
			this.trace = value;
		}

		public virtual ItemCollection GetBuildList() {
			return new ItemCollection();
		}
		public virtual ItemCollection GetSortedBuildList() {
			return new ItemCollection();
		}
		public virtual ItemCollection GetResBuildList() {
			return new ItemCollection();
		}
		public virtual ItemCollection GetRuntimeBuildList() {
			return new ItemCollection();
		}


		/// <summary>
		/// The default returns false, so an existing target is never rebuilt unless a subclass
		/// overrides this.
		/// </summary>
		public virtual bool ToBuild(string st) {
			return false;
		}

		public void CompileAll() {
			DateTime start = new DateTime();
			DateTime end = new DateTime();

			try {
				BeforeCompile();
			} catch (Exception ex) {
				Console.WriteLine("Before compile error: " + ex.Message);
				return;
			}
			if (this.trace > 0)
				start = DateTime.Now;

			// catchError is false for resources, so an exception here propagates out of CompileAll
			// and AfterCompile is skipped.
			bool result = CompileCollection(GetResBuildList(), BUILD_TYPE.RESOURCE, false);

			result &= CompileCollection(GetBuildList(), BUILD_TYPE.ASSEMBLY, true);

			result &= CompileCollection(GetSortedBuildList(), BUILD_TYPE.ASSEMBLY, true);

			result &= BuildRspsAndCompileCollection(GetRuntimeBuildList());
			if (this.trace > 0)
				end = DateTime.Now;

			if (result) {
				AfterCompile();
			}
			else if (mainsourcefile.Trim().Length > 0 && File.Exists(mainsourcefile)) {
				File.SetLastWriteTime(mainsourcefile, DateTime.Now + new TimeSpan(0, 0, 1));
			}
			if (this.trace > 0) {
				// start and end are only set when trace is positive, so the duration is only
				// meaningful in that case.
				TimeSpan duration = end - start;
				Console.WriteLine("End building " + mainsourcefile + ". Elapsed time: " + duration.ToString());
			}
		}

		private bool CompileCollection(NameValueCollection coll, BUILD_TYPE type, bool catchError) {
			bool result = true;
			String target, source;
			foreach (String key in coll.Keys) {
				target = key;
				source = coll.Get(key);
				try {
					result &= CompileItem(target, source, type);
				} catch (Exception e) {
					Console.WriteLine("Error:" + e.Message);
					// With catchError set, one failing item marks the result false but the
					// remaining items are still compiled.
					if (catchError)
						result = false;
					else
						throw e;
				}
			}
			return result;
		}

		private bool CompileCollection(ArrayList coll, BUILD_TYPE type, bool catchError) {
			bool result = true;
			String target, source;
			foreach (ItemToBuild item in coll) {
				target = item.target;
				source = item.source;
				try {
					result &= CompileItem(target, source, type);
				} catch (Exception e) {
					Console.WriteLine("Error:" + e.Message);
					if (catchError)
						result = false;
					else
						throw e;
				}
			}
			return result;
		}

		/// <summary>
		/// Runtime items are built through an AssemblyBuilder using the bare object name. Any
		/// target containing ".exe" anywhere produces an exe, and everything else produces a
		/// library. Errors are always caught and counted as failure.
		/// </summary>
		private bool BuildRspsAndCompileCollection(ArrayList coll) {
			bool result = true;
			String target, source;

			AssemblyBuilder builder = new AssemblyBuilder(this.vars, 15, this.trace, 0, false);
			foreach (ItemToBuild item in coll) {
				target = item.target;
				source = item.source;
				try {
					string outputType;
					if (target.IndexOf(".exe") != -1) {
						outputType = "exe";
					}
					else {
						outputType = "library";
					}
					result &= builder.Build(this.extractObjName(source), outputType);
				} catch (Exception e) { 
					Console.WriteLine("Error:" + e.Message + Environment.NewLine + e.StackTrace);
					result = false;
				}
			}
			if (this.trace > 0)
				builder.Monitor.ExplainToFile("runtimeBuildTrace.txt");
			return result;
		}

		/// <summary>
		/// The directory and the last extension are stripped: "C:\a\Foo.cs" gives "Foo", and
		/// "x.y.z" gives "x.y".
		/// </summary>
		private string extractObjName(string name) {
			string objName;
			int position = name.LastIndexOf("\\");
			if (position >= 0) {
				objName = name.Substring(position + 1);
			}
			else {
				objName = name;
			}
			int pos = objName.LastIndexOf('.');
			if (pos >= 0)
				objName = objName.Substring(0, pos);
			return objName;
		}

		/// <summary>
		/// For an existing target, success requires its write time to advance after a rebuild, and
		/// a target that needs no rebuild counts as success. A missing target succeeds only if it
		/// exists afterwards. The compiler's exit code is not consulted.
		/// </summary>
		private bool CompileItem(string targetItem, string sourceItem, BUILD_TYPE type) {
			bool result = true;
			if (File.Exists(targetItem)) {
				DateTime before = File.GetLastWriteTime(targetItem);
				if (ToBuild(targetItem)) {
					if (type == BUILD_TYPE.ASSEMBLY)
						compileRsp(sourceItem, targetItem);
					else
						compileResource(sourceItem, targetItem);
					DateTime after = File.GetLastWriteTime(targetItem);
					result = result && (after > before);
				}
			}
			else {
				if (type == BUILD_TYPE.ASSEMBLY)
					compileRsp(sourceItem, targetItem);
				else
					compileResource(sourceItem, targetItem);
				result = result && File.Exists(targetItem);
			}
			return result;
		}

		public virtual void AfterCompile() {
		}

		public virtual void BeforeCompile() {
		}

		private int compileRsp(string rsp, string target) {
			Console.WriteLine("Building " + target);
			// The response file is passed with the @ prefix after the stored args, with csc
			// resolved through getenv.
			return Utils.ExecuteAndWait(this.getenv("csc"), this.args + " @\"" + rsp + "\"", ".");
		}

		private void compileResource(string fileName, string target) {
			Console.WriteLine("Building " + target);
			// The output directory is created first so the compiler can write the target.
			if (!Directory.Exists(Path.GetDirectoryName(target)))
				Directory.CreateDirectory(Path.GetDirectoryName(target));
			String f = Path.GetFileName(fileName);
			// Only the bare file name is passed, so the source is resolved against the working
			// directory. The generated file is deleted afterwards, and any deletion failure is
			// ignored.
			string resBuilder = ResourceBuilder.Build(f, Path.GetFileNameWithoutExtension(f) + ".resources");
			Utils.ExecuteAndWait(this.getenv("csc"), "/res:\"" + resBuilder + "\" /t:library /out:\"" + target + "\"", ".");
			try {
				File.Delete(resBuilder);
			} catch {
			}
		}

		public bool checkTime(string target, string dep) {
			if (!File.Exists(dep))
				throw new Exception("Build error for target " + target + ": " + dep + " does not exist.");
			// A missing target has the earliest possible write time, so it always counts as out of
			// date. A missing dependency throws instead.
			if (File.GetLastWriteTime(target) < File.GetLastWriteTime(dep))
				return true;
			return false;
		}

		public int exec(string file, string args, string wd) {
			return Utils.ExecuteAndWait(file, args, wd);
		}

		public string getenv(string name) {
			// Loaded variables take precedence over environment variables of the same name.
			if (vars.Contains(name))
				return (string) this.vars[name];
			return Environment.GetEnvironmentVariable(name);
		}

		public void LoadVariables(string[] args) {
			int pos;
			foreach (string v in args) {
				// Each entry is split at its first "=", so "csc=a=b" yields key "csc" and value
				// "a=b". Entries without "=" are ignored, and a repeated key makes
				// ListDictionary.Add throw.
				pos = v.IndexOf("=");
				if (pos != -1)
					this.vars.Add(v.Substring(0, pos), v.Substring(pos + 1, v.Length - pos - 1));
			}
		}
	}
}
