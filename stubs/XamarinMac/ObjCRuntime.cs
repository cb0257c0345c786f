// Stand-in for Xamarin.Mac's ObjCRuntime (Selector, Runtime.GetNSObject, Constants): plain managed
// code, no Objective-C runtime.
using System;
using System.Runtime.InteropServices;
using Foundation;

namespace ObjCRuntime
{
    public class Selector
    {
        public Selector(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public static class Runtime
    {
        public static T GetNSObject<T>(IntPtr ptr) where T : NSObject
        {
            // Reads a GCHandle; Xamarin.Mac instead takes a native Objective-C object handle.
            return ptr == IntPtr.Zero ? null : GCHandle.FromIntPtr(ptr).Target as T;
        }
    }

    public static class Constants
    {
        public const string FoundationLibrary = "/System/Library/Frameworks/Foundation.framework/Foundation";
        public const string IOKitLibrary = "/System/Library/Frameworks/IOKit.framework/IOKit";
    }
}
