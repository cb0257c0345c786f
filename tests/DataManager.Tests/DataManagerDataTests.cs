/*
 * Tests the patient data layer and the support upload. XML-backed patient context, app data and
 * application settings are written, reloaded and compared field by field. Glucose and time-of-day
 * ranges are checked at their bounds. A file is sent through the web service proxy to a local stub
 * service. Tests that touch disk work in a fresh temporary folder that finally deletes.
 * DoSaveAndLoad and DoCreateSupportClient are the shared helpers, and ProxyFileTransferService
 * lets the transfer worker drive the proxy through the file transfer interface, in the server
 * direction only.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Xml;
using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.FileTransfer;
using Pridanor.Stubs;
using Pridanor.Tools.DataManager.StudioWebServicesProxy;
using Xunit;

namespace DataManager.Tests
{
    public class DataManagerDataTests
    {
        /// <summary>
        /// Saves and loads as Program.SavePatientContext / LoadPatientContext do.
        /// </summary>
        private static XmlElement DoSaveAndLoad(XmlElement element, string filePath)
        {
            // The reload reads the file back from disk, so a value that was never written into the
            // XML fails the assertions.
            DataTools.EnsureXmlRootObject(element).Save(filePath);
            XmlDocument xDoc = new XmlDocument();
            // Whitespace is kept as saved, and with XmlResolver null no external DTDs or entities
            // are fetched during the load.
            xDoc.PreserveWhitespace = true;
            xDoc.XmlResolver = null;
            xDoc.Load(filePath);
            return xDoc.DocumentElement;
        }

        [Fact]
        public void PatientContextAndAppDataRoundTripThroughTheirFiles()
        {
            // A GUID-named folder keeps runs apart, and the finally block deletes it recursively
            // even when an assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                XPatientContext xContext = new XPatientContext();
                Guid patientId = Guid.NewGuid();
                // ApplyNewPatientId sets both the context Id and the patient information Id, which
                // the two assertions after the reload confirm.
                xContext.ApplyNewPatientId(patientId);
                xContext.LastSerialNumber = "SM12345678";
                xContext.KeepPrivate = true;
                xContext.PatientInformation.LastName = "Doe";
                xContext.PatientInformation.Gender = GenderType.Female;
                // The range is serialized into the context's own document before it is wrapped,
                // because an XmlDocument accepts only nodes created by that document.
                XGlucoseRange xTarget = new XGlucoseRange(new GlucoseRange("Target", MinRangeOperator.GreaterThan, 80, MaxRangeOperator.LessThan, 130).ToXml(xContext.Element.OwnerDocument));
                xContext.PatientSettings.TargetGlucoseRange = xTarget;
                xContext.PatientSettings.TimeOfTheDayRanges.Add(new XTimeOfDayRange(TimeOfDayRange.GenerateDefaultNighttimeRange().ToXml(xContext.Element.OwnerDocument)));
                XA1cData xA1c = new XA1cData(xContext.Element.OwnerDocument) { Value = 6.5, TimeStamp = new DateTime(2024, 3, 1) };
                xContext.A1cDataCollection.Add(xA1c);

                // The name ends in ".Patient.Context.xml", the pattern the folder scan below
                // searches for.
                string contextPath = Path.Combine(folder, CommonTools.ConvertToString(patientId) + ".Patient.Context.xml");
                XPatientContext xLoaded = new XPatientContext(DoSaveAndLoad(xContext.Element, contextPath));

                Assert.Equal(patientId, xLoaded.Id);
                Assert.Equal(patientId, xLoaded.PatientInformation.Id);
                Assert.Equal("SM12345678", xLoaded.LastSerialNumber);
                Assert.True(xLoaded.KeepPrivate);
                Assert.Equal("Doe", xLoaded.PatientInformation.LastName);
                Assert.Equal(GenderType.Female, xLoaded.PatientInformation.Gender);
                // DateOfBirth was never set and reads back as CommonValues.EmptyDateTime.
                Assert.Equal(CommonValues.EmptyDateTime, xLoaded.PatientInformation.DateOfBirth);
                GlucoseRange target = new GlucoseRange(xLoaded.PatientSettings.TargetGlucoseRange);
                // The reloaded range is compared with one of a different name, and CompareTo gives
                // 0, so here it depends only on the operators and bounds.
                Assert.Equal(0, target.CompareTo(new GlucoseRange("x", MinRangeOperator.GreaterThan, 80, MaxRangeOperator.LessThan, 130)));
                TimeOfDayRange night = new TimeOfDayRange(xLoaded.PatientSettings.TimeOfTheDayRanges.Single());
                Assert.Equal(TimeOfDayRange.DefaultNighttimeRangeId, night.Id);
                Assert.True(night.SpansMidnight);
                Assert.Equal(6.5, xLoaded.A1cDataCollection.Single().Value);

                // Found again by the scan Program.ScanForPatientContextFiles makes.
                XFolderScan xScan = DataTools.ScanFolder(new DirectoryInfo(folder), false, true, "{*}.Patient.Context.xml");
                // The scan result is XML, and its first FileInfo element anywhere must point at
                // the saved context file.
                Assert.Equal(contextPath, new XFileInfo((XmlElement)xScan.Element.SelectSingleNode("//FileInfo")).FilePath);

                // The glucose readings travel as a packed struct array, as Program.CreateXPatientAppData stores them.
                XPatientAppData xAppData = new XPatientAppData();
                GlucoseDataStruct[] readings = new GlucoseDataStruct[]
                {
                    new GlucoseDataStruct { DeviceId = patientId, RecordNumber = 7, InternalTime = new DateTime(2024, 3, 1, 8, 0, 0), DisplayTime = new DateTime(2024, 3, 1, 9, 5, 0), Value = 123 },
                    new GlucoseDataStruct { DeviceId = patientId, RecordNumber = 8, InternalTime = new DateTime(2024, 3, 1, 8, 5, 0), DisplayTime = new DateTime(2024, 3, 1, 9, 10, 0), Value = 401 },
                };
                // The struct array is packed into one byte array property. ConvertBytesToArray
                // reverses this, so count, DateTimes, unsigned record numbers and values must all
                // survive the bytes.
                xAppData.GlucoseDataStructArray = DataTools.ConvertArrayToBytes(readings);
                // The collection is created in the app data's own document before it is assigned.
                XCollection<XMeterData> xMeters = new XCollection<XMeterData>("MeterDataCollection", xAppData.Element.OwnerDocument);
                xMeters.Add(new XMeterData(xAppData.Element.OwnerDocument) { Value = 110, MeterTime = new DateTime(2024, 3, 1, 8, 2, 0) });
                xAppData.MeterDataCollection = xMeters;

                XPatientAppData xAppLoaded = new XPatientAppData(DoSaveAndLoad(xAppData.Element, Path.Combine(folder, "AppData.xml")));
                List<GlucoseDataStruct> loadedReadings = DataTools.ConvertBytesToArray<GlucoseDataStruct>(xAppLoaded.GlucoseDataStructArray);
                Assert.Equal(2, loadedReadings.Count);
                Assert.Equal(new DateTime(2024, 3, 1, 9, 10, 0), loadedReadings[1].DisplayTime);
                Assert.Equal(401, loadedReadings[1].Value);
                Assert.Equal(7u, loadedReadings[0].RecordNumber);
                Assert.Equal(110, xAppLoaded.MeterDataCollection.Single().Value);
                // EventDataCollection was never assigned, yet it reads back with zero items rather
                // than failing.
                Assert.Equal(0, xAppLoaded.EventDataCollection.Count);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void GlucoseRangeMatchesValuesAtItsBounds()
        {
            GlucoseRange open = new GlucoseRange("Target", MinRangeOperator.GreaterThan, 80, MaxRangeOperator.LessThan, 130);
            // Strict operators exclude 80 and 130, so the inclusive bounds are 81 and 129.
            Assert.False(open.IsValueInRange(80));
            Assert.True(open.IsValueInRange(81));
            Assert.True(open.IsValueInRange(129));
            Assert.False(open.IsValueInRange(130));
            Assert.Equal(81, open.MinValueInclusive);
            Assert.Equal(129, open.MaxValueInclusive);

            GlucoseRange closed = new GlucoseRange("Target", MinRangeOperator.GreaterThanOrEqual, 80, MaxRangeOperator.LessThanOrEqual, 130);
            Assert.True(closed.IsValueInRange(80));
            Assert.True(closed.IsValueInRange(130));

            // A NaN minimum leaves the range open below, so 39 is inside and 55 is excluded by
            // LessThan.
            GlucoseRange below = new GlucoseRange("Low", MinRangeOperator.GreaterThanOrEqual, double.NaN, MaxRangeOperator.LessThan, 55);
            Assert.True(below.IsValueInRange(39));
            Assert.False(below.IsValueInRange(55));

            // A minimum above the maximum makes the constructor throw PridaNorException.
            Assert.Throws<PridaNorException>(() => new GlucoseRange("Bad", MinRangeOperator.GreaterThan, 150, MaxRangeOperator.LessThan, 120));
        }

        [Fact]
        public void TargetLowHighListPutsEachValueInExactlyOneRange()
        {
            foreach (GlucoseRange target in new[]
            {
                new GlucoseRange("T", MinRangeOperator.GreaterThan, 80, MaxRangeOperator.LessThan, 130),
                new GlucoseRange("T", MinRangeOperator.GreaterThanOrEqual, 80, MaxRangeOperator.LessThanOrEqual, 130),
            })
            {
                // For both the strict and the inclusive target, every integer from 39 to 401 must
                // fall in exactly one generated range. Index 0 is the target, 1 lies below it and
                // 2 above it, as 100, 60 and 200 show.
                List<GlucoseRange> ranges = GlucoseRange.GenerateGlucoseTargetLowHighListFromTarget(target);
                for (int value = 39; value <= 401; ++value)
                {
                    Assert.Equal(1, ranges.Count(range => range.IsValueInRange(value)));
                }
                Assert.True(ranges[0].IsValueInRange(100));
                Assert.True(ranges[1].IsValueInRange(60));
                Assert.True(ranges[2].IsValueInRange(200));
            }
        }

        [Fact]
        public void TimeOfDayRangeSpanningMidnightMatchesTimesAtItsBounds()
        {
            // 22:00 to 06:00 wraps past midnight. 22:00 and 05:59 are inside, while 06:00
            // (LessThan) and 21:30 are outside. The 8-hour duration is 2 hours before midnight
            // plus 6 after, and the part after midnight ends at 06:00.
            TimeOfDayRange night = new TimeOfDayRange("Night", MinRangeOperator.GreaterThanOrEqual, TimeSpan.FromHours(22), MaxRangeOperator.LessThan, TimeSpan.FromHours(6));
            Assert.True(night.SpansMidnight);
            Assert.True(night.IsTimeInRange(TimeSpan.FromHours(22)));
            Assert.True(night.IsTimeInRange(TimeSpan.Zero));
            Assert.True(night.IsTimeInRange(TimeSpan.FromHours(6) - TimeSpan.FromMinutes(1)));
            Assert.False(night.IsTimeInRange(TimeSpan.FromHours(6)));
            Assert.False(night.IsTimeInRange(TimeSpan.FromHours(21.5)));
            Assert.Equal(TimeSpan.FromHours(8), night.Duration);
            Assert.Equal(TimeSpan.FromHours(2), night.BeforeMidnightRange.Duration);
            Assert.Equal(TimeSpan.FromHours(6), night.AfterMidnightRange.MaxTime);

            // This range lies inside one day: GreaterThan excludes 06:00, LessThanOrEqual includes
            // 09:00, and 23:00 is outside.
            TimeOfDayRange morning = new TimeOfDayRange("Morning", MinRangeOperator.GreaterThan, TimeSpan.FromHours(6), MaxRangeOperator.LessThanOrEqual, TimeSpan.FromHours(9));
            Assert.False(morning.SpansMidnight);
            Assert.False(morning.IsTimeInRange(TimeSpan.FromHours(6)));
            Assert.True(morning.IsTimeInRange(TimeSpan.FromHours(9)));
            Assert.False(morning.IsTimeInRange(TimeSpan.FromHours(23)));
        }

        [Fact]
        public void ApplicationSettingsRoundTripThroughTheirXml()
        {
            XApplicationSettings xSettings = new XApplicationSettings();
            xSettings.ApplicationFontSize = 14;
            xSettings.IsDisplayMMolUnits = true;
            xSettings.DefaultCultureName = "de-DE";
            XCollection<XGlucoseRange> xRanges = new XCollection<XGlucoseRange>("GlucoseRangeFilters", xSettings.Element.OwnerDocument);
            foreach (GlucoseRange range in GlucoseRange.GenerateDefaultGlucoseRangeList())
            {
                xRanges.Add(new XGlucoseRange(range.ToXml(xSettings.Element.OwnerDocument)));
            }
            xSettings.GlucoseRangeFilters = xRanges;
            xSettings.DefaultTargetGlucoseRange = new XGlucoseRange(new GlucoseRange("Target", MinRangeOperator.GreaterThan, 90, MaxRangeOperator.LessThan, 140).ToXml(xSettings.Element.OwnerDocument));
            // Only the hourly weekdays are set on preset 2. Its daily weekdays, never assigned,
            // read back as all seven days.
            XQuickPrintConfiguration xPreset = new XQuickPrintConfiguration(xSettings.Element.OwnerDocument) { ConfigurationNumber = 2, Name = "Last Month", HourlyStatsViewSize = 30, IsIncludeDailyStats = true };
            xPreset.HourlyStatsDaysOfTheWeek = new List<DaysOfWeek> { DaysOfWeek.Saturday, DaysOfWeek.Sunday };
            // The preset is appended straight to the QuickPrintConfigurations node, and after the
            // reload it is found by ConfigurationNumber.
            xSettings.QuickPrintConfigurations.AppendChild(xPreset);

            // Saved into and loaded from the configuration section's raw XML, as Program does.
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(xSettings.FullOuterXml());
            XApplicationSettings xLoaded = new XApplicationSettings(xDoc.DocumentElement);

            // Version and Id were never assigned here. Version reads "1", and Id survives the
            // reload unchanged.
            Assert.Equal("1", xLoaded.Version);
            Assert.Equal(xSettings.Id, xLoaded.Id);
            Assert.Equal(14, xLoaded.ApplicationFontSize);
            Assert.True(xLoaded.IsDisplayMMolUnits);
            Assert.Equal("de-DE", xLoaded.DefaultCulture.Name);
            // PatientDisplayField1 was not set and reads back as "LastName".
            Assert.Equal("LastName", xLoaded.PatientDisplayOptions.PatientDisplayField1);
            List<GlucoseRange> filters = xLoaded.GlucoseRangeFilters.Select(item => new GlucoseRange(item)).ToList();
            Assert.Equal(3, filters.Count);
            // The default filter list holds three ranges, and the first is open below with a NaN
            // minimum.
            Assert.True(double.IsNaN(filters[0].MinValue));
            Assert.Equal(90, new GlucoseRange(xLoaded.DefaultTargetGlucoseRange).MinValue);
            XQuickPrintConfiguration xLoadedPreset = xLoaded.QuickPrintConfigurations.FirstOrDefault(item => item.ConfigurationNumber == 2);
            Assert.Equal(30, xLoadedPreset.HourlyStatsViewSize);
            Assert.Equal(new List<DaysOfWeek> { DaysOfWeek.Saturday, DaysOfWeek.Sunday }, xLoadedPreset.HourlyStatsDaysOfTheWeek);
            Assert.Equal(7, xLoadedPreset.DailyStatsDaysOfTheWeek.Count);

            // A new, empty settings object falls back to the defaults.
            XApplicationSettings xEmpty = new XApplicationSettings(new XmlDocument().CreateElement("ApplicationSettings"));
            Assert.Equal(12, xEmpty.ApplicationFontSize);
            Assert.Equal("en-US", xEmpty.DefaultCulture.Name);
            Assert.False(xEmpty.DefaultTargetGlucoseRange.IsNotNull());
        }

        /// <summary>
        /// A proxy client with the endpoint and binding of the Data Manager's app.config, on the given port.
        /// </summary>
        private static StudioWebServiceProxyClient DoCreateSupportClient(int port)
        {
            // Reads the config file beside the proxy's assembly and takes its named client
            // endpoint. That endpoint's basicHttpBinding settings are copied onto a new binding,
            // and its configured address is kept with only the port replaced.
            ExeConfigurationFileMap map = new ExeConfigurationFileMap() { ExeConfigFilename = typeof(StudioWebServiceProxyClient).Assembly.Location + ".config" };
            ServiceModelSectionGroup serviceModel = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None));
            ChannelEndpointElement endpoint = serviceModel.Client.Endpoints.Cast<ChannelEndpointElement>().Single(e => e.Name == "StudioWebServiceProxy");
            BasicHttpBinding binding = new BasicHttpBinding();
            serviceModel.Bindings.BasicHttpBinding.Bindings[endpoint.BindingConfiguration].ApplyConfiguration(binding);
            return new StudioWebServiceProxyClient(binding, new EndpointAddress(new UriBuilder(endpoint.Address) { Port = port }.Uri));
        }

        /// <summary>
        /// The proxy as IFileTransferService, as SupportToolWindow.FileTransferServiceWrapper adapts it (that nested
        /// class can't load without WPF).
        /// </summary>
        private class ProxyFileTransferService : IFileTransferService
        {
            /// <summary>
            /// This field must be set before any call. Each server-direction method wraps the
            /// XOnlineContext in a Context and forwards the call to the proxy.
            /// </summary>
            public StudioWebServiceProxyClient WebService;

            public XFileTransfer BeginFileTransferToServer(XOnlineContext context, XFileTransfer xFileTransfer) { return WebService.BeginFileTransferToServer(new Context(context), xFileTransfer); }
            public XFileTransfer SendFileToServer(XOnlineContext context, XFileTransfer xFileTransfer) { return WebService.SendFileToServer(new Context(context), xFileTransfer); }
            public XFileTransfer EndFileTransferToServer(XOnlineContext context, XFileTransfer xFileTransfer) { return WebService.EndFileTransferToServer(new Context(context), xFileTransfer); }
            public XFileTransfer AbortFileTransferToServer(XOnlineContext context, XFileTransfer xFileTransfer) { return WebService.AbortFileTransferToServer(new Context(context), xFileTransfer); }
            /// <summary>
            /// This adapter does not provide transfers toward the client; all four such methods
            /// throw NotSupportedException, and the test only sends.
            /// </summary>
            public XFileTransfer BeginFileTransferToClient(XOnlineContext context, XFileTransfer xFileTransfer) { throw new NotSupportedException(); }
            public XFileTransfer SendFileToClient(XOnlineContext context, XFileTransfer xFileTransfer) { throw new NotSupportedException(); }
            public XFileTransfer EndFileTransferToClient(XOnlineContext context, XFileTransfer xFileTransfer) { throw new NotSupportedException(); }
            public XFileTransfer AbortFileTransferToClient(XOnlineContext context, XFileTransfer xFileTransfer) { throw new NotSupportedException(); }
        }

        [Fact]
        public void SupportFileIsSentThroughTheProxyToTheSupportService()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Port 0 lets the OS pick a free port. The listener stops at once so the service can
            // bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            try
            {
                using (SupportService service = new SupportService("http://127.0.0.1:" + port + "/StudioWebService", Path.Combine(folder, "support")))
                {
                    // As Program.SupportServerLogin, MainWindow's send to support and the SupportToolWindow do.
                    StudioWebServiceProxyClient client = DoCreateSupportClient(port);
                    // Every later call receives the Context that Login returns, and CheckSession
                    // stays true until Logout.
                    Context context = client.Login(CommonValues.SystemIdForGlobal, Guid.Empty, CommonValues.ProductIdForGlobalPridaNorStudio, "<support-password>");
                    Assert.True(client.CheckSession(context));
                    Assert.True(client.IsAuthorizedToSendToSupport(context, "SM12345678"));
                    // The agreement is RTF text, identified by its header.
                    Assert.StartsWith(@"{\rtf1", client.GetSupportAgreement(context, "en-US"));
                    client.AcknowledgeSupportAgreement(context);

                    string filePath = Path.Combine(folder, "patient.DMSupport");
                    // Each byte is i*7 truncated to a byte, so the pattern repeats every 256
                    // bytes; for example, i = 37 gives 259, which is stored as 3.
                    byte[] contents = Enumerable.Range(0, 100000).Select(i => (byte)(i * 7)).ToArray();
                    File.WriteAllBytes(filePath, contents);
                    XFileInfo xFile = DataTools.GetXFileInfo(filePath);
                    // The returned transfer id, in N format, names the subfolder where the service
                    // stores the file, as the comparison below shows.
                    Guid transferId = client.PrepareSupportFileTransferToServer(context, xFile, "SM12345678");

                    ProxyFileTransferService wrapper = new ProxyFileTransferService() { WebService = client };
                    // The worker sends outward with the session context, the transfer id and the
                    // file info. Its progress events are collected so the final state can be
                    // checked.
                    TransferWorker worker = new TransferWorker(context, transferId, xFile, TransferDirection.Out);
                    List<TransferProgressEventArgs> progress = new List<TransferProgressEventArgs>();
                    worker.TransferProgress += (sender, e) => progress.Add(e);

                    worker.Send(wrapper);

                    // The stored copy under service.Folder, transfer id and file name must equal
                    // the local bytes exactly.
                    Assert.Equal(contents, File.ReadAllBytes(Path.Combine(service.Folder, transferId.ToString("N"), "patient.DMSupport")));
                    Assert.Equal(TransferState.Complete, progress.Last().State);
                    Assert.NotEqual(Guid.Empty, client.CreateSupportRecord(context, transferId, xFile));

                    // After logout the service refuses the session: the worker aborts and throws the fault on.
                    client.Logout(context);
                    Assert.False(client.CheckSession(context));
                    // The same worker is reused after logout. Send rethrows a FaultException with
                    // the message "Invalid SessionId", and its last progress state is Aborted.
                    FaultException fault = Assert.ThrowsAny<FaultException>(() => worker.Send(wrapper));
                    Assert.Equal("Invalid SessionId", fault.Message);
                    Assert.Equal(TransferState.Aborted, progress.Last().State);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
