/*
 * Tests that run the receiver download, merge and record-parsing code against simulated receivers
 * whose state lives in a temporary folder created for each test instance. The constructor points
 * the reader-state and R2-folder environment variables into that folder and writes a
 * device-parameters registry key for one serial number. Dispose removes the key tree, the
 * serial-port value, both variables and the folder. G4 tests also toggle a serial device-map value
 * to make the port present or absent. R2 tests build database images from record structs with
 * their CRCs, write them as the files the simulated R2 receiver reads, and then connect through
 * the API.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.R2Receiver;
using Pridanor.ReceiverApi;
using Xunit;
using BlindedModeType = Pridanor.Receiver.Common.BlindedModeType;
using ReceiverRecordType = Pridanor.Receiver.Common.ReceiverRecordType;
using XPCParameterRecord = Pridanor.Receiver.Common.XPCParameterRecord;

namespace DataManager.Tests
{
    /// <summary>
    /// The receivers through the Data Manager's download, merge and record code, against the simulated receivers
    /// of stubs/ReceiverApi (found through the registry entry the test writes) and stubs/R2Receiver.
    /// </summary>
    public class ReceiverTests : IDisposable
    {
        /// <summary>
        /// Serial number used both as the registry subkey under the receiver enum path and as the
        /// serial the G4 download is expected to report.
        /// </summary>
        private const string ReceiverSerialNumber = "SM00000002";
        /// <summary>
        /// Value name in the serial device map; G4ReceiverWhosePortIsGoneIsNotAttached shows that
        /// the receiver counts as attached only while this value exists.
        /// </summary>
        private const string SerialDeviceValueName = @"\Device\PridaNorReceiver0";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder; the "N"
        /// format gives 32 hex digits without hyphens.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ReceiverTests()
        {
            Directory.CreateDirectory(m_folder);
            File.WriteAllText(Path.Combine(m_folder, "reader.state"), "attached=1\n");
            Environment.SetEnvironmentVariable("PRIDANOR_READER_STATE", Path.Combine(m_folder, "reader.state"));
            // Only DoAttachR2Receiver creates this R2 folder, so a test that never attaches finds
            // no receiver port.
            Environment.SetEnvironmentVariable(Pridanor.R2Receiver.UsbComPort.ReceiverFolderVariable, Path.Combine(m_folder, "R2"));
            // CreateSubKey also creates any missing parent keys; the COM3 port name matches the
            // value DoSetSerialPortPresent writes.
            using (RegistryKey parameters = Registry.LocalMachine.CreateSubKey(GlobalReceiverRegistryTools.ReceiverEnumKeyPath + @"\" + ReceiverSerialNumber + @"\Device Parameters"))
            {
                parameters.SetValue("PortName", "COM3");
            }
        }

        public void Dispose()
        {
            // The false argument keeps this from throwing when the key tree is already gone.
            Registry.LocalMachine.DeleteSubKeyTree(GlobalReceiverRegistryTools.ReceiverEnumKeyPath, false);
            // Removes the device-map value so the next test starts with the port absent.
            DoSetSerialPortPresent(false);
            Environment.SetEnvironmentVariable("PRIDANOR_READER_STATE", null);
            Environment.SetEnvironmentVariable(Pridanor.R2Receiver.UsbComPort.ReceiverFolderVariable, null);
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// Adds or removes the device-map value; DeleteValue with false accepts a value that is not
        /// there.
        /// </summary>
        private static void DoSetSerialPortPresent(bool isPresent)
        {
            using (RegistryKey deviceMap = Registry.LocalMachine.CreateSubKey(GlobalReceiverRegistryTools.SerialDeviceMapKeyPath))
            {
                if (isPresent)
                {
                    deviceMap.SetValue(SerialDeviceValueName, "COM3");
                }
                else
                {
                    deviceMap.DeleteValue(SerialDeviceValueName, false);
                }
            }
        }

        /// <summary>
        /// Each download gets a new worker that reports progress and supports cancellation.
        /// </summary>
        private static BackgroundWorker DoCreateWorker()
        {
            return new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        }

        /// <summary>
        /// As MainWindow's G4 download worker: the receiver the registry lists, given PC parameters, downloaded.
        /// </summary>
        private static XmlDocument DoDownloadG4Receiver(List<KeyValuePair<ReceiverRecordType, XPageHeader>> priorPageHeaders)
        {
            // Single throws unless the registry lists exactly one attached device, so the port
            // must be made present before this is called.
            DeviceRegistryInfo device = GlobalReceiverRegistryTools.GetAttachedGlobalReceiverDeviceList().Single();
            using (Pridanor.ReceiverApi.ReceiverApi receiver = new Pridanor.ReceiverApi.ReceiverApi(Pridanor.ReceiverApi.ReceiverApi.FindPortWithReceiver(device.PortNumber)))
            {
                receiver.Connect();
                receiver.VerifyApiVersion();
                // Writes PC parameters with a new random ReceiverId only when the receiver has
                // none; the later NotEqual(Guid.Empty) check depends on an id being there.
                if (!receiver.HasPcParameters())
                {
                    XPCParameterRecord pcParameters = new XPCParameterRecord();
                    pcParameters.SetAttribute("ReceiverId", Guid.NewGuid());
                    receiver.WritePcParameters(pcParameters.FullOuterXml());
                }
                // The match-anything flags request every record type; a null header list downloads
                // every page, and a list from an earlier receiver file skips the pages it already
                // holds.
                return DownloadReceiverHelper.DownloadReceiver(receiver, ReceiverValues.MatchAnythingReceiverRecordTypeFlags, priorPageHeaders, DoCreateWorker());
            }
        }

        [Fact]
        public void G4DownloadLandsTheReceiversReadingsInItsReceiverFile()
        {
            // Must come before the download, or the Single call in DoDownloadG4Receiver throws.
            DoSetSerialPortPresent(true);

            XmlDocument download = DoDownloadG4Receiver(null);
            // Passing null as the existing receiver file builds a new one from the download alone.
            XmlDocument receiverFile = DownloadReceiverHelper.MergeDownloadIntoReceiver(download, null);

            string serialNumber;
            Guid receiverId;
            DownloadReceiverHelper.GetUniqueReceiverIdentifierFromDownloadFile(receiverFile, out serialNumber, out receiverId);
            Assert.Equal(ReceiverSerialNumber, serialNumber);
            Assert.NotEqual(Guid.Empty, receiverId);
            ReceiverDatabaseRecordsParser parser = new ReceiverDatabaseRecordsParser();
            parser.Parse(receiverFile);
            Assert.Equal(new[] { 110, 115, 121 }, parser.EgvRecords.Select(record => (int)record.GlucoseValue));
            Assert.Equal(new uint[] { 0, 1, 2 }, parser.EgvRecords.Select(record => record.RecordNumber));

            // A later download reads no page the receiver file already holds.
            XmlDocument nextDownload = DoDownloadG4Receiver(DownloadReceiverHelper.GetPageHeadersFromDownload(receiverFile.DocumentElement));
            Assert.Equal(0, DownloadReceiverHelper.GetPageCount(nextDownload));
            // Merging an empty download adds no readings, as the count of 3 shows.
            receiverFile = DownloadReceiverHelper.MergeDownloadIntoReceiver(nextDownload, receiverFile);
            parser.Parse(receiverFile);
            Assert.Equal(3, parser.EgvRecords.Count);
            // Each merge adds one download history entry, so two merges give 2, even though the
            // second download held no pages.
            Assert.Equal(2, DownloadReceiverHelper.GetDownloadHistoryIdList(receiverFile).Count);
        }

        [Fact]
        public void G4ReceiverWhosePortIsGoneIsNotAttached()
        {
            // The enum key from the constructor remains, so the receiver is not attached but still
            // shows evidence of having been attached.
            DoSetSerialPortPresent(false);

            Assert.Empty(GlobalReceiverRegistryTools.GetAttachedGlobalReceiverDeviceList());
            Assert.False(GlobalReceiverRegistryTools.IsPridaNorCommercialGlobalReceiverCurrentlyAttached());
            Assert.True(GlobalReceiverRegistryTools.IsEvidenceOfPridaNorCommercialGlobalReceiverEverAttached());
        }

        /// <summary>
        /// Serializes the record, computes a CRC16 over every byte except the last three, and
        /// writes that two-byte CRC starting three bytes from the end, leaving the final byte as
        /// serialized; for a 20-byte record the CRC covers bytes 0 to 16 and goes into bytes 17 and
        /// 18.
        /// </summary>
        private static byte[] DoRecordBytes(object record)
        {
            byte[] bytes = DataTools.ConvertObjectToBytes(record);
            BitConverter.GetBytes(Crc.CalculateCrc16(bytes, 0, bytes.Length - 3)).CopyTo(bytes, bytes.Length - 3);
            return bytes;
        }

        private static byte[] DoSensorRecord(uint seconds, ushort value)
        {
            // System time and display time are both set to the given seconds, and the header and
            // footer both carry the Sensor2 type.
            return DoRecordBytes(new R2Sensor2Record
            {
                m_header = new R2RecordHeader { m_recordType = R2RecordType.Sensor2, m_systemTime = seconds, m_displayTime = seconds },
                m_glucoseValue = value,
                m_footer = new R2RecordFooter { m_recordType = R2RecordType.Sensor2 }
            });
        }

        private static byte[] DoSettingsRecord(R2DisplayMode displayMode)
        {
            return DoRecordBytes(new R2Settings2Record
            {
                m_header = new R2RecordHeader { m_recordType = R2RecordType.Settings2Text },
                m_transmitterSerialNumber = 0x00012345,
                m_displayMode = (byte)displayMode,
                m_footer = new R2RecordFooter { m_recordType = R2RecordType.Settings2Text }
            });
        }

        /// <summary>
        /// Blocks of the database, each holding the records given for it.
        /// </summary>
        private static byte[] DoDatabase(params byte[][][] blocks)
        {
            // Each block starts as DatabaseBlockSize bytes of 0xFF, the value the reset test
            // expects after an erase. Its records are joined and copied in from offset 0, and the
            // rest stays 0xFF. CopyTo throws if the records are longer than a block. Two blocks
            // give 2 × DatabaseBlockSize bytes.
            return blocks.SelectMany(records =>
            {
                byte[] block = Enumerable.Repeat((byte)0xFF, (int)R2ReceiverValues.DatabaseBlockSize).ToArray();
                records.SelectMany(record => record).ToArray().CopyTo(block, 0);
                return block;
            }).ToArray();
        }

        /// <summary>
        /// Attaches a simulated R2 receiver holding this database.
        /// </summary>
        private string DoAttachR2Receiver(byte[] database)
        {
            string folder = Path.Combine(m_folder, "R2");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "BiosHeader"), BitConverter.GetBytes(0x01000000u));
            File.WriteAllBytes(Path.Combine(folder, "FirmwareHeader"), DataTools.ConvertObjectToBytes(new R2FWHeader { m_revision = 0x05000400u, m_databaseRevision = 0x02000006u }));
            // ReceiverId 42 is what the merge test later expects to read back as the serial string
            // "000042".
            File.WriteAllBytes(Path.Combine(folder, "HardwareConfiguration"), DataTools.ConvertObjectToBytes(new HardwareConfiguration { ReceiverId = 42, ReceiverInstanceId = Guid.NewGuid() }));
            // The Settings file starts unblinded; the blind test changes it and checks the file
            // directly.
            File.WriteAllBytes(Path.Combine(folder, "Settings"), DoSettingsRecord(R2DisplayMode.Unblinded));
            File.WriteAllBytes(Path.Combine(folder, "Database"), database);
            // A non-empty event log, so the reset test can see IsEventLogEmpty turn from false to
            // true.
            File.WriteAllBytes(Path.Combine(folder, "EventLog"), new byte[] { 1, 2, 3 });
            return folder;
        }

        [Fact]
        public void R2DownloadsMergeTheNewDatabaseBlocksIntoTheReceiverFile()
        {
            // The blinded settings record goes into the database, not into the Settings file, and
            // the parser's LatestSettingsRecord is expected to reflect it.
            byte[] settings = DoSettingsRecord(R2DisplayMode.Blinded);
            // Block 0 holds the settings record and the reading at 300 s; block 1 holds the
            // reading at 600 s.
            string folder = DoAttachR2Receiver(DoDatabase(new[] { settings, DoSensorRecord(300, 110) }, new[] { DoSensorRecord(600, 115) }));

            XmlDocument receiverFile;
            using (Pridanor.R2Receiver.UsbComPort port = API.FindPortWithReceiver(0))
            using (API api = new API(port))
            {
                Assert.True(api.ConnectToFirmware(true));
                // A null prior-download info downloads the whole database, and a null receiver
                // file starts a new one.
                receiverFile = R2ReceiverTools.MergeDownloadIntoReceiver(R2ReceiverTools.DownloadReceiver(api, DoCreateWorker(), null), null);

                // The receiver writes on into its last block and the next one.
                File.WriteAllBytes(Path.Combine(folder, "Database"), DoDatabase(new[] { settings, DoSensorRecord(300, 110) }, new[] { DoSensorRecord(600, 115), DoSensorRecord(900, 121) }, new[] { DoSensorRecord(1200, 130) }));
                XObject xPriorDownloadInfo = new XObject("PriorDownloadInfo");
                // Copies the receiver file's LastFixedBlockInDatabase into PriorLastFixedBlock so
                // the next download can start from that block.
                xPriorDownloadInfo.SetAttribute("PriorLastFixedBlock", new XObject(receiverFile.SelectSingleNode("ReceiverDownload/ReceiverData") as XmlElement).GetAttribute<uint>("LastFixedBlockInDatabase"));
                XmlDocument download = R2ReceiverTools.DownloadReceiver(api, DoCreateWorker(), xPriorDownloadInfo);
                // Of the three blocks now on the receiver, only two come back, so block 0 is not
                // read again.
                Assert.Equal(2 * R2ReceiverValues.DatabaseBlockSize, (uint)R2ReceiverTools.ExtractDatabaseRecordsFromDownloadFile(download).Length);
                receiverFile = R2ReceiverTools.MergeDownloadIntoReceiver(download, receiverFile);
            }

            uint receiverNumber;
            Guid receiverInstanceId;
            R2ReceiverTools.GetUniqueReceiverIdentifierFromDownloadFile(receiverFile, out receiverNumber, out receiverInstanceId);
            Assert.Equal("000042", R2ReceiverTools.ConvertReceiverNumberToSerialNumberString(receiverNumber));
            R2DatabaseRecordsParser parser = new R2DatabaseRecordsParser();
            parser.Parse(R2ReceiverTools.ExtractDatabaseRecordsFromDownloadFile(receiverFile));
            // Block 1 is downloaded twice, yet merging leaves exactly one 115 and indexes 0 to 3
            // with no repeats.
            Assert.Equal(new[] { 110, 115, 121, 130 }, parser.DatabaseRecords.Sensor2Records.Select(record => (int)record.GlucoseValue));
            Assert.Equal(new[] { 0, 1, 2, 3 }, parser.DatabaseRecords.Sensor2Records.Select(record => (record.Tag as RecordIndex).IndexSameRecords));
            Assert.Equal((byte)R2DisplayMode.Blinded, parser.LatestSettingsRecord.DisplayModeCode);
            Assert.Equal(2, R2ReceiverTools.GetDownloadHistoryIdList(receiverFile).Count);
        }

        [Fact]
        public void R2BlindThenUnblindChangesTheReceiversSettings()
        {
            // An empty database; this test only touches the Settings file.
            string folder = DoAttachR2Receiver(new byte[0]);

            using (Pridanor.R2Receiver.UsbComPort port = API.FindPortWithReceiver(0))
            using (API api = new API(port))
            {
                Assert.True(api.ConnectToFirmware(true));
                api.WriteBlindedMode(true);
                Assert.Equal((byte)R2DisplayMode.Blinded, new SettingsRecord(File.ReadAllBytes(Path.Combine(folder, "Settings")), 0).DisplayModeCode);
                // ReadSettings returns the display mode as a string, which is parsed back into the
                // enum to compare.
                Assert.Equal(BlindedModeType.Blinded, (BlindedModeType)Enum.Parse(typeof(BlindedModeType), api.ReadSettings().DisplayMode));

                api.WriteBlindedMode(false);
                byte[] settings = File.ReadAllBytes(Path.Combine(folder, "Settings"));
                Assert.Equal(BlindedModeType.Unblinded.ToString(), new SettingsRecord(settings, 0).DisplayMode);
                // The rewritten Settings file keeps the same CRC layout DoRecordBytes uses: the
                // CRC of all bytes but the last three, stored three bytes from the end.
                Assert.Equal(BitConverter.ToUInt16(settings, settings.Length - 3), Crc.CalculateCrc16(settings, 0, settings.Length - 3));
            }
        }

        [Fact]
        public void R2ResetErasesTheDatabaseAndLogs()
        {
            string folder = DoAttachR2Receiver(DoDatabase(new[] { DoSensorRecord(300, 110) }));

            using (Pridanor.R2Receiver.UsbComPort port = API.FindPortWithReceiver(0))
            using (API api = new API(port))
            {
                // Connects to the BIOS rather than the firmware for the erase operations.
                Assert.True(api.ConnectToBios(true));
                Assert.False(api.IsEventLogEmpty());
                Assert.True(api.EraseDatabase());
                Assert.True(api.EraseEventLog());
                // Reads the first 1024 bytes from the database start address, and all of them must
                // be back to 0xFF.
                Assert.True(api.ReadBlock(R2ReceiverValues.DatabaseStartAddress, 1024u).All(value => value == 0xFF));
                Assert.True(api.IsEventLogEmpty());
            }
        }

        [Fact]
        public void NoR2ReceiverAttachedGivesNoPortAndNoConnection()
        {
            // No receiver is attached, so its folder is absent and no port is found.
            Pridanor.R2Receiver.UsbComPort port = API.FindPortWithReceiver(0);

            Assert.Null(port);
            // API accepts a null port; connecting then fails and the receiver reports not
            // attached.
            using (API api = new API(port))
            {
                Assert.False(api.ConnectToFirmware(true));
                Assert.False(api.IsReceiverAttached);
            }
        }
    }
}
