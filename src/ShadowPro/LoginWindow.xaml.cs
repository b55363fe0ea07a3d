/*
 * Runs the sign-in step before the main window opens, and hides itself from screen capture once
 * its window handle exists. On load it tries a saved session first; otherwise Login_Click and
 * SignUp_Click read the email and password boxes and call the shared SupabaseClient. A successful
 * login asks IsUserPro about the user ID taken from the token and passes that answer to MainWindow
 * as filterClosed, together with the email and the same client. Both buttons stay disabled while a
 * request runs, and errors appear in red in TxtStatus.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace ShadowPro
{
    public partial class LoginWindow : Window
    {
        private SupabaseClient _client;
        /// <summary>
        /// Windows display-affinity flag that asks the OS to leave this window out of screen
        /// captures.
        /// </summary>
        private const uint WDA_EXCLUDEFROMCAPTURE = 0x00000011;

        [DllImport("user32.dll")]
        private static extern uint SetWindowDisplayAffinity(IntPtr hwnd, uint dwAffinity);

        public LoginWindow()
        {
            InitializeComponent();
            _client = new SupabaseClient();
            // The window has no title bar (WindowStyle None), so dragging anywhere with the left
            // button moves it; DragMove throws unless the left button is down, hence the check.
            this.MouseDown += (s, e) => { if (e.ChangedButton == MouseButton.Left) DragMove(); };
            this.Loaded += LoginWindow_Loaded;
        }

        private async void LoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var helper = new WindowInteropHelper(this);
            // Done in Loaded rather than the constructor because the native handle only exists
            // once the window has been created.
            SetWindowDisplayAffinity(helper.Handle, WDA_EXCLUDEFROMCAPTURE);

            // Pre-load the WebView2 Core assembly when it sits beside the executable
            try
            {
                string wv2 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.WebView2.Core.dll");
                // Any failure while loading is swallowed, so sign-in carries on either way.
                if (File.Exists(wv2)) Assembly.LoadFrom(wv2);
            }
            catch { }

            string email;
            // When no saved session is found, the window simply stays open for manual entry.
            if (_client.TryAutoLogin(out email))
            {
                TxtStatus.Text = "Welcome back, " + email;
                TxtStatus.Foreground = System.Windows.Media.Brushes.Green;
                BtnLogin.IsEnabled = false;
                BtnSignUp.IsEnabled = false;

                try
                {
                    // Leaves the welcome message visible for one second before the main window
                    // replaces this one.
                    await Task.Delay(1000);
                    string userId = _client.GetUserIdFromToken("");
                    bool isPro = await _client.IsUserPro(userId);
                    // A Pro user gets true here; every other user gets false.
                    bool filterClosed = isPro;

                    var main = new MainWindow(filterClosed, email, _client);
                    main.Show();
                    // The main window is shown before this one closes, so a window is open the whole
                    // time.
                    this.Close();
                }
                catch (Exception ex)
                {
                    TxtStatus.Foreground = System.Windows.Media.Brushes.Red;
                    TxtStatus.Text = "Error: " + ex.Message;
                    BtnLogin.IsEnabled = true;
                    BtnSignUp.IsEnabled = true;
                }
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole application, not just this window.
            Application.Current.Shutdown();
        }

        private async void Login_Click(object sender, RoutedEventArgs e)
        {
            if (Config.SupabaseUrl.Contains("your-project"))
            {
                TxtStatus.Text = "Error: Please configure Config.cs with your Supabase URL/Key.";
                TxtStatus.Foreground = System.Windows.Media.Brushes.Red;
                return;
            }

            string email = TxtEmail.Text.Trim();
            string password = TxtPassword.Password.Trim();

            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
            {
                TxtStatus.Text = "Please enter email and password.";
                return;
            }

            // Disabling both buttons stops a second click from starting a parallel request while
            // this one awaits.
            BtnLogin.IsEnabled = false;
            BtnSignUp.IsEnabled = false;
            TxtStatus.Text = "Logging in...";
            TxtStatus.Foreground = System.Windows.Media.Brushes.Gray;

            try
            {
                string token = await _client.Login(email, password);
                string userId = _client.GetUserIdFromToken(token);

                TxtStatus.Text = "Checking subscription...";
                bool isPro = await _client.IsUserPro(userId);
                bool filterClosed = isPro;

                var main = new MainWindow(filterClosed, email, _client);
                main.Show();
                this.Close();
            }
            catch (Exception ex)
            {
                TxtStatus.Foreground = System.Windows.Media.Brushes.Red;
                TxtStatus.Text = "Error: " + ex.Message;
                BtnLogin.IsEnabled = true;
                BtnSignUp.IsEnabled = true;
            }
        }

        private async void SignUp_Click(object sender, RoutedEventArgs e)
        {
            string email = TxtEmail.Text.Trim();
            string password = TxtPassword.Password.Trim();

            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
            {
                TxtStatus.Text = "Enter email/password to create account.";
                return;
            }

            BtnLogin.IsEnabled = false;
            BtnSignUp.IsEnabled = false;
            TxtStatus.Text = "Creating account...";
            try
            {
                string result = await _client.SignUp(email, password);
                // SignUp returns either this exact text, meaning the account waits for email
                // confirmation, or a token.
                if (result == "CONFIRMATION_SENT")
                {
                    TxtStatus.Foreground = System.Windows.Media.Brushes.Green;
                    TxtStatus.Text = "Account created! Please check your email to confirm, then login.";
                }
                else
                {
                    string userId = _client.GetUserIdFromToken(result);
                    // A new account always opens with filterClosed false and no client passed
                    // along, without asking IsUserPro.
                    var main = new MainWindow(false, email, null);
                    main.Show();
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                TxtStatus.Foreground = System.Windows.Media.Brushes.Red;
                TxtStatus.Text = "Error: " + ex.Message;
            }
            finally
            {
                // Runs on every path, including the confirmation message, so the user can log in
                // next.
                BtnLogin.IsEnabled = true;
                BtnSignUp.IsEnabled = true;
            }
        }
    }
}
