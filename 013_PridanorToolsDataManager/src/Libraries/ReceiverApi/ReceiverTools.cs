using System;
using System.IO;

namespace Pridanor.ReceiverApi
{
    public static class ReceiverTools
    {
        /// <summary>
        /// The commercial receiver's USB driver installer for 64-bit Windows, shipped in the program's Drivers folder.
        /// </summary>
        public static byte[] GetPridaNor64BitVCP1002DriverExecutable()
        {
            return File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drivers", "PridaNor64VCP1002.exe"));
        }

        /// <summary>
        /// The commercial receiver's USB driver installer for 32-bit Windows, shipped in the program's Drivers folder.
        /// </summary>
        public static byte[] GetPridaNor32BitVCP1002DriverExecutable()
        {
            return File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drivers", "PridaNor32VCP1002.exe"));
        }
    }
}
