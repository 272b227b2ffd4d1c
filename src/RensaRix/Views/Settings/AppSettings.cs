/*
 * Code-behind for the app settings page, which shows either a list of setting components or a
 * single sub page inside the same stack panel. The constructor builds three SettingBaseComponent
 * entries and renders them as a list. The public RenderSubPage replaces the list with one
 * component and records that component in SubPage. The back button reads SubPage to decide whether
 * to restore the list or leave for the dashboard overview. A hidden button counts clicks and
 * switches the update channel to Alpha.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RensaRix.Services;
using RensaRix.Settings;
using RensaRix.ViewModels;
using RensaRix.ViewModels.Settings;

namespace RensaRix.Views.Settings
{
    /// <summary>
    /// Interaction logic for AppSettings.xaml
    /// </summary>
    public partial class AppSettings : ISettingsSubPageHandler
    {
        private readonly List<SettingBaseComponent> _settingComponents = new();
        private RensaRix.ViewModels.Settings.AppSettings viewModel;
        /// <summary>
        /// SubPage is non-null only while a sub page is shown, and BackButton_Clicked relies on
        /// that.
        /// </summary>
        private ISettingsComponent? SubPage;

        private int alpha_clicks;

        public AppSettings()
        {
            InitializeComponent();
            alpha_clicks = 0;
            viewModel = Dashboard.Instance.SelectedViewModel as RensaRix.ViewModels.Settings.AppSettings;
            DataContext = viewModel;
            
            _settingComponents.Add(new SettingBaseComponent(new AutoStartSetting(), null));
            _settingComponents.Add(new SettingBaseComponent(new HideToTraySetting(), null));
            _settingComponents.Add(new SettingBaseComponent(new CheckForUpdatesSetting(), null));

            RenderSettingList();
        }

        private void BackButton_Clicked(object sender, RoutedEventArgs e)
        {
            if (SubPage != null)
            {
                RenderSettingList();
                SubPage = null;
                SettingsPageTitle.Text = "App Settings";
                return;
            }
            
            Dashboard.Instance.CurrentView = DashboardViews.Overview;
        }

        private void ChannelEasterEggButton_Clicked(object sender, RoutedEventArgs e)
        {
            alpha_clicks++;
            // On the fifth click the channel is set and the count resets, so five more clicks are
            // needed to set it again.
            if (alpha_clicks >= 5)
            {
                SettingsService.Instance.UpdateChannel = ApiService.Channel.Alpha;
                alpha_clicks = 0;
            }
        }

        private void RenderSettingList()
        {
            SettingsStackPanel.Children.Clear();
            _settingComponents.ForEach(component => SettingsStackPanel.Children.Add(component.Render()));
            SettingsStackPanel.InvalidateVisual();
        }

        public void RenderSubPage(ISettingsComponent component)
        {
            SettingsStackPanel.Children.Clear();
            SettingsStackPanel.Children.Add(component.Render());
            SettingsPageTitle.Text = component.Title;
            SubPage = component;
        }
    }
}
