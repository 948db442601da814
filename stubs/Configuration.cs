/*
 * Stands in for project configurations as property groups of the project file, matched by
 * configuration and platform names; each configuration exposes only OutputPath and
 * RegisterForComInterop.
 */
using System;
using System.Collections;
using System.Xml;

namespace VSStandIn
{
	/// <summary>
	/// Stands in for a project's configuration manager (EnvDTE.ConfigurationManager). The active
	/// configuration is the one named like the solution's active configuration.
	/// </summary>
	public class ConfigurationManager : EnvDTE.ConfigurationManager
	{
		private VSStandIn.Project project;

		public ConfigurationManager(VSStandIn.Project project)
		{
			this.project = project;
		}

		public int Count { get { return project.Configurations().Count; } }

		public EnvDTE.Configuration ActiveConfiguration
		{
			get
			{
				ArrayList list = project.Configurations();
				foreach (VSStandIn.Configuration configuration in list)
				{
					// Matches on the configuration name only, ignoring the platform and the
					// solution's per-project mapping that Visual Studio applies; with no match the
					// first configuration is returned, and an empty list throws.
					if (configuration.ConfigurationName == project.DTE.Solution.SolutionBuild.ActiveConfiguration.Name)
						return configuration;
				}
				return (EnvDTE.Configuration)list[0];
			}
		}

		/// <summary>
		/// index is a 1-based number or a configuration name, counted among the configurations of
		/// the given platform.
		/// </summary>
		public EnvDTE.Configuration Item(object index, string Platform)
		{
			ArrayList list = new ArrayList();
			foreach (VSStandIn.Configuration configuration in project.Configurations())
			{
				if (configuration.PlatformName == Platform)
					list.Add(configuration);
			}
			if (index is int && (int)index >= 1 && (int)index <= list.Count)
				return (EnvDTE.Configuration)list[(int)index - 1];
			foreach (VSStandIn.Configuration configuration in list)
			{
				if (configuration.ConfigurationName == Convert.ToString(index))
					return configuration;
			}
			throw new ArgumentException("Value does not fall within the expected range.");
		}

		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public object Parent { get { throw new NotImplementedException(); } }
		public object ConfigurationRowNames { get { throw new NotImplementedException(); } }
		public object PlatformNames { get { throw new NotImplementedException(); } }
		public object SupportedPlatforms { get { throw new NotImplementedException(); } }
		public System.Collections.IEnumerator GetEnumerator() { throw new NotImplementedException(); }
		public EnvDTE.Configurations ConfigurationRow(string Name) { throw new NotImplementedException(); }
		public EnvDTE.Configurations AddConfigurationRow(string NewName, string ExistingName, bool Propagate) { throw new NotImplementedException(); }
		public void DeleteConfigurationRow(string Name) { throw new NotImplementedException(); }
		public EnvDTE.Configurations Platform(string Name) { throw new NotImplementedException(); }
		public EnvDTE.Configurations AddPlatform(string NewName, string ExistingName, bool Propagate) { throw new NotImplementedException(); }
		public void DeletePlatform(string Name) { throw new NotImplementedException(); }
	}

	/// <summary>
	/// Stands in for one project configuration (EnvDTE.Configuration): a property group of the
	/// project file. Its properties are OutputPath and RegisterForComInterop.
	/// </summary>
	public class Configuration : EnvDTE.Configuration
	{
		private string name;
		private string platform;
		private XmlElement group;

		public Configuration(string name, string platform, XmlElement group)
		{
			this.name = name;
			this.platform = platform;
			this.group = group;
		}

		public string ConfigurationName { get { return name; } }
		public string PlatformName { get { return platform; } }

		public EnvDTE.Properties Properties
		{
			get
			{
				// A Visual Studio configuration has many more properties; here only these two
				// exist, both backed by the project file's property group.
				VSStandIn.Properties properties = new VSStandIn.Properties();
				properties.Add(new VSStandIn.Property("OutputPath", group, "OutputPath", String.Empty));
				properties.Add(new VSStandIn.Property("RegisterForComInterop", group, "RegisterForComInterop", false));
				return properties;
			}
		}

		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public EnvDTE.ConfigurationManager Collection { get { throw new NotImplementedException(); } }
		public EnvDTE.vsConfigurationType Type { get { throw new NotImplementedException(); } }
		public object Owner { get { throw new NotImplementedException(); } }
		public bool IsBuildable { get { throw new NotImplementedException(); } }
		public bool IsRunable { get { throw new NotImplementedException(); } }
		public bool IsDeployable { get { throw new NotImplementedException(); } }
		/// <summary>
		/// The project system's object for the configuration (a C++ project's VCConfiguration):
		/// here the configuration itself.
		/// </summary>
		public object Object { get { return this; } }
		object EnvDTE.Configuration.get_Extender(string ExtenderName) { throw new NotImplementedException(); }
		public object ExtenderNames { get { throw new NotImplementedException(); } }
		public string ExtenderCATID { get { throw new NotImplementedException(); } }
		public EnvDTE.OutputGroups OutputGroups { get { throw new NotImplementedException(); } }
	}
}
