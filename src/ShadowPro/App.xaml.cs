using System;
using System.Windows;

namespace ShadowPro
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // SUPABASE_URL points the client at another backend, such as the stand-in in stubs/.
            Config.SupabaseUrl = Environment.GetEnvironmentVariable("SUPABASE_URL") ?? Config.SupabaseUrl;
            new LoginWindow().Show();
        }
    }
}
