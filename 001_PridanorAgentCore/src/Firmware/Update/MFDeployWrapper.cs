using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.IO;
using Pridanor.Common;
using Microsoft.NetMicroFramework.Tools.MFDeployTool.Engine;
using Microsoft.SPOT.Debugger;
using Monitor_FlashSectorMap = Microsoft.SPOT.Debugger.WireProtocol.Commands.Monitor_FlashSectorMap;

using Pridanor.Receiver.Common;
namespace Pridanor.Agent.Core.Firmware.Update
{
    /// <summary>
    /// Device Interface wrapper around MFDeployTool.  Provides basic necessities to use the MFDeployTool
    /// code to update new database data.
    /// </summary>
    public partial class MFDeployWrapper : IDisposable
    {
        private const int DefaultMaxXferSize = 1024;

        private MFDeploy m_deploy;
        private MFDevice m_device;

        public int TinybooterMaxXferSize { get; private set; }
        public string TinybooterVersion { get; private set; }
        public bool IsMultiFlashBankSupported { get; private set; }
        public int BoardID { get; private set; }

        /// <summary>
        /// Declared in MFDevice.cs
        /// </summary>
        public event MFDevice.OnProgressHandler OnProgress
        {
            add { m_device.OnProgress += value;  }
            remove { m_device.OnProgress -= value; }
        }

        /// <summary>
        /// Indicates the Ping connection type (PingConnectionType.Bootloader or PingConnectionType.Firmware)
        /// </summary>
        public PingConnectionType ConnectionType { get { return m_connectionType; } }

