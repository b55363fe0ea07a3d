/*
 * Shows an About window for the app. On load it starts a spinning image and a short fade-in, and
 * its buttons open a web page, a readme file and a source folder through the shell or Explorer.
 * The readme and folder are fixed paths checked for existence first, so a missing one only
 * produces a message box.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Diagnostics;

namespace Shadow
{
    public partial class ShadowInfo : Window
    {
        public ShadowInfo()
        {
            InitializeComponent();

            Loaded += spinner; // Starts the spinner when launched

            // Both handlers run on Loaded in the order they were added: spinner first, then FadeIn
            // with its 100 ms default.
            Loaded += (s, e) => FadeIn(); // Start fade-in animation
        }

        private void GitHubButton_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute sends the URL to the default browser instead of treating it as a
            // program to run.
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://github.com/tanishdontexist",
                UseShellExecute = true
            });
        }

        private void DocsButton_Click(object sender, RoutedEventArgs e)
        {
            string docPath = @"C:\Users\Evsanor\OneDrive\Programs\Apps\Shadow\Readme.txt";
            // Checked first so a missing file gives a message instead of an exception from
            // Process.Start.
            if (File.Exists(docPath))
            {
                Process.Start(new ProcessStartInfo(docPath) { UseShellExecute = true });
            }
            else
            {
                MessageBox.Show("Documentation file not found.");
            }
        }

        private void CodeFolderButton_Click(object sender, RoutedEventArgs e)
        {
            string codePath = @"C:\Users\Evsanor\OneDrive\Programs\Apps\Shadow";
            if (Directory.Exists(codePath))
            {
                // Starts explorer.exe with the folder as its argument, so the folder opens in a
                // File Explorer window.
                Process.Start("explorer.exe", codePath);
            }
            else
            {
                MessageBox.Show("Code folder not found.");
            }
        }

        private void spinner(object sender, RoutedEventArgs e)

        {
            // Spinning animation
            DoubleAnimation spin = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = TimeSpan.FromSeconds(2),
                RepeatBehavior = RepeatBehavior.Forever
            };

            // Apply rotation to SpinnerImage in XAML
            RotateTransform rotate = new RotateTransform();
            SpinnerImage.RenderTransform = rotate;
            // Centre origin so the image rotates in place; one full turn every 2 seconds,
            // repeating forever.
            SpinnerImage.RenderTransformOrigin = new Point(0.5, 0.5);

            rotate.BeginAnimation(RotateTransform.AngleProperty, spin);
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is held, so other buttons skip it.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void FadeIn(double durationMs = 100)
        {
            // Opacity goes to 0 before the animation starts so the window does not appear fully
            // opaque for a moment.
            Opacity = 0;

            var animation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromMilliseconds(durationMs),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };

            this.BeginAnimation(UIElement.OpacityProperty, animation);
        }

    }
}
