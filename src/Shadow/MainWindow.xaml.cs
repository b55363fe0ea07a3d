using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Shadow
{
    /// <summary>
    /// Lists the projects kept in Documents/Shadow/projects.json; the dialogs change the list
    /// through this window and it writes the whole list back.
    /// </summary>
    public partial class MainWindow : Window
    {
        public ObservableCollection<Project> Projects { get; } = new ObservableCollection<Project>();

        static string ProjectsPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Shadow", "projects.json");

        public MainWindow()
        {
            InitializeComponent();
            ProjectsList.ItemsSource = Projects;
        }

        /// <summary>
        /// No file yet gives an empty list; a file that is not valid JSON throws to the caller.
        /// </summary>
        public async Task LoadProjectsAsync()
        {
            Projects.Clear();
            if (!File.Exists(ProjectsPath)) return;
            string json = await Task.Run(() => File.ReadAllText(ProjectsPath));
            foreach (Project project in JsonSerializer.Deserialize<List<Project>>(json))
                Projects.Add(project);
        }

        public void AddNewProject(Project project)
        {
            Projects.Insert(0, project);
            SaveProjects();
        }

        public void RemoveProject(Project project)
        {
            Projects.Remove(project);
            SaveProjects();
        }

        public void SaveProjects()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ProjectsPath));
            File.WriteAllText(ProjectsPath, JsonSerializer.Serialize(Projects, new JsonSerializerOptions { WriteIndented = true }));
        }

        private void AddProject_Click(object sender, RoutedEventArgs e)
        {
            new AddProjectWindow(this).ShowDialog();
        }

        private void Info_Click(object sender, RoutedEventArgs e)
        {
            new ShadowInfo().Show();
        }

        private void ProjectsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ProjectsList.SelectedItem is Project project)
            {
                // Cleared so that choosing the same project again opens it again.
                ProjectsList.SelectedItem = null;
                new ProjectDetailsWindow(project, this).Show();
            }
        }
    }
}
