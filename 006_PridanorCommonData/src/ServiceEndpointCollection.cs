using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Pridanor.Common.Data
{
    /// <summary>
    /// Class to deal with a collection assigned to an <see cref="UtilitiesContext"/>
    /// </summary>
    public class ServiceEndpointCollection
    {
        #region Fields

        private Dictionary<string /*uniqueName*/, ServiceEndpointData> m_endPoints;

        #endregion

        #region Properties

        /// <summary>
        /// List of all the endpoints stored within the context
        /// </summary>
        public IEnumerable<ServiceEndpointData> Endpoints { get { return m_endPoints.Values; } }

        /// <summary>
        /// Does the same thing as <see cref="Endpoints"/> but only returns those that are
        /// user-accessable.
        /// </summary>
        public IEnumerable<ServiceEndpointData> DisplayableEndpoints
        {
            get
            {
                return m_endPoints.Where(pair => pair.Value.UserSelectable)
                                  .Select(pair => pair.Value);
            }
        }

        /// <summary>
        /// Retrieve a endpoint by their lookup key.  Set index operator creates the end point if it
        /// does not exist.  If it does exist, then it replaces the current value at the location.
        /// 
        /// Function defines the get behavior of the indexer, which throws an exception if item is missing.
        /// </summary>
        public ServiceEndpointData this[string key]
        {
            get
            {
                if (m_endPoints.ContainsKey(key))
                {
                    return m_endPoints[key];
                }
                else
                {
                    throw new KeyNotFoundException("failed to find key: " + key);
                }
            }

            set
            { 
                m_endPoints[key] = value; 
            }
        }

        #endregion

        #region Constructors

        public ServiceEndpointCollection()
        {
            m_endPoints = new Dictionary<string,ServiceEndpointData>();
        }

        public ServiceEndpointCollection(IEnumerable<XElement> endPointsXml)
        {
            m_endPoints = new Dictionary<string, ServiceEndpointData>();

            foreach (XElement xml in endPointsXml)
            {
                var endPoint = new ServiceEndpointData(xml);

                m_endPoints.Add(endPoint.Name, endPoint);
            }
        }

        #endregion

        #region Member Functions

        /// <summary>
        /// Add a new element specifying a key.
        /// If key is not specified, then endpoint.Name is used.
        /// </summary>
        public bool TryAdd(ServiceEndpointData endPoint, string key = null)
        {
            key = key ?? endPoint.Name;

            if (m_endPoints.ContainsKey(key))
            {
                return false;
            }

            m_endPoints[key] = endPoint;
            return true;
        }

        /// <summary>
        /// Does the collection contain a unique key?
        /// </summary>
        public bool Contains(string key)
        {
            return m_endPoints.ContainsKey(key);
        }

        /// <summary>
        /// Does the collection contain a specific endpoint?
        /// </summary>
        public bool Contains(ServiceEndpointData endPoint)
        {
            return m_endPoints.ContainsKey(endPoint.Name);
        }
        #endregion
    }
}
