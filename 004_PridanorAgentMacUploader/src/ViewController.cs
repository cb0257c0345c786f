/*
 * Fills the About window's labels and Done button with localized text and the agent's versions,
 * and reports the Done click through onCloseAbout to whoever shows the window. It takes the agent
 * and logger from AppDelegate's static fields, so AppDelegate must have created them before the
 * storyboard builds this controller.
 */
using System;
using Pridanor.Agent;
using Pridanor.Agent.Core;
using AppKit;
using Foundation;
using Pridanor.Agent.Core.Utils;

namespace Pridanor.Agent.Mac.Uploader
{
    [Register("ViewController")]
    public class ViewController : NSViewController
    {
        #region - Private Members
        App agent;
        ILogger logger;

        #endregion

        #region - Public Members
        /// <summary>
        /// Public event field; AppDelegate attaches a handler that closes the About window. With no
        /// handler attached, clicking Done does nothing.
        /// </summary>
        public EventHandler<EventArgs> onCloseAbout;
        #endregion



        /// <summary>
        /// Constructor used when the storyboard creates the controller from its native handle; it
        /// only captures the shared agent.
        /// </summary>
        public ViewController (IntPtr handle) : base (handle)
        {
            this.agent = AppDelegate.agent;
        }
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            logger = AppDelegate.bootStrapper.GetLogger();
            
            // Outlets are connected by the time ViewDidLoad runs, so the labels are set here
            // rather than in the constructor.
            this.agentVersion.StringValue = this.agent.LocalizedValueForKey(ResourceKeyTypes.About_Agent_Version.ToString()) + ": " + this.agent.Version;
            this.fetchVersion.StringValue = this.agent.LocalizedValueForKey(ResourceKeyTypes.About_Fetch_Version.ToString()) + ": " + this.agent.FetchVersion;
            this.versionsHeader.StringValue = this.agent.LocalizedValueForKey(ResourceKeyTypes.About_Versions_Header.ToString());
            this.doneButton.Title = this.agent.LocalizedValueForKey(ResourceKeyTypes.Common_Done.ToString());
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
        }

        public override NSObject RepresentedObject
        {
            get
            {
                return base.RepresentedObject;
            }
            set
            {
                base.RepresentedObject = value;
            }
        }

        /// <summary>
        /// Outlets bound by name to controls in the storyboard scene.
        /// </summary>
        [Outlet]
        NSTextField agentVersion { get; set; }
        [Outlet]
        NSButton doneButton { get; set; }
        [Outlet]
        NSTextField fetchVersion { get; set; }
        [Outlet]
        NSTextField versionsHeader { get; set; }

        [Action("doneButton_click:")]
        void doneButton_click(NSButton sender)
        {
            onCloseAbout?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Disposes each bound control and clears its reference, skipping any that is already null.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (agentVersion != null)
            {
                agentVersion.Dispose();
                agentVersion = null;
            }

            if (doneButton != null)
            {
                doneButton.Dispose();
                doneButton = null;
            }

            if (fetchVersion != null)
            {
                fetchVersion.Dispose();
                fetchVersion = null;
            }

            if (versionsHeader != null)
            {
                versionsHeader.Dispose();
                versionsHeader = null;
            }
        }
    }
}
