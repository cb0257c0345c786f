/*
 * Builds a service endpoint description from an XML element. The constructor reads the element's
 * attributes, collects each ENDPOINT child's name and value into a sorted lookup, and builds one
 * nested instance per DistributorServices child through the same constructor. The URL properties
 * and GetUrl then read from that lookup, and outside code cannot change any value after
 * construction.
 */
namespace Pridanor.Common.Data
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Linq;

	public class ServiceEndpointData
	{
		private string m_name;
		private string m_description;
		private string m_distributor;
		private bool m_userSelectable;
		private bool m_useDefault;
		private bool m_enabled;
		private List<ServiceEndpointData> m_distributorEndpoint;
		/// <summary>
		/// Endpoint URLs keyed by the ENDPOINT name attribute. Keys are unique and case-sensitive,
		/// so an entry named "login" does not satisfy LoginURL.
		/// </summary>
		private SortedList<string, string> m_list;

		public string Name
		{
			get { return this.m_name; }
			protected set { this.m_name = value; }
		}

		public string Description
		{
			get { return this.m_description; }
			protected set { this.m_description = value; }
		}

		public string Distributor
		{
			get { return this.m_distributor; }
			protected set { this.m_distributor = value; }
		}

		public bool UserSelectable
		{
			get { return this.m_userSelectable; }
			protected set { this.m_userSelectable = value; }
		}

		public bool UseDefault
		{
			get { return this.m_useDefault; }
			protected set { this.m_useDefault = value; }
		}

		public bool Enabled
		{
			get { return this.m_enabled; }
			protected set { this.m_enabled = value; }
		}

		/// <summary>
		/// Each URL property looks up one fixed key through GetUrl and is null when the element had
		/// no ENDPOINT of that name.
		/// </summary>
		public string LoginURL
		{
			get { return this.GetUrl("Login"); }
		}

		public string SessionURL
		{
			get { return this.GetUrl("Session"); }
		}

		public string UserURL
		{
			get { return this.GetUrl("User"); }
		}

		public string TraceURL
		{
			get { return this.GetUrl("Trace"); }
		}

		public string EventLogURL
		{
			get { return this.GetUrl("EventLog"); }
		}

		public string ServicesURL
		{
			get { return this.GetUrl("Services"); }
		}

		public string DataSyncURL
		{
			get { return this.GetUrl("DataSync"); }
		}

		public List<ServiceEndpointData> DistributorEndpoint
		{
			get { return this.m_distributorEndpoint; }
			private set { this.m_distributorEndpoint = value; }
		}

		/// <summary>
		/// Returns null rather than throwing when the key is absent.
		/// </summary>
		public string GetUrl(string name)
		{
			string targetUrl;
			if (this.m_list.TryGetValue(name, out targetUrl))
			{
				return targetUrl;
			}

			return null;
		}

		public ServiceEndpointData(XElement source)
		{
			// The name and desc attributes are required: if one is missing, Attribute returns null
			// and the Value access throws.
			this.Name = source.Attribute("name").Value;
			this.Description = source.Attribute("desc").Value;

			// dist is optional; without it, Distributor is an empty string, not null.
			if (source.Attributes().ToList().Exists((XAttribute a) => { return a.Name == "dist"; } ))
			{
				this.Distributor = source.Attribute("dist").Value;
			}
			else
			{
				this.Distributor = string.Empty;
			}

			// An absent flag stays false. A present value must be accepted by Convert.ToBoolean,
			// such as "true" or "False"; otherwise a FormatException propagates.
			XAttribute useSelectAttribute = source.Attribute("userSelectable");
			if (useSelectAttribute != null)
			{
				this.UserSelectable = Convert.ToBoolean(useSelectAttribute.Value);
			}

			XAttribute useDefaultAttribute = source.Attribute("useDefault");
			if (useDefaultAttribute != null)
			{
				this.UseDefault = Convert.ToBoolean(useDefaultAttribute.Value);
			}

			this.m_list = new SortedList<string, string>();
			var endpoints = source.Elements("ENDPOINT").Select( element => { return element; } );

			// SortedList.Add throws ArgumentException on a repeated key, for example two ENDPOINT
			// elements both named Login. That exception is rewrapped with this endpoint's name.
			try
			{
				foreach (var node in endpoints)
				{
					this.m_list.Add(node.Attribute("name").Value, node.Attribute("value").Value);
				}
			}
			catch (ArgumentException e)
			{
				throw new PridaNorException(string.Format("Duplicate service endpoint \"{0}\", please ensure endpoints are each set with a unique name", this.Name), e);
			}

			this.DistributorEndpoint = new List<ServiceEndpointData>();
			var distributorEndpoints = source.Elements("DistributorServices");

			// Each nested distributor needs its own name and desc, and it may contain further
			// DistributorServices.
			foreach (var node in distributorEndpoints)
			{
				ServiceEndpointData distributor = new ServiceEndpointData(node);
				this.DistributorEndpoint.Add(distributor);
			}
		}
	}
}
