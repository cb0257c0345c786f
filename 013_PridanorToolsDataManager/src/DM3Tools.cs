/*
 * Validates a fixed folder layout (a base folder holding PatientData and ReceiverData) and builds
 * the paths of receiver, download and per-patient files inside it. It also packages one patient's
 * files into a password-protected zip archive and reads that archive's manifest back. Every path
 * helper derives from BaseDM3FolderPath, so setting that static value redirects all later lookups,
 * and nothing checks it until IsValidBaseDM3FolderPath is read. Export runs in order:
 * DoCreatePatientManifestXml gathers file descriptions into a signed manifest, then
 * DoExportPatient writes the manifest to disk, zips it as the first entry followed by every file
 * it lists, and deletes the loose manifest. ExtractR2PatientManifestFromExport reverses the first
 * part, returning the verified manifest and the receiver identity found in the archive.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Pridanor.Common;
using Pridanor.Common.Data;
using Pridanor.R2Receiver;

namespace Pridanor.Tools.DataManager
{
	#region DM3Tools

	internal static class DM3Tools
	{
		#region Instance Members

		/// <summary>
		/// Read by every path property and method below, so this value acts as process-wide state;
		/// changing it between building a manifest and zipping its files would make the relative
		/// entry names wrong.
		/// </summary>
		internal static string BaseDM3FolderPath
		{
			get	{ return m_baseDM3FolderPath; }
			set
			{
				m_baseDM3FolderPath = value;    // do not check validity here    
			}
		}
		/// <summary>
		/// Being internal, this field can be assigned directly, bypassing the property; the literal
		/// is used until something sets another folder.
		/// </summary>
		internal static string m_baseDM3FolderPath = @"C:\PridaNor\PridaNor DM2";

		/// <summary>
		/// True only when the base folder, both subfolders and the Patients.xml file inside
		/// PatientData all exist; the &amp;&amp; chain stops probing the disk at the first missing
		/// item.
		/// </summary>
		internal static bool IsValidBaseDM3FolderPath
		{
			get
			{
				bool result = true;
				result = result && System.IO.Directory.Exists(BaseDM3FolderPath);
				result = result && System.IO.Directory.Exists(PatientDataFolderPath);
				result = result && System.IO.Directory.Exists(ReceiverDataFolderPath);
				result = result && System.IO.File.Exists(PatientDatabaseFilePath);
				return result;
			}
		}

		/// <summary>
		/// Accepts only a rooted path to an existing Patients.xml whose parent folder is named
		/// PatientData, with both name checks ignoring case, and returns the grandparent folder
		/// when a ReceiverData folder sits beside PatientData; otherwise returns null. Example:
		/// D:\Data\PatientData\Patients.xml yields D:\Data, provided D:\Data\ReceiverData exists.
		/// </summary>
		internal static string ExtractDM3BaseFolderPathFromPatientDatabaseFilePath(string patientDatabaseFilePath)
		{
			string result = null;

			// Must be full path.
			bool isValid = true;
			isValid = isValid && patientDatabaseFilePath.IsNotNullOrEmpty();
			isValid = isValid && System.IO.Path.IsPathRooted(patientDatabaseFilePath);            
			isValid = isValid && System.IO.File.Exists(patientDatabaseFilePath);
            isValid = isValid && System.IO.Path.GetDirectoryName(patientDatabaseFilePath).IsNotNullOrEmpty();
			isValid = isValid && System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(patientDatabaseFilePath));
			isValid = isValid && string.Compare(System.IO.Path.GetFileName(patientDatabaseFilePath), "Patients.xml", StringComparison.InvariantCultureIgnoreCase) == 0;
			isValid = isValid && string.Compare(System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(patientDatabaseFilePath)), "PatientData", StringComparison.InvariantCultureIgnoreCase) == 0;
			if (isValid == true)
			{
				// Going up two levels from the file gives the folder that contains PatientData,
				// which is the candidate base folder.
				string path = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(patientDatabaseFilePath));
				isValid = isValid && path.IsNotNullOrEmpty();
				// Only ReceiverData needs checking here, because PatientData and Patients.xml were
				// already confirmed above.
				isValid = isValid && System.IO.Directory.Exists(System.IO.Path.Combine(path, "ReceiverData"));
				if (isValid == true)
				{
					result = path;
				}
			}
			return result;
		}

		#endregion

		#region Instance Members

		/// <summary>
		/// These three properties are recomputed on each read, so they always follow the current
		/// BaseDM3FolderPath.
		/// </summary>
		internal static string PatientDatabaseFilePath
		{
			get { return System.IO.Path.Combine(PatientDataFolderPath, "Patients.xml"); }
		}

		internal static string PatientDataFolderPath
		{
			get { return System.IO.Path.Combine(BaseDM3FolderPath, "PatientData"); }
		}

		internal static string ReceiverDataFolderPath
		{
			get { return System.IO.Path.Combine(BaseDM3FolderPath, "ReceiverData"); }
		}

		internal static string GetReceiverInstanceFilePath(uint receiverNumber, Guid receiverInstance)
		{
			string folderPath = ReceiverDataFolderPath;
			// The receiver number is zero-padded to six digits, so receiver 42 gives 000042_
			// followed by the instance text and .R2Receiver; numbers above 999999 print in full
			// and widen the name.
			string fileName = string.Format("{0:000000}_{1}.{2}", receiverNumber, receiverInstance.ConvertToString(), "R2Receiver");
			string filePath = System.IO.Path.Combine(folderPath, fileName);
			return filePath;
		}

		internal static string GetReceiverDownloadFilePath(Guid downloadId)
		{
			string folderPath = ReceiverDataFolderPath;
			// A download file is named by its id alone, so the receiver it came from plays no part
			// in finding it.
			string fileName = string.Format("{0}.{1}", downloadId.ConvertToString(), "R2Download");
			string filePath = System.IO.Path.Combine(folderPath, fileName);
			return filePath;
		}

		internal static string GetPatientDownloadHistoryFilePath(Guid patientId)
		{
			string fileName = string.Format("{0}.{1}", patientId.ConvertToString(), "R2PDH");
			string filePath = System.IO.Path.Combine(PatientDataFolderPath, fileName);
			return filePath;
		}

		/// <summary>
		/// Returns null when the patient has no history file. Whitespace is preserved so the
		/// signature is checked against the content as stored, and a failed check throws instead of
		/// returning the document.
		/// </summary>
		internal static XmlDocument GetPatientDownloadHistory(Guid patientId)
		{
			XmlDocument result = null;
			string filePath = DM3Tools.GetPatientDownloadHistoryFilePath(patientId);
			System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
			if (fi.Exists == true)
			{
				result = new XmlDocument();
				// With no resolver, loading does not fetch external DTDs or entities.
				result.XmlResolver = null;
				result.PreserveWhitespace = true;
				result.Load(filePath);
				if (CommonTools.VerifyDocumentSignature(result) == false)
				{
                    throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_DataManager_DM3PatientDownloadHistorySignatureVerificationFailure));
				}
			}
			return result;
		}

		internal static string GetPatientSettingsFilePath(Guid patientId)
		{
			string fileName = string.Format("{0}.{1}", patientId.ConvertToString(), "Settings");
			string filePath = System.IO.Path.Combine(PatientDataFolderPath, fileName);
			return filePath;
		}

		/// <summary>
		/// Returns null when no settings file exists; unlike the download history, this file is
		/// loaded without preserving whitespace and without a signature check.
		/// </summary>
		internal static XmlDocument GetPatientSettings(Guid patientId)
		{
			XmlDocument result = null;
			string filePath = DM3Tools.GetPatientSettingsFilePath(patientId);
			System.IO.FileInfo fi = new System.IO.FileInfo(filePath);
			if (fi.Exists == true)
			{
				result = new XmlDocument();
				result.XmlResolver = null;
				result.Load(fi.FullName);
			}
			return result;
		}
		/// <summary>
		/// Walks every zip entry once. The first entry ending in .R2Patient.xml is loaded and must
		/// pass signature verification, or the method throws. The first .R2Receiver or .R2Download
		/// entry supplies the receiver number and id, after which such entries are skipped. With no
		/// manifest entry the result is null, though the out values may still be set; with no
		/// receiver entry they stay empty.
		/// </summary>
		internal static XmlDocument ExtractR2PatientManifestFromExport(byte[] fileContents
			, out string serialNumber, out Guid receiverId)
		{
			XmlDocument result = null;
			serialNumber = string.Empty;
			receiverId = Guid.Empty;

			using (System.IO.MemoryStream ms = new System.IO.MemoryStream(fileContents))
			{
				using (ICSharpCode.SharpZipLib.Zip.ZipInputStream zis = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(ms))
				{
					// This must be the same password DoExportPatient uses for patient archives, or
					// the entries cannot be read.
					zis.Password = "{PATIENT_ARCHIVE_PASSWORD}";
					ICSharpCode.SharpZipLib.Zip.ZipEntry entry = null;
					// GetNextEntry moves the stream to the start of each entry's data, so reading
					// to the end consumes only that entry.
					while ((entry = zis.GetNextEntry()) != null)
					{
						if (result == null && Path.GetFileName(entry.Name).EndsWith(".R2Patient.xml", StringComparison.InvariantCultureIgnoreCase) == true)
						{
							byte[] buffer = ReadZipEntryBytes(zis);
							result = new XmlDocument();
							result.XmlResolver = null;
							result.PreserveWhitespace = true;
							using (System.IO.MemoryStream msPatient = new System.IO.MemoryStream(buffer))
							{
								result.Load(msPatient);
							}
							if (CommonTools.VerifyDocumentSignature(result) == false)
							{
								throw new PridaNorException(Program.ResourceLookup(ResourceKeyTypes.Exception_DataManager_DM3PatientManifestSignatureVerificationFailure));
							}
						}
						else if (serialNumber.IsNullOrEmpty() && receiverId == Guid.Empty)                      // this allows us to be far more efficient
						{
							// The receiver identity is read only while neither output is set yet;
							// an entry that yields an empty id and empty serial lets the next
							// matching entry be tried.
							if (Path.GetFileName(entry.Name).EndsWith(".R2Receiver", StringComparison.InvariantCultureIgnoreCase) == true
								|| Path.GetFileName(entry.Name).EndsWith(".R2Download", StringComparison.InvariantCultureIgnoreCase) == true)
							{
								byte[] buffer = ReadZipEntryBytes(zis);

								XmlDocument xmlData = null;
								using (MemoryStream msReceiverOrDownload = new MemoryStream(buffer))
								{
									xmlData = new XmlDocument();
									xmlData.XmlResolver = null;
									xmlData.Load(msReceiverOrDownload);
								}

								uint receiverNumber = 0;
								// receiverId here is the method's own out parameter, so filling it
								// also closes the else-if guard for later entries.
								R2ReceiverTools.GetUniqueReceiverIdentifierFromDownloadFile(xmlData, out receiverNumber, out receiverId);
								// The serial string is derived from the receiver number rather
								// than read from the archive.
								serialNumber = R2ReceiverTools.ConvertReceiverNumberToSerialNumberString(receiverNumber);
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Copies the current entry in 4096-byte chunks until Read returns 0, which ends the
		/// current entry, and returns all of its bytes as one array.
		/// </summary>
		private static byte[] ReadZipEntryBytes(ICSharpCode.SharpZipLib.Zip.ZipInputStream zis)
		{
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
			{
				byte[] chunk = new byte[4096];
				int bytesRead;
				while ((bytesRead = zis.Read(chunk, 0, chunk.Length)) > 0)
				{
					ms.Write(chunk, 0, bytesRead);
				}
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Manifest id and patient id are both the patient's Id, so the archive and its manifest
		/// are named after the patient; returns the zip file's full path inside
		/// Program.PatientUpgradeFolderPath.
		/// </summary>
		internal static string ExportDM3Patient(XObject xPatient)
		{
			Guid manifestId = xPatient.Id;
			Guid patientId = xPatient.Id;
			string result = DoExportPatient(Program.PatientUpgradeFolderPath, manifestId, patientId, false, xPatient);
			return result;
		}

		/// <summary>
		/// Returns the path of the created zip. The manifest is written to disk first so it can be
		/// read back and given the file's timestamp, and the finally block removes that loose file
		/// whether zipping succeeds or throws.
		/// </summary>
		private static string DoExportPatient(string exportFolderPath, Guid manifestId, Guid patientId, bool isForSupport, XObject xPatient)
		{
			string result = string.Empty;

			// create the manifest file
			string manifestFileName = string.Format("{0}.{1}", manifestId.ConvertToString(), isForSupport == false ? "R2Patient.xml" : "R2Support.xml");
			// For a patient export with id X, the manifest is X.R2Patient.xml and the zip is
			// X.R2Patient; support exports use R2Support in both names.
			string manifestFilePath = System.IO.Path.Combine(exportFolderPath, manifestFileName);
			try
			{
				// create manifest
				XmlDocument xManifest = DM3Tools.DoCreatePatientManifestXml(manifestId, patientId, isForSupport, xPatient);
				FileUtils.WriteTextFile(manifestFilePath, xManifest.OuterXml);

                // create zip file
                string zipFileName = string.Format("{0}.{1}", manifestId.ConvertToString(), isForSupport == false ? "R2Patient" : "R2Support");
				result = System.IO.Path.Combine(exportFolderPath, zipFileName);

				using (System.IO.FileStream stream = System.IO.File.Create(result))
                using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(stream))
                {
					// Patient and support archives use different passwords; the patient one must
					// match the password ExtractR2PatientManifestFromExport supplies.
					zipStream.Password = (isForSupport == false) ? "{PATIENT_ARCHIVE_PASSWORD}" : "{SUPPORT_ARCHIVE_PASSWORD}";
					// add manifest as first entry (zipped file is usually read starting at the first entry)
					System.IO.FileInfo fiManifest = new FileInfo(manifestFilePath);
					using (System.IO.FileStream manifestStream = fiManifest.OpenRead())
					{
						byte[] bufferManifest = new byte[manifestStream.Length];
						manifestStream.Read(bufferManifest, 0, bufferManifest.Length);
						ICSharpCode.SharpZipLib.Zip.ZipEntry entryManifest = new ICSharpCode.SharpZipLib.Zip.ZipEntry(manifestFileName);

                        // preserve file timestamps
						entryManifest.DateTime = fiManifest.LastWriteTime;
						zipStream.PutNextEntry(entryManifest);
						zipStream.Write(bufferManifest, 0, bufferManifest.Length);
					}
					// now add all patient-related files from manifest
					XmlNodeList xFiles = xManifest.SelectNodes("//FileInfo");
					foreach (XmlElement xElement in xFiles)
					{
						XFileInfo xFileInfo = new XFileInfo(xElement);
						// Entry names are taken relative to the base folder, e.g.
						// "C:\PridaNor\PridaNor DM2\ReceiverData\x.R2Download" gives
						// "ReceiverData\x.R2Download"; the +1 drops the separator, so every listed
						// file must lie under BaseDM3FolderPath as it stands now.
						string fileName = xFileInfo.FilePath.Substring(DM3Tools.BaseDM3FolderPath.Length + 1);
						FileInfo fi = new FileInfo(xFileInfo.FilePath);
						using (FileStream fs = fi.OpenRead())
						{
							byte[] buffer = new byte[fs.Length];
							fs.Read(buffer, 0, buffer.Length);
							ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(fileName);

							// preserve file timestamps
							entry.DateTime = fi.LastWriteTime;
							zipStream.PutNextEntry(entry);
							zipStream.Write(buffer, 0, buffer.Length);
						}
					}
					// Finish writes the zip directory records, without which the archive would be
					// unreadable; the using blocks then dispose both streams.
					zipStream.Finish();
					zipStream.Close();
				}
			}
			finally
			{
				// clean up manifest file
				if (System.IO.File.Exists(manifestFilePath) == true)
				{
					System.IO.File.Delete(manifestFilePath);
				}
			}
			return result;
		}

		/// <summary>
		/// Builds the manifest in a fixed order: root attributes, optional SupportInfo, application
		/// and computer info, a copy of the patient element, then the history, settings, download
		/// and receiver file descriptions. Each file description is added only when that file
		/// exists, and the document is reformatted and signed last.
		/// </summary>
		private static XmlDocument DoCreatePatientManifestXml(Guid manifestId, Guid patientId, bool isForSupport, XObject xPatient)
		{
			// Every per-patient file name below is derived from patientId.
			System.Diagnostics.Trace.Assert(patientId != Guid.Empty);
			// One timestamp is shared so the root, SupportInfo and PatientInfo times agree
			// exactly.
			DateTime dateTimeNow = DateTime.Now;
			
			System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
			string assemblyFullName = a.FullName;
			string assemblyVersion = a.GetName().Version.ToString();

			// create the root element
			XObject xRoot = new XObject(isForSupport == false ? "PatientManifest" : "SupportManifest");
			xRoot.Id = manifestId;
			xRoot.SetAttribute("PatientId", patientId);
			xRoot.SetAttribute("DateTimeNowLocal", dateTimeNow);
			xRoot.SetAttribute("DateTimeNowUTC", dateTimeNow.ToUniversalTime());
			xRoot.SetAttribute("ApplicationName", AppDomain.CurrentDomain.FriendlyName);
			xRoot.SetAttribute("ApplicationBase", AppDomain.CurrentDomain.SetupInformation.ApplicationBase);
			xRoot.SetAttribute("AssemblyFullName", assemblyFullName);
			xRoot.SetAttribute("AssemblyVersion", assemblyVersion);

			if (isForSupport == true)
			{
				XObject xSupportInfo = new XObject("SupportInfo", xRoot.Element.OwnerDocument);
				xRoot.AppendChild(xSupportInfo);
				xSupportInfo.Id = manifestId;
				xSupportInfo.SetAttribute("Comments", "");
				xSupportInfo.SetAttribute("DateTimeNowLocal", dateTimeNow);
				xSupportInfo.SetAttribute("DateTimeNowUTC", dateTimeNow.ToUniversalTime());
			}

            // add some information about the application on this machine
            XApplicationInfo xAppInfo = DataTools.GetXApplicationInfo(xRoot.Element.OwnerDocument);
            xRoot.AppendChild(xAppInfo);
            
            // add some information about this machine
			XComputerInfo xCompInfo = DataTools.GetXComputerInfo(xRoot.Element.OwnerDocument);
			xRoot.AppendChild(xCompInfo);
			
			// add the patient node
			XObject xPatientInfo = new XObject("PatientInfo"
				, xRoot.Element.OwnerDocument);
			xRoot.AppendChild(xPatientInfo);
			xPatientInfo.Id = patientId;
			xPatientInfo.SetAttribute("DateTimeNowLocal", dateTimeNow);    // save this here, as opposed to the root element, so that it is a legit creation time for this information
			xPatientInfo.SetAttribute("DateTimeNowUTC", dateTimeNow.ToUniversalTime());    // save this here, as opposed to the root element, so that it is a legit creation time for this information
			XObject xPatientSettings = xPatient;
			// ImportNode deep-copies the patient element into the manifest's document, leaving the
			// caller's object untouched; from here xPatientSettings refers to the copy, which the
			// no-history branch reads later.
			xPatientSettings = new XObject((XmlElement)xRoot.Element.OwnerDocument.ImportNode(xPatientSettings.Element, true));
			xPatientInfo.AppendChild(xPatientSettings);

			// add the patient download history node
			XObject xPatientDownloadHistory = new XObject("PatientDownloadHistory", xRoot.Element.OwnerDocument);
			xRoot.AppendChild(xPatientDownloadHistory);
			string pathPatientDownloadHistory = DM3Tools.GetPatientDownloadHistoryFilePath(patientId);
			System.IO.FileInfo fiPatientDownloadHistory = new FileInfo(pathPatientDownloadHistory);
			// Exists is recorded even when false, so a missing file is explicit in the manifest
			// rather than just absent.
			xPatientDownloadHistory.SetAttribute("Exists", fiPatientDownloadHistory.Exists);
			if (fiPatientDownloadHistory.Exists == true)
			{
				XFileInfo xfi = DataTools.GetXFileInfo(fiPatientDownloadHistory);
				XmlNode xImportedNode = xRoot.Element.OwnerDocument.ImportNode(xfi.Element, true);
				xPatientDownloadHistory.Element.AppendChild(xImportedNode);
			}

			// add the patient R2Settings node
			XObject xPatientR2Settings = new XObject("PatientSettings", xRoot.Element.OwnerDocument);
			xRoot.AppendChild(xPatientR2Settings);
			string pathPatientR2Settings = DM3Tools.GetPatientSettingsFilePath(patientId);
			System.IO.FileInfo fiPatientR2Settings = new FileInfo(pathPatientR2Settings);
			xPatientR2Settings.SetAttribute("Exists", fiPatientR2Settings.Exists);
			if (fiPatientR2Settings.Exists == true)
			{
				XFileInfo xfi = DataTools.GetXFileInfo(fiPatientR2Settings);
				XmlNode xImportedNode = xRoot.Element.OwnerDocument.ImportNode(xfi.Element, true);
				xPatientR2Settings.Element.AppendChild(xImportedNode);
			}

			// add the download nodes
			XObject xDownloads = new XObject("ReceiverDownloads", xRoot.Element.OwnerDocument);
			xRoot.AppendChild(xDownloads);
			// A history file that fails its signature check throws here and aborts the whole
			// export.
			XmlDocument xDownloadHistory = DM3Tools.GetPatientDownloadHistory(patientId);
			if (xDownloadHistory != null)
			{
				// If the history exists but lists no downloads, no receiver file is added either,
				// because the fallback branch runs only when there is no history.
				XmlNodeList downloadNodes = xDownloadHistory.SelectNodes("/PatientDownloadHistory/Downloads/Download");
				if (downloadNodes.Count > 0)
				{
					uint lastReceiverNumber = 0;
					Guid lastReceiverInstance = Guid.Empty;
					// Receivers are compared only with the previous download, so a run of
					// downloads from one receiver instance adds its file once. Example: receivers
					// A, A, B, A add A, B, A, so A appears twice.
					foreach (XmlElement element in downloadNodes)
					{
						XObject xDownload = new XObject(element);

						// include this download
						string downloadFilePath = DM3Tools.GetReceiverDownloadFilePath(xDownload.Id);
						System.IO.FileInfo fiDownload = new FileInfo(downloadFilePath);
						if (fiDownload.Exists == true)
						{
							XFileInfo xfi = DataTools.GetXFileInfo(fiDownload);
							XmlNode xImportedNode = xRoot.Element.OwnerDocument.ImportNode(xfi.Element, true);
							xDownloads.Element.AppendChild(xImportedNode);
						}

						// include the receiver instance for this download
						uint receiverNumber = xDownload.GetAttribute<uint>("ReceiverNumber");
						Guid receiverInstance = xDownload.GetAttribute<Guid>("ReceiverInstance");
						// The trackers start at 0 and the empty GUID, so a first download carrying
						// exactly those values adds no receiver file.
						if (lastReceiverNumber != receiverNumber || lastReceiverInstance != receiverInstance)
						{
							lastReceiverNumber = receiverNumber;
							lastReceiverInstance = receiverInstance;
							string receiverFilePath = DM3Tools.GetReceiverInstanceFilePath(lastReceiverNumber, lastReceiverInstance);
							System.IO.FileInfo fiReceiver = new FileInfo(receiverFilePath);
							if (fiReceiver.Exists == true)
							{
								XFileInfo xfi = DataTools.GetXFileInfo(fiReceiver);
								XmlNode xImportedNode = xRoot.Element.OwnerDocument.ImportNode(xfi.Element, true);
								xDownloads.Element.AppendChild(xImportedNode);
							}
						}
					}
				}
			}
			else
			{
				// With no history file, the receiver is taken from the ReceiverNumber and
				// ReceiverInstance attributes of the patient element copy.
				string receiverFilePath = DM3Tools.GetReceiverInstanceFilePath(xPatientSettings.GetAttribute<uint>("ReceiverNumber"), xPatientSettings.GetAttribute<Guid>("ReceiverInstance"));
				System.IO.FileInfo fiReceiver = new FileInfo(receiverFilePath);
				if (fiReceiver.Exists == true)
				{
					XFileInfo xfi = DataTools.GetXFileInfo(fiReceiver);
					XmlNode xImportedNode = xRoot.Element.OwnerDocument.ImportNode(xfi.Element, true);
					xDownloads.Element.AppendChild(xImportedNode);
				}
			}

			// add standard xml declaration
			XmlDocument xDoc = new XmlDocument();

			// add pretty xml formatting
			xDoc.LoadXml(xRoot.Xml.FormatXml());

			// The declaration is inserted after reloading the formatted text, and it names UTF-8
			// as the encoding.
			XmlDeclaration declaration = xDoc.CreateXmlDeclaration("1.0", System.Text.Encoding.UTF8.HeaderName, null);
			xDoc.InsertBefore(declaration, xDoc.DocumentElement);

			// so this data can be verified by anyone with access to the root certificate, it must be unmodified after this call!

			CommonTools.AddDocumentSignature(xDoc);
			// DoExportPatient writes this document's OuterXml as text, which includes the
			// declaration and the signature.
			return xDoc;
		}
        #endregion
    }

	#endregion
}
