/*
 * Chooses the process mode: with --updater as the first argument it runs the updater service on a
 * bare run loop with no UI, and otherwise it starts the AppKit application.
 */
using System;

using AppKit;
using Foundation;
using Pridanor.Agent.Core;

namespace Pridanor.Agent.Mac.Uploader
{
    static class MainClass
    {
        static void Main(string[] args)
        {
            NSApplication.Init();

            if (args != null && args.Length > 0 && args[0].Equals("--updater"))
            {
                var updateLogger = new MacLogger(false);
                var hostService = Pridanor.Agent.Mac.MainClass.InitUpdaterService(Pridanor.Agent.Mac.MainClass.GetSemanticVersion(), updateLogger);
                if (hostService.IsNotNull())
                {
                    // Blocks while the run loop runs; the service is stopped only after it
                    // returns.
                    NSRunLoop.Current.Run();
                    hostService.Stop();
                }

            }
            else
            {
                NSApplication.Main(args);
            }
        }
    }

}
