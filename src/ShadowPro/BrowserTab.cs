/*
 * Plain holders that pair each tab's header button with its content: a WebView2 and header panel
 * for browser tabs, any element for file tabs.
 */
using Microsoft.Web.WebView2.Wpf;
using System.Windows.Controls;

namespace ShadowPro
{
    public class BrowserTab
    {
        public WebView2 WebView { get; set; }
        public Button HeaderBtn { get; set; }
        public StackPanel HeaderContainer { get; set; }
    }

    public class FileTab
    {
        public System.Windows.UIElement Content { get; set; }
        public Button HeaderBtn { get; set; }
        public WebView2 WebView { get; set; }
    }
}
