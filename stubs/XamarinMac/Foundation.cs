// Stand-in for Xamarin.Mac's Foundation (NSObject, NSBundle, NSRunLoop, NSLocale, NSNotification,
// NSDistributedNotificationCenter, NSString, NSDate and the registration attributes): plain managed
// code. The main bundle is the folder above the program's folder (Contents/ of an app bundle): its
// Info.plist is read from there and resources from its Resources folder.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using ObjCRuntime;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector)
        {
            Selector = selector;
        }

        public string Selector { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OutletAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActionAttribute : Attribute
    {
        public ActionAttribute(string selector)
        {
            Selector = selector;
        }

        public string Selector { get; private set; }
    }

    public class NSObject : IDisposable
    {
        IntPtr handle;

        public NSObject()
        {
        }

        /// <summary>
        /// The handle is ignored here, whereas Xamarin.Mac binds the managed object to the native
        /// object at that pointer.
        /// </summary>
        protected NSObject(IntPtr handle)
        {
        }

        public IntPtr Handle
        {
            // A weak GCHandle to this managed object, made on first use, where Xamarin.Mac returns
            // the native Objective-C object pointer.
            get
            {
                if (handle == IntPtr.Zero)
                    handle = GCHandle.ToIntPtr(GCHandle.Alloc(this, GCHandleType.Weak));
                return handle;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases nothing, while Xamarin.Mac releases the native object here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        internal static Type RegisteredType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => typeof(NSObject).IsAssignableFrom(t)
                    && t.GetCustomAttributes(typeof(RegisterAttribute), false).Cast<RegisterAttribute>().Any(r => r.Name == name));
        }
    }

    public class NSString : NSObject
    {
        readonly string value;

        public NSString(string value)
        {
            this.value = value;
        }

        public static explicit operator NSString(string value)
        {
            return new NSString(value);
        }

        public static implicit operator string(NSString value)
        {
            return value?.value;
        }

        public override string ToString()
        {
            return value;
        }
    }

    public class NSDate : NSObject
    {
        static readonly DateTime ReferenceDate = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public double SecondsSinceReferenceDate { get; private set; }

        public static explicit operator DateTime(NSDate date)
        {
            return ReferenceDate.AddSeconds(date.SecondsSinceReferenceDate);
        }

        public static explicit operator NSDate(DateTime date)
        {
            if (date.Kind == DateTimeKind.Unspecified)
                throw new ArgumentException("DateTime.Kind must be Utc or Local", "date");
            return new NSDate { SecondsSinceReferenceDate = (date.ToUniversalTime() - ReferenceDate).TotalSeconds };
        }
    }

    public class NSNotification : NSObject
    {
        public NSNotification(string name, NSObject obj)
        {
            Name = name;
            Object = obj;
        }

        public string Name { get; private set; }
        public NSObject Object { get; private set; }
    }

    /// <summary>
    /// No other process posts notifications here, so observers are accepted and never called.
    /// </summary>
    public class NSDistributedNotificationCenter : NSObject
    {
        static readonly NSDistributedNotificationCenter defaultCenter = new NSDistributedNotificationCenter();

        public static NSDistributedNotificationCenter DefaultCenter { get { return defaultCenter; } }

        public void AddObserver(NSObject observer, Selector aSelector, string aName, NSObject anObject)
        {
        }

        public void RemoveObserver(NSObject observer)
        {
        }
    }

    public class NSBundle : NSObject
    {
        static readonly NSBundle mainBundle = new NSBundle(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));
        XmlElement infoDictionary;

        NSBundle(string bundlePath)
        {
            BundlePath = bundlePath;
            ResourcePath = Path.Combine(bundlePath, "Resources");
        }

        public static NSBundle MainBundle { get { return mainBundle; } }
        public string BundlePath { get; private set; }
        public string ResourcePath { get; private set; }

        /// <summary>
        /// Reads the value after the key in the top dictionary of Info.plist; null when the key is missing.
        /// </summary>
        public NSObject ObjectForInfoDictionary(string key)
        {
            if (infoDictionary == null)
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.Load(Path.Combine(BundlePath, "Info.plist"));
                infoDictionary = (XmlElement)doc.SelectSingleNode("/plist/dict");
            }
            var value = infoDictionary.SelectSingleNode("key[.='" + key + "']/following-sibling::*[1]");
            // Every value comes back as an NSString of the element's text, even an integer, a
            // true/false element or an array, whereas NSBundle returns the plist's own type such
            // as NSNumber or NSArray.
            return value == null ? null : (NSString)value.InnerText;
        }

        public string PathForResource(string name, string ofType)
        {
            // Only the Resources folder itself is looked in, not the localized .lproj folders that
            // NSBundle also searches.
            var path = Path.Combine(ResourcePath, ofType == null ? name : name + "." + ofType);
            return File.Exists(path) ? path : null;
        }
    }

    /// <summary>
    /// Run blocks the calling thread; the process ends when the application terminates.
    /// </summary>
    public class NSRunLoop : NSObject
    {
        static readonly NSRunLoop current = new NSRunLoop();

        public static NSRunLoop Current { get { return current; } }

        public void Run()
        {
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class NSLocale : NSObject
    {
        /// <summary>
        /// The user's language from the process culture (LANG under Mono); empty when none is set.
        /// </summary>
        public static string[] PreferredLanguages
        {
            get
            {
                var name = CultureInfo.CurrentUICulture.Name;
                return name.Length == 0 ? new string[0] : new[] { name };
            }
        }
    }
}
