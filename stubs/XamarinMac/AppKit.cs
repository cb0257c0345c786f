// Stand-in for Xamarin.Mac's AppKit (application, delegate, status bar and menus, windows, storyboard,
// alerts): nothing is drawn. Menus, alerts and shown windows are written as text lines to the standard
// output the program started with, and standard input stands in for the mouse: a line naming a
// status-bar menu item invokes that item, and an alert answers with the button the next line names
// (the first button when the line names none or input has ended). The storyboard is the XML file
// <name>.storyboard in the bundle's resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSApplicationTerminateReply
    {
        Cancel,
        Now,
        Later
    }

    public class NSApplication : NSObject
    {
        // the program's own standard input and output, taken in Init before it redirects the console
        static TextReader input = Console.In;
        static TextWriter output = Console.Out;

        public static NSApplication SharedApplication { get; private set; }
        public NSApplicationDelegate Delegate { get; set; }

        public static void Init()
        {
            if (SharedApplication != null)
                return;
            SharedApplication = new NSApplication();
            input = Console.In;
            output = Console.Out;
        }

        /// <summary>
        /// Creates the delegate named in the main storyboard, finishes launching, then invokes the
        /// status-bar menu items that input lines name until input ends, and keeps running after.
        /// </summary>
        public static void Main(string[] args)
        {
            var app = SharedApplication;
            var storyboard = NSStoryboard.FromName(NSBundle.MainBundle.ObjectForInfoDictionary("NSMainStoryboardFile").ToString(), null);
            app.Delegate = (NSApplicationDelegate)storyboard.InstantiateApplicationDelegate();
            app.Delegate.DidFinishLaunching(new NSNotification("NSApplicationDidFinishLaunchingNotification", app));

            var items = NSStatusBar.SystemStatusBar.Items.Where(i => i.Menu != null).SelectMany(i => i.Menu.Items).ToList();
            foreach (var statusItem in NSStatusBar.SystemStatusBar.Items.Where(i => i.Menu != null))
                statusItem.Menu.PopUpMenu(null, new CGPoint(), statusItem.Button);

            string line;
            while ((line = ReadLine()) != null)
            {
                var item = items.FirstOrDefault(i => i.Title == line.Trim());
                if (item != null)
                    item.Activate();
            }
            NSRunLoop.Current.Run();
        }

        /// <summary>
        /// Asks the delegate, tells it the application will terminate, and ends the process.
        /// </summary>
        public void Terminate(NSObject sender)
        {
            if (Delegate != null)
            {
                if (Delegate.ApplicationShouldTerminate(this) == NSApplicationTerminateReply.Cancel)
                    return;
                Delegate.WillTerminate(new NSNotification("NSApplicationWillTerminateNotification", this));
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// Shows the window and ends the modal session at once, as no one is there to close it.
        /// </summary>
        public nint RunModalForWindow(NSWindow window)
        {
            window.Show();
            return -1000;
        }

        /// <summary>
        /// Ends the modal session, which RunModalForWindow here has already ended.
        /// </summary>
        public void StopModal()
        {
        }

        internal static string ReadLine()
        {
            return input.ReadLine();
        }

        internal static void WriteLine(string text)
        {
            output.WriteLine(text);
            output.Flush();
        }
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification)
        {
        }

        public virtual void WillTerminate(NSNotification notification)
        {
        }

        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
        {
            return NSApplicationTerminateReply.Now;
        }
    }

    public class NSImage : NSObject
    {
        /// <summary>
        /// Null when the bundle's resources hold no &lt;name&gt;.png.
        /// </summary>
        public static NSImage ImageNamed(string name)
        {
            return NSBundle.MainBundle.PathForResource(name, "png") == null ? null : new NSImage();
        }
    }

    public class NSView : NSObject
    {
        public CGRect Bounds { get; set; }
    }

    public class NSTextField : NSView
    {
        public string StringValue { get; set; }
    }

    public class NSButton : NSView
    {
        public string Title { get; set; }
        public NSImage Image { get; set; }
        public Selector Action { get; set; }

        public void Highlight(bool flag)
        {
        }
    }

    public class NSStatusBarButton : NSButton
    {
    }

    public enum NSStatusItemLength
    {
        Variable = -1,
        Square = -2
    }

    public class NSStatusBar : NSObject
    {
        public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar();

        internal List<NSStatusItem> Items { get; } = new List<NSStatusItem>();

        public NSStatusItem CreateStatusItem(NSStatusItemLength length)
        {
            var item = new NSStatusItem();
            Items.Add(item);
            return item;
        }
    }

    public class NSStatusItem : NSObject
    {
        public NSStatusBarButton Button { get; } = new NSStatusBarButton();
        public NSMenu Menu { get; set; }
    }

    public class NSMenu : NSObject
    {
        public NSMenu(string title)
        {
            Title = title;
        }

        public string Title { get; private set; }
        internal List<NSMenuItem> Items { get; } = new List<NSMenuItem>();

        public void AddItem(NSMenuItem newItem)
        {
            Items.Add(newItem);
        }

        public bool PopUpMenu(NSMenuItem item, CGPoint location, NSView view)
        {
            NSApplication.WriteLine("[menu] " + Title + ": " + string.Join(" | ", Items.Where(i => i.Title != null).Select(i => i.Title)));
            return true;
        }
    }

    public class NSMenuItem : NSObject
    {
        readonly EventHandler handler;

        NSMenuItem()
        {
        }

        public NSMenuItem(string title, string charCode, EventHandler handler)
        {
            Title = title;
            this.handler = handler;
        }

        public static NSMenuItem SeparatorItem { get { return new NSMenuItem(); } }
        public string Title { get; private set; }

        internal void Activate()
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    [Flags]
    public enum NSWindowStyle
    {
        Borderless = 0,
        TitledWindow = 1,
        Closable = 2
    }

    public enum NSBackingStore
    {
        Retained,
        Nonretained,
        Buffered
    }

    public enum NSWindowTitleVisibility
    {
        Visible,
        Hidden
    }

    public class NSWindow : NSObject
    {
        NSViewController contentViewController;

        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
        {
        }

        public string Title { get; set; }
        public NSWindowTitleVisibility TitleVisibility { get; set; }
        public bool IsVisible { get; private set; }
        public event EventHandler WillClose;

        /// <summary>
        /// Loads the controller's view on setting, as AppKit does.
        /// </summary>
        public NSViewController ContentViewController
        {
            get { return contentViewController; }
            set
            {
                contentViewController = value;
                if (value != null)
                    value.ViewDidLoad();
            }
        }

        public void Close()
        {
            if (!IsVisible)
                return;
            if (contentViewController != null)
                contentViewController.ViewWillDisappear();
            if (WillClose != null)
                WillClose(this, EventArgs.Empty);
            IsVisible = false;
        }

        /// <summary>
        /// Writes the title and the text of the controller's outlets in place of drawing.
        /// </summary>
        internal void Show()
        {
            IsVisible = true;
            var texts = new List<string>();
            if (contentViewController != null)
            {
                contentViewController.ViewDidAppear();
                foreach (var property in contentViewController.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(p => p.IsDefined(typeof(OutletAttribute))))
                {
                    var control = property.GetValue(contentViewController);
                    if (control is NSTextField)
                        texts.Add(((NSTextField)control).StringValue);
                    else if (control is NSButton)
                        texts.Add(((NSButton)control).Title);
                }
            }
            NSApplication.WriteLine("[window] " + Title + ": " + string.Join(" | ", texts));
        }
    }

    public class NSViewController : NSObject
    {
        public NSViewController()
        {
        }

        public NSViewController(IntPtr handle) : base(handle)
        {
        }

        public virtual NSObject RepresentedObject { get; set; }

        public virtual void ViewDidLoad()
        {
        }

        public virtual void ViewDidAppear()
        {
        }

        public virtual void ViewWillDisappear()
        {
        }
    }

    /// <summary>
    /// Reads the storyboard's XML: an object's customClass names the registered class to create, and
    /// each of its connections/outlet elements names a property that gets a new control of its type.
    /// </summary>
    public class NSStoryboard : NSObject
    {
        readonly XmlDocument document = new XmlDocument();

        public static NSStoryboard FromName(string name, NSBundle storyboardBundleOrNil)
        {
            var storyboard = new NSStoryboard();
            storyboard.document.Load((storyboardBundleOrNil ?? NSBundle.MainBundle).PathForResource(name, "storyboard"));
            return storyboard;
        }

        public NSObject InstantiateControllerWithIdentifier(string identifier)
        {
            return Instantiate((XmlElement)document.SelectSingleNode("//*[@storyboardIdentifier='" + identifier + "']"));
        }

        internal NSObject InstantiateApplicationDelegate()
        {
            return Instantiate(document.SelectNodes("//customObject[@customClass]").Cast<XmlElement>()
                .First(e => typeof(NSApplicationDelegate).IsAssignableFrom(RegisteredType(e.GetAttribute("customClass")))));
        }

        static NSObject Instantiate(XmlElement element)
        {
            var type = RegisteredType(element.GetAttribute("customClass"));
            var obj = (NSObject)(type.GetConstructor(new[] { typeof(IntPtr) }) != null
                ? Activator.CreateInstance(type, IntPtr.Zero)
                : Activator.CreateInstance(type));
            foreach (XmlElement outlet in element.SelectNodes("connections/outlet"))
            {
                var property = type.GetProperty(outlet.GetAttribute("property"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                property.SetValue(obj, Activator.CreateInstance(property.PropertyType));
            }
            return obj;
        }
    }

    public enum NSAlertStyle
    {
        Warning,
        Informational,
        Critical
    }

    public class NSAlert : NSObject
    {
        readonly List<NSButton> buttons = new List<NSButton>();

        public NSAlertStyle AlertStyle { get; set; }
        public string InformativeText { get; set; }
        public string MessageText { get; set; }
        public NSImage Icon { get; set; }

        public NSButton AddButton(string title)
        {
            var button = new NSButton { Title = title };
            buttons.Add(button);
            return button;
        }

        /// <summary>
        /// 1000 for the first button, 1001 for the second, ...
        /// </summary>
        public nint RunModal()
        {
            NSApplication.WriteLine("[alert] " + MessageText + ": " + InformativeText + " (" + string.Join(" | ", buttons.Select(b => b.Title)) + ")");
            var answer = NSApplication.ReadLine();
            var index = answer == null ? -1 : buttons.FindIndex(b => b.Title == answer.Trim());
            return 1000 + Math.Max(index, 0);
        }
    }
}
