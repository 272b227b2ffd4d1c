/*
 * Code-behind for the main VPN page, bound to the VPN view model taken from the dashboard's
 * selected view model. Three buttons switch the dashboard to the overview, region selection or VPN
 * settings view. The connect button disconnects or connects through VpnService, depending on its
 * Connected state. When the view model reports LottieDisplayable, the constructor starts a polling
 * loop that runs until the view unloads and signals the view model's LottieAnimationBlocker.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using RensaRix.Services;
using RensaRix.Shared;
using RensaRix.ViewModels;

namespace RensaRix.Views.Vpn
{
    /// <summary>
    /// Interaction logic for VPN.xaml
    /// </summary>
    public partial class VPN : UserControl
    {
        private RensaRix.ViewModels.Vpn.VPN viewModel;

        public VPN()
        {
            InitializeComponent();
            viewModel = Dashboard.Instance.SelectedViewModel as RensaRix.ViewModels.Vpn.VPN;
            DataContext = viewModel;

            if (viewModel.LottieDisplayable)
            {
                LottieAnimationCheck();
            }
        }
        
        private void ToOverviewButton_Click(object sender, RoutedEventArgs e)
        {
            Dashboard.Instance.CurrentView = DashboardViews.Overview;
        }

        private void RegionsButton_Click(object sender, RoutedEventArgs e)
        {
            Dashboard.Instance.CurrentView = DashboardViews.VPN_RegionSelection;
        }

        private void SettingsButton_OnClick(object sender, RoutedEventArgs e)
        {
            Dashboard.Instance.CurrentView = DashboardViews.VPN_Settings;
        }

        private async void VPN_Button_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button) sender;
            // The button stays disabled for the whole await and is re-enabled in finally whether
            // the call succeeds or throws, so clicks during a connect or disconnect are ignored.
            button.IsEnabled = false;

            if (VpnService.Instance.Connected)
            {
                try
                {
                    await VpnService.DisconnectFromVPN(userAction: true);
                }
                catch (Exception exception)
                {
                    // Failures are logged with a non-critical alert shown instead of being
                    // rethrown out of this async void handler.
                    Shared.Logger.Log(typeof(VPN), exception, isCriticalAlert: false, showAlert: true, writeToFile: null, callerMethod: 
                        "VPN_Button_Click");
                }
                finally
                {
                    button.IsEnabled = true;
                }
            }
            else
            {
                try
                {
                    await VpnService.ConnectToVPN();
                }
                catch (Exception exception)
                {
                    Shared.Logger.Log(typeof(VPN), exception, isCriticalAlert: false, showAlert: true, writeToFile: null, callerMethod: 
                        "VPN_Button_Click");
                }
                finally
                {
                    button.IsEnabled = true;
                }
            }
        }

        private async void LottieAnimationCheck()
        {
            // the check lasts as long as this view: a view left behind stops it
            bool unloaded = false;
            Unloaded += (sender, e) => unloaded = true;
            while (!unloaded)
            {
                // The blocker is set whenever the animation is not playing or its RepeatCount
                // equals -1.
                if (!lottieView.IsPlaying || lottieView.RepeatCount == -1)
                {
                    viewModel.LottieAnimationBlocker.Set();
                }
                
                // The unloaded flag is read only after each 2000 ms delay, so the loop stops
                // within about two seconds of the view unloading.
                await Task.Delay(2000);
            }
        }
    }
}
