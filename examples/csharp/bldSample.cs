using System;
using EldeRen.Builder;

/// <summary>
/// A build program in the generated style: its lists name what to build, and ToBuild which
/// existing targets are stale.
/// </summary>
public class bldSample : GxBaseBuilder
{
	static void Main(string[] args)
	{
		bldSample x = new bldSample();
		x.SetMainSourceFile("bldSample.cs");
		x.LoadVariables(args);
		x.CompileAll();
	}

	public override ItemCollection GetResBuildList()
	{
		ItemCollection sc = new ItemCollection();
		sc.Add("bin/messages.eng.dll", "messages.eng.txt");
		return sc;
	}

	public override ItemCollection GetBuildList()
	{
		ItemCollection sc = new ItemCollection();
		sc.Add("bin\\calcutil.dll", "calcutil.rsp");
		return sc;
	}

	public override ItemCollection GetRuntimeBuildList()
	{
		ItemCollection sc = new ItemCollection();
		sc.Add("bin\\acalc.exe", "acalc.rsp");
		return sc;
	}

	public override bool ToBuild(string obj)
	{
		if (obj == "bin/messages.eng.dll")
			return checkTime(obj, "messages.eng.txt");
		if (obj == "bin\\calcutil.dll")
			return checkTime(obj, "calcutil.cs");
		return false;
	}

	public override void AfterCompile()
	{
		Console.WriteLine("Build succeeded.");
	}
}
