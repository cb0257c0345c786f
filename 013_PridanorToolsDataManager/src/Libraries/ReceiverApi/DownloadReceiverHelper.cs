using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Pridanor.Common;
using Pridanor.Receiver.Common;

namespace Pridanor.ReceiverApi
{
    /// <summary>
    /// A download is a ReceiverDownload element: its Id, DownloadType (Full or Partial), DateTimeCreated, PageCount,
    /// the receiver's SerialNumber, ReceiverId (its PC parameters' id), TransmitterId and BlindMode as attributes,
    /// its FirmwareHeader, and one Partition element for each database partition holding the pages read (see
    /// XPageHeader). A receiver file is the same with DownloadType Merged, its own Id, every page held so far, and
    /// a DownloadHistory listing the downloads merged into it.
    /// </summary>
    public static class DownloadReceiverHelper
    {
        private const string MergedDownloadType = "Merged";

        /// <summary>
        /// Reads the pages of the partitions the filter matches. With the page headers of the receiver file
        /// (priorPageHeaders, null for none), pages before its last page are not read again, nor that page when
        /// it holds no more records than then. Progress goes to the worker on a 0 to 1000 scale; returns null
        /// when the worker is cancelled.
        /// </summary>
        public static XmlDocument DownloadReceiver(IReceiverApi receiver, ReceiverRecordTypeFlags filter, List<KeyValuePair<ReceiverRecordType, XPageHeader>> priorPageHeaders, BackgroundWorker worker)
        {
            XmlDocument xDownload = new XmlDocument();
            XObject xRoot = new XObject("ReceiverDownload", xDownload);
            xDownload.AppendChild(xRoot.Element);
            xRoot.Id = Guid.NewGuid();
            xRoot.SetAttribute("DownloadType", priorPageHeaders == null ? "Full" : "Partial");
            xRoot.SetAttribute("DateTimeCreated", DateTimeOffset.Now);
            xRoot.SetAttribute("SerialNumber", receiver.ReadReceiverSerialNumber());
            xRoot.SetAttribute("ReceiverId", receiver.HasPcParameters() ? receiver.ReadPcParameters().Parameters.GetAttribute<Guid>("ReceiverId") : Guid.Empty);
            xRoot.SetAttribute("TransmitterId", receiver.ReadTransmitterId());
            xRoot.SetAttribute("BlindMode", receiver.ReadBlindMode());
            xRoot.Element.AppendChild(xDownload.ImportNode(receiver.ReadFirmwareHeader().Element, true));

            List<XPartition> partitions = receiver.ReadDatabasePartitionInfo().Partitions.Where(partition => DoIsMatch(filter, (ReceiverRecordType)partition.Id)).ToList();
            int pageCount = 0;
            for (int i = 0; i < partitions.Count; i++)
            {
                ReceiverRecordType recordType = (ReceiverRecordType)partitions[i].Id;
                XmlElement xPartition = (XmlElement)xRoot.Element.AppendChild(xDownload.ImportNode(partitions[i].Element, false));

                // A partition without records has the page range (uint.MaxValue, uint.MaxValue).
                DatabasePageRange range = receiver.ReadDatabasePageRange(recordType);
                if (range.FirstPage != uint.MaxValue)
                {
                    uint firstPage = range.FirstPage;
                    XPageHeader prior = priorPageHeaders == null ? null : priorPageHeaders.Where(pair => pair.Key == recordType).Select(pair => pair.Value).LastOrDefault();
                    if (prior != null && prior.PageNumber >= range.FirstPage && prior.PageNumber <= range.LastPage)
                    {
                        DatabasePageHeader header = receiver.ReadDatabasePageHeader(recordType, prior.PageNumber);
                        firstPage = header.NumberOfRecords == prior.NumberOfRecords ? prior.PageNumber + 1 : prior.PageNumber;
                    }

                    for (uint pageNumber = firstPage; pageNumber <= range.LastPage; pageNumber++)
                    {
                        if (worker.CancellationPending)
                        {
                            return null;
                        }
                        xPartition.AppendChild(new XPageHeader(receiver.ReadDatabasePage(recordType, pageNumber), xDownload).Element);
                        pageCount++;
                    }
                }
                worker.ReportProgress(1000 * (i + 1) / partitions.Count);
            }
            xRoot.SetAttribute("PageCount", pageCount);

            return xDownload;
        }

