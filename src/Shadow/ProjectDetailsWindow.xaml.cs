/*
 * Shows one Project in a detail window. The constructor stores the project and the owning
 * MainWindow, then fills the text blocks through LoadProjectDetails, which puts a dash in place of
 * any empty field. The buttons pass the project's URL, documentation file, code folder or shortcut
 * to the Windows shell; each is guarded by a check, and a message box reports a failure.
 * Launching, deleting and editing change shared state through the MainWindow reference: launch
 * stamps LastLaunch and calls SaveProjects, delete calls RemoveProject, and edit moves the project
 * to the front of Projects and writes that list to JSON. After launch or edit, LoadProjectDetails
 * runs again because the text blocks hold copied strings rather than live values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Shadow
{
    public partial class ProjectDetailsWindow : Window
    {
        /// <summary>
        /// Every handler reads and changes this one object, so LoadProjectDetails must run again
        /// after it changes for the screen to show the new values.
        /// </summary>
        private readonly Project _project;
        /// <summary>
        /// Gives access to the shared Projects list and to the SaveProjects and RemoveProject
        /// operations.
        /// </summary>
        private readonly MainWindow _mainWindow;

        public ProjectDetailsWindow(Project project, MainWindow mainWindow)
        {
            InitializeComponent();
            // Also set as DataContext, so any XAML bindings see the same object that the explicit
            // text assignments below read.
            DataContext = project;

            _project = project;
            _mainWindow = mainWindow;

            // Hooked to Loaded so the rotation starts once the window is shown.
            Loaded += spinner; // Starts the spinner when launched


            // Runs straight from the constructor; the named text blocks already exist after
            // InitializeComponent.
            LoadProjectDetails();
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
            // A new RotateTransform replaces whatever RenderTransform the image had.
            SpinnerImage.RenderTransform = rotate;
            // Origin at the centre (half the width, half the height) so the image spins in place
            // instead of around its top-left corner.
            SpinnerImage.RenderTransformOrigin = new Point(0.5, 0.5);

            // 360 degrees every 2 seconds, 180 degrees per second, repeating with no end.
            rotate.BeginAnimation(RotateTransform.AngleProperty, spin);

        }

        private void DragWindow(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left button is down, so other
            // buttons are ignored here.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        void LoadProjectDetails()
        {
            // Every field goes through OrDash, so null or blank values show "-" instead of an
            // empty line; UpdatedAt is shown in UpdatedDateCreatedText.
            TitleText.Text = OrDash(_project.Name);
            DescriptionText.Text = OrDash(_project.Description);
            VersionText.Text = OrDash(_project.Version);
            DateCreatedText.Text = OrDash(_project.DateCreated);
            UpdatedDateCreatedText.Text = OrDash(_project.UpdatedAt);
            LastLaunchText.Text = OrDash(_project.LastLaunch);
            OwnerText.Text = OrDash(_project.Owner);
            HelpersText.Text = OrDash(_project.Helpers);
            LanguageText.Text = OrDash(_project.Language);
            FrameworkText.Text = OrDash(_project.Framework);
            LibrariesText.Text = OrDash(_project.Libraries);
            CategoryText.Text = OrDash(_project.Category);
            StatusText.Text = OrDash(_project.Status);
            TagsText.Text = OrDash(_project.Tags);
            NotesText.Text = OrDash(_project.Notes);
        }

        /// <summary>
        /// Null, empty and whitespace-only input all give "-"; for example "   " becomes "-", while
        /// " v1 " is returned unchanged, spaces included.
        /// </summary>
        string OrDash(string value) => string.IsNullOrWhiteSpace(value) ? "-" : value;

        private void GithubButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a blank check guards this; the URL's form is not checked, so a malformed value
            // shows up as the exception caught below.
            if (!string.IsNullOrWhiteSpace(_project.GitHubUrl))
            {
                try
                {
                    // UseShellExecute lets the shell open the URL with its default handler;
                    // without it Process.Start would try to run the string as an executable.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = _project.GitHubUrl,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Unable to open GitHub URL:\n" + ex.Message);
                }
            }
            else
            {
                MessageBox.Show("No GitHub URL provided for this project.");
            }
        }

        private void OpenDocButton_Click(object sender, RoutedEventArgs e)
        {
            // Needs both a non-blank path and an existing file; a folder path fails File.Exists
            // and lands in the warning branch.
            if (!string.IsNullOrWhiteSpace(_project.DocumentationPath) && File.Exists(_project.DocumentationPath))
            {
                try
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = _project.DocumentationPath,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to open documentation:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show("No valid documentation file found.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }


        private void CodeButton_Click(object sender, RoutedEventArgs e)
        {
            // Directory.Exists, not File.Exists: the path must be a folder, which the shell opens
            // in File Explorer.
            if (!string.IsNullOrWhiteSpace(_project.CodePath) && Directory.Exists(_project.CodePath))
            {

                try
                {

                    Process.Start(new ProcessStartInfo { FileName = _project.CodePath, UseShellExecute = true });

                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to open code folder: " + ex.Message);

                }

            }
            else
            {
                MessageBox.Show($"No code path set or folder missing for \"{_project.Name}\".", "Code Path Missing", MessageBoxButton.OK, MessageBoxImage.Warning);



            }
        }

        private void LaunchButton_Click(object sender, RoutedEventArgs e)
        {
            // File.Exists returns false for null, and the null-conditional StartsWith turns a null
            // path into false, so a missing ShortcutPath reaches the else branch without throwing.
            // Anything starting with "http", such as a web link, is accepted without existing on
            // disk.
            if (File.Exists(_project.ShortcutPath) || _project.ShortcutPath?.StartsWith("http") == true)
            {
                try
                {
                    Process.Start(new ProcessStartInfo { FileName = _project.ShortcutPath, UseShellExecute = true });
                    // Stamped only after Process.Start returned without throwing. The format gives
                    // a two-digit day, full month name, four-digit year and 12-hour time with
                    // AM/PM; invariant culture keeps the month name in English whatever the user's
                    // locale.
                    _project.LastLaunch = DateTime.Now.ToString("dd MMMM, yyyy hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
                    // Persists the new timestamp through MainWindow before the refresh below
                    // displays it.
                    _mainWindow.SaveProjects();
                    LoadProjectDetails();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Failed to launch: " + ex.Message);
                }
            }
            else
            {
                MessageBox.Show("Shortcut not found or invalid path.");
            }
        }


        private void DeleteProject_Click(object sender, RoutedEventArgs e)
        {
            // Nothing changes unless the user answers Yes; No or closing the box leaves the
            // project in place.
            var result = MessageBox.Show($"Are you sure you want to delete '{_project.Name}'?", "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                // Removal goes through MainWindow; the window then closes so it no longer shows
                // the removed project.
                _mainWindow.RemoveProject(_project);
                MessageBox.Show("Project deleted successfully.");
                Close();
            }
        }

        private void EditProject_Click(object sender, RoutedEventArgs e)
        {
            // The editor receives this same project; the block below runs only when ShowDialog
            // returns true, not on false or null.
            var editWin = new AddProjectWindow(_mainWindow, _project);


            if (editWin.ShowDialog() == true)
            {
                // Remove then Insert at 0 moves the project to the front; for example an item at
                // index 3 ends at index 0 and the three before it each shift down by one.
                _mainWindow.Projects.Remove(_project);
                _mainWindow.Projects.Insert(0, _project); // push edited to top


                LoadProjectDetails(); // Refresh display
                // The data folder is "Shadow" under the user's Documents; CreateDirectory does
                // nothing when it already exists, and projects.json is then overwritten with the
                // whole list as indented JSON.
                string dataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Shadow");
                System.IO.Directory.CreateDirectory(dataFolder);
                string path = System.IO.Path.Combine(dataFolder, "projects.json");

                File.WriteAllText(path, JsonSerializer.Serialize(
        _mainWindow.Projects,
        new JsonSerializerOptions { WriteIndented = true }));


            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opacity is set to 0 first so the window does not flash fully drawn before the animation;
        /// it then rises to 1 over durationMs (100 by default) on an ease-out curve that slows near
        /// the end, and holds at 1 once finished.
        /// </summary>
        void FadeIn(double durationMs = 100)
        {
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
