/*
 * Runs the menu-bar front end of the uploader. The constructor builds the bootstrapper and agent,
 * refuses to run a second copy, settles the UI culture from the shared configuration and starts
 * the agent. Once launching finishes, a status-bar item gets a menu with two entries: About shows
 * the storyboard's version controller in a modal window, and Exit asks for confirmation before
 * stopping the agent. The agent's stopped event ends the process, and quitting through AppKit
 * closes the About window and stops the agent. The static agent and bootStrapper fields are shared
 * with the view controller, so they must be set before it loads.
 */
using System;

using System.Linq;
using AppKit;
using Foundation;
using System.Timers;
using Pridanor.Agent.Core.Utils;
using System.Globalization;
using CoreGraphics;
using Pridanor.Agent.Models;
using Pridanor.Agent.Core;


namespace Pridanor.Agent.Mac.Uploader
{
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        #region - Private members
        NSStatusItem m_statusItem;
        private const string appName = "Pridanor Uploader";
        /// <summary>
        /// Static so the storyboard-created view controller can reach the same agent; it is
        /// assigned in the constructor, before any window exists.
        /// </summary>
        public static Pridanor.Agent.App agent;
        public static MacBootStrapper bootStrapper;
        /// <summary>
        /// AppKit returns 1000 for the first button added to an alert, which in the Exit menu's
        /// alert is the Exit button.
        /// </summary>
        static readonly int EXIT_RESULT = 1000;
        /// <summary>
        /// Static initializer, so the bundle version is read when the type is first used, before
        /// the constructor passes it to the agent.
        /// </summary>
        static string appVersion = GetSemanticVersion();
        NSWindow m_aboutWindow;
        #endregion
        public AppDelegate()
        {
            try
            {
                bootStrapper = new MacBootStrapper();
                agent = new Pridanor.Agent.App(appName, appVersion, bootStrapper);
                // Runs after the agent is built because the already-running alert takes its text
                // from the agent; it ends the process when another copy holds the lock.
                EnsureSingleInstance();
                agent.OnAgentStopped += AgentStopped;

                // Create default configuration file
                var configuration = ConfigurationHelper.GetAllUserConfiguration(bootStrapper.GetAppPaths().AllUsersSharedDirectory);


                // A missing FirstLaunch key marks the first launch. The key is added only when a
                // culture was found, so a launch with no match leaves it absent and the lookup is
                // tried again next time.
                if (configuration.AppSettings.Settings["FirstLaunch"].IsNull())
                {
                    // grab default culture from system
                    var culture = agent.GetBestFitLanguage(NSLocale.PreferredLanguages);


                    // We need to set some config settings
                    if (culture.IsNotNull())
                    {
                        configuration.AppSettings.Settings["DefaultCulture"].Value = culture;
                        configuration.AppSettings.Settings.Add("FirstLaunch", "done");

                        configuration.Save();
                    }
                }

                // Get default culture from config file
                agent.CurrentCulture = new CultureInfo(configuration.AppSettings.Settings["DefaultCulture"].Value);


                // Now get the init rolling
                agent.Start();
            }
            catch (Exception e)
            {
                // Any failure during setup is only written to the console; the constructor still
                // returns and the application keeps launching.
                Console.WriteLine(e.ToString());
            }
        }


