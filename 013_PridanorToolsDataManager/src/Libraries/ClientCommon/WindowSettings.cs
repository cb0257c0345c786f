/*
 * Remembers window geometry, and any extra data a window adds, in one XML file shared by all
 * windows. Setting HostWindow loads that window's "Window" element, keyed by type full name plus
 * suffix, or starts a new one, and hooks two events. SourceInitialized applies the stored size,
 * location and state. Closing records the current values, lets SaveWindowSettings handlers add
 * theirs, and saves. Each load and save reopens the whole file under a static lock, so a save
 * replaces only its own window's element.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Xml;
using Pridanor.Common;

namespace Pridanor.Client.Common
{
    /// <summary>
    /// Keeps a window's settings between runs: its size, location and state (each as its Save* flag says)
    /// and whatever the window adds to XWindowSettings in its SaveWindowSettings handler. The settings of
    /// all windows are kept in WindowSettings.xml of the user's local application data folder
    /// (PridaNor\[application name]), one "Window" element for each window type and WindowSuffix.
    /// </summary>
    public class WindowSettings
    {
        /// <summary>
        /// The handler receives the same XObject that is written right after it returns.
        /// </summary>
        public delegate void SaveWindowSettingsDelegate(WindowSettings sender, XObject xWindowSettings);

        /// <summary>
        /// Raised when the host window closes, before the settings are written, so the window can add its own.
        /// </summary>
        public event SaveWindowSettingsDelegate SaveWindowSettings;

        /// <summary>
        /// Static, so it serialises file access for all instances within this process only.
        /// </summary>
        private static readonly object m_fileLock = new object();

        private Window m_hostWindow;

        /// <summary>
        /// By default size, location and the maximised state are restored, the minimised state is
        /// not, and there is no suffix.
        /// </summary>
        public WindowSettings()
        {
            this.SaveSize = true;
            this.SaveLocation = true;
            this.SaveMinimized = false;
            this.SaveMaximized = true;
            this.WindowSuffix = string.Empty;
        }

        public bool SaveSize { get; set; }

        public bool SaveLocation { get; set; }

        public bool SaveMinimized { get; set; }

        public bool SaveMaximized { get; set; }

        /// <summary>
        /// Tells apart the settings of several uses of one window type.
        /// </summary>
        public string WindowSuffix { get; set; }

        /// <summary>
        /// The settings of the host window as read when it was attached (empty the first time).
        /// </summary>
        public XObject XWindowSettings { get; private set; }

        /// <summary>
        /// Attaching a window reads its settings and applies them when it is initialised; they are written
        /// when it closes. Set null to detach.
        /// </summary>
        public Window HostWindow
        {
            get { return m_hostWindow; }
            set
            {
                // Unhooks the previous window first, so its later closing no longer writes
                // settings once another window is hosted.
                if (m_hostWindow != null)
                {
                    m_hostWindow.SourceInitialized -= HostWindow_SourceInitialized;
                    m_hostWindow.Closing -= HostWindow_Closing;
                }

                m_hostWindow = value;

                if (m_hostWindow != null)
                {
                    // Settings are read here and applied on SourceInitialized, so attaching must
                    // happen before the window's handle is created, or the stored values are never
                    // applied.
                    this.XWindowSettings = DoLoad(DoGetWindowName());
                    m_hostWindow.SourceInitialized += HostWindow_SourceInitialized;
                    m_hostWindow.Closing += HostWindow_Closing;
                }
            }
        }

        /// <summary>
        /// The settings file (under LocalApplicationData\PridaNor\[application name]).
        /// </summary>
        public static string SettingsFilePath
        {
            get
            {
                // When there is no ProgramContext.Current, the folder name falls back to
                // "Pridanor".
                string applicationName = (ProgramContext.Current != null) ? ProgramContext.Current.ApplicationName : "Pridanor";
                string folder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PridaNor"), applicationName);
                return Path.Combine(folder, "WindowSettings.xml");
            }
        }

        private void HostWindow_SourceInitialized(object sender, EventArgs e)
        {
            XObject xSettings = this.XWindowSettings;
            // Width and Height are applied only as a pair; a file holding just one of them leaves
            // the window's own size.
            if (this.SaveSize && xSettings.HasAttribute("Width") && xSettings.HasAttribute("Height"))
            {
                m_hostWindow.Width = xSettings.GetAttribute<double>("Width");
                m_hostWindow.Height = xSettings.GetAttribute<double>("Height");
            }
            if (this.SaveLocation && xSettings.HasAttribute("Left") && xSettings.HasAttribute("Top"))
            {
                // Manual startup location keeps WPF from repositioning the window and overriding
                // the stored Left and Top.
                m_hostWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                m_hostWindow.Left = xSettings.GetAttribute<double>("Left");
                m_hostWindow.Top = xSettings.GetAttribute<double>("Top");
            }
            if (xSettings.HasAttribute("WindowState"))
            {
                WindowState state = xSettings.GetAttributeAsEnum<WindowState>("WindowState");
                // A stored Normal state needs no action; Maximized is applied only with
                // SaveMaximized and Minimized only with SaveMinimized.
                if ((this.SaveMaximized && (state == WindowState.Maximized)) || (this.SaveMinimized && (state == WindowState.Minimized)))
                {
                    m_hostWindow.WindowState = state;
                }
            }
        }

        private void HostWindow_Closing(object sender, CancelEventArgs e)
        {
            // If an earlier Closing handler cancelled the close, the window stays open and nothing
            // is saved.
            if (e.Cancel)
            {
                return;
            }

            XObject xSettings = this.XWindowSettings;
            // When maximised or minimised, RestoreBounds gives the normal-state rectangle. For
            // example, an 800x600 window that is maximised saves Width 800 and Height 600 with
            // WindowState Maximized.
            Rect bounds = (m_hostWindow.WindowState == WindowState.Normal) ? new Rect(m_hostWindow.Left, m_hostWindow.Top, m_hostWindow.ActualWidth, m_hostWindow.ActualHeight) : m_hostWindow.RestoreBounds;
            // Empty bounds are skipped, so the values stored earlier stay in the element.
            if (this.SaveSize && !bounds.IsEmpty)
            {
                xSettings.SetAttribute("Width", bounds.Width);
                xSettings.SetAttribute("Height", bounds.Height);
            }
            if (this.SaveLocation && !bounds.IsEmpty)
            {
                xSettings.SetAttribute("Left", bounds.Left);
                xSettings.SetAttribute("Top", bounds.Top);
            }
            // The state is always written, even one that will not be restored, such as Minimized
            // with SaveMinimized false.
            xSettings.SetAttribute("WindowState", m_hostWindow.WindowState);

            SaveWindowSettingsDelegate handler = this.SaveWindowSettings;
            if (handler != null)
            {
                // Handlers run before DoSave, so whatever they add is written in this same save.
                handler(this, xSettings);
            }

            DoSave(xSettings);
        }

        private string DoGetWindowName()
        {
            // For example, the window type My.App.MainWindow with suffix "2" gives the key
            // "My.App.MainWindow2".
            return m_hostWindow.GetType().FullName + this.WindowSuffix;
        }

        private static XmlDocument DoLoadDocument()
        {
            XmlDocument xDoc = new XmlDocument();
            // A null resolver keeps XmlDocument from resolving external resources that the file
            // refers to.
            xDoc.XmlResolver = null;
            string filePath = SettingsFilePath;
            if (File.Exists(filePath))
            {
                try
                {
                    xDoc.Load(filePath);
                }
                catch (XmlException)
                {
                    // An unreadable file is treated as empty, and its old content is lost at the
                    // next save.
                    xDoc = new XmlDocument();
                }
            }
            // This also covers a missing file, so callers always get a "WindowSettings" root to
            // search.
            if (xDoc.DocumentElement == null)
            {
                xDoc.AppendChild(xDoc.CreateElement("WindowSettings"));
            }
            return xDoc;
        }

        private static XObject DoLoad(string windowName)
        {
            lock (m_fileLock)
            {
                XmlDocument xDoc = DoLoadDocument();
                foreach (XmlElement xWindow in xDoc.DocumentElement.SelectNodes("Window"))
                {
                    if (xWindow.GetAttribute("Name") == windowName)
                    {
                        // The element belongs to this freshly loaded document; DoSave later
                        // imports it into another copy read from disk.
                        return new XObject(xWindow);
                    }
                }
                // No element exists yet for this window: the new one carries only Name, so the
                // first SourceInitialized restores nothing.
                XObject xNew = new XObject("Window", xDoc);
                xNew.SetAttribute("Name", windowName);
                return xNew;
            }
        }

        private static void DoSave(XObject xSettings)
        {
            lock (m_fileLock)
            {
                XmlDocument xDoc = DoLoadDocument();
                string windowName = xSettings.GetAttribute("Name");
                // ImportNode copies the element into the document just read, which is needed
                // because xSettings belongs to the document loaded at attach time.
                XmlNode xImported = xDoc.ImportNode(xSettings.Element, true);
                foreach (XmlElement xWindow in xDoc.DocumentElement.SelectNodes("Window"))
                {
                    // The old element with this window's name is removed, and the imported one is
                    // appended in its place; other windows' elements stay as read.
                    if (xWindow.GetAttribute("Name") == windowName)
                    {
                        xDoc.DocumentElement.RemoveChild(xWindow);
                    }
                }
                xDoc.DocumentElement.AppendChild(xImported);

                string filePath = SettingsFilePath;
                // Creates the PridaNor\[application name] folder on the first save.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                xDoc.Save(filePath);
            }
        }
    }
}
