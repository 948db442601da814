using System;
using System.IO;
using System.Xml;

/// <summary>
/// Mono keeps each key of a MONO_REGISTRY_PATH folder as a lower-case folder under its hive's
/// folder (LocalMachine, ClassesRoot), and the key's values in its values.xml; keys without a hive
/// are HKLM's. The tests seed and read the registry of
/// a child process's own folder this way, so no test touches the registry of the test process.
/// </summary>
public static class RegistryFiles
{
	public static string KeyDir(string registryDir, string key)
	{
		return KeyDir(registryDir, "LocalMachine", key);
	}

	public static string KeyDir(string registryDir, string hive, string key)
	{
		return Path.Combine(Path.Combine(registryDir, hive), key.ToLowerInvariant().Replace('\\', Path.DirectorySeparatorChar));
	}

	public static bool KeyExists(string registryDir, string key)
	{
		return Directory.Exists(KeyDir(registryDir, key));
	}

	/// <summary>
	/// The value's data as text, or null when the key or the value is missing.
	/// </summary>
	public static string Value(string registryDir, string key, string name)
	{
		string typed = TypedValue(registryDir, key, name);
		return typed == null ? null : typed.Substring(typed.IndexOf(':') + 1);
	}

	/// <summary>
	/// "type:text" of the value (e.g. "int:1"), or null when the key or the value is missing.
	/// </summary>
	public static string TypedValue(string registryDir, string key, string name)
	{
		string file = Path.Combine(KeyDir(registryDir, key), "values.xml");
		if (!File.Exists(file))
			return null;
		XmlDocument doc = new XmlDocument();
		doc.Load(file);
		foreach (XmlNode node in doc.DocumentElement.SelectNodes("value"))
		{
			if (((XmlElement)node).GetAttribute("name") == name)
				return ((XmlElement)node).GetAttribute("type") + ":" + node.InnerText;
		}
		return null;
	}

	/// <summary>
	/// Adds a string or int value to the key, creating the key.
	/// </summary>
	public static void SetValue(string registryDir, string key, string name, object data)
	{
		string dir = KeyDir(registryDir, key);
		Directory.CreateDirectory(dir);
		string file = Path.Combine(dir, "values.xml");
		XmlDocument doc = new XmlDocument();
		if (File.Exists(file))
			doc.Load(file);
		else
			doc.LoadXml("<values/>");
		XmlElement value = doc.CreateElement("value");
		value.SetAttribute("name", name);
		value.SetAttribute("type", data is int ? "int" : "string");
		value.InnerText = data.ToString();
		doc.DocumentElement.AppendChild(value);
		doc.Save(file);
	}
}
