using Pridanor.Fetch.Core;
using Pridanor.Fetch.Win;
using System;
using System.Windows.Forms;

namespace Pridanor.Fetch
{
    static class Program
    {
        /// <summary>
        /// Runs the one task the command line names; FetchAppContext ends the process when it is done.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new FetchAppContext(new WinBootStrapper()));
        }
    }
}
