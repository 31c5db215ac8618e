using System;
using System.Windows;

namespace PhotoToolbox
{
    /// <summary>
    /// The program: it creates the main window and runs it.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            App app = new App();
            PhotoToolboxFrame frame = new PhotoToolboxFrame();
            // A frame that met a fatal error at start has closed itself and left the window list.
            if (app.Windows.Count > 0)
            {
                app.Run(frame);
            }
        }
    }
}