        private static bool DoIsMatch(ReceiverRecordTypeFlags filter, ReceiverRecordType recordType)
        {
            ReceiverRecordTypeFlags flag;
            return filter == ReceiverValues.MatchAnythingReceiverRecordTypeFlags
                || (Enum.TryParse(recordType.ToString(), true, out flag) && (filter & flag) != 0);
        }

        /// <summary>
        /// The last page held of each partition.
        /// </summary>
        public static List<KeyValuePair<ReceiverRecordType, XPageHeader>> GetPageHeadersFromDownload(XmlElement xReceiver)
        {
            var headers = new List<KeyValuePair<ReceiverRecordType, XPageHeader>>();
            foreach (XmlElement xPartition in xReceiver.SelectNodes("Partition"))
            {
                XPageHeader last = xPartition.SelectNodes("Page").OfType<XmlElement>().Select(page => new XPageHeader(page)).OrderBy(page => page.PageNumber).LastOrDefault();
                if (last != null)
                {
                    headers.Add(new KeyValuePair<ReceiverRecordType, XPageHeader>((ReceiverRecordType)new XObject(xPartition).GetAttribute<int>("Id"), last));
                }
            }
            return headers;
        }

        public static void GetUniqueReceiverIdentifierFromDownloadFile(XmlDocument xDownload, out string serialNumber, out Guid receiverId)
        {
            XObject xRoot = new XObject(xDownload.DocumentElement);
            serialNumber = xRoot.GetAttribute("SerialNumber");
            receiverId = xRoot.GetAttribute<Guid>("ReceiverId");
        }

        /// <summary>
        /// The serial number and the receiver id in one name fit for a file, e.g. "SM00000002_{...}".
        /// </summary>
        public static string MakeUniqueReceiverIdentifier(string serialNumber, Guid receiverId)
        {
            return string.Format("{0}_{1}", serialNumber, receiverId.ConvertToString());
        }

        public static string GetDownloadType(XmlDocument xDownload)
        {
            return xDownload.DocumentElement.GetAttribute("DownloadType");
        }

        public static string GetBlindMode(XmlDocument xDownload)
        {
            return xDownload.DocumentElement.GetAttribute("BlindMode");
        }

        public static int GetPageCount(XmlDocument xDownload)
        {
            return new XObject(xDownload.DocumentElement).GetAttribute<int>("PageCount");
        }

        /// <summary>
        /// The id of a receiver file (of either receiver).
        /// </summary>
        public static Guid GetMergedId(XmlDocument xReceiver)
        {
            return new XObject(xReceiver.DocumentElement).Id;
        }

        public static List<XObject> GetDownloadHistoryList(XmlDocument xReceiver)
        {
            return xReceiver.SelectNodes("ReceiverDownload/DownloadHistory/Download").OfType<XmlElement>().Select(element => new XObject(element)).ToList();
        }

        public static List<Guid> GetDownloadHistoryIdList(XmlDocument xReceiver)
        {
            return GetDownloadHistoryList(xReceiver).Select(download => download.Id).ToList();
        }

        /// <summary>
        /// Merges a download into the receiver file, a new one when xReceiver is null: its pages replace those of
        /// the same partition and number, its receiver attributes and firmware header replace the receiver's, and
        /// it joins the receiver's history.
        /// </summary>
        public static XmlDocument MergeDownloadIntoReceiver(XmlDocument xDownload, XmlDocument xReceiver)
        {
            xReceiver = xReceiver ?? DoCreateReceiver();
            DoMergePages(xDownload, xReceiver);

            XObject xDownloadRoot = new XObject(xDownload.DocumentElement);
            XObject xEntry = new XObject("Download", xReceiver);
            xEntry.Id = xDownloadRoot.Id;
            foreach (string name in new[] { "DownloadType", "DateTimeCreated", "PageCount" })
            {
                xEntry.SetAttribute(name, xDownloadRoot.GetAttribute(name));
            }
            DoAddHistory(xReceiver, xEntry.Element);
            return xReceiver;
        }