        public MFDeployWrapper(int portNumber, string serialNumber)
        {
            m_syncInstance = new object();
            try
            {
                m_deploy = new MFDeploy();
                m_serial_number = serialNumber;
                MFPortDefinition port = null;
                int connectAttempts = 30;
                for (int i = 0; i < connectAttempts; ++i)
                {
                    using (var cp = portNumber == 0 ? UsbComPort.LookupPort() : UsbComPort.LookupPort(portNumber))
                    {
                        if (cp != null && cp.IsConnected)
                        {
                            port = new MFSerialPort(cp.PortName, string.Format("MFSerialPort:{0}", cp.PortName));
                        }
                    }

                    if (port != null)
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }

                if (port == null)
                {
                    throw new PridaNorException("Could not find any port for the firmware update");
                }

                // A little extra delay based on observation. On the most recent moto-phone-x device,
                // fetching version would fail due to timeout unless we had this delay.
                Thread.Sleep(2000);

                m_device = m_deploy.Connect(port);
                m_connectionType = m_device.Ping();

                int result;
                string tinybooterVersion = this.ReadAttributeFromOEMInfo(this.m_tinybooterVersionString);
                if (int.TryParse(tinybooterVersion, out result))
                {
                    TinybooterVersion = result.ToString();
                }
                else
                {
                    TinybooterVersion = this.m_unknownString;
                }

                string boardString = this.ReadAttributeFromOEMInfo(this.m_boardString);
                if(int.TryParse(boardString, out result))
                {
                    BoardID = result;
                }
                else
                {
                    BoardID = 0;
                }

                string mFlashSupport = this.ReadAttributeFromOEMInfo(this.m_mFlashSupportString);
                if( int.TryParse(mFlashSupport, out result))
                {
                    IsMultiFlashBankSupported = result == 2;
                }
                else
                {
                    IsMultiFlashBankSupported = TinybooterVersion == this.m_g4versionString || TinybooterVersion == this.m_moto_g4versionString;
                }

                string maxTransferString = this.ReadAttributeFromOEMInfo(this.m_maxTranferSizeString);
                if (int.TryParse(maxTransferString, out result))
                {
                    result = result - 1;
                    TinybooterMaxXferSize = result * DefaultMaxXferSize;
                }
                else
                {
                    TinybooterMaxXferSize = DefaultMaxXferSize;
                }
            }
            catch
            {
                if (m_device != null)
                {
                    m_device.Dispose();
                    m_device = null;
                }
                if (m_deploy != null)
                {
                    m_deploy.Dispose();
                    m_deploy = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Deploys the file to the device.
        /// </summary>
        /// <param name="srecPath">Path to file</param>
        /// <param name="signatureFile">Signature file</param>
        /// <param name="entryPoint">Entry point on the device</param>
        /// <returns>True if successfully deployed to the device, false otherwise</returns>
        public bool Deploy(string srecPath, string signatureFile, ref uint entryPoint)
        {
            return m_device.Deploy(srecPath, signatureFile, ref entryPoint, TinybooterMaxXferSize);
        }

        /// <summary>
        /// Writes bytes to the device. Unlike HW.DEVICE.FLASH.WriteData,
        /// this method is byte aligned rather than memory internally block aligned.
        /// </summary>
        /// <param name="data">Bytes to write</param>
        /// <param name="address">Byte address to start at</param>
        public void WriteBytes(byte[] data, uint address)
        {
            string tempFile = Path.GetTempFileName();
            
            uint offsetInBlock;
            uint blockStartByteAddress = DataFlashFileSystemAddresses.GetFirstByteAddressInBlock(address, out offsetInBlock);
            byte[] blockData = ReadBlock(blockStartByteAddress);
            Array.Copy(data, 0L, blockData, offsetInBlock, data.Length);
            BytesToSrec(blockData, blockStartByteAddress, tempFile);

            uint entryPoint = 0x0;
            if (!m_device.Deploy(tempFile, null, ref entryPoint, TinybooterMaxXferSize))
            {
                throw new PridaNorException(this.m_firmwareUpdateFailString);
            }

            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }
        }

        /// <summary>
        /// Reads bytes from the device.  Blocking, non block aligned addresses ok. 
        /// </summary>
        /// <param name="byteAddress">Address of data, byte aligned</param>
        /// <param name="length">Amount in bytes to read</param>
        /// <returns>Bytes requested</returns>
        public byte[] ReadBytes(uint byteAddress, uint length)
        {
            if (m_engine == null)
            {
                m_engine = GetDbgEngineFromMFDevice(m_device);
            }

            byte[] data;
            if (!m_engine.ReadMemory(byteAddress, length, out data))
            {
                throw new PridaNorException(this.m_writeFailExceptionString);
            }
            return data;
        }

        /// <summary>
        /// Read a block
        /// </summary>
        /// <param name="blockStartByteAddress">Start of block</param>
        /// <returns>Block</returns>
        private byte[] ReadBlock(uint blockStartByteAddress)
        {
            if (m_engine == null)
            {
                m_engine = GetDbgEngineFromMFDevice(m_device);
            }

            byte[] data;
            if (!m_engine.ReadMemory((uint)blockStartByteAddress, 4224, out data))
            {
                throw new PridaNorException(this.m_writeFailExceptionString);
            }
            return data;
        }

        /// <summary>
        /// Erases a memory range
        /// </summary>
        /// <param name="address">Address to start from</param>
        /// <param name="length">Length to erase</param>
        public void EraseMemory(uint address, uint length)
        {
            if (m_engine == null)
            {
                m_engine = GetDbgEngineFromMFDevice(m_device);
            }
            if (!m_engine.EraseMemory(address, length))
            {
                throw new PridaNorException(this.m_flashEraseFailString);
            }
        }

        /// <summary>
        /// Writes one page of memory.  Expects raw memory ie 528 byte pages.
        /// </summary>
        /// <param name="data">Data buffer containing bytes to write, in raw memory</param>
        /// <param name="address">Byte address</param>
        public void WritePage(byte[] data, uint address)
        {
            if (m_engine == null)
            {
                m_engine = GetDbgEngineFromMFDevice(m_device);
            }
            if (!m_engine.WriteMemory(address, data, 0, 528))
            {
                throw new PridaNorException(this.m_writeFailExceptionString);
            }
        }

        /// <summary>
        /// Writes the entire data flash file system
        /// </summary>
        /// <param name="data">Data flash file system</param>
        /// <param name="address">Address of where to start</param>
        public void WriteItAll(byte[] data, uint address)
        {
            if (m_engine == null)
            {
                m_engine = GetDbgEngineFromMFDevice(m_device);
            }
            if (!m_engine.WriteMemory(address, data, 0, 8650772))
            {
                throw new PridaNorException(this.m_writeFailExceptionString);
            }
        }

        /// <summary>
        /// Read a page of memory.
        /// </summary>
        /// <param name="data">Page to read</param>
        /// <param name="address">Address to start at</param>
        public void ReadPage(out Byte[] data, uint address)
        {
            if (m_engine == null)
            {
                m_engine = GetDbgEngineFromMFDevice(m_device);
            }

            if (!m_engine.ReadMemory(address, 528, out data))
            {
                throw new PridaNorException(this.m_readFailException);
            }
        }

        public void ReadItAll(out Byte[] data, uint address)
        {
            if (m_engine == null)
            {
                m_engine = GetDbgEngineFromMFDevice(m_device);
            }

            if (!m_engine.ReadMemory(address, 8650772, out data))
            {
                throw new PridaNorException(this.m_readFailException);
            }
        }

        /// <summary>
        /// Reads the devices flash addresses.
        /// </summary>
        /// <param name="addressStart">Address the flash configuration file starts</param>
        /// <param name="length">Length of the flash configuration file starting at addressStart</param>
        public void ReadFlashConfigurationFileSystem(out uint addressStart, out uint length)
        {
            addressStart = 0;
            length = 0;

            if (m_engine == null)
            {
                m_engine = GetDbgEngineFromMFDevice(m_device);
            }
            
            Monitor_FlashSectorMap.Reply response = m_engine.GetFlashSectorMap();

            for (int i = response.m_map.Length - 1; i >= 0; --i)
            {
                Monitor_FlashSectorMap.FlashSectorData data = response.m_map[i];
                // Found the end of the file system
                if (data.m_flags == 0x40u)
                {
                    addressStart = data.m_address;
                    length += data.m_size;
                    break;
                }
            }

            if (addressStart == 0)
            {                
                throw new PridaNorException(this.m_flashAddressErrorString);
            }
            return;
        }

        private string RemoveNullCharacters(string value)
        {
            return value.Replace(this.m_nullCharacterString, string.Empty);
        }

        /// <summary>
        /// Reads the devices OEM info attributes into properties.
        /// </summary>
        /// <param name="version">Output version</param>
        /// <param name="info">Output oem info string</param>
        public void ReadOEMInfo(out Version version, out string info)
        {
            OemMonitorInfo oemInfo = m_device.GetOemMonitorInfo();
            info = RemoveNullCharacters(oemInfo.OemString);
            version = oemInfo.Version;
        }

        /// <summary>
        /// Searches the OemString from the device and returns the value given the input attribute.
        /// If not found returns a zero length string.
        /// </summary>
        /// <param name="attribute">Attribute to search for</param>
        /// <returns>Returns the attribute value, if not found returns empty</returns>
        public string ReadAttributeFromOEMInfo(string attribute)
        {
            string result = string.Empty;
            Version version;
            string oemString;

            this.ReadOEMInfo(out version, out oemString);
            string oemPropertyString = Array.Find(oemString.Split(new char[] { ' ', ',', '\0' }), element => element.StartsWith(attribute));
            if (!oemPropertyString.IsNullOrEmpty())
            {
                result = oemPropertyString.Split(new char[] { '=' })[1];
            }
            return result;
        }

        /// <summary>
        /// Reads the devices flash addresses.
        /// </summary>
        /// <param name="addressStart">Address the flash configuration file starts</param>
        /// <param name="length">Length of the flash configuration file starting at addressStart</param>
        public void ReadFlashConfigurationDeployment(out uint addressStart, out uint length)
        {
            addressStart = 0;

            length = 0;

            if (m_engine == null)
            {
                m_engine = GetDbgEngineFromMFDevice(m_device);
            }

            Monitor_FlashSectorMap.Reply response = m_engine.GetFlashSectorMap();

            for (int i = response.m_map.Length - 1; i >= 0; --i)
            {
                Monitor_FlashSectorMap.FlashSectorData data = response.m_map[i];

                if (data.m_flags == 0x50u)
                {
                    addressStart = data.m_address;
                    length += data.m_size;
                    break;
                }
            }

            if (addressStart == 0)
            {
                throw new PridaNorException(this.m_flashAddressErrorString);
            }
        }

        /// <summary>
        /// Specialized method to support writing 0xFF to databases in preparation of a
        /// firmware update. Due to hardware/firmware limitations, the "erase-all" firmware 
        /// feature only allows 64KB of data to be erased in the special database. Thus, we
        /// must write the remainder of the special database with 0xFF values.
        /// </summary>
        /// <param name="specialDatabaseEraseEndingBlockByteAddress">End of the range to erase in the special database</param>
        /// <param name="fileSystemStartByteAddress">Where the byte filesystem starts</param>
        public void SpecialDatabaseEraseDuringUpdate(uint specialDatabaseEraseEndingBlockByteAddress,
                                                     uint fileSystemStartByteAddress)
        {
            byte[] data = new byte[specialDatabaseEraseEndingBlockByteAddress - fileSystemStartByteAddress];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)0xFF;
            string srecPath = Path.GetTempFileName();
            BytesToSrec(data, fileSystemStartByteAddress, srecPath);

            uint entryPoint = 0x0;
            if (!m_device.Deploy(srecPath, null, ref entryPoint, TinybooterMaxXferSize))
            {
                throw new PridaNorException(this.m_firmwareUpdateFailString);
            }

            if (File.Exists(srecPath))
            {
                File.Delete(srecPath);
            }
        }

        /// <summary>
        /// Reboot the firmware to application code.
        /// </summary>
        public void Reboot()
        {
            m_device.Reboot(true);
        }

        /// <summary>
        /// Create the activation code write request file.
        /// </summary>
        /// <param name="srecPath">Fully qualified path to srec file</param>
        public void CreateApplicationSrecFile(string srecPath)
        {
            var app = new MFApplicationDeployment(m_device);
            var info = app.CreateDeploymentData();
            File.WriteAllBytes(srecPath, info.HexData);
        }

        /// <summary>
        /// Create the flash memory map file.
        /// </summary>
        /// <param name="mapFilePath">Path to the hex/srec file; the map file is written beside it</param>
        public void CreateFlashMemoryMapFileTest(string mapFilePath)
        {
            CreateFlashMemoryMapFile(mapFilePath);
        }

        /// <summary>
        /// Create the flash memory map file.
        /// </summary>
        /// <param name="mapFilePath">Path to the hex/srec file; the map file is written beside it</param>
        private void CreateFlashMemoryMapFile(string mapFilePath)
        {
            string srecPath = mapFilePath;
            mapFilePath = Path.GetDirectoryName(mapFilePath);
            mapFilePath = Path.Combine(mapFilePath, "agent_map.txt");

            string firmwarecodeStart = string.Empty;
            string deploymentStart = string.Empty;
            string filesystemStart = string.Empty;
            string configfileStart = string.Empty;

            string line;
            long flashBankSize;
            long firmwarecodeSize;
            long deploymentSize;
            long filesystemSize;
            long configfileSize;                                                                
            long reservedAddresSpace = 0;

            DirectoryInfo sourceDir = new DirectoryInfo(FilePaths.SourceDirectory);
            FileInfo findFlashBankSize = new FileInfo(FilePaths.SourceDirectory + "\\dotNetMF.proj\\DeviceCodeSketch.cs");
            flashBankSize = findFlashBankSize.Length;
            FileInfo findFirmwarecodeStart = new FileInfo(FilePaths.SourceDirectory + "\\DeviceCode\\dotNetMF.proj");
            firmwarecodeSize = findFirmwarecodeStart.Length;
            FileInfo findDeploymentStart = new FileInfo(FilePaths.SourceDirectory + "\\DeviceCode\\DeviceCode_dotNetMF.proj");
            deploymentSize = findDeploymentStart.Length;
            FileInfo findFilesystemStart = new FileInfo(FilePaths.SourceDirectory + "\\DeviceCode\\Include\\device_code_AT91.h");
            filesystemSize = findFilesystemStart.Length;
            FileInfo findConfigfileStart = new FileInfo(FilePaths.SourceDirectory + "\\DeviceCode\\Include\\DeviceCode_AT91.h");
            configfileSize = findConfigfileStart.Length;

            if (srecPath != null)
            {
                reservedAddresSpace = GetSizeFromHexFile(srecPath);
            }

            using (var reader = new StreamReader(FilePaths.SourceDirectory + "\\DeviceCode\\DeviceCode_AT91.h"))
            {
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("#define"))
                    {
                        if (line.Contains("PROGRAM_START"))
                        {
                            GetStartAddressForFlashFile(line, out firmwarecodeStart);
                        }
                        if (line.Contains("DEPLOYMENT_START"))
                        {
                            GetStartAddressForFlashFile(line, out deploymentStart);
                        }
                        if (line.Contains("FILESYSTEM_START"))
                        {
                            GetStartAddressForFlashFile(line, out filesystemStart);
                        }
                        if (line.Contains("CONFIG_START"))
                        {
                            GetStartAddressForFlashFile(line, out configfileStart);
                        }
                    }
                }
            }

