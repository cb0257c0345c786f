using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Xml;

namespace Pridanor.Common
{
    public static partial class CommonTools
    {
        /// <summary>
        /// mg/dL per mmol/L of glucose.
        /// </summary>
        private const double MgdlPerMmol = 18.016;

        private const double LowGlucoseMgdl = 70.0;
        private const double HighGlucoseMgdl = 180.0;

        private const string DocumentSignatureName = "DocumentSignature";

        #region Glucose values

        public static double ConvertMG_DL_To_MMOL_L(double mgdlValue)
        {
            return ConvertMG_DL_To_MMOL_L(mgdlValue, 1);
        }

        public static double ConvertMG_DL_To_MMOL_L(double mgdlValue, int decimals)
        {
            return Math.Round(mgdlValue / MgdlPerMmol, decimals);
        }

        /// <summary>
        /// The value as text with the given number of decimals. isMMolValue: the value is already in mmol/L;
        /// convertToMMol: a mg/dL value to show in mmol/L.
        /// </summary>
        public static string FormatGlucoseValue(this double value, bool isMMolValue, bool convertToMMol, int precision)
        {
            double displayValue = (convertToMMol && !isMMolValue) ? (value / MgdlPerMmol) : value;
            return Math.Round(displayValue, precision).ToString("F" + precision.ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentCulture);
        }

        public static bool IsLowGlucose(double value, bool isMMolValue)
        {
            return value < (isMMolValue ? LowGlucoseMgdl / MgdlPerMmol : LowGlucoseMgdl);
        }

        public static bool IsHighGlucose(double value, bool isMMolValue)
        {
            return value > (isMMolValue ? HighGlucoseMgdl / MgdlPerMmol : HighGlucoseMgdl);
        }

        #endregion

        /// <summary>
        /// Seconds and smaller parts are dropped.
        /// </summary>
        public static DateTime TruncateDateTimeToMinutes(this DateTime value)
        {
            return new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0, value.Kind);
        }

        /// <summary>
        /// A revision number as "major.minor.build" from its bytes (e.g. 0x00030201 gives "3.2.1").
        /// </summary>
        public static string RevisionToString(uint revision)
        {
            return string.Format("{0}.{1}.{2}", (revision >> 16) & 0xFF, (revision >> 8) & 0xFF, revision & 0xFF);
        }

        /// <summary>
        /// The XML indented, one element a line.
        /// </summary>
        public static string FormatXml(this string xml)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            xDoc.LoadXml(xml);

