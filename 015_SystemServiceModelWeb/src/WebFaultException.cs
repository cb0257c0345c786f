/*
 * Groups small, unrelated helpers under separate namespaces. They include a generic fault
 * exception that carries an HTTP status code with its detail, and extension methods that convert
 * between NSDate and DateTime. There is also IOKit interop that reads the machine's platform
 * serial number, and bindings to Foundation's NSLog. The types share no state and need no
 * particular call order.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using System.Security;

namespace System.ServiceModel.Web {
	public class EltavanWebFaultException<T> : FaultException<T> {
		
		/// <summary>
		/// Only the constructors assign this, through the private setter.
		/// </summary>
		public HttpStatusCode StatusCode { get; private set; }

		public EltavanWebFaultException (T detail, HttpStatusCode code)
			: base (detail)
		{
			StatusCode = code;
		}

		protected EltavanWebFaultException (SerializationInfo info, StreamingContext context)
			: base (info, context)
		{
		}

		public EltavanWebFaultException (T detail, HttpStatusCode statusCode, IEnumerable<Type> knownTypes)
			: base (detail)
		{
			StatusCode = statusCode;
		}
			 
		[SecurityCritical]
		public override void GetObjectData (SerializationInfo info, StreamingContext context)
		{
		}
	}
}

namespace WebFaultException.cs {
	
	using System;
	using Foundation;

	public static class DateTimeUtils{
		/************ Conversion Helper Functions ***********/
		public static DateTime NSDateToDateTime (this NSDate date) {
			double seconds = date.SecondsSinceReferenceDate;
			// Seconds below the lower bound or above the upper bound are clamped to
			// DateTime.MinValue or DateTime.MaxValue instead of being passed to the cast.
			if (seconds < -63113904000) {
				return DateTime.MinValue;
			} else if (seconds > 252423993599) {
				return DateTime.MaxValue;
			}
			return (DateTime)date;  // explicit conversion to DateTime using NSDate's operator overload
		}

		public static NSDate DateTimeToNSDate (this DateTime date) {
			// A DateTime of unspecified kind is treated as local time before the cast to NSDate.
			if (date.Kind == DateTimeKind.Unspecified) {
				date = DateTime.SpecifyKind(date, DateTimeKind.Local);
			}
			return (NSDate)date;   // explicit conversion to NSDate using NSDate's operator overload
		}
	}
}


namespace IOKitUtils {
	
	using Foundation;
	using ObjCRuntime;
	using System.Runtime.InteropServices;
	
	public static class IOKitUtils {
		[DllImport(Constants.IOKitLibrary, EntryPoint = "IOServiceGetMatchingService")]
		private extern static uint IOServiceGetMatchingService(uint masterPort, nint matching);

		[DllImport(Constants.IOKitLibrary, EntryPoint = "IOServiceMatching")]
		private extern static nint IOServiceMatching(string s);

		[DllImport(Constants.IOKitLibrary, EntryPoint = "IORegistryEntryCreateCFProperty")]
		private extern static nint IORegistryEntryCreateCFProperty(uint entry, nint key, nint allocator, uint options);

		[DllImport(Constants.IOKitLibrary, EntryPoint = "IOObjectRelease")]
		private extern static int IOObjectRelease(uint o);

		/*
		 * This Function queries the machine for the serial number
		 * maps returned serial number from CFTypeRef type to NSString* type
		 * It then (implicitly) casts the NSString* to an NSString
		 * and returns the string to the caller
		 */
		public static NSString GetSerialNumber() {
			NSString serialNumber = (NSString)"";
			// IOServiceMatching builds a matching dictionary for the IOPlatformExpertDevice class,
			// and IOServiceGetMatchingService returns 0 when no service matches. In that case the
			// empty NSString is returned.
			uint platformExpert = IOKitUtils.IOServiceGetMatchingService(0, IOKitUtils.IOServiceMatching("IOPlatformExpertDevice"));
			if (platformExpert != 0) {
				NSString key = (NSString)"IOPlatformSerialNumber";
				// Reads the serial-number registry property with the default allocator
				// (IntPtr.Zero) and no options. A zero result leaves serialNumber as the empty
				// string.
				IntPtr nativeUuid = IOKitUtils.IORegistryEntryCreateCFProperty(platformExpert, key.Handle, IntPtr.Zero, 0);
				if (nativeUuid != IntPtr.Zero) {
					serialNumber = Runtime.GetNSObject<NSString>(nativeUuid);
				}
				// The service object is released only on the branch where it was obtained.
				IOKitUtils.IOObjectRelease(platformExpert);
			}
			return serialNumber;
		}


		public static string GetMacAddress() {
			string MacAddress = string.Empty;
			return MacAddress;
		}
	}	
}

namespace  NSLog {
	using System;
	using Foundation;
	using ObjCRuntime;
	using System.Runtime.InteropServices;

	public static class NSLog {
		public static class FoundationFunctions {
			/// <summary>
			/// Both overloads bind the same native NSLog entry point, passing one or two string
			/// arguments after the format.
			/// </summary>
			[DllImport(Constants.FoundationLibrary, EntryPoint = "NSLog")]
			public static extern void NSLog(string format, string arg1);
			[DllImport(Constants.FoundationLibrary, EntryPoint = "NSLog")]
			public static extern void NSLog(string format, string arg1, string arg2);
		}
	}
}