            using (StreamWriter fileSizes = new StreamWriter(mapFilePath))
            {
                fileSizes.WriteLine("Microsoft(R) G4 Flash Bank Size Layout.");
                fileSizes.WriteLine("Copyright (C) Microsoft Corporation." + Environment.NewLine + Environment.NewLine);
                fileSizes.WriteLine("Pridanor Agent memory locations:");
                fileSizes.WriteLine("RegionSize:".PadRight(16) + flashBankSize.ToString() + " (bytes)");
                fileSizes.WriteLine("");
                fileSizes.WriteLine("RegionStart:".PadRight(16) + firmwarecodeStart);
                fileSizes.WriteLine("RegionSize:".PadRight(16) + configfileSize.ToString() + " (bytes)");
                fileSizes.WriteLine("");
                fileSizes.WriteLine("RegionStart:".PadRight(16) + deploymentStart);
                fileSizes.WriteLine("RegionSize:".PadRight(16) + firmwarecodeSize.ToString() + " (bytes)");
                fileSizes.WriteLine("");
                fileSizes.WriteLine("RegionStart:".PadRight(16) + filesystemStart);
                fileSizes.WriteLine("RegionSize:".PadRight(16) + deploymentSize.ToString() + " (bytes)");
                fileSizes.WriteLine("");
                fileSizes.WriteLine("RegionStart:".PadRight(16) + configfileStart);
                fileSizes.WriteLine("RegionSize:".PadRight(16) + filesystemSize.ToString() + " (bytes)");
                fileSizes.WriteLine("");
                fileSizes.WriteLine("Reserved Space:");
                fileSizes.WriteLine("RegionSize:".PadRight(16) + reservedAddresSpace.ToString() + " (bytes)");
                fileSizes.WriteLine("");
                long totalSizeOfAllFiles = flashBankSize + configfileSize + filesystemSize + firmwarecodeSize + deploymentSize + reservedAddresSpace;
                fileSizes.WriteLine("");
                fileSizes.WriteLine("Total Size:".PadRight(16) + totalSizeOfAllFiles.ToString() + " (bytes)");
                fileSizes.WriteLine("Reserved FLASH:".PadRight(18) + reservedAddresSpace.ToString() + " (available reserved flash)");
                fileSizes.WriteLine("Free FLASH:".PadRight(18) + (1622016 + reservedAddresSpace).ToString() + " (available FLASH)");                
                fileSizes.WriteLine("");
                fileSizes.WriteLine(" # # # # # # # # # # # # # # # #");
                fileSizes.WriteLine("#Pridanor Inc., All rights reserved.#");
                fileSizes.WriteLine(" # # # # # # # # # # # # # # # #");
            }

