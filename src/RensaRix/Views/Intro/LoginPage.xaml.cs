/*
 * Signs the user in with an email and password, then hands control to the main window on success.
 * On failure it shows one of two messages, chosen by a follow-up internet check. The password
 * lives in two controls: a masked PasswordField and a plain-text PlainPasswordField that the
 * show/hide checkbox swaps between. Key handlers on the plain field copy its text into
 * PasswordField, so PasswordField.Password is the value that both the login call and the
 * button-style check read. Every key event in the three fields recomputes the login button's look,
 * and Enter in any field runs the same path as clicking the button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using RensaRix.ViewModels.Intro;

using RensaRix.Shared;
using RensaRix.Services;

namespace RensaRix.Views.Intro
{
    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    public partial class LoginPage : Page
    {
        /// <summary>
        /// Used to switch pages and to report a successful login.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// Set as DataContext; its PasswordIsVisible flag decides which password field the
        /// show/hide handler reveals.
        /// </summary>
        private Login viewModel;

        public LoginPage(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;

            viewModel = new Login();
            DataContext = viewModel;

            // Gives the button its correct look when the page first appears, before any key has
            // been typed.
            Loaded += (_, _) =>
            {
                SetupLoginButton();
            };
        }

        private async void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.Log(typeof(LoginPage), "Attempting to login", toDebug: !Utilities.Debug, callerMemberName: nameof(LoginButton_Click));

            // Only emptiness is checked here, so a non-empty but malformed email still reaches the
            // API.
            if (EmailField.Text.Length > 0 && PasswordField.Password.Length > 0)
            {
                var login_result = await ApiService.Instance.Login(EmailField.Text, PasswordField.Password);

                Logger.Log(typeof(LoginPage), $"login result {login_result}", toDebug: !Utilities.Debug, callerMemberName: nameof(LoginButton_Click));

                // A false result alone cannot tell bad credentials from a lost connection, so
                // connectivity is queried only in the failure case to pick the message.
                if(login_result)
                {
                    await mainWindow.HandleLoginSucceeded();
                } 
                else if(await ApiService.Instance.ClientHasInternet())
                {
                    MessageBox.Show("Email or password is incorrect.", "Login Error", MessageBoxButton.OK, MessageBoxImage.Information);
                } 
                else
                {
                    MessageBox.Show("No internet connection.", "Login Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            else
            {
                MessageBox.Show("You are missing either email or password.", "Login Error");
            }

            // Whatever the outcome, focus goes back to whichever password field is visible, with
            // the caret at the end of the plain text so the user can keep typing.
            if (PlainPasswordField.Visibility == Visibility.Visible)
            {
                PlainPasswordField.Focus();
                PlainPasswordField.CaretIndex = PlainPasswordField.Text.Length;
            }
            else
            {
                PasswordField.Focus();
            }
        }

        private void EmailField_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter reuses the click handler; it is not awaited, so the style update below
                // runs at once.
                LoginButton_Click(sender, e);
            }

            SelectLoginButtonStyle();
        }

        private void EmailField_KeyUp(object sender, KeyEventArgs e)
        {
            SelectLoginButtonStyle();
        }

        private void PasswordField_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                LoginButton_Click(sender, e);
            }

            SelectLoginButtonStyle();
        }

        private void PasswordField_KeyUp(object sender, KeyEventArgs e)
        {
            SelectLoginButtonStyle();
        }

        private void PlainPasswordField_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyDown fires before the pressed key's character reaches the TextBox, so this copy
            // holds the text as it was before the key; the KeyUp copy picks up the new character.
            PasswordField.Password = PlainPasswordField.Text;

            if (e.Key == Key.Enter)
            {
                LoginButton_Click(sender, e);
            }

            SelectLoginButtonStyle();
        }

        private void PlainPasswordField_KeyUp(object sender, KeyEventArgs e)
        {
            PasswordField.Password = PlainPasswordField.Text;

            SelectLoginButtonStyle();
        }

        private async void ForgotPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.SwitchPageTo(MainWindow.PageType.ResetPasswordPage);
        }

        /// <summary>
        /// Showing copies the masked text into the plain field so nothing typed is lost. Hiding
        /// needs no copy because the plain field's key handlers have kept PasswordField in sync.
        /// </summary>
        private void PasswordShowHideCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.PasswordIsVisible)
            {
                PasswordField.Visibility = Visibility.Collapsed;
                PlainPasswordField.Visibility = Visibility.Visible;

                PlainPasswordField.Text = PasswordField.Password;

                PlainPasswordField.Focus();
                PlainPasswordField.CaretIndex = PlainPasswordField.Text.Length;
            }
            else
            {
                PasswordField.Visibility = Visibility.Visible;
                PlainPasswordField.Visibility = Visibility.Collapsed;

                PasswordField.Focus();
            }
        }

        private void PasswordShowHideImg_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover brightens the icon from the resting 0.5 set on mouse leave.
            PasswordVisibilityIcon.Opacity = 0.8;
        }

        private void PasswordShowHideImg_MouseLeave(object sender, MouseEventArgs e)
        {
            PasswordVisibilityIcon.Opacity = 0.5;
        }

        /// <summary>
        /// Only the visuals change, using the button style and the label brush from page resources;
        /// the button stays clickable either way. Login counts as allowed only when
        /// Utilities.IsEmailValid accepts the email and the password is non-empty.
        /// </summary>
        private void SelectLoginButtonStyle()
        {
            var isEmailValid = Utilities.IsEmailValid(EmailField.Text);
            var isPasswordValid = PasswordField.Password.Length > 0;

            var loginIsAllowed = isEmailValid && isPasswordValid;

            LoginButton.Style = loginIsAllowed ? Resources["LoginButtonStyle"] as System.Windows.Style : Resources["LoginButtonDisabledStyle"] as System.Windows.Style;
            LoginButtonLabel.Foreground = loginIsAllowed ? Resources["LoginButtonTextColor"] as SolidColorBrush : Resources["LoginButtonDisabledTextColor"] as SolidColorBrush;
        }

        private void SetupLoginButton()
        {
            SelectLoginButtonStyle();
        } 

        private void SignUpButton_Click(object sender, RoutedEventArgs e)
        {
            // UseShellExecute lets the shell open the address in the default browser instead of
            // treating it as an executable.
            var psi = new System.Diagnostics.ProcessStartInfo()
            {
                FileName = @"https://vpn-provider.example/pricing",
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);
        }
    }
}
