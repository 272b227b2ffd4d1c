using System.ComponentModel;
using System.Windows;

using RensaRix.Services;
using RensaRix.Settings;
using RensaRix.Shared;

namespace RensaRix
{
    public partial class MainWindow : Window
    {
        public enum PageType
        {
            SplashScreen,
            LoginPage,
            ResetPasswordPage,
            Dashboard
        }

        private System.Windows.Forms.NotifyIcon trayIcon;
        private bool exiting;

        public MainWindow()
        {
            InitializeComponent();

            if (!RensaRix.Properties.Settings.Default.SettingsImportAttempted)
            {
                XMLParser.ImportVersion4Settings();
                XMLParser.TransferVersion5Settings();
                DefaultPortSetting.RectifyPortSettings();
                RensaRix.Properties.Settings.Default.SettingsImportAttempted = true;
                RensaRix.Properties.Settings.Default.Save();
            }

            // the pages are never gone back to
            PageFrame.Navigated += (_, _) => PageFrame.RemoveBackEntry();
            SwitchPageTo(PageType.SplashScreen);

            Loaded += async (_, _) =>
            {
                if (await ApiService.Instance.RestoreLogin())
                    await HandleLoginSucceeded();
                else
                    SwitchPageTo(PageType.LoginPage);
            };
        }

        public void SwitchPageTo(PageType page)
        {
            PageFrame.Navigate(page switch
            {
                PageType.SplashScreen => new Views.Intro.SplashScreen(this),
                PageType.LoginPage => new Views.Intro.LoginPage(this),
                PageType.ResetPasswordPage => new Views.Intro.ResetPasswordPage(this),
                _ => new Views.DashboardView()
            });
        }

        public async Task HandleLoginSucceeded()
        {
            await ApiService.Instance.LoadSubscription();
            await ApiService.Instance.CurrentIp();
            await VpnService.Instance.ReloadServers();
            SwitchPageTo(PageType.Dashboard);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!exiting && SettingsService.Instance.HideToTray)
            {
                e.Cancel = true;
                Hide();
                trayIcon ??= CreateTrayIcon();
                trayIcon.Visible = true;
            }
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            trayIcon?.Dispose();
            base.OnClosed(e);
        }

        private System.Windows.Forms.NotifyIcon CreateTrayIcon()
        {
            var icon = new System.Windows.Forms.NotifyIcon
            {
                Icon = System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath),
                Text = "RensaRix",
                ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(),
            };
            icon.ContextMenuStrip.Items.Add("Open", null, (_, _) => ShowFromTray());
            icon.ContextMenuStrip.Items.Add("Exit", null, (_, _) => { exiting = true; Close(); });
            icon.DoubleClick += (_, _) => ShowFromTray();
            return icon;
        }

        private void ShowFromTray()
        {
            trayIcon.Visible = false;
            Show();
            WindowState = WindowState.Normal;
            Activate();
        }
    }
}
