using System;
using System.Windows;
using System.Windows.Controls;

namespace ShadowPro
{
    /// <summary>
    /// Shadow's main window behind the sign-in: the project list loads only when the purchase
    /// check passed (filterClosed); otherwise one line says that a Pro plan is needed.
    /// </summary>
    public class MainWindow : Shadow.MainWindow
    {
        public MainWindow(bool filterClosed, string email, SupabaseClient client)
        {
            Title = "Shadow Pro - " + email;
            if (filterClosed)
                LoadProjects();
            else
                Content = new TextBlock { Text = "Shadow Pro needs a Pro plan.", Margin = new Thickness(12) };
        }

        private async void LoadProjects()
        {
            try
            {
                await LoadProjectsAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to load projects: " + ex.Message, "Load Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