            StringBuilder builder = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = (xDoc.FirstChild.NodeType != XmlNodeType.XmlDeclaration) };
            using (XmlWriter writer = XmlWriter.Create(builder, settings))
            {
                xDoc.Save(writer);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Deletes the files matching the pattern that were last written longer ago than the age; with
        /// recursive, also in the sub folders, removing those left empty.
        /// </summary>
        public static void CleanupFolder(DirectoryInfo folder, bool recursive, string searchPattern, TimeSpan age)
        {
            DateTime threshold = DateTime.Now - age;
            foreach (FileInfo file in folder.GetFiles(searchPattern))
            {
                if (file.LastWriteTime < threshold)
                {
                    file.Delete();
                }
            }

            if (recursive)
            {
                foreach (DirectoryInfo subFolder in folder.GetDirectories())
                {
                    CleanupFolder(subFolder, true, searchPattern, age);
                    if (subFolder.GetFileSystemInfos().Length == 0)
                    {
                        subFolder.Delete();
                    }
                }
            }
        }

        #region Windows roles

        public static string GetBuiltInAdminstratorsGroupName()
        {
            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            return sid.Translate(typeof(NTAccount)).Value;
        }

        /// <summary>
        /// True when the current user acts in the role now (with UAC: only when elevated).
        /// </summary>
        public static bool IsRoleMember(string role)
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(role);
        }

        /// <summary>
        /// True when the user's token holds the administrators group at all, even as a deny-only group of a
        /// not elevated UAC token.
        /// </summary>
        public static bool IsUserReallyInAdminGroup()
        {
            SecurityIdentifier adminSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            return (identity.Groups != null) && identity.Groups.Contains(adminSid);
        }

        #endregion

        /// <summary>
        /// The offset of network time (SNTP, server from the appSettings key "SntpServer") against the
        /// local clock; zero and connected false when no server is set or none answers.
        /// </summary>
        public static TimeSpan LocalClockOffset(out bool connected)
        {
            connected = false;
            try
            {
                string server = ConfigurationManager.AppSettings.Get("SntpServer");
                if (string.IsNullOrEmpty(server))
                {
                    return TimeSpan.Zero;
                }

                byte[] data = new byte[48];
                data[0] = 0x1B; // LeapIndicator 0, version 3, mode 3 (client)

                using (UdpClient client = new UdpClient())
                {
                    client.Client.ReceiveTimeout = 3000;
                    client.Connect(server, 123);
                    DateTime sent = DateTime.UtcNow;
                    client.Send(data, data.Length);
                    IPEndPoint remote = null;
                    data = client.Receive(ref remote);
                    DateTime received = DateTime.UtcNow;

                    // Transmit timestamp (seconds and fraction since 1900) at offset 40.
                    ulong seconds = ((ulong)data[40] << 24) | ((ulong)data[41] << 16) | ((ulong)data[42] << 8) | data[43];
                    ulong fraction = ((ulong)data[44] << 24) | ((ulong)data[45] << 16) | ((ulong)data[46] << 8) | data[47];
                    DateTime serverTime = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds + (fraction / 4294967296.0));

                    connected = true;
                    return serverTime - (sent + TimeSpan.FromTicks((received - sent).Ticks / 2));
                }
            }
            catch (Exception)
            {
                return TimeSpan.Zero;
            }
        }

        #region Document signature

        /// <summary>
        /// Signs the document: an RSA SHA-256 signature of its XML (without any signature element) is appended
        /// to the root as a DocumentSignature element holding the signature and the public key. The document
        /// must be unmodified afterwards to verify.
        /// </summary>
        public static void AddDocumentSignature(XmlDocument xDoc)
        {
            DoRemoveDocumentSignature(xDoc);
            byte[] content = Encoding.UTF8.GetBytes(xDoc.DocumentElement.OuterXml);

            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
            {
                byte[] signature = rsa.SignData(content, CryptoConfig.MapNameToOID("SHA256"));

                XmlElement xSignature = xDoc.CreateElement(DocumentSignatureName);
                xSignature.SetAttribute("Algorithm", "RSA-SHA256");
                xSignature.SetAttribute("Key", rsa.ToXmlString(false));
                xSignature.SetAttribute("Value", Convert.ToBase64String(signature));
                xDoc.DocumentElement.AppendChild(xSignature);
            }
        }

        /// <summary>
        /// True when the document holds a DocumentSignature that matches its content.
        /// </summary>
        public static bool VerifyDocumentSignature(XmlDocument xDoc)
        {
            XmlElement xSignature = (xDoc.DocumentElement == null) ? null : xDoc.DocumentElement.SelectSingleNode(DocumentSignatureName) as XmlElement;
            if (xSignature == null)
            {
                return false;
            }

            XmlDocument xCopy = new XmlDocument();
            xCopy.PreserveWhitespace = xDoc.PreserveWhitespace;
            xCopy.LoadXml(xDoc.OuterXml);
            DoRemoveDocumentSignature(xCopy);
            byte[] content = Encoding.UTF8.GetBytes(xCopy.DocumentElement.OuterXml);

            try
            {
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(xSignature.GetAttribute("Key"));
                    return rsa.VerifyData(content, CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(xSignature.GetAttribute("Value")));
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void DoRemoveDocumentSignature(XmlDocument xDoc)
        {
            foreach (XmlNode node in xDoc.DocumentElement.SelectNodes(DocumentSignatureName))
            {
                xDoc.DocumentElement.RemoveChild(node);
            }
        }

        #endregion
    }
}