            return;
        }

        /// <summary>
        /// Given a hex/srec file path, return its file size.
        /// </summary>
        /// <param name="srecPath">Path to srec file</param>
        /// <returns>File size</returns>
        private static long GetSizeFromHexFile(string srecPath)
        {
            ArrayList list = new ArrayList();
            string rootDir = null;
            SRecordFile.Parse(srecPath, list, rootDir);
            return ((SRecordFile.Block)list[0]).data.Length;
        }

        /// <summary>
        /// Utility method to parse the Address from a exported flash memory address.
        /// </summary>
        /// <param name="line">The line to parse and extract the start address</param>
        /// <param name="address">The result of the parsed address</param>
        /// <returns>true if an address was found in the input line</returns>
        private bool GetStartAddressForFlashFile(string line, out string address)
        {
            string[] parts = line.Split(new char[] { ' ' });
            address = string.Empty;
            if (parts[0] != "#define")
            {
                throw new ApplicationException(this.m_parseErrorString);
            }
            if (!parts[1].EndsWith("_START"))
            {
                throw new ApplicationException(this.m_parseErrorString);
            }
            if (parts[2] != "(FLASH_BASE_ADDRESS)")
            {
                throw new ApplicationException(this.m_parseErrorString);
            }
            else
            {
                address = parts[4];
                return true;
            }
        }

