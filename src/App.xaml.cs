/*
 * Enforces a single running instance with a named mutex and, if one already exists, shows a
 * localized notice and shuts down. Only the first instance registers handlers that report
 * unhandled errors from the app domain and the UI dispatcher through a message box helper.
 */
using System;
using System.Windows;
using System.Threading;

namespace UniLauncher
{
    public partial class App : Application
    {
        /// <summary>
        /// Held in a static field so the mutex stays referenced while the process runs.
        /// </summary>
        private static Mutex _mutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            _mutex = new Mutex(true, "UniLauncherSingleInstance", out bool createdNew);
            // False means another process already created this named mutex.
            if (!createdNew)
            {
                MessageBox.Show(
                    LocalizationManager.Get("LauncherAlreadyRunning"),
                    LocalizationManager.Get("AppAlreadyRunningTitle"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );

                Current.Shutdown();
                // Returning here skips registering the error handlers.
                return;
            }

            base.OnStartup(e);

            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                ShowErrorMessage(LocalizationManager.Get("AppUnhandledError", args.ExceptionObject));
            };

            Current.DispatcherUnhandledException += (sender, args) =>
            {
                ShowErrorMessage(LocalizationManager.Get("AppDispatcherError", args.Exception.Message));
                // Marking it handled keeps the application running after a UI-thread error.
                args.Handled = true;
            };
        }

        private void ShowErrorMessage(string message)
        {
            try
            {
                 MessageBox.Show(message, LocalizationManager.Get("AppErrorTitle"), 
                             MessageBoxButton.OK, 
                             MessageBoxImage.Error);
            }
            catch 
            { 
                // Console output is the fallback if showing the message box throws.
                Console.WriteLine(message);
            }
        }
    }
}
