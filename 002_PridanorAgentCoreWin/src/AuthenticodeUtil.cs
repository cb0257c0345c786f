/*
 * Checks a file's Authenticode signature with WinVerifyTrust. It marshals a file-info block into
 * unmanaged memory, points a WINTRUST_DATA at it and calls the API, then turns the result into a
 * bool and an error text. The unmanaged block is freed on every path through a finally.
 */
using System;
using System.Runtime.InteropServices;

namespace Pridanor.Agent.Core.Win
{
    /// <summary>
    /// Verifies the Authenticode signature of a file with WinVerifyTrust.
    /// </summary>
    public static class AuthenticodeUtil
    {
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        /// <summary>
        /// Used as dwUIChoice: 1 lets WinVerifyTrust show its dialogs and 2 keeps it silent; showUI
        /// picks one.
        /// </summary>
        private const uint WTD_UI_ALL = 1;
        private const uint WTD_UI_NONE = 2;
        /// <summary>
        /// No revocation checking is requested for the certificate chain.
        /// </summary>
        private const uint WTD_REVOKE_NONE = 0;
        private const uint WTD_CHOICE_FILE = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WINTRUST_FILE_INFO
        {
            /// <summary>
            /// cbStruct holds the marshaled size of this layout, which the native call reads along
            /// with the rest of the block.
            /// </summary>
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            public string pcwszFilePath;
            public IntPtr hFile = IntPtr.Zero;
            public IntPtr pgKnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class WINTRUST_DATA
        {
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            public IntPtr pPolicyCallbackData = IntPtr.Zero;
            public IntPtr pSIPClientData = IntPtr.Zero;
            public uint dwUIChoice;
            public uint fdwRevocationChecks = WTD_REVOKE_NONE;
            public uint dwUnionChoice = WTD_CHOICE_FILE;
            /// <summary>
            /// Points at the unmanaged copy of WINTRUST_FILE_INFO, not at the managed object.
            /// </summary>
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData = IntPtr.Zero;
            public IntPtr pwszURLReference = IntPtr.Zero;
            public uint dwProvFlags;
            public uint dwUIContext;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hWnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, WINTRUST_DATA pWVTData);

        /// <summary>
        /// Checks that the file carries a valid, trusted signature.
        /// </summary>
        /// <param name="hWnd">Parent window of any trust dialog.</param>
        /// <param name="fileName">The signed file.</param>
        /// <param name="showUI">Whether WinVerifyTrust may show its dialogs.</param>
        /// <param name="error">Why the check failed, else null.</param>
        /// <returns>True only for a valid signature.</returns>
        public static bool CheckSignature(IntPtr hWnd, string fileName, bool showUI, out string error)
        {
            error = null;
            var fileInfo = new WINTRUST_FILE_INFO { pcwszFilePath = fileName };
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            try
            {
                // The false argument applies because the block is freshly allocated and holds no
                // earlier structure to release.
                Marshal.StructureToPtr(fileInfo, pFile, false);
                var data = new WINTRUST_DATA { dwUIChoice = showUI ? WTD_UI_ALL : WTD_UI_NONE, pFile = pFile };
                int result = WinVerifyTrust(hWnd, WINTRUST_ACTION_GENERIC_VERIFY_V2, data);
                // Releases the unmanaged copy of the path string that StructureToPtr made, before
                // finally frees the block itself.
                Marshal.DestroyStructure(pFile, typeof(WINTRUST_FILE_INFO));
                // Any nonzero result fails, and the text shows it as eight hex digits, so -1
                // becomes 0xFFFFFFFF.
                if (result != 0)
                {
                    error = $"WinVerifyTrust returned 0x{result:X8}";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // e.g. no wintrust.dll on this system: nothing is trusted
                error = ex.Message;
                return false;
            }
            finally
            {
                Marshal.FreeHGlobal(pFile);
            }
        }
    }
}
