/*
 * Moves binary data between forms: a byte range becomes a marshalled structure through unmanaged
 * memory, and a byte array becomes base64 element text.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace Pridanor.Common.Data
{
    public static partial class DataTools
    {
        /// <summary>
        /// Reads a structure in its marshalled (StructLayout) form from the data at offset.
        /// </summary>
        public static object ConvertBytesToObject(byte[] data, int offset, Type type)
        {
            int size = Marshal.SizeOf(type);
            // Checks bounds first; e.g. a 12-byte structure at offset 8 needs Length of at least
            // 20.
            if (data == null || offset < 0 || offset + size > data.Length)
            {
                throw new ArgumentException(string.Format("{0} bytes of {1} are needed at offset {2}.", size, type.Name, offset), "data");
            }
            // PtrToStructure reads from a pointer, so the bytes are copied to unmanaged memory;
            // finally frees it even when marshalling throws.
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(data, offset, buffer, size);
                return Marshal.PtrToStructure(buffer, type);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// An element holding the data as base64 text.
        /// </summary>
        public static XmlElement CreateBinaryXmlElement(byte[] data, string name, XmlDocument ownerDocument)
        {
            XmlElement element = ownerDocument.CreateElement(name);
            // Null data gives empty element text.
            element.InnerText = Convert.ToBase64String(data ?? new byte[0]);
            return element;
        }
    }
}
