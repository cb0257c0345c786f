using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.Tools.DataManager;
using Xunit;

namespace DataManager.Tests
{
    public class PatientRecordsAndArchiveTests
    {
        [Fact]
        public void A1cDateIsKeptThroughItsXml()
        {
            // The edit window's date picker binds Date; the A1c tab and reports read TimeStamp.
            XA1cData xA1c = new XA1cData { Value = 6.5, Date = new DateTime(2024, 3, 1) };

            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(xA1c.Element.OuterXml);
            XA1cData xLoaded = new XA1cData(xDoc.DocumentElement);

            Assert.Equal(new DateTime(2024, 3, 1), xLoaded.Date);
            Assert.Equal(new DateTimeOffset(new DateTime(2024, 3, 1)), xLoaded.TimeStamp);
        }

        /// <summary>
        /// The R2 patient import (and the DM3 upgrade) first reads the archive's manifest and receiver through
        /// DM3Tools.ExtractR2PatientManifestFromExport, then reads its entries in MainWindow.DoImportR2PatientFile,
        /// a method of the WPF window that can't be made under Mono. So the archive DM3Tools writes (its
        /// DoExportPatient, which ExportDM3Patient calls with the Program's upgrade folder) is read back here by
        /// that first step only.
        /// </summary>
        [Fact]
        public void ExportedDM3PatientArchiveIsReadBackWithItsManifestAndReceiver()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "PatientData"));
            Directory.CreateDirectory(Path.Combine(folder, "ReceiverData"));
            string oldBaseFolder = DM3Tools.BaseDM3FolderPath;
            try
            {
                DM3Tools.BaseDM3FolderPath = folder;
                Guid patientId = Guid.NewGuid();
                Guid receiverInstance = Guid.NewGuid();
                XObject xPatient = new XObject("Patient");
                xPatient.Id = patientId;
                xPatient.SetAttribute("ReceiverNumber", 42u);
                xPatient.SetAttribute("ReceiverInstance", receiverInstance);
                File.WriteAllText(DM3Tools.GetReceiverInstanceFilePath(42, receiverInstance),
                    "<ReceiverDownload><ReceiverData ReceiverNumber=\"42\" ReceiverInstanceId=\"" + receiverInstance + "\" /></ReceiverDownload>");

                MethodInfo doExportPatient = typeof(DM3Tools).GetMethod("DoExportPatient", BindingFlags.NonPublic | BindingFlags.Static);
                string archivePath = (string)doExportPatient.Invoke(null, new object[] { folder, patientId, patientId, false, xPatient });

                string serialNumber;
                Guid receiverId;
                XmlDocument xManifest = DM3Tools.ExtractR2PatientManifestFromExport(File.ReadAllBytes(archivePath), out serialNumber, out receiverId);

                Assert.Equal(patientId, new XObject(xManifest.DocumentElement).GetAttribute<Guid>("PatientId"));
                Assert.NotNull(xManifest.SelectSingleNode("/PatientManifest/PatientInfo/Patient"));
                Assert.Equal("000042", serialNumber);
                Assert.Equal(receiverInstance, receiverId);
            }
            finally
            {
                DM3Tools.BaseDM3FolderPath = oldBaseFolder;
                Directory.Delete(folder, true);
            }
        }
    }
}