        /// <summary>
        /// Merges another receiver file of the same receiver into this one: pages it holds with more records
        /// replace those held, and its downloads join the history.
        /// </summary>
        public static XmlDocument MergeReceiverIntoReceiver(XmlDocument xOtherReceiver, XmlDocument xReceiver)
        {
            DoMergePages(xOtherReceiver, xReceiver);
            foreach (XmlElement xEntry in xOtherReceiver.SelectNodes("ReceiverDownload/DownloadHistory/Download"))
            {
                DoAddHistory(xReceiver, (XmlElement)xReceiver.ImportNode(xEntry, true));
            }
            return xReceiver;
        }

        private static XmlDocument DoCreateReceiver()
        {
            XmlDocument xReceiver = new XmlDocument();
            XObject xRoot = new XObject("ReceiverDownload", xReceiver);
            xReceiver.AppendChild(xRoot.Element);
            xRoot.Id = Guid.NewGuid();
            xRoot.SetAttribute("DownloadType", MergedDownloadType);
            xRoot.AppendChild(new XObject("DownloadHistory", xReceiver));
            return xReceiver;
        }

        private static void DoMergePages(XmlDocument xSource, XmlDocument xReceiver)
        {
            XmlElement xReceiverRoot = xReceiver.DocumentElement;
            bool isSourceMerged = GetDownloadType(xSource) == MergedDownloadType;
            foreach (string name in new[] { "SerialNumber", "ReceiverId", "TransmitterId", "BlindMode" })
            {
                xReceiverRoot.SetAttribute(name, xSource.DocumentElement.GetAttribute(name));
            }
            XmlElement xFirmwareHeader = xSource.DocumentElement["FirmwareHeader"];
            if (xFirmwareHeader != null)
            {
                XmlElement xPriorHeader = xReceiverRoot["FirmwareHeader"];
                if (xPriorHeader != null)
                {
                    xReceiverRoot.RemoveChild(xPriorHeader);
                }
                xReceiverRoot.AppendChild(xReceiver.ImportNode(xFirmwareHeader, true));
            }

            foreach (XmlElement xSourcePartition in xSource.SelectNodes("ReceiverDownload/Partition"))
            {
                string id = xSourcePartition.GetAttribute("Id");
                XmlElement xPartition = xReceiverRoot.SelectNodes("Partition").OfType<XmlElement>().FirstOrDefault(partition => partition.GetAttribute("Id") == id);
                if (xPartition == null)
                {
                    xPartition = (XmlElement)xReceiverRoot.AppendChild(xReceiver.ImportNode(xSourcePartition, false));
                }
                foreach (XmlElement xSourcePage in xSourcePartition.SelectNodes("Page"))
                {
                    XPageHeader page = new XPageHeader(xSourcePage);
                    XPageHeader held = xPartition.SelectNodes("Page").OfType<XmlElement>().Select(element => new XPageHeader(element)).FirstOrDefault(element => element.PageNumber == page.PageNumber);
                    if (held != null && isSourceMerged && held.NumberOfRecords >= page.NumberOfRecords)
                    {
                        continue;
                    }
                    XmlNode xPage = xReceiver.ImportNode(xSourcePage, true);
                    if (held != null)
                    {
                        xPartition.ReplaceChild(xPage, held.Element);
                    }
                    else
                    {
                        xPartition.AppendChild(xPage);
                    }
                }
            }
        }

        private static void DoAddHistory(XmlDocument xReceiver, XmlElement xEntry)
        {
            if (!GetDownloadHistoryIdList(xReceiver).Contains(new XObject(xEntry).Id))
            {
                xReceiver.DocumentElement["DownloadHistory"].AppendChild(xEntry);
                new XObject(xReceiver.DocumentElement).SetAttribute("DownloadCount", GetDownloadHistoryList(xReceiver).Count);
            }
        }
    }
}
