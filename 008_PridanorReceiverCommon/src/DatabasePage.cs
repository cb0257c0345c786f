/*
 * One database page as marshalled: the packed header, followed inline by exactly 500 data bytes
 * with no padding between them.
 */
using System;
using System.Runtime.InteropServices;

namespace Pridanor.Receiver.Common
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DatabasePage
    {
        public DatabasePageHeader PageHeader;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 500)]
        public Byte[] PageData;
    };
}
