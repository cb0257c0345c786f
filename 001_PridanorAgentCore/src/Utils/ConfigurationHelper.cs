/*
 * Reads and writes settings kept as appSettings add elements, either through the .NET
 * configuration system or by editing the XML file directly. The XML helpers each load the file
 * fresh, find an add element by its key attribute, change it and save the whole file back, so each
 * call is one read-modify-write. Values read as numbers go through int.Parse, so a missing or
 * non-numeric value throws.
 */
using System.Configuration;
using System.IO;
using System.Xml;

namespace Pridanor.Agent.Core.Utils
{
	public class ConfigurationHelper
	{
		public static readonly string APP_CONFIG_FILE_NAME = "Pridanor.Uploader.config";

		public static int GetValue(string filePath, string key)
		{
			// Read keywords from config file
			Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			// Points the executable's appSettings at the given file and saves that change to the
			// executable's own configuration before the reread below.
			configuration.AppSettings.File = filePath;
			configuration.Save(ConfigurationSaveMode.Modified);

			// Without the refresh, ConfigurationManager would return the cached appSettings from
			// before the redirect.
			ConfigurationManager.RefreshSection("appSettings");
			return int.Parse(ConfigurationManager.AppSettings[key]);
 		}

		public static Configuration GetAllUserConfiguration(string sharedDir)
		{
			// For example, a shared directory D:\Shared resolves to D:\Shared\Pridanor\Web
			// Uploader\Pridanor.Uploader.config.
			var configFilePath = Path.Combine(sharedDir, "Pridanor", "Web Uploader", ConfigurationHelper.APP_CONFIG_FILE_NAME);

			//Read keywords from config file
			ExeConfigurationFileMap map = new ExeConfigurationFileMap();
			map.ExeConfigFilename = configFilePath;

			return ConfigurationManager.OpenMappedExeConfiguration(map,
				ConfigurationUserLevel.None);
		}

		public static int GetConfigValue(string filePath, string key)
		{
			XmlDocument xDoc = ConfigurationHelper.LoadConfig(filePath);
			// A missing key makes FindKeyNode return null, so this line throws rather than
			// returning a default.
			var val = ConfigurationHelper.FindKeyNode(xDoc, key).Attributes["value"].Value.ToString();
			return int.Parse(val);
		}

		public static void SetConfigValue(string filePath, string key, string value)
		{
			XmlDocument xDoc = ConfigurationHelper.LoadConfig(filePath);
			ConfigurationHelper.FindKeyNode(xDoc, key).Attributes["value"].Value = value;
			xDoc.Save(filePath);
		}

		public static void AddConfigKey(string filePath, string key, string value)
		{
			XmlDocument xDoc = ConfigurationHelper.LoadConfig(filePath);
			XmlElement xElement = xDoc.CreateElement("add");
			xElement.SetAttribute("key", key);
			xElement.SetAttribute("value", value);
			// The XPath is relative to the document node, so it finds appSettings only when that
			// is the root element; an existing entry with the same key is not checked for.
			xDoc.SelectSingleNode("appSettings").AppendChild(xElement);
			xDoc.Save(filePath);
		}

		public static void DeleteConfigKey(string filePath, string key)
		{
			XmlDocument xDoc = ConfigurationHelper.LoadConfig(filePath);
			XmlNode node = ConfigurationHelper.FindKeyNode(xDoc, key);
			if(node == null)
			{
				return;
			}
			node.ParentNode.RemoveChild(node);
			xDoc.Save(filePath);
		}

		private static XmlNode FindKeyNode(XmlDocument xDoc, string key)
		{
			// Returns the first add element under any appSettings element whose key matches
			// exactly, case-sensitively.
			foreach (XmlNode node in xDoc.SelectNodes("//appSettings/add"))
			{
				XmlAttribute keyAttribute = node.Attributes?["key"];
				if (keyAttribute != null && keyAttribute.Value == key)
				{
					return node;
				}
			}
			return null;
		}

		private static XmlDocument LoadConfig(string filePath)
		{
			XmlDocument xDoc = new ConfigXmlDocument();
			// With no resolver, external entities and DTDs referenced by the file are not fetched.
			xDoc.XmlResolver = null;
			xDoc.Load(filePath);
			return xDoc;
		}
	}
}
