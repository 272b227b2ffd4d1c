/*
 * Runs a two-state password-reset flow tracked by pre_request_sent. In the form state the page
 * asks for an email and the button sends ApiService.Instance.ForgotPassword. A successful send
 * flips the flag and relabels the page as a confirmation, where the same button returns to the
 * login page. Every Loaded event restores the form state, and key events keep the confirm button's
 * style in step with email validity.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RensaRix.Shared;
using RensaRix.Services;

namespace RensaRix.Views.Intro
{
    /// <summary>
    /// Interaction logic for ResetPasswordPage.xaml
    /// </summary>
    public partial class ResetPasswordPage : Page
    {
        private MainWindow mainWindow;
        /// <summary>
        /// True while no reset email has been sent successfully, so the confirm button sends a
        /// request rather than navigating.
        /// </summary>
        private bool pre_request_sent = true;

        public ResetPasswordPage(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;

            Loaded += (_, _) =>
            {
                SetupConfirmationButton();
            };
        }

        private void SetupConfirmationButton()
        {
            // Resetting the flag together with the texts keeps the page state and the button
            // behaviour matched each time the page loads.
            pre_request_sent = true;

            PageTitle.Text = "Reset password";
            DescriptionText.Text = "Confirm your email address and we will send instructions to reset your password";
            EmailLabel.Visibility = Visibility.Visible;
            EmailField.Visibility = Visibility.Visible;
            ConfirmEmailButton.Content = "Continue";

            SelectConfirmButtonStyle();
        }

        private void SelectConfirmButtonStyle()
        {
            var isEmailValid = Utilities.IsEmailValid(EmailField.Text);
            ConfirmEmailButton.Style = isEmailValid ? Resources["ConfirmButtonStyle"] as System.Windows.Style : Resources["ConfirmButtonDisabledStyle"] as System.Windows.Style;
        }

        private void EmailField_KeyDownUp(object sender, KeyEventArgs e)
        {
            SelectConfirmButtonStyle();
        }

        private async void ConfirmEmailButton_Click(object sender, RoutedEventArgs e)
        {
            // The disabled style is only visual, so this branch runs on any click in the form
            // state.
            if (pre_request_sent)
            {
                var result = await ApiService.Instance.ForgotPassword(EmailField.Text);

                // The result is a nullable bool; null and false are both treated as failure, which
                // clears the email and keeps the form state.
                if (result != null && result.Value)
                {
                    pre_request_sent = false;

                    PageTitle.Text = "We've sent a request to your email address.";
                    DescriptionText.Text = "Open the email: " + EmailField.Text + " to confirm you’re really you. Can’t find it? Try spam folder or another tabs.";
                    // Hidden rather than Collapsed keeps the space these controls occupy, so the
                    // layout does not shift.
                    EmailLabel.Visibility = Visibility.Hidden;
                    EmailField.Visibility = Visibility.Hidden;
                    ConfirmEmailButton.Content = "Back to Login";
                }
                else
                {
                    EmailField.Text = string.Empty;

                    System.Windows.MessageBox.Show("Something went wrong while sending an email to this address. Please try again.", "Forgot Password", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                mainWindow.SwitchPageTo(MainWindow.PageType.LoginPage);
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            mainWindow.SwitchPageTo(MainWindow.PageType.LoginPage);
        }
    }
}
