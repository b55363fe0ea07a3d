/*
 * Shows a splash window whose spinner starts turning in the constructor; LaunchMainAfterDelay
 * builds the main window, awaits its project loading, then shows it and closes the splash.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Shadow
{
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
            StartRotation();
        }

        private void StartRotation()
        {
            // Spinning animation
            var spinAnimation = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = TimeSpan.FromSeconds(3),
                RepeatBehavior = RepeatBehavior.Forever
            };
            // SpinnerRotate is the transform named in XAML; 360 degrees per 3 seconds is 120
            // degrees per second.
            SpinnerRotate.BeginAnimation(RotateTransform.AngleProperty, spinAnimation);
        }

        private async void LaunchMainAfterDelay()
        {
            var main = new MainWindow();
            try
            {
                // A failed load is reported in a message box, yet the main window is still shown
                // and the splash still closed.
                await main.LoadProjectsAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to load projects: " + ex.Message);
            }
            main.Show();
            Close();
        }
    }
}
