/*
 * Builds the VPN port choice: one "last successful" entry followed by one entry for each port in
 * VpnService.AvailablePorts. The chosen entry's mode and port are written to SettingsService. If
 * the VPN is connected and the choice differs, the user is asked to reconnect, and the change is
 * kept only on OK. RectifyPortSettings rebuilds the same list without an instance to bring the
 * stored values back onto a current choice.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RensaRix.Services;
using static RensaRix.Services.ApiService;
using static RensaRix.Shared.Utilities;
using static RensaRix.Views.Settings.VpnSettings;

namespace RensaRix.Settings
{
    /// <summary>
    /// A list item that carries a mode and a port; the "last successful" entry uses port -1.
    /// </summary>
    public class VpnPortSettingBox : ListBoxItem
    {
        public readonly DefaultPort _Setting;
        public readonly int Port;

        public VpnPortSettingBox(string title, DefaultPort setting, int port)
        {
            Content = title;
            _Setting = setting;
            Port = port;
            HorizontalContentAlignment = HorizontalAlignment.Left;
            VerticalContentAlignment = VerticalAlignment.Center;
        }
    }

    internal class DefaultPortSetting : ISettingsComponent
    {
        public string Title => "Default Port";
        public string Description => "Changing the port used to connect to the VPN can help increase reliability.";

        public SubscriptionServices RequiredSubscriptionServices => SubscriptionServices.VPN;

        private readonly List<VpnPortSettingBox> _Items = new()
        {
        };

        public DefaultPortSetting()
        {
            _Items.Add(new VpnPortSettingBox("Last successful port (Recommended)", DefaultPort.LastSuccessful, -1));
            // Entry order: index 0 is "last successful", followed by AvailablePorts in their own
            // order.
            VpnService.AvailablePorts.ForEach(port => _Items.Add(new VpnPortSettingBox(port.ToString(), DefaultPort.Custom, port)));
        }

        /// <summary>
        /// Matches the stored VpnPort against the ports only, whatever DefaultPort holds. Example:
        /// with AvailablePorts [443, 1194] and VpnPort 8080, no match gives -1, which falls back to
        /// index 0, so DefaultPort becomes LastSuccessful and VpnPort -1. With VpnPort 1194 the
        /// mode becomes Custom.
        /// </summary>
        public static void RectifyPortSettings()
        {

            var shadow_list = new List<VpnPortSettingBox>
            {
                new VpnPortSettingBox("Last successful port (Recommended)", DefaultPort.LastSuccessful, -1)
            };
            VpnService.AvailablePorts.ForEach(port => shadow_list.Add(new VpnPortSettingBox(port.ToString(), DefaultPort.Custom, port)));

            var SelectedIndex = shadow_list.FindIndex(elm => elm.Port == SettingsService.Instance.VpnPort);
            SelectedIndex = SelectedIndex == -1 ? 0 : SelectedIndex;
            VpnPortSettingBox SelectedSetting = shadow_list[SelectedIndex];
            SettingsService.Instance.DefaultPort = SelectedSetting._Setting;
            SettingsService.Instance.VpnPort = SelectedSetting.Port;

            // A stored LastSuccessfulPort that is not in AvailablePorts is replaced by the first
            // available port.
            if (!VpnService.AvailablePorts.Contains(SettingsService.Instance.LastSuccessfulPort))
            {
                SettingsService.Instance.LastSuccessfulPort = VpnService.AvailablePorts[0];
            }
        }

        public UIElement Render()
        {
            // Container
            var Container = new Border
            {
                Background = System.Windows.Media.Brushes.White,
                BorderThickness = new Thickness(0, 0, 0, 0),
                BorderBrush = System.Windows.Media.Brushes.Transparent,
                CornerRadius = new CornerRadius(18, 18, 18, 18),
                Margin = new Thickness(0, 0, 0, 0),
            };

            // Content
            var Content = new StackPanel
            {
                Orientation = Orientation.Vertical
            };

            // Title
            Content.Children.Add(new TextBlock
            {
                Text = this.Description,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#787E8D")),
                Margin = new Thickness(22, 20, 20, 11),
                Padding = new Thickness(0, 0, 0, 0),
                FontWeight = FontWeight.FromOpenTypeWeight(400),
                FontSize = 13
            });

            // Get Index of the selected element
            var SelectedIndex = _Items.FindIndex(elm => SettingsService.Instance.DefaultPort == DefaultPort.Custom && elm.Port == SettingsService.Instance.VpnPort);
            // The lookup only matches when DefaultPort is Custom. A LastSuccessful setting, or a
            // port no longer offered, therefore selects entry 0.
            if (SelectedIndex == -1)
            {
                SelectedIndex = 0;
            }

            // ListBox options
            var Selection = new ListBox()
            {
                ItemsSource = _Items,
                SelectedIndex = SelectedIndex,
                BorderThickness = new Thickness(0, 0, 0, 0),
                Background = System.Windows.Media.Brushes.Transparent,
                Margin = new Thickness(20, 0, 20, 16),
            };
            // Attached after SelectedIndex is set, so building the list does not run the handler.
            Selection.SelectionChanged += Select_SelectionChanged;
            Content.Children.Add(Selection);

            // Return Content
            Container.Child = Content;
            return Container;
        }

        private async void Select_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Derives the previous choice from the stored settings in the same way Render does.
            // The settings are only written after this point.
            var PreviousIndex = _Items.FindIndex(elm => SettingsService.Instance.DefaultPort == DefaultPort.Custom && elm.Port == SettingsService.Instance.VpnPort);
            if (PreviousIndex == -1)
            {
                PreviousIndex = 0;
            }
            var changed = PreviousIndex != ((ListBox)sender).SelectedIndex;

            // Confirmation is needed only when the VPN is connected and the choice differs.
            // Otherwise the choice is stored straight away.
            if (VpnService.Instance.Connected && changed)
            {
                var Choice = MessageBox.Show("To apply the updated setting, a VPN reconnection is necessary. Would you like to reconnect now?", "Default Port", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (Choice == MessageBoxResult.OK)
                {
                    VpnPortSettingBox SelectedSetting = _Items[((ListBox)sender).SelectedIndex];
                    SettingsService.Instance.DefaultPort = SelectedSetting._Setting;
                    SettingsService.Instance.VpnPort = SelectedSetting.Port;

                    // The settings are saved first so the reconnection uses the new port, and the
                    // 500 ms pause separates the disconnect from the connect.
                    await VpnService.DisconnectFromVPN(true);
                    await Task.Delay(500);
                    await VpnService.ConnectToVPN();
                }
                else
                {
                    ((ListBox)sender).SelectedIndex = PreviousIndex;
                }
            }
            else
            {
                // Also reached when Cancel resets SelectedIndex. That reset raises
                // SelectionChanged again, the index now equals PreviousIndex, and this branch
                // rewrites the values already stored without a second prompt.
                VpnPortSettingBox SelectedSetting = _Items[((ListBox)sender).SelectedIndex];
                SettingsService.Instance.DefaultPort = SelectedSetting._Setting;
                SettingsService.Instance.VpnPort = SelectedSetting.Port;
            }
        }
    }
}
