using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Win;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;

namespace Pridanor.Agent.UploaderLauncher
{
    /// <summary>
    /// Entry point that starts the uploader from the launcher's own folder, either in the active
    /// console user's session when run as LocalSystem or directly when run as a normal user.
    /// </summary>
    class Program
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern Boolean CloseHandle(IntPtr hSnapshot);

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        private enum TOKEN_TYPE : int
        {
            TokenPrimary = 1,
            TokenImpersonation = 2
        }

        private enum SECURITY_IMPERSONATION_LEVEL : int
        {
            SecurityAnonymous = 0,
            SecurityIdentification = 1,
            SecurityImpersonation = 2,
            SecurityDelegation = 3,
        }

        public const int TOKEN_DUPLICATE = 2;
        public const uint MAXIMUM_ALLOWED = 0x2000000;
        public const int CREATE_NEW_CONSOLE = 0x00000010;
        public const int IDLE_PRIORITY_CLASS = 0x00000040;
        public const int NORMAL_PRIORITY_CLASS = 0x00000020;
        public const int HIGH_PRIORITY_CLASS = 0x00000080;
        public const int REALTIME_PRIORITY_CLASS = 0x00000100;

        private const string UploaderExeName = "Pridanor.Agent.Uploader.exe";
        private const string EventLoggerSource = "Pridanor Uploader";


        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_ATTRIBUTES
        {
            public Int32 Length;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct STARTUPINFO
        {
            public Int32 cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public uint dwX;
            public uint dwY;
            public uint dwXSize;
            public uint dwYSize;
            public uint dwXCountChars;
            public uint dwYCountChars;
            public uint dwFillAttribute;
            public uint dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [DllImport("kernel32.dll")]
        private static extern bool ProcessIdToSessionId(uint dwProcessId, ref uint pSessionId);

        [DllImport("advapi32.dll", EntryPoint = "DuplicateTokenEx")]
        public static extern bool DuplicateTokenEx(IntPtr ExistingTokenHandle, uint dwDesiredAccess, ref SECURITY_ATTRIBUTES lpThreadAttributes, Int32 TokenType, Int32 ImpersonationLevel, ref IntPtr DuplicateTokenHandle);

        /// <summary>
        /// CharSet.Ansi marshals the path, command line and directory strings as ANSI, so this
        /// binds to the ANSI entry point.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CreateProcessAsUser", SetLastError = true, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public extern static bool CreateProcessAsUser(IntPtr hToken, String lpApplicationName, String lpCommandLine, ref SECURITY_ATTRIBUTES lpProcessAttributes, ref SECURITY_ATTRIBUTES lpThreadAttributes, bool bInheritHandle, Int32 dwCreationFlags, IntPtr lpEnvironment, String lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("kernel32.dll")]
        static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);

        [DllImport("advapi32", SetLastError = true), SuppressUnmanagedCodeSecurity]
        static extern bool OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, ref IntPtr TokenHandle);

        static void Main(string[] args)
        {
            var uploaderDir = AppDomain.CurrentDomain.BaseDirectory;
            var uploaderPath = Path.Combine(uploaderDir, UploaderExeName);

            EventLogger.SetSource(EventLoggerSource);
            var logger = new EventLogger();
            logger.WriteInfo("Launcher: Dir is " + uploaderDir);

            bool isSystem = false;

            using (var identity = WindowsIdentity.GetCurrent())
            {
                // IsSystem is true only for the LocalSystem account, so other service accounts
                // take the normal-user branch.
                isSystem = identity.IsSystem;
            }

            if (isSystem)
            {
                logger.WriteInfo("Launcher: Launching uploader from system account.");
                LaunchAppAsUser(uploaderPath, uploaderDir, logger);
            }
            else
            {
                logger.WriteInfo("Launcher: Launching uploader as logon user.");
                // Shell execute is used so the Hidden window style applies. The launcher does not
                // wait, and the uninstall below starts at once.
                System.Diagnostics.Process.Start(new ProcessStartInfo(uploaderPath) { UseShellExecute = true, WorkingDirectory = uploaderDir, WindowStyle = ProcessWindowStyle.Hidden });

                // This runs only in the normal-user branch, never when launched from the system
                // account.
                UninstallHomeUploader(logger);
            }
        }

