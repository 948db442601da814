using System;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Runs the built programs as a user runs them: under Mono, with MONO_IOMAP=all, a registry
/// folder of the test's own and no display, so a path that shows a message box fails instead of
/// waiting for a click.
/// </summary>
public static class TestHost
{
	public static string BinDir
	{
		// Not Assembly.Location: xunit runs a shadow copy that holds the test assembly alone.
		get { return AppDomain.CurrentDomain.BaseDirectory; }
	}

	public static string NewFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>
	/// Mono reads MONO_REGISTRY_PATH once, at the process's first registry use, so every test that
	/// uses the registry in this process shares one folder: the one already set, or a new one.
	/// </summary>
	public static void ShareRegistry()
	{
		if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
	}

	/// <summary>
	/// Starts BinDir\exe with the arguments; returns the exit code and puts what it printed
	/// (standard output, then standard error) into output.
	/// </summary>
	public static int Run(string exe, string registryDir, out string output, params string[] args)
	{
		ProcessStartInfo info = new ProcessStartInfo("mono");
		string line = "\"" + Path.Combine(BinDir, exe) + "\"";
		foreach (string arg in args)
			line += " \"" + arg + "\"";
		info.Arguments = line;
		info.UseShellExecute = false;
		info.RedirectStandardOutput = true;
		info.RedirectStandardError = true;
		info.EnvironmentVariables["MONO_IOMAP"] = "all";
		info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registryDir;
		// Mono keeps HKCU under $HOME/.mono/registry, not under MONO_REGISTRY_PATH.
		info.EnvironmentVariables["HOME"] = registryDir;
		info.EnvironmentVariables.Remove("DISPLAY");
		using (Process process = Process.Start(info))
		{
			string stdout = process.StandardOutput.ReadToEnd();
			string stderr = process.StandardError.ReadToEnd();
			if (!process.WaitForExit(120000))
			{
				process.Kill();
				throw new TimeoutException(exe + " did not end.");
			}
			output = stdout + stderr;
			return process.ExitCode;
		}
	}
}
