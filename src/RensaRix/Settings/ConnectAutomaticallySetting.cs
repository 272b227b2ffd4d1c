/*
 * Builds the VPN settings panel for choosing when the app connects on its own and for keeping a
 * list of trusted networks, plus two value converters used by bindings. The panel class keeps four
 * fixed mode choices, writes the chosen mode to SettingsService and sends it through
 * CommunicationService. It shows the trusted list and an add button through bindings to its own
 * properties. Adding or removing a network edits the list, assigns it back to
 * SettingsService.Instance.TrustedNetworks and raises change notices, so the list and the button's
 * visibility are read again. A change of the current IP raises notices for the properties that
 * depend on the current network name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using RensaRix.Services;
using static RensaRix.Services.ApiService;
using static RensaRix.Shared.Utilities;
using static RensaRix.Views.Settings.VpnSettings;

namespace RensaRix.Settings
{
    internal class ConnectAutomaticallySetting : ViewModels.BaseViewModel, ISettingsComponent
    {
        public string Title => "Connect Automatically";
        public string Description => "Re-connect to our servers automatically if your network changes.";
        /// <summary>
        /// Starts with the same text as Description. Render replaces it with the text of the
        /// selected mode, and a selection change replaces it again through the property so the
        /// bound TextBlock updates.
        /// </summary>
        private string _InnerDescription = "Re-connect to our servers automatically if your network changes.";
        public string InnerDescription
        {
            get => _InnerDescription;
            set
            {
                _InnerDescription = value;
                OnPropertyChanged("InnerDescription");
            }
        }

        public SubscriptionServices RequiredSubscriptionServices => SubscriptionServices.VPN;

        /// <summary>
        /// The constructor fills this with four entries, and their order is the ListBox order. The
        /// index lookups in Render and in the selection handler rely on that order.
        /// </summary>
        private readonly List<ConnectAutomaticallySettingBox> _Items = new()
        { };
        /// <summary>
        /// Set once in the constructor from TrustedNetworkCollection. RemoveNetwork and the add
        /// handler edit this field and then assign it back to the settings service.
        /// </summary>
        private List<TrustedNetwork> _TrustedNetworkCollection;
        public List<TrustedNetwork> TrustedNetworkCollection
        {
            get
            {
                // Creates an empty list in the settings service when none is stored, so callers
                // such as Any and FindIndex never get null from this property.
                if (SettingsService.Instance.TrustedNetworks == null)
                {
                    SettingsService.Instance.TrustedNetworks = new();
                }
                return SettingsService.Instance.TrustedNetworks;
            }
            set
            {
                SettingsService.Instance.TrustedNetworks = value;
                OnPropertyChanged("TrustedNetworkCollection");
            }
        }
        public string CurrentNetworkText
        {
            get
            {
                return "Trust \"" + InfoService.Instance.NetworkName + "\"";
            }
        }
        /// <summary>
        /// Decides whether the add button shows. It is false while the network name is still the
        /// "Identifying..." placeholder, and otherwise true only when no trusted entry has the same
        /// name. Example: with the name "Home" and a trusted entry named "Home", the result is
        /// false and the button is collapsed.
        /// </summary>
        public bool IsCurrentNetworkUntrusted
        {
            get
            {
                if (InfoService.Instance.NetworkName == "Identifying...")
                {
                    return false;
                }
                return !TrustedNetworkCollection.Any(trustedNetwork => trustedNetwork.NetworkName == InfoService.Instance.NetworkName);
            }
        }
        private Button AddTrustedNetworkButton;

        public ConnectAutomaticallySetting()
        {
            // Reading the property here makes sure the settings list exists before the field takes
            // it.
            _TrustedNetworkCollection = TrustedNetworkCollection;
            _Items.Add(new ConnectAutomaticallySettingBox(
                "Off (Connect Manually)",
                ConnectAutomatically.Off,
                "Never connect automatically, you must toggle the power button to connect to our servers manually."));
            _Items.Add(new ConnectAutomaticallySettingBox(
                "On Wireless Networks",
                ConnectAutomatically.OnWirelessNetwork,
                "Automatically connect on wireless networks only, and ignore hardwired(Ethernet) networks."));
            _Items.Add(new ConnectAutomaticallySettingBox(
                "On Untrusted Networks",
                ConnectAutomatically.OnUntrustedNetworks,
                "Automatically connect to networks that have not been added to your Trusted networks."));
            _Items.Add(new ConnectAutomaticallySettingBox(
                "Always (Wi-Fi + Wired)",
                ConnectAutomatically.Always,
                "Always connect automatically, including both wireless and hardwired networks."));

            // Lets OnCurrentIpChanged refresh the network-name text and the add button whenever
            // the current IP changes.
            ApiService.Instance.CurrentIpChanged += OnCurrentIpChanged;
        }

        public UIElement Render()
        {
            // Container
            var Container = new Border()
            {
                Background = Brushes.White,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0, 0, 0, 0),
                CornerRadius = new CornerRadius(18, 18, 18, 18),
                Margin = new Thickness(0, 0, 0, 0),
                Height = 570
            };

            // Content
            var Content = new StackPanel
            {
                Orientation = Orientation.Vertical
            };

            // Get Index of the selected element
            var SelectedIndex = _Items.FindIndex(elm => elm._Setting == SettingsService.Instance.ConnectOn);
            // ConnectOn must equal one of the four modes added in the constructor for the index
            // found above to be usable. The field is set without a change notice because the
            // binding on TitleText is created below and reads the value at that point.
            _InnerDescription = _Items[SelectedIndex].Description;

            // Title
            var TitleText = new TextBlock()
            {
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#787E8D")),
                Margin = new Thickness(22, 20, 20, 11),
                Padding = new Thickness(0, 0, 0, 0),
                FontWeight = FontWeight.FromOpenTypeWeight(400),
                FontSize = 13
            };
            // OneWay binding, so the text follows later selection changes made through the
            // InnerDescription setter.
            _ = TitleText.SetBinding(TextBlock.TextProperty, new Binding("InnerDescription") { Source = this, Mode = BindingMode.OneWay });
            _ = Content.Children.Add(TitleText);

            // ListBox options
            var Select = new ListBox
            {
                ItemsSource = _Items,
                SelectedIndex = SelectedIndex,
                BorderThickness = new Thickness(0, 0, 0, 0),
                Background = Brushes.Transparent,
                Margin = new Thickness(20, 0, 20, 16),
            };
            // The handler is attached after SelectedIndex is set in the initializer, so the
            // initial selection does not save anything or send a command.
            Select.SelectionChanged += Select_SelectionChanged;
            _ = Content.Children.Add(Select);

            // Trusted Networks
            _ = Content.Children.Add(new TextBlock
            {
                Text = "Trusted Networks",
                Margin = new Thickness(22, 14, 0, 0),
                FontSize = 13,
                FontWeight = FontWeights.Normal,
                Foreground = Application.Current.FindResource("Raven") as SolidColorBrush,
            });

            // MaxHeight 180 caps the trusted list; longer lists scroll vertically.
            var ListScroll = new ScrollViewer
            {
                Margin = new Thickness(23, 16, 20, 0),
                MaxHeight = 180,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Top,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
                VerticalScrollBarVisibility = ScrollBarVisibility.Visible,
                PanningMode = PanningMode.VerticalOnly,
                PanningDeceleration = 0.005,
                PanningRatio = 1,
                CanContentScroll = true,
                Background = Brushes.Transparent,
                Style = Application.Current.FindResource("SlimScrollViewer") as Style
            };
            // The trusted-network list and its scroll area are added only when StyleResources is
            // available. The heading above and the add button below are added either way.
            if (StyleResources != null)
            {
                ItemsControl trustedNetworksList = new()
                {
                    Style = StyleResources["TrustedNetworksItemsControlStyle"] as Style,
                    Width = 635,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    VerticalContentAlignment = VerticalAlignment.Top,
                };
                // Bound to TrustedNetworkCollection, so the notices raised by RemoveNetwork and
                // the add handler make the list read the property again.
                _ = trustedNetworksList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("TrustedNetworkCollection") { Source = this, Mode = BindingMode.OneWay });
                ListScroll.Content = trustedNetworksList;
                _ = Content.Children.Add(ListScroll);
            }

            var _TrustedNetworkButton = new Button
            {
                Style = (Style)Application.Current.FindResource("BaseInvisibleButtonStyle"),
                Margin = new Thickness(22, 18, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                }
            };

            // A 14 by 14 plus icon drawn from path data, placed to the left of the button text.
            _ = ((StackPanel)_TrustedNetworkButton.Content).Children.Add(new Path
            {
                Data = Geometry.Parse("M13.3 6.3H7.70004V0.699957C7.70004 0.313641 7.3864 0 6.99996 0C6.61364 0 6.3 0.313641 6.3 0.699957V6.3H0.699957C0.313641 6.3 0 6.61364 0 6.99996C0 7.3864 0.313641 7.70004 0.699957 7.70004H6.3V13.3C6.3 13.6864 6.61364 14 6.99996 14C7.3864 14 7.70004 13.6864 7.70004 13.3V7.70004H13.3C13.6864 7.70004 14 7.3864 14 6.99996C14 6.61364 13.6864 6.3 13.3 6.3Z"),
                Fill = Application.Current.FindResource("Cornflower") as SolidColorBrush,
                Width = 14,
                Height = 14
            });

            var _TrustedNetworkButtonText = new TextBlock
            {
                Margin = new Thickness(8, 0, 0, 0),
                FontWeight = FontWeights.Normal,
                FontSize = 14,
                Foreground = Application.Current.FindResource("Cornflower") as SolidColorBrush,
            };
            // The text reads Trust "<network name>" and updates when OnCurrentIpChanged raises
            // CurrentNetworkText.
            _ = _TrustedNetworkButtonText.SetBinding(TextBlock.TextProperty, new Binding("CurrentNetworkText") { Source = this, Mode = BindingMode.OneWay });
            _ = ((StackPanel)_TrustedNetworkButton.Content).Children.Add(_TrustedNetworkButtonText);
            AddTrustedNetworkButton = _TrustedNetworkButton;
            // BooleanToVisibilityConverter maps true to Visible and false to Collapsed. The button
            // therefore disappears once the current network is trusted or while it is still being
            // identified.
            _ = AddTrustedNetworkButton.SetBinding(UIElement.VisibilityProperty, new Binding("IsCurrentNetworkUntrusted")
            {
                Source = this,
                Mode = BindingMode.OneWay,
                Converter = new BooleanToVisibilityConverter()
            });
            AddTrustedNetworkButton.Click += AddTrustedNetworkButton_Click;
            _ = Content.Children.Add(AddTrustedNetworkButton);

            // Return Content
            Container.Child = Content;
            return Container;
        }

        /// <summary>
        /// Public handler attached elsewhere. It takes the TrustedNetwork from the DataContext of
        /// the element that raised the event and removes the first entry with the same NetworkName.
        /// The match goes by name, not by object identity.
        /// </summary>
        public void RemoveNetwork(object sender, RoutedEventArgs e)
        {
            // From button get StackPanel, then get TrustedNetwork bind with it
            TrustedNetwork? selectedNetwork = (TrustedNetwork)(e.OriginalSource as FrameworkElement).DataContext;
            _TrustedNetworkCollection.RemoveAt(_TrustedNetworkCollection.FindIndex(network => network.NetworkName == selectedNetwork.NetworkName));
            // Assigning the edited list back and raising both notices refreshes the list. It also
            // lets the add button reappear when the removed network is the current one.
            SettingsService.Instance.TrustedNetworks = _TrustedNetworkCollection;
            OnPropertyChanged("TrustedNetworkCollection");
            OnPropertyChanged("IsCurrentNetworkUntrusted");
        }

        /// <summary>
        /// Adds the current network at most once: nothing is added while the name is
        /// "Identifying..." or when an entry with that name already exists. Example: with the
        /// current name "Cafe" and a list holding "Home", a "Cafe" entry with the type from
        /// GetConnectedNetworkType is appended and the button hides.
        /// </summary>
        private void AddTrustedNetworkButton_Click(object sender, RoutedEventArgs e)
        {
            if (InfoService.Instance.NetworkName != "Identifying...")
            {
                if (!_TrustedNetworkCollection.Select(n => n.NetworkName).Contains(InfoService.Instance.NetworkName))
                {
                    _TrustedNetworkCollection.Add(new TrustedNetwork(InfoService.Instance.NetworkName, GetConnectedNetworkType()));
                }
            }
            // Runs even when nothing was added, so the settings list is reassigned and both
            // notices fire on every click.
            SettingsService.Instance.TrustedNetworks = _TrustedNetworkCollection;
            OnPropertyChanged("TrustedNetworkCollection");
            OnPropertyChanged("IsCurrentNetworkUntrusted");
        }

        /// <summary>
        /// Async void event handler. The mode is stored and the description updated before the
        /// await, so both take effect however long sending the command takes.
        /// </summary>
        private async void Select_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var SelectedIndex = ((ListBox)sender).SelectedIndex;
            ConnectAutomaticallySettingBox SelectedSetting = _Items[SelectedIndex];
            SettingsService.Instance.ConnectOn = SelectedSetting._Setting;
            InnerDescription = _Items[SelectedIndex].Description;

            // Clears the user-action disconnection flag before the new mode is sent.
            VpnService.Instance.UserActionDisconnection = false;
            await CommunicationService.Instance.SendConnectAutomaticallySettingCommandAsync(SettingsService.Instance.ConnectOn);
        }

        /// <summary>
        /// Runs on ApiService's CurrentIpChanged. Both properties read
        /// InfoService.Instance.NetworkName, so both are raised together.
        /// </summary>
        private void OnCurrentIpChanged()
        {
            OnPropertyChanged("IsCurrentNetworkUntrusted");
            OnPropertyChanged("CurrentNetworkText");
        }
    }

    /// <summary>
    /// Converts a network type for display. Every branch returns WiFiSVG, and so does the catch
    /// that handles a null or non-NetworkInterfaceType value failing the cast.
    /// </summary>
    public class NetworkTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                switch ((NetworkInterfaceType)value)
                {
                    case NetworkInterfaceType.Wireless80211:
                    case NetworkInterfaceType.Wman:
                        return WiFiSVG;
                    default:
                        return WiFiSVG;
                }
            }
            catch (Exception e)
            {
                return WiFiSVG;
            }

        }

        /// <summary>
        /// Only one-way use is supported; converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shortens text for display to at most 50 characters plus "[...]". Example: a 60-character
    /// name becomes its first 50 characters followed by "[...]", 55 characters in all, while a
    /// 50-character name is returned as it is.
    /// </summary>
    public class StringShorteningConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string text = (string)value;
                return text.Length <= 50 ? text : text.Substring(0, 50) + "[...]";
            }
            catch (Exception e)
            {
                // A null value fails at Length and a non-string value fails at the cast. Both are
                // caught here, and the input is returned unchanged.
                return value;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
