using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

namespace Pridanor.Receiver.Secure.FirmwareUpdate
{
    /// <summary>
    /// This class represents the image of an Firmware Update - that is all the assemblies and configuration needed to 
    /// update the receiver firmware
    /// </summary>
    public class FirmwareImage
    {
        #region fields

        private const string RootElementName = "FirmwareImage";
        private const string AssembliesElementName = "Assemblies";
        private const string FirmwareHeaderElementName = "FirmwareHeader";
        private readonly Dictionary<string, string> _header;
        private readonly List<FirmwareAssembly> _assemblies;

        #endregion

        #region properties

        /// <summary>
        /// The header of the firmware package, it has all the details that describe the package
        /// </summary>
        public Dictionary<string, string> Header { get { return _header; } }

        #endregion properties

        #region constructors/destructors

        /// <summary>
        /// Constructs a firmware image from a file that contains the firmware update image. Throws a PridanorException on errors
        /// </summary>
        /// <param name="file">A file</param>
        public FirmwareImage(string file)
        {
            _header = new Dictionary<string, string>();
            _assemblies = new List<FirmwareAssembly>();

            XmlDocument doc = ReceiverApiHelpers.LoadXmlFromFileNoDtdProcessing(file);

            Header.Clear();
            foreach (XmlAttribute attrib in
                doc.SelectSingleNode(string.Format("{0}/{1}", RootElementName, FirmwareHeaderElementName)).Attributes)
            {
                Header[attrib.Name] = attrib.Value;
            }

            //build the list of assemblies
            foreach (string assembly in System.Enum.GetNames(typeof(FirmwareAssemblyType)))
            {
                XmlNode assemblyNode = doc.SelectSingleNode(
                    string.Format("{0}/{1}/{2}", RootElementName, AssembliesElementName, assembly));
                FirmwareAssembly fwAssembly = new FirmwareAssembly(
                    (FirmwareAssemblyType)System.Enum.Parse(
                        typeof(FirmwareAssemblyType),
                        assembly,
                        true),
                    assemblyNode);
                _assemblies.Add(fwAssembly);
            }
        }

        #endregion constructors/destructors

        #region public methods

        /// <summary>
        /// Gets an assembly of the specified type from the FirmwareImage
        /// </summary>
        /// <param name="type">the FirmwareAssemblyType of assembly to get</param>
        /// <returns>a FirmwareAssembly object</returns>
        /// <exception cref="PridanorException">PridanorException thrown if the requested assembly is not known</exception>
        public FirmwareAssembly GetAssembly(FirmwareAssemblyType type)
        {
            var assemblies = _assemblies.Where(item => item.AssemblyType == type).ToList();
            if ((null == assemblies) || (assemblies.Count == 0))
            {
                throw new PridanorException("Attempted to get unknown firmware assembly");
            }

            return assemblies[0];
        }   //end GetAssembly()

        /// <summary>
        /// Tests if the specified assembly image is included in the firmware image
        /// </summary>
        /// <param name="type">the type of assembly image to look for</param>
        /// <returns>true if the assemblies of that type are included in the firwmare image, otherwise false</returns>
        public bool HasAssembly(FirmwareAssemblyType type)
        {
            bool result;

            try
            {
                GetAssembly(type);
                result = true;
            }
            catch (PridanorException)
            {
                result = false;
            }

            return result;
        }   //end HasAssembly()

        /// <summary>
        /// returns all firmware assemblies present in this image.
        /// </summary>
        public IEnumerable<FirmwareAssembly> Assemblies
        {
            get { return _assemblies.ToArray(); }
        }

        #endregion
    }   //end class
}   //end namespace
