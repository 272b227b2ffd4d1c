/*
 * Shows VPN settings as a vertical list of components, each wrapped in SettingBaseComponent and
 * rendered into SettingsStackPanel. Components built with this page as a second argument receive
 * it as an ISettingsSubPageHandler; RenderSubPage swaps the list for a single component's view and
 * records it in SubPage. Back leaves a sub-page for the list, or otherwise switches the dashboard
 * to the VPN view. The view model is taken from Dashboard.Instance.SelectedViewModel, so a
 * VpnSettings view model must be selected before this control is constructed; otherwise the cast
 * gives null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


using RensaRix.ViewModels;
using RensaRix.ViewModels.Settings;
using RensaRix.Settings;

namespace RensaRix.Views.Settings
{
    public partial class VpnSettings : UserControl, ISettingsSubPageHandler
    {
        /// <summary>
        /// Fully qualified because this view class shares its name with the view model.
        /// </summary>
        private RensaRix.ViewModels.Settings.VpnSettings viewModel;
        /// <summary>
        /// Static and overwritten by every constructed instance, so it holds the resources of the
        /// most recent one.
        /// </summary>
        public static ResourceDictionary StyleResources;
        /// <summary>
        /// Insertion order below is the on-screen order of the settings list.
        /// </summary>
        private readonly List<SettingBaseComponent> _settingComponents = new List<SettingBaseComponent>();
        /// <summary>
        /// Null means the list is showing; non-null means a sub-page is open.
        /// </summary>
        private ISettingsComponent? SubPage = null;

        /// <summary>
        /// Kept as a field so RemoveNetwork_Clicked can forward to this same instance.
        /// </summary>
        private ConnectAutomaticallySetting connectAutomaticallySetting;

        public VpnSettings()
        {
            InitializeComponent();

            viewModel = ViewModels.Dashboard.Instance.SelectedViewModel as ViewModels.Settings.VpnSettings;
            DataContext = viewModel;

            StyleResources = Resources;

            connectAutomaticallySetting = new ConnectAutomaticallySetting();

            _settingComponents.Add(new SettingBaseComponent(new IPv6Protection()));
            _settingComponents.Add(new SettingBaseComponent(new KillSwitch()));
            _settingComponents.Add(new SettingBaseComponent(connectAutomaticallySetting, this));
            _settingComponents.Add(new SettingBaseComponent(new AdsMalwareSetting(), this));
            _settingComponents.Add(new SettingBaseComponent(new LocalNetworkAccessSetting()));
            _settingComponents.Add(new SettingBaseComponent(new StateSelectionSetting()));
            _settingComponents.Add(new SettingBaseComponent(new RegenerateKeysSetting(), this));
            _settingComponents.Add(new SettingBaseComponent(new DefaultPortSetting(), this));
            RenderSettingList();
        }

        private void BackButton_Clicked(object sender, RoutedEventArgs e)
        {
            if (SubPage != null)
            {
                // The list is rendered again before SubPage is cleared and the title restored,
                // putting the page back in its list state.
                RenderSettingList();
                SubPage = null;
                SettingsPageTitle.Text = "VPN Settings";
            } else
            {
                ViewModels.Dashboard.Instance.CurrentView = DashboardViews.VPN;
            }
        }

        private void RemoveNetwork_Clicked(object sender, RoutedEventArgs e)
        {
            connectAutomaticallySetting.RemoveNetwork(sender, e);
        }

        private void RenderSettingList()
        {
            // Clearing first keeps repeated renders from piling up duplicate rows.
            SettingsStackPanel.Children.Clear();

            _settingComponents.ForEach(component =>
            {
                SettingsStackPanel.Children.Add(component.Render());
            });

            SettingsStackPanel.InvalidateVisual();
        }

        /// <summary>
        /// Replaces the whole list with one component and takes the page title from it; storing it
        /// in SubPage is what makes Back return to the list.
        /// </summary>
        public void RenderSubPage(ISettingsComponent component)
        {
            SettingsStackPanel.Children.Clear();

            SettingsStackPanel.Children.Add(component.Render());

            SettingsPageTitle.Text = component.Title;

            SubPage = component;
        }
    }
}
