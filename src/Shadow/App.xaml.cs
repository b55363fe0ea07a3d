/*
 * Shows a splash screen at startup, then builds the main window and loads projects in a dispatcher
 * callback queued at ApplicationIdle priority. If loading throws, the error is reported and the
 * application shuts down. Otherwise the main window is shown and the splash closed.
 */
using System;
using System.Diagnostics;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Shadow
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Show splash screen 
            SplashScreen splash = new SplashScreen();
            splash.Show();
            Console.WriteLine("Splash screen shown");

            // Load data
            Dispatcher.InvokeAsync(async () =>
            {
                var watch = Stopwatch.StartNew();
                MainWindow main = new MainWindow();
                Console.WriteLine("MainWindow instance created");

                try
                {
                    await main.LoadProjectsAsync();
                    Console.WriteLine("Projects loaded successfully");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception during LoadProjectsAsync: " + ex.Message);
                    MessageBox.Show("Failed to load projects: " + ex.Message, "Load Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    // On load failure the app ends, closing the splash; the main window is never shown.
                    Shutdown();
                    return; // Don't show main window
                }

                watch.Stop();

                // This is zero minus the elapsed time, so 1200 ms elapsed gives -1200 and the
                // delay is skipped.
                long remaining = 0 - watch.ElapsedMilliseconds;
                if (remaining > 0)
                    await Task.Delay((int)remaining);

                // The main window is shown before the splash closes, so neither step leaves the
                // screen without a window.
                main.Show();
                Console.WriteLine("MainWindow shown");
                splash.Close();
            }, DispatcherPriority.ApplicationIdle);
        }
    }
}
