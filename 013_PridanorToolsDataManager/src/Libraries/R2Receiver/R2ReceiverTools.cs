using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Pridanor.Common;
using Pridanor.Common.Data;

namespace Pridanor.R2Receiver
{
    /// <summary>
    /// An R2 download is a ReceiverDownload element (Id, DateTimeNowUTC) holding one ReceiverData element: the
    /// receiver's identity, revisions and display mode as attributes, its FirmwareHeader, and base64 elements
    /// for the database blocks read (from DatabaseStartBlock), the event log and the error log (LogData). An R2
    /// receiver file is the same with IsMergedReceiver set, the whole database, and a DownloadHistory listing the
    /// downloads merged into it.
    /// </summary>
    public static class R2ReceiverTools
    {
        private const string DriverKeyPath = @"SOFTWARE\PridaNor\R2 Receiver Driver";
        private const string DriverPackageFileName = "CP210xVCPInstaller.zip";

        /// <summary>
        /// Reads the attached receiver into a new download. Database blocks before the prior download's last
        /// fixed block (xPriorDownloadInfo's PriorLastFixedBlock, null for none) are not read again: the block
        /// being written is read again each time. Returns null when the worker is cancelled.
        /// </summary>
        public static XmlDocument DownloadReceiver(API api, BackgroundWorker worker, XObject xPriorDownloadInfo)
        {
            DoReportState(worker, "Connecting");
            R2FWHeader firmwareHeader = api.ReadFirmwareHeader();
            HardwareConfiguration hardwareConfiguration = api.ReadHardwareConfiguration();

            DoReportState(worker, "ReadingSettings");
            SettingsRecord settings = api.ReadSettings();

            DoReportState(worker, "ReadingDatabase");
            uint startBlock = xPriorDownloadInfo == null ? 0u : xPriorDownloadInfo.GetAttribute<uint>("PriorLastFixedBlock");
            uint lastFixedBlock = startBlock;
            List<byte> database = new List<byte>();
            for (uint block = startBlock; block < R2ReceiverValues.DatabaseBlockCount; block++)
            {
                if (worker.CancellationPending)
                {
                    return null;
                }
                byte[] data = api.ReadBlock(R2ReceiverValues.DatabaseStartAddress + block * R2ReceiverValues.DatabaseBlockSize, R2ReceiverValues.DatabaseBlockSize);
                worker.ReportProgress(R2ReceiverValues.BackgroundWorkerIdForDatabase, new ProgressEventArgs(ProgressEventArgs.ProgressState.RoutingState, (int)(100 * (block + 1) / R2ReceiverValues.DatabaseBlockCount)));
                if (data[0] == (byte)R2RecordType.Erased)
                {
                    break;
                }
                database.AddRange(data);
                lastFixedBlock = block;
            }

            DoReportState(worker, "ReadingEventLog");
            worker.ReportProgress(R2ReceiverValues.BackgroundWorkerIdForEventLog, new ProgressEventArgs(ProgressEventArgs.ProgressState.InitiatingState, 0));
            byte[] eventLog = api.ReadEventLog();

            DoReportState(worker, "ReadingErrorLog");
            worker.ReportProgress(R2ReceiverValues.BackgroundWorkerIdForErrorLog, new ProgressEventArgs(ProgressEventArgs.ProgressState.InitiatingState, 0));
            byte[] errorLog = api.ReadErrorLog();

            DoReportState(worker, "ValidatingDatabase");
            if (worker.CancellationPending)
            {
                return null;
            }

            DoReportState(worker, "CreatingXmlDownload");
            XmlDocument xDownload = new XmlDocument();
            XObject xRoot = new XObject("ReceiverDownload", xDownload);
            xDownload.AppendChild(xRoot.Element);
            xRoot.Id = Guid.NewGuid();
            xRoot.SetAttribute("DateTimeNowUTC", DateTime.UtcNow);

            XObject xReceiverData = xRoot.AppendChild(new XObject("ReceiverData", xDownload));
            xReceiverData.SetAttribute("ReceiverNumber", hardwareConfiguration.ReceiverId);
            xReceiverData.SetAttribute("ReceiverInstanceId", hardwareConfiguration.ReceiverInstanceId);
            xReceiverData.SetAttribute("BiosRevision", api.ReadBiosHeader());
            xReceiverData.SetAttribute("DatabaseRevision", firmwareHeader.m_databaseRevision);
            xReceiverData.SetAttribute("DisplayMode", settings.DisplayMode);
            xReceiverData.SetAttribute("DatabaseStartBlock", startBlock);
            xReceiverData.SetAttribute("LastFixedBlockInDatabase", lastFixedBlock);
            xReceiverData.SetAttribute("IsEventLogEmpty", api.IsEventLogEmpty());
            xReceiverData.SetAttribute("IsErrorLogEmpty", api.IsErrorLogEmpty());

            XObject xFirmwareHeader = xReceiverData.AppendChild(new XObject("FirmwareHeader", xDownload));
            xFirmwareHeader.SetAttribute("Revision", firmwareHeader.m_revision);
            xReceiverData.Element.AppendChild(DataTools.CreateBinaryXmlElement(database.ToArray(), "Database", xDownload));
            xReceiverData.Element.AppendChild(DataTools.CreateBinaryXmlElement(eventLog, "EventLog", xDownload));
            xReceiverData.Element.AppendChild(DataTools.CreateBinaryXmlElement(errorLog, Constants.CN_NODE_LOG_DATA, xDownload));

            return xDownload;
        }

