using System;
using System.Collections;
using System.Xml;

namespace VSStandIn
{
	/// <summary>
	/// Stands in for a property list of a project or configuration (EnvDTE.Properties); Item
	/// takes a 1-based number or a property name.
	/// </summary>
	public class Properties : EnvDTE.Properties
	{
		private ArrayList list = new ArrayList();

		internal void Add(VSStandIn.Property property)
		{
			list.Add(property);
		}

		public int Count { get { return list.Count; } }

		public EnvDTE.Property Item(object index)
		{
			if (index is int)
				return (EnvDTE.Property)list[(int)index - 1];
			foreach (VSStandIn.Property property in list)
			{
				if (String.Compare(property.Name, Convert.ToString(index), true) == 0)
					return property;
			}
			throw new ArgumentException("Value does not fall within the expected range.");
		}

		public object Application { get { throw new NotImplementedException(); } }
		public object Parent { get { throw new NotImplementedException(); } }
		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
		public System.Collections.IEnumerator GetEnumerator() { throw new NotImplementedException(); }
	}

	/// <summary>
	/// Stands in for one property (EnvDTE.Property): either a value worked out from the project,
	/// or an element of a property group in the project file. A missing element reads as the
	/// default; setting the value writes the element (a bool as true/false).
	/// </summary>
	public class Property : EnvDTE.Property
	{
		private string name;
		private object value;
		private XmlElement group;
		private string element;

		public Property(string name, object value)
		{
			this.name = name;
			this.value = value;
		}

		public Property(string name, XmlElement group, string element, object defaultValue)
		{
			this.name = name;
			this.group = group;
			this.element = element;
			this.value = defaultValue;
		}

		public string Name { get { return name; } }

		public object Value
		{
			get
			{
				XmlElement text = group == null ? null : VSStandIn.Project.Child(group, element);
				if (text == null)
					return value;
				if (value is bool)
					return String.Compare(text.InnerText.Trim(), "true", true) == 0;
				return text.InnerText;
			}
			set
			{
				if (group == null)
					throw new NotImplementedException();
				VSStandIn.Project.SetChild(group, element, value is bool ? ((bool)value ? "true" : "false") : Convert.ToString(value));
			}
		}

		void EnvDTE.Property.let_Value(object lppvReturn)
		{
			Value = lppvReturn;
		}

		object EnvDTE.Property.get_IndexedValue(object Index1, object Index2, object Index3, object Index4) { throw new NotImplementedException(); }
		void EnvDTE.Property.set_IndexedValue(object Index1, object Index2, object Index3, object Index4, object value) { throw new NotImplementedException(); }
		public short NumIndices { get { throw new NotImplementedException(); } }
		public object Application { get { throw new NotImplementedException(); } }
		public EnvDTE.Properties Parent { get { throw new NotImplementedException(); } }
		public EnvDTE.Properties Collection { get { throw new NotImplementedException(); } }
		public object Object { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public EnvDTE.DTE DTE { get { throw new NotImplementedException(); } }
	}
}
