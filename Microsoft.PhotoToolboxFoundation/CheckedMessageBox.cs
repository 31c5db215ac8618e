/*
 * Builds a window entirely in code, with a wrapping text block above an OK button, sized to fit
 * its content and centered on the screen. Text reads and writes the message shown in the text
 * block.
 */
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.PhotoToolboxFoundation
{
    /// <summary>
    /// A message the user checks off with OK before the program goes on.
    /// </summary>
    public class CheckedMessageBox : Window
    {
        private TextBlock message = new TextBlock();

        public CheckedMessageBox()
        {
            Button ok = new Button();
            ok.Content = "OK";
            ok.IsDefault = true;
            // Setting DialogResult closes a window opened with ShowDialog, which then returns
            // true. IsDefault lets the Enter key press OK.
            ok.Click += delegate { DialogResult = true; };
            message.Margin = new Thickness(12);
            message.TextWrapping = TextWrapping.Wrap;
            StackPanel panel = new StackPanel();
            panel.Children.Add(message);
            panel.Children.Add(ok);
            Content = panel;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        public string Text
        {
            get { return message.Text; }
            set { message.Text = value; }
        }
    }
}