        private void EnsureSingleInstance()
        {
            var logger = bootStrapper.GetLogger();
            var fileMutex = new Pridanor.Agent.Mac.Uploader.FileMutex(logger);

            // False means the lock file could not be opened or another process already holds its
            // lock.
            if (!fileMutex.CreateGlobalMutex())
            {
                // app is already running! Exiting the application  
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    InformativeText = agent.LocalizedValueForKey(ResourceKeyTypes.Already_Running.ToString(), appName),
                    MessageText = appName
                };

                alert.AddButton(agent.LocalizedValueForKey(ResourceKeyTypes.Common_OK.ToString()));
                alert.RunModal();
                Environment.Exit(0);
            }
        }

        public override void DidFinishLaunching(NSNotification notification)
        {

            m_statusItem = NSStatusBar.SystemStatusBar.CreateStatusItem(NSStatusItemLength.Square);
            m_statusItem.Button.Title = appName;
            m_statusItem.Button.Image = NSImage.ImageNamed("StatusBarIcon");
            // Clicking the status item calls togglePopOver, which pops up the same menu at the
            // button's origin.
            m_statusItem.Button.Action = new ObjCRuntime.Selector("togglePopOver:");
            m_statusItem.Menu = constructMenu();
           
        }

        [Export("togglePopOver:")]
        public void togglePopOver(NSView sender)
        {
            m_statusItem.Menu.PopUpMenu(null, sender.Bounds.Location, sender);
        }

        private NSMenu constructMenu()
        {
            var menu = new NSMenu(appName);
            var t = agent.LocalizedMenuValueForKey(ResourceKeyTypes.Icon_Menu_About.ToString(), true);
            menu.AddItem(new NSMenuItem(t.Item1, t.Item2, delegate {

                // Only one About window is kept: a visible one is closed before a new one replaces
                // it.
                if (m_aboutWindow != null && m_aboutWindow.IsVisible)
                {
                    m_aboutWindow.Close();
                    m_aboutWindow = null;
                }

                NSWindowStyle windowStyle = NSWindowStyle.TitledWindow | NSWindowStyle.Closable;
                CGRect frame = new CGRect(200f, 1000f, 1024f, 768f);
                m_aboutWindow = new NSWindow(frame, windowStyle, NSBackingStore.Buffered, false);
                m_aboutWindow.Title = appName;
                m_aboutWindow.TitleVisibility = NSWindowTitleVisibility.Visible;
                // RunModalForWindow below blocks until StopModal is called, so closing the window
                // by any route, including the Done button, ends the modal loop.
                m_aboutWindow.WillClose += (s, args) => NSApplication.SharedApplication.StopModal();
                var vc = NSStoryboard.FromName("Main", null).InstantiateControllerWithIdentifier("Console") as ViewController;
                // The controller's Done button raises this event; closing the window here fires
                // WillClose, which stops the modal loop.
                vc.onCloseAbout += (caller, e) =>
                {
                    if (m_aboutWindow != null)
                    {
                        m_aboutWindow.Close();
                    }
                };
                m_aboutWindow.ContentViewController = vc;
                NSApplication.SharedApplication.RunModalForWindow(m_aboutWindow);
                // Reached only after the modal loop ends; clears the status button's highlight
                // left over from the menu click.
                m_statusItem.Button.Highlight(false);
            }));
            t = agent.LocalizedMenuValueForKey(ResourceKeyTypes.Icon_Menu_Exit.ToString(), true);
            menu.AddItem(NSMenuItem.SeparatorItem);
            menu.AddItem(new NSMenuItem(t.Item1, t.Item2, delegate {



                    var alert = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        InformativeText = agent.LocalizedValueForKey(ResourceKeyTypes.Exit_Confirmation.ToString()),
                        MessageText = appName,
                        Icon = m_statusItem.Button.Image
                    };
                    alert.AddButton(agent.LocalizedValueForKey(ResourceKeyTypes.Icon_Menu_Exit.ToString()));
                    alert.AddButton(agent.LocalizedValueForKey(ResourceKeyTypes.Common_Cancel.ToString()));
                    var result = alert.RunModal();
                    // Only the first button, Exit, stops the agent; Cancel or any other result
                    // leaves it running.
                    if(result == EXIT_RESULT)
                    {
                        agent.Stop();
                    }
                })
            );
            return menu;
        }

        /// <summary>
        /// Runs when the agent raises OnAgentStopped and ends the process with exit code 0.
        /// </summary>
        private void AgentStopped(object sender, AgentStoppedEventArgs e)
        {
            Console.Write(Environment.NewLine + Environment.NewLine);
            Console.WriteLine("services have been stopped");
            Environment.Exit(0);
        }

        [Export("applicationShouldTerminate:")]
        public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
        {
            // Closing a visible About window fires its WillClose handler, ending its modal loop
            // before termination goes ahead.
            if(m_aboutWindow != null && m_aboutWindow.IsVisible)
            {
                m_aboutWindow.Close();
                m_aboutWindow = null;
            }
            return NSApplicationTerminateReply.Now;
        }

        /// <summary>
        /// Stops the agent on the way out; a failure is printed to the console rather than raised
        /// during termination.
        /// </summary>
        public override void WillTerminate(NSNotification notification)
        {
            try
            {
                agent.Stop();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        #region Version based on bundle
        /// <summary>
        /// Reads CFBundleShortVersionString from the main bundle's Info.plist and returns its text.
        /// </summary>
        private static string GetSemanticVersion()
        {
            return NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString").ToString();
        }
        #endregion

    }
}
