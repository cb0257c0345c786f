/*
 * Packed eight-byte pair of page numbers that ReadDatabasePageRange returns for each record type.
 */
using System.Runtime.InteropServices;

namespace Pridanor.Receiver.Common
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DatabasePageRange
    {
        public uint FirstPage;
        public uint LastPage;
    };
}
