/*
 * Provides a dialog that either creates a Project or edits one passed to the constructor, and the
 * mode depends on whether that argument is null. In edit mode the constructor copies the project's
 * editable fields into the form and selects the combo items whose text matches. The browse
 * handlers fill the path boxes from file dialogs. AddProject_Click validates and trims the input,
 * then either writes it back into the same Project object or builds a new one and hands it to the
 * parent window's AddNewProject. The dialog result is true only after a successful save, and a
 * spinner image rotates from the moment the window loads.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Shadow
{
    public partial class AddProjectWindow : Window
    {
        /// <summary>
        /// Receives new projects through AddNewProject; the edit path never calls it.
        /// </summary>
        private readonly MainWindow _parentWindow;
        /// <summary>
        /// In edit mode this is the caller's own object, and its properties are overwritten in
        /// place on save.
        /// </summary>
        private readonly Project _editingProject;
        /// <summary>
        /// Fixed at construction; it decides the title, the button text, the prefill and which save
        /// branch runs.
        /// </summary>
        private readonly bool _isEdit;

        public AddProjectWindow(MainWindow parent, Project editingProject = null)
        {
            InitializeComponent();
            _parentWindow = parent;
            _editingProject = editingProject;
            _isEdit = editingProject != null;
            // The animation is attached to Loaded so it starts only once the window's elements
            // exist.
            Loaded += spinner;

            if (_isEdit)
            {
                Title = "Edit Project";
                AddProjectButton.Content = "Save Changes";
                NameTextBox.Text = editingProject.Name;
                DescriptionTextBox.Text = editingProject.Description;
                LanguageTextBox.Text = editingProject.Language;
                VersionTextBox.Text = editingProject.Version;
                OwnerTextBox.Text = editingProject.Owner;
                HelpersTextBox.Text = editingProject.Helpers;
                IconPathTextBox.Text = editingProject.IconText;
                CodePathTextBox.Text = editingProject.CodePath;
                ShortcutPathTextBox.Text = editingProject.ShortcutPath;
                NotesTextBox.Text = editingProject.Notes;
                DocPathTextBox.Text = editingProject.DocumentationPath;
                GithubUrlTextBox.Text = editingProject.GitHubUrl;
                TagsTextBox.Text = editingProject.Tags;
                LibrariesTextBox.Text = editingProject.Libraries;
                FrameworkTextBox.Text = editingProject.Framework;
                // Set category combo
                foreach (System.Windows.Controls.ComboBoxItem item in CategoryComboBox.Items)
                {
                    // Matching compares the item's displayed text with the stored string. If the
                    // stored Category is null or not among the items, the loop selects nothing and
                    // any selection set in XAML remains.
                    if (item.Content.ToString() == editingProject.Category)
                    {
                        CategoryComboBox.SelectedItem = item;
                        break;
                    }
                }
                // Set status combo
                foreach (System.Windows.Controls.ComboBoxItem item in StatusComboBox.Items)
                {
                    if (item.Content.ToString() == editingProject.Status)
                    {
                        StatusComboBox.SelectedItem = item;
                        break;
                    }
                }
            }
            else
            {
                // New projects start with the first category and status item selected.
                CategoryComboBox.SelectedIndex = 0;
                StatusComboBox.SelectedIndex = 0;
            }
        }

        // Browse code folder via a file inside it (select any file)
        private void CodeShortcut_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                Title = "Select any file inside your code folder",
                CheckFileExists = true,
                Filter = "All Files (*.*)|*.*",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
            };
            if (dlg.ShowDialog() == true)
            {
                // Only the containing folder is kept, so picking C:\src\app\Program.cs stores
                // C:\src\app.
                string folder = System.IO.Path.GetDirectoryName(dlg.FileName);
                CodePathTextBox.Text = folder;
            }
        }

        private void BrowseShortcut_Click(object sender, RoutedEventArgs e)
        {
            // DereferenceLinks = false makes a chosen .lnk file return its own path rather than
            // its target.
            OpenFileDialog dlg = new OpenFileDialog
            {
                Title = "Select Executable or Shortcut",
                Filter = "Executable Files (*.exe)|*.exe|Shortcut Files (*.lnk)|*.lnk|All Files (*.*)|*.*",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                CheckFileExists = true,
                DereferenceLinks = false
            };
            if (dlg.ShowDialog() == true)
            {
                ShortcutPathTextBox.Text = dlg.FileName;
            }
        }

        private void BrowseIcon_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                Filter = "Image Files|*.png;*.jpg;*.jpeg;*.ico;*.bmp",
                Title = "Select Icon Image"
            };
            if (dlg.ShowDialog() == true)
            {
                // The chosen image path goes into the same box that otherwise falls back to a
                // letter in AddProject_Click.
                IconPathTextBox.Text = dlg.FileName;
            }
        }

        private void BrowseDoc_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                Title = "Select Documentation File",
                Filter = "PDF Files (*.pdf)|*.pdf|Markdown Files (*.md)|*.md|Text Files (*.txt)|*.txt|All Files (*.*)|*.*",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                CheckFileExists = true
            };
            if (dlg.ShowDialog() == true)
            {
                DocPathTextBox.Text = dlg.FileName;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult only works for a window opened with ShowDialog, and the caller
            // then receives false.
            DialogResult = false;
            Close();
        }

        private void AddProject_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in the order name, description, language. The first empty one shows a
            // warning, focuses that box and returns, so nothing is saved.
            if (string.IsNullOrWhiteSpace(NameTextBox.Text))
            {
                MessageBox.Show("Please enter a project name.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                NameTextBox.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(DescriptionTextBox.Text))
            {
                MessageBox.Show("Please enter a project description.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                DescriptionTextBox.Focus();
                return;
            }
            if (string.IsNullOrWhiteSpace(LanguageTextBox.Text))
            {
                MessageBox.Show("Please enter the programming language.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                LanguageTextBox.Focus();
                return;
            }

            // Gather inputs
            string name = NameTextBox.Text.Trim();
            string desc = DescriptionTextBox.Text.Trim();
            string language = LanguageTextBox.Text.Trim();
            // Whitespace-only input becomes an empty string, which is the same result Trim would
            // give.
            string version = string.IsNullOrWhiteSpace(VersionTextBox.Text) ? "" : VersionTextBox.Text.Trim();
            string owner = string.IsNullOrWhiteSpace(OwnerTextBox.Text) ? "" : OwnerTextBox.Text.Trim();
            string helpers = string.IsNullOrWhiteSpace(HelpersTextBox.Text) ? "" : HelpersTextBox.Text.Trim();
            // With no icon path, the first letter of the trimmed name is used, so "shadow" gives
            // "S". The earlier name check ensures the trimmed name has at least one character.
            string iconText = string.IsNullOrWhiteSpace(IconPathTextBox.Text) ? name.Substring(0, 1).ToUpper() : IconPathTextBox.Text.Trim();
            string shortcutPath = ShortcutPathTextBox.Text.Trim();
            string codePath = CodePathTextBox.Text.Trim();
            // With no item selected, the category falls back to "Uncategorized".
            string category = (CategoryComboBox.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content.ToString() ?? "Uncategorized";
            // Fixed format and invariant culture keep the stored text the same whatever the
            // machine's locale. In edit mode this value becomes UpdatedAt, and DateCreated is left
            // untouched.
            string dateCreated = DateTime.Now.ToString("dd MMMM, yyyy hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
            string notes = NotesTextBox.Text.Trim();
            string documentation = DocPathTextBox.Text.Trim();
            string githubUrl = GithubUrlTextBox.Text.Trim();
            string tags = TagsTextBox.Text.Trim();
            string libraries = LibrariesTextBox.Text.Trim();
            string framework = FrameworkTextBox.Text.Trim();
            // Status uses the same "Uncategorized" fallback as category when nothing is selected.
            string status = (StatusComboBox.SelectedItem as System.Windows.Controls.ComboBoxItem)?.Content.ToString() ?? "Uncategorized";
            // This is null when adding. When editing, the existing value is carried through
            // unchanged.
            string lastLaunch = _editingProject?.LastLaunch;

            if (_isEdit)
            {
                // Update the existing project object (same reference will be saved)
                _editingProject.Name = name;
                _editingProject.Description = desc;
                _editingProject.Language = language;
                _editingProject.Version = version;
                _editingProject.Owner = owner;
                _editingProject.Helpers = helpers;
                _editingProject.IconText = iconText;
                _editingProject.ShortcutPath = shortcutPath;
                _editingProject.CodePath = codePath;
                _editingProject.Category = category;
                // The timestamp gathered above is written as the update time, and the original
                // creation date is kept.
                _editingProject.UpdatedAt = dateCreated;
                _editingProject.Notes = notes;
                _editingProject.DocumentationPath = documentation;
                _editingProject.GitHubUrl = githubUrl;
                _editingProject.Tags = tags;
                _editingProject.Libraries = libraries;
                _editingProject.Framework = framework;
                _editingProject.Status = status;
                _editingProject.LastLaunch = lastLaunch; // Keep existing
                MessageBox.Show($"Project '{name}' updated successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // Create new project
                Project project = new Project
                {
                    Name = name,
                    Description = desc,
                    Language = language,
                    Version = version,
                    Owner = owner,
                    Helpers = helpers,
                    IconText = iconText,
                    ShortcutPath = shortcutPath,
                    CodePath = codePath,
                    Category = category,
                    DateCreated = dateCreated,
                    UpdatedAt = null,
                    Notes = notes,
                    DocumentationPath = documentation,
                    GitHubUrl = githubUrl,
                    Tags = tags,
                    Libraries = libraries,
                    Framework = framework,
                    Status = status,
                    LastLaunch = lastLaunch // null
                };
                // Only the add path passes the object to the parent window.
                _parentWindow.AddNewProject(project);
                MessageBox.Show($"Project '{name}' has been added successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // Both successful paths end here, so the caller sees true only after saving.
            DialogResult = true;
            Close();
        }

        private void DragWindow(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the drag is started only while it
            // is pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // This closes without setting DialogResult, so a ShowDialog caller gets false, the
            // same as with Cancel.
            this.Close();
        }

        private void spinner(object sender, RoutedEventArgs e)
        {
            // Rotates 0 to 360 degrees every 2 seconds, repeating without end.
            DoubleAnimation spinAnimation = new DoubleAnimation
            {
                From = 0,
                To = 360,
                Duration = TimeSpan.FromSeconds(2),
                RepeatBehavior = RepeatBehavior.Forever
            };
            RotateTransform rotation = new RotateTransform();
            SpinnerImage.RenderTransform = rotation;
            // A centre origin of (0.5, 0.5) makes the image spin in place rather than around its
            // top-left corner.
            SpinnerImage.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
            rotation.BeginAnimation(RotateTransform.AngleProperty, spinAnimation);
        }
    }
}
