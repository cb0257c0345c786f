/*
 * Builds the About box in code. The title and font size come from Program, the five text lines
 * stack in a padded panel in the order listed, and an OK button at the bottom right closes the
 * window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pridanor.Tools.DataManager
{
    /// <summary>
    /// The Help/About box: the application's name, version, copyright, usage and support lines, and a
    /// button that closes it.
    /// </summary>
    public class HelpAboutWindow : Window
    {
        public HelpAboutWindow()
        {
            Title = Program.ResourceLookup(ResourceKeyTypes.MainWindow_MenuHelp_About);
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            // CenterOwner centres the window only when the caller sets Owner before showing it.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            FontSize = Program.ApplicationFontSize;

            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            foreach (string line in new[] {
                Program.ApplicationName,
                Program.ResourceLookup(ResourceKeyTypes.HelpAboutWindow_VersionFormatString1, VersionInfo.ApplicationVersion),
                Program.ResourceLookup(ResourceKeyTypes.HelpAboutWindow_Copyright),
                Program.ResourceLookup(ResourceKeyTypes.HelpAboutWindow_Usage),
                Program.ResourceLookup(ResourceKeyTypes.HelpAboutWindow_Support) })
            {
                // Lines wrap at 400 pixels, so long usage or support text makes the SizeToContent
                // window taller rather than wider.
                panel.Children.Add(new TextBlock { Text = line, MaxWidth = 400, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) });
            }

            // IsDefault and IsCancel let Enter and Esc activate this button, and its Click handler
            // closes the window.
            Button okButton = new Button { Content = Program.ResourceLookup(ResourceKeyTypes.Common_OK), IsDefault = true, IsCancel = true, MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right };
            okButton.Click += (sender, e) => Close();
            panel.Children.Add(okButton);
            Content = panel;
        }
    }
}
