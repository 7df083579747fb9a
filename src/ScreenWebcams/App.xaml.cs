/*
 * Catches exceptions that reach the WPF dispatcher unhandled and reports them in a message box.
 * The constructor subscribes the handler, and the handler branches on the exception type. A
 * missing native DLL shuts the application down after the message. Any other exception leaves it
 * running.
 */
using System;
using System.Windows;

namespace ScreenWebcams
{
    public partial class App : Application
    {
        public App()
        {
            // Subscribing in the constructor puts the handler in place before the application
            // starts dispatching UI work.
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            var dllNotFoundException = e.Exception as System.DllNotFoundException;
            if (dllNotFoundException != null)
            {
                MessageBox.Show(
                    "A required DLL is missing:\n\n"
                    + dllNotFoundException.Message
                    + "\n\nPlease double-click the 'CopyDLLx64.bat' file to automatically copy the necessary DLLs to this location.",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                Application.Current.Shutdown();
            }
            else
            {
                MessageBox.Show(
                    "An unhandled exception caught:\n\n"
                    + e.Exception.Message
                    + "\n\nPlease let us know about this issue, and we'll provide assistance.",
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            // Marking the exception handled stops WPF from ending the process, so in the non-DLL
            // branch the app carries on after the message box.
            e.Handled = true;
        }
    }
}
