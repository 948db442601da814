/*
 * Runs ObroVik.RegAddin.exe in a child process for /regasm, /r, /u and too few arguments, checking
 * what it prints and its exit code. ADXRegistry is then exercised in this process through
 * reflection, on the registry folder that ShareRegistry fixes before the first use, and each test
 * uses a fresh GUID key name so tests do not collide. Its private "keys" list is read to count the
 * levels a key walk holds open.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The registration tool (ObroVik.RegAddin): its jobs run as a user runs them, then ADXRegistry's key walk,
/// in this process's own registry folder.
/// </summary>
public class RegAddinTests
{
	const string Exe = "ObroVik.RegAddin.exe";
	/// <summary>
	/// ADXRegistry is not public, so it is fetched by name from the tool's assembly.
	/// </summary>
	static readonly Type RegistryType = typeof(ObroVik.RegAddin.ADXAddinRegistrationHelper).Assembly.GetType("ObroVik.RegAddin.ADXRegistry");

	static RegAddinTests()
	{
		// The static constructor runs before any test here, so MONO_REGISTRY_PATH is set before
		// this process first touches the registry.
		TestHost.ShareRegistry();
	}

	[Fact]
	public void TestLoadPrintsTheLoadErrorOnlyForAFileThatIsNoAssembly()
	{
		string dir = TestHost.NewFolder();
		string bad = Path.Combine(dir, "NoAssembly.dll");
		File.WriteAllText(bad, "no assembly");
		string output;
		// The exit code is ignored; only the printed load error matters.
		TestHost.Run(Exe, Path.Combine(dir, "reg"), out output, "/regasm", bad, "0");
		Assert.Contains("Invalid Image", output);
		TestHost.Run(Exe, Path.Combine(dir, "reg"), out output, "/regasm", Path.Combine(TestHost.BinDir, "ObroVik.IEWizard.dll"), "0");
		Assert.Equal("", output.Trim());
	}

	[Theory]
	[InlineData("/r")]
	[InlineData("/u")]
	public void RegisterAndUnregisterEndWhereMonoStopsInTheChildDomain(string mode)
	{
		string dir = TestHost.NewFolder();
		string output;
		int code = TestHost.Run(Exe, Path.Combine(dir, "reg"), out output, mode, Path.Combine(TestHost.BinDir, "ObroVik.IEWizard.dll"), Path.Combine(dir, "IEWizard.tlb"));
		Assert.Equal(1, code);
		Assert.Equal("The method or operation is not implemented.", output.Trim());
		Assert.False(File.Exists(Path.Combine(dir, "IEWizard.tlb")));
	}

	[Fact]
	public void TooFewArgumentsPrintTheIndexError()
	{
		string output;
		TestHost.Run(Exe, Path.Combine(TestHost.NewFolder(), "reg"), out output, "/r");
		Assert.Equal("Index was outside the bounds of the array.", output.Trim());
	}

	[Fact]
	public void OpenKeyWithAMissingLevelLeavesNoKeyAndFreesWhatWasOpened()
	{
		string name = @"SOFTWARE\SecurityTests\" + Guid.NewGuid().ToString("N");
		Registry.LocalMachine.CreateSubKey(name + @"\Present").Close();
		object reg = RegistryType.GetProperty("LocalMachine").GetValue(null, null);
		// The path has four levels (SOFTWARE, SecurityTests, the GUID, Present), matching the four
		// entries expected in keys.
		RegistryType.GetMethod("OpenKey").Invoke(reg, new object[] { name + @"\Present", false });
		// Copied because Keys returns the live list, which the next walk empties.
		ArrayList opened = new ArrayList(Keys(reg));
		Assert.Equal(4, opened.Count);

		// The Missing level makes the walk fail: CurrentKey becomes null, keys is cleared, and the
		// Present key opened earlier is disposed, so using it throws.
		RegistryType.GetMethod("OpenKey").Invoke(reg, new object[] { name + @"\Missing\Present", false });
		Assert.Null(RegistryType.GetProperty("CurrentKey").GetValue(reg, null));
		Assert.Equal(0, Keys(reg).Count);
		Assert.Throws<ObjectDisposedException>(delegate { ((RegistryKey)opened[3]).GetValueNames(); });
	}

	[Fact]
	public void CreateKeyCreatesEachLevel()
	{
		string name = @"SOFTWARE\SecurityTests\" + Guid.NewGuid().ToString("N") + @"\A\B";
		object reg = RegistryType.GetProperty("LocalMachine").GetValue(null, null);
		RegistryType.GetMethod("CreateKey").Invoke(reg, new object[] { name });
		((RegistryKey)RegistryType.GetProperty("CurrentKey").GetValue(reg, null)).SetValue("Level", 5);
		// SOFTWARE, SecurityTests, the GUID, A and B give five levels.
		Assert.Equal(5, Keys(reg).Count);
		((IDisposable)reg).Dispose();
		// The key is reopened through the process registry after Dispose, to show that the value
		// was really written.
		using (RegistryKey key = Registry.LocalMachine.OpenSubKey(name))
			Assert.Equal(5, key.GetValue("Level"));
	}

	static ArrayList Keys(object reg)
	{
		return (ArrayList)RegistryType.GetField("keys", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reg);
	}
}
