/*
 * Copies memory handed back by the native layer into a managed byte array or string, then frees
 * that native memory and sets the caller's pointer to zero so it no longer refers to released
 * memory.
 */
using System;
using System.Runtime.InteropServices;
using Pridanor.Receiver.Secure.PInvoke;
using System.Security.Permissions;

namespace Pridanor.Receiver.Secure
{
	internal static class PInvokeTools
	{
		internal static byte[] MarshalPtrToByteArray(ref IntPtr pBuffer, int bufferSize)
		{
			if (pBuffer == IntPtr.Zero) { throw new ArgumentNullException("pBuffer", "The parameter cannot be NULL."); }

			byte[] buffer = new byte[bufferSize];

			Marshal.Copy(pBuffer, buffer, 0, bufferSize);

			NativeMethods.FreeUnmanagedMemory(pBuffer);
			pBuffer = IntPtr.Zero;

			return buffer;
		}


		internal static string MarshalPtrToString(ref IntPtr pBuffer)
		{
		   // The string is copied before the free below, reading characters up to the first null
		   // terminator.
		   string buffer = Marshal.PtrToStringAuto(pBuffer);

		   NativeMethods.FreeUnmanagedMemory(pBuffer);
		   pBuffer = IntPtr.Zero;

		   return buffer;
		}
	}
}
