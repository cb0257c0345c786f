/*
 * Wraps configuration access: raw app settings and connection strings, plus typed lookups by key,
 * one of which takes a default value to return.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace Pridanor.Common
{
    public interface IConfigProxy
    {
        NameValueCollection AppSettings             { get; set; }
        ConnectionStringSettingsCollection
            ConnectionStrings                       { get; set; }

        T   GetAppSetting<T>(string key);
        T   GetAppSetting<T>(string key, T defaultValue);
        T   GetConfigurationSetting<T>(string key);
    }
}