        /// <summary>
        /// Starts the app in the active console session using a token taken from that session's
        /// explorer process. Returns a Win32 error code, which is 0 when the last call reported no
        /// error.
        /// </summary>
        public static int LaunchAppAsUser(String applicationName, string startingDir, ILogger logger)
        {
            uint dwSessionId = 0;
            IntPtr hUserTokenDup = IntPtr.Zero;
            IntPtr hPToken = IntPtr.Zero;
            IntPtr userToken = IntPtr.Zero;

            // Same value as MAXIMUM_ALLOWED (0x2000000 = 33554432), kept local so the calls below
            // take an int.
            const int MaximumAllowed = 33554432;
            const int CREATE_NEW_CONSOLE = 0x00000010;
            const int NORMAL_PRIORITY_CLASS = 0x20;

            //Let's detect the current console session id
            var sessionId = WTSGetActiveConsoleSessionId();

            //Then the following search amongst the processes running on the machine for explorer.exe
            foreach (Process p in Process.GetProcessesByName("explorer"))
            {
                // If several explorer processes share the console session, the last one enumerated
                // wins. If none matches, the value stays 0.
                if (p.SessionId == (int)sessionId)
                {
                    dwSessionId = (uint)p.Id;
                }
            }

            //The following open the target process with all possible access rights
            userToken = OpenProcess(MaximumAllowed, false, dwSessionId);

            // The token is opened only with duplicate rights. A usable primary token has to come
            // from DuplicateTokenEx below.
            if (!OpenProcessToken(userToken, TOKEN_DUPLICATE, ref hPToken))
            {
                int ret = Marshal.GetLastWin32Error();
                logger.WriteError($"Launcher: Unable to open process - {ret}", null);
                CloseHandle(userToken);
                return ret;
            }

            var sa = new SECURITY_ATTRIBUTES();
            // The length field must hold the struct size, or Win32 treats the attributes as
            // malformed.
            sa.Length = Marshal.SizeOf(sa);

            if (!DuplicateTokenEx(hPToken, MaximumAllowed, ref sa, (int)SECURITY_IMPERSONATION_LEVEL.SecurityIdentification, (int)TOKEN_TYPE.TokenPrimary, ref hUserTokenDup))
            {
                int ret = Marshal.GetLastWin32Error();
                logger.WriteError($"Launcher: Unable to duplicate token - {ret}", null);
                CloseHandle(userToken);
                CloseHandle(hPToken);
                return ret;
            }

            var si = new STARTUPINFO();
            // cb must hold the struct size so Win32 knows which STARTUPINFO layout it was given.
            si.cb = Marshal.SizeOf(si);
            // The interactive window station and default desktop make the window appear on the
            // user's desktop rather than the service's hidden one.
            si.lpDesktop = @"WinSta0\Default";

            //Indicates if the processes inherits the handles of its parent process
            bool bInheritHandles = false;

            //Specified the priority and the creation of the process
            //Here I used the Normal_Priority_Class and set up the process to create a new console for the new process
            const int dwCreationFlags = NORMAL_PRIORITY_CLASS | CREATE_NEW_CONSOLE;
            PROCESS_INFORMATION pi = new PROCESS_INFORMATION();

            //Create the process
            CreateProcessAsUser(
                    hUserTokenDup, 	//The duplicated token of explorer.exe
                    null,				//No application name, it is taken from the command line
                    applicationName,	//The process we want to launch
                    ref sa, 				//SECURITY_ATTRIBUTES process
                    ref sa, 				//SECURITY_ATTRIBUTES thread
                    bInheritHandles, 	//Should the process inherit the handles of the parent process?
                    dwCreationFlags, 	//Specify the priority and the type of the process
                    IntPtr.Zero,		//Inherit the environment variables of the parent process
                    startingDir,    //Start from the given directory
                    ref si, 				//Startup info
                    out pi				//Process information
            );

            // This reads the thread's last error after the call. SetLastError = true on the import
            // makes it available here.
            int lastError = Marshal.GetLastWin32Error();

            logger.WriteInfo($"Started Uploader in user space.  Result is {lastError}");

            // The three token and process handles are released on every path that reaches here.
            // The two early returns above release the ones they opened.
            CloseHandle(userToken);
            CloseHandle(hPToken);
            CloseHandle(hUserTokenDup);

            return lastError;
        }

        private static void UninstallHomeUploader(ILogger logger)
        {
            logger.WriteInfo(@"HU Uninstaller: Begin Uninstalling Home Uploader");
            try
            {
                string uninstallString = GetHomeUploaderUninstallString(logger);
                if (uninstallString != null)
                {
                    logger.WriteInfo(@"HU Unistaller: Uninstalling the Home Uploader with " + uninstallString);

                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    startInfo.FileName = "cmd.exe";
                    // /c makes cmd run the stored command line as written, keeping its own
                    // quoting, and then exit.
                    startInfo.Arguments = "/c " + uninstallString;

                    var process = new Process();
                    process.StartInfo = startInfo;
                    // The uninstaller is started but not awaited, so the next log line marks the
                    // launch, not completion.
                    process.Start();

                    logger.WriteInfo(@"HU Uninstaller: Finished uninstalling the Home Uploader.");
                }
            }
            catch (Exception ex)
            {
                // Registry or process-start failures are logged and swallowed so the launcher
                // still exits normally.
                logger.WriteError(@"HU Uninstaller: Unable to uninstall the Home Uploader - " + ex.Message, ex);
            }

            logger.WriteInfo(@"HU Uninstaller: End Uninstalling Home Uploader");
        }
        
        private static string GetHomeUploaderUninstallString(ILogger logger)
        {
            const string installedAppsRegPathX86 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            const string installedAppsRegPathX64 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

            // On a 64-bit OS this reads the 32-bit registry view under Wow6432Node. Entries
            // registered only in the 64-bit view are not found.
            string installedAppsRegPath = Environment.Is64BitOperatingSystem ? installedAppsRegPathX64 : installedAppsRegPathX86;

            using (RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(installedAppsRegPath))
            {
                if (localMachineKey != null)
                {
                    foreach (string subKeyName in localMachineKey.GetSubKeyNames())
                    {
                        using (RegistryKey subKey = localMachineKey.OpenSubKey(subKeyName))
                        {
                            var displayNameObj = subKey.GetValue("DisplayName");
                            var displayVersionObj = (string)subKey.GetValue("DisplayVersion");

                            // The display name must match exactly, including case. Entries whose
                            // DisplayName is not a string are skipped.
                            if (displayNameObj != null && displayNameObj is string && displayNameObj.ToString().Equals("Pridanor CLARITY Uploader"))
                            {
                                var uninstallStringObj = subKey.GetValue("QuietUninstallString");
                                if (uninstallStringObj == null)
                                {
                                    // A matching entry without a quiet uninstall command is
                                    // skipped, and the search moves on to the next subkey.
                                    continue;
                                }
                                else
                                {
                                    // The first match with a QuietUninstallString wins. A
                                    // non-string value yields null, which the caller treats as
                                    // nothing to uninstall.
                                    return uninstallStringObj as string;
                                }
                            }
                        }
                    }
                }
            }

            // Returned when the Uninstall key is missing or no entry matches.
            return null;
        }


    }
}