        /// <summary>
        /// Utility method for converting bytes in data to the specified srec file which can be directly deployed.
        /// </summary>
        /// <param name="data">Data to write</param>
        /// <param name="address">Start address</param>
        /// <param name="srecPath">Srec file</param>
        private static void BytesToSrec(byte[] data, uint address, string srecPath)
        {
            // This isn't necessary, but I'd like to make the point that .NET MF specific constructs are used
            // by this class
            // ReSharper disable once UnusedVariable
            var file = new SRecordFile();
            using (var outFile = File.Create(srecPath))
            {
                SRecordFile.Encode(outFile, data, address);
            }
        }

        /// <summary>
        /// Returns the DbgEngine from a Microsoft MF Device using a bit of reflection,
        /// unfortunately this class was never exposed in a manner which makes this easier...
        /// </summary>
        /// <param name="device">Device</param>
        /// <returns>Engine</returns>
        private static Engine GetDbgEngineFromMFDevice(MFDevice device)
        {
            Type mfDeviceType = null;
            
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            Assembly executingAssembly = null;

            foreach (Assembly asm in assemblies)
            {
                if (asm.FullName.Contains("MFDeployTool.Engine"))
                {
                    executingAssembly = asm;
                    break;
                }
            }

            if (executingAssembly == null)
            {
                throw new PridaNorException(m_mfDeployErrorString);
            }

            Type[] assemblyTypes = executingAssembly.GetTypes();
            foreach (Type type in assemblyTypes)
            {
                if (type.FullName == m_mfDevicePropertyString)
                {
                    mfDeviceType = type;
                    break;
                }
            }

            Engine result = (Engine)mfDeviceType.GetMethod("CreateEngine", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                             .Invoke(device, null);
            result.ThrowOnCommunicationFailure = true;
            return result;
        }

        #region IDisposable help
        protected bool IsDisposed
        {
            get
            {
                lock (m_syncInstance)
                {
                    return m_isDisposed;
                }
            }
        }


        [System.Diagnostics.Conditional("DEBUG")]
        protected void CheckDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName, this.m_disposedObjectExceptionString);
            }
        }

        /// <summary>
        /// Performs object cleanup tasks.
        /// </summary>
        public void Dispose() 
        {
            lock (m_syncInstance)
            {
                if (!m_isDisposed)
                {
                    m_isDisposed = true;
                    Cleanup();
                    GC.SuppressFinalize(this);
                }
            }
        }

        /// <summary>
        /// Do actual disposing behavior in here.
        /// </summary>
        protected virtual void Cleanup()
        {
            if (!IsDisposed)
            {
                return;
            }

            if (m_engine != null)
            {
                m_engine.Dispose();
                m_engine = null;
            }

            if (m_device != null)
            {
                m_device.Dispose();
                m_device = null;
            }


            if (m_deploy != null)
            {
                m_deploy.Dispose();
                m_deploy = null;
            }
        }
        #endregion      
        
        public string m_serial_number;
        private PingConnectionType m_connectionType;
        private Engine m_engine;
        private bool m_isDisposed;
        private object m_syncInstance;
    }
}
