using System.Configuration;
using System.Xml;

namespace Pridanor.Common
{
    /// <summary>
    /// Customised handler of our custom configuration sections
    /// </summary>
    public class XmlConfigurationSectionHandler : IConfigurationSectionHandler
    {
        /// <summary>
        /// Create
        /// passes through the whoile structure as is
        /// </summary>
        /// <param name="parent">parent</param>
        /// <param name="configContext">context</param>
        /// <param name="section">the current XML section that needs to be copied</param>
        /// <returns>The whole XML XmlNode structure</returns>
        public object Create(object parent, object configContext, XmlNode section)
        {
            // The section node is returned as is, not parsed or copied, and parent and
            // configContext are ignored, so the caller gets the raw XML and must interpret it
            // itself.
            return section;
        }
    }
}