        private static void DoReportState(BackgroundWorker worker, string downloadState)
        {
            XObject xState = new XObject("DownloadProgress");
            xState.SetAttribute("DownloadState", downloadState);
            worker.ReportProgress(0, xState);
        }

        public static void GetUniqueReceiverIdentifierFromDownloadFile(XmlDocument xDownload, out uint receiverNumber, out Guid receiverInstanceId)
        {
            XObject xReceiverData = new XObject(xDownload.SelectSingleNode("ReceiverDownload/ReceiverData") as XmlElement);
            receiverNumber = xReceiverData.GetAttribute<uint>("ReceiverNumber");
            receiverInstanceId = xReceiverData.GetAttribute<Guid>("ReceiverInstanceId");
        }

        /// <summary>
        /// The receiver number with six digits at least, e.g. 42 gives "000042".
        /// </summary>
        public static string ConvertReceiverNumberToSerialNumberString(uint receiverNumber)
        {
            return receiverNumber.ToString("000000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Merges a download (or another receiver file) into the receiver file, a new one when xReceiver is null:
        /// its database blocks replace the receiver's from the download's start block on, its other data replace
        /// the receiver's, and its downloads join the receiver's history.
        /// </summary>
        public static XmlDocument MergeDownloadIntoReceiver(XmlDocument xDownload, XmlDocument xReceiver)
        {
            if (xReceiver == null)
            {
                xReceiver = new XmlDocument();
                XObject xNewReceiver = new XObject("ReceiverDownload", xReceiver);
                xReceiver.AppendChild(xNewReceiver.Element);
                xNewReceiver.Id = Guid.NewGuid();
                xNewReceiver.SetAttribute("IsMergedReceiver", true);
                xNewReceiver.AppendChild(new XObject("DownloadHistory", xReceiver));
            }

            XmlElement xReceiverRoot = xReceiver.DocumentElement;
            XmlElement xDownloadData = xDownload.DocumentElement["ReceiverData"];
            XmlElement xPriorData = xReceiverRoot["ReceiverData"];

            int startBlock = new XObject(xDownloadData).GetAttribute<int>("DatabaseStartBlock");
            List<byte> database = new List<byte>();
            if (xPriorData != null)
            {
                database.AddRange(Convert.FromBase64String(xPriorData["Database"].InnerText).Take(startBlock * (int)R2ReceiverValues.DatabaseBlockSize));
            }
            database.AddRange(Enumerable.Repeat((byte)0xFF, startBlock * (int)R2ReceiverValues.DatabaseBlockSize - database.Count));
            database.AddRange(Convert.FromBase64String(xDownloadData["Database"].InnerText));

            XmlElement xMergedData = (XmlElement)xReceiver.ImportNode(xDownloadData, true);
            xMergedData["Database"].InnerText = Convert.ToBase64String(database.ToArray());
            new XObject(xMergedData).SetAttribute("DatabaseStartBlock", 0);
            if (xPriorData != null)
            {
                xReceiverRoot.ReplaceChild(xMergedData, xPriorData);
            }
            else
            {
                xReceiverRoot.InsertBefore(xMergedData, xReceiverRoot.FirstChild);
            }

            XmlElement xHistory = xReceiverRoot["DownloadHistory"];
            List<Guid> knownIds = GetDownloadHistoryIdList(xReceiver);
            XmlElement xDownloadHistory = xDownload.DocumentElement["DownloadHistory"];
            IEnumerable<XmlElement> downloads = xDownloadHistory != null ? xDownloadHistory.ChildNodes.OfType<XmlElement>() : new[] { xDownload.DocumentElement };
            foreach (XmlElement download in downloads)
            {
                XObject xDownloadInfo = new XObject(download);
                if (!knownIds.Contains(xDownloadInfo.Id))
                {
                    XObject xEntry = new XObject("Download", xReceiver);
                    xEntry.Id = xDownloadInfo.Id;
                    xEntry.SetAttribute("DateTimeNowUTC", xDownloadInfo.GetAttribute("DateTimeNowUTC"));
                    xHistory.AppendChild(xEntry.Element);
                }
            }

            return xReceiver;
        }

        /// <summary>
        /// The database image a download or receiver file holds.
        /// </summary>
        public static byte[] ExtractDatabaseRecordsFromDownloadFile(XmlDocument xDownload)
        {
            return Convert.FromBase64String(xDownload.SelectSingleNode("ReceiverDownload/ReceiverData/Database").InnerText);
        }

        public static List<XObject> GetDownloadHistoryList(XmlDocument xReceiver)
        {
            return xReceiver.SelectNodes("ReceiverDownload/DownloadHistory/Download").OfType<XmlElement>().Select(element => new XObject(element)).ToList();
        }

        public static List<Guid> GetDownloadHistoryIdList(XmlDocument xReceiver)
        {
            return GetDownloadHistoryList(xReceiver).Select(download => download.Id).ToList();
        }

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Keeps the computer from going to sleep for a while (the system idle timer starts again).
        /// </summary>
        public static void PreventStandby()
        {
            const uint ES_SYSTEM_REQUIRED = 0x00000001;
            SetThreadExecutionState(ES_SYSTEM_REQUIRED);
        }

        /// <summary>
        /// Reads the R2 receiver's virtual COM port driver from the registry: whether one is installed, its
        /// version, and whether it is the CP2101 driver package. False when the registry cannot be read.
        /// </summary>
        public static bool GetVirtualComDriverInfo(out bool isInstalled, out string version, out bool isCp2101DriverInstalled)
        {
            isInstalled = false;
            version = string.Empty;
            isCp2101DriverInstalled = false;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(DriverKeyPath))
                {
                    if (key != null)
                    {
                        version = (key.GetValue("Version") as string) ?? string.Empty;
                        isInstalled = version.Length > 0;
                        isCp2101DriverInstalled = string.Equals(key.GetValue("Package") as string, "CP2101", StringComparison.OrdinalIgnoreCase);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The driver's uninstall command and its type; both empty when the registry names none.
        /// </summary>
        public static string GetVirtualComDriverUninstallString(out string uninstallType)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(DriverKeyPath))
            {
                uninstallType = key == null ? string.Empty : (key.GetValue("UninstallType") as string) ?? string.Empty;
                return key == null ? string.Empty : (key.GetValue("UninstallString") as string) ?? string.Empty;
            }
        }

        /// <summary>
        /// Unpacks the driver installer package that ships in the program's Drivers folder into the directory.
        /// </summary>
        public static void UnzipVirtualComDriver(DirectoryInfo directory)
        {
            directory.Create();
            new FastZip().ExtractZip(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drivers", DriverPackageFileName), directory.FullName, null);
        }
    }
}
