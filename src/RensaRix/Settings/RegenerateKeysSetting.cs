/*
 * Builds the key-regeneration panel and acts as its own view model: the text blocks bind to the
 * key and timeSinceKeyGenerationString properties of this instance. Render lays out a white card
 * with a description, a learn-more link, a key badge, the truncated public key with a copy button
 * and the generation age, followed by a regenerate button. Clicking regenerate asks VpnService for
 * new keys and then forces both bindings to refresh. If the VPN is connected, it offers to
 * reconnect with the new keys. The age text is worked out by GetFormattedTimeSinceLastKeyGen from
 * VpnService.Instance.KeyGenerationDate and is refreshed only when UpdateKeyGenTime is called.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using RensaRix.Services;
using RensaRix.ViewModels;

namespace RensaRix.Settings
{
    /// <summary>
    /// Inherits OnPropertyChanged from BaseViewModel, which is what lets the bindings created in
    /// Render pick up changes.
    /// </summary>
    internal class RegenerateKeysSetting : BaseViewModel, ISettingsComponent
    {
        public string Title { get => "Regenerate Keys"; }
        public string Description { get => "Your key is used in the encryption process."; }
        public ApiService.SubscriptionServices RequiredSubscriptionServices { get => ApiService.SubscriptionServices.VPN; }

        private Timer keyGenTimeUpdater;

        private string _timeSinceKeyGenerationString;
        /// <summary>
        /// Backing value for the generation-age text block. The setter raises the change notice
        /// itself.
        /// </summary>
        public string timeSinceKeyGenerationString
        {
            get => _timeSinceKeyGenerationString;
            set
            {
                _timeSinceKeyGenerationString = value;
                OnPropertyChanged(nameof(timeSinceKeyGenerationString));
            }
        }

        /// <summary>
        /// Shows the first 19 characters of the stored public key plus "...", so PublicKey must
        /// hold at least 19 characters or the range throws. The setter ignores its value and only
        /// raises a change notice, so the binding reads PublicKey again. RegenerateKeys_Clicked
        /// relies on this after new keys are generated.
        /// </summary>
        public string key { get => SettingsService.Instance.PublicKey[..19] + "..."; set => OnPropertyChanged(nameof(key)); }

        public RegenerateKeysSetting() { }

#pragma warning disable CA1416 // This call site is reachable on all platforms. Unsupported on: 'Windows'
        /// <summary>
        /// Builds a fresh control tree on every call and returns a panel with the card on top and
        /// the regenerate button below it.
        /// </summary>
        public UIElement Render()
        {
            StackPanel returnPanel = new();

            // The card has a fixed height of 331, so its content is laid out to fit that space
            // rather than sizing the card.
            Border mainBorder = new()
            {
                Background = Brushes.White,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0, 0, 0, 0),
                CornerRadius = new CornerRadius(18, 18, 18, 18),
                Margin = new Thickness(0, 0, 0, 0),
                Height = 331,
            };

            StackPanel mainStackPanel = new StackPanel();

            TextBlock DescriptionText = new()
            {
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(20, 20, 22, 0),
                Foreground = Application.Current.Resources["Raven"] as Brush,
                FontSize = 14,
                FontWeight = FontWeights.Normal,
                Text = "Your key is used in the encryption process. It is not necessary to manually regenerate this key unless things are not working correctly or you are instructed to do so by our support team.",
                TextWrapping = TextWrapping.Wrap,
            };

            mainStackPanel.Children.Add(DescriptionText);

            Button LearnMoreButton = new()
            {
                Margin = new Thickness(20, 6, 0, 0),
                Content = "Learn more...",
                FontSize = 14,
            };

            // FindResource throws if the style is missing. The other buttons use TryFindResource,
            // which yields null and leaves the default style.
            LearnMoreButton.Style = LearnMoreButton.FindResource("HollowCornflowerButtonStyle") as System.Windows.Style;
            LearnMoreButton.Click += LearnMore_Clicked;

            mainStackPanel.Children.Add(LearnMoreButton);

            // A 660-unit horizontal rule, which is the content width the hard-coded margins below
            // are measured against.
            Line line = new()
            {
                Stroke = (Application.Current.Resources["Iron"] as SolidColorBrush),
                X1 = 0,
                Y1 = 0,
                X2 = 660,
                Y2 = 0,
                StrokeThickness = 1,
                Margin = new Thickness(20, 29, 20, 0),
            };

            mainStackPanel.Children.Add(line);

            // The side margins centre the 56-wide badge on the 660-wide rule: 303 + 56 + 301 =
            // 660.
            Border keyBorder = new()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                BorderThickness = new Thickness(0, 0, 0, 0),
                Background = Application.Current.Resources["AthensGray"] as SolidColorBrush,
                CornerRadius = new CornerRadius(11.789, 11.789, 11.789, 11.789),
                Margin = new Thickness(303, 31, 301, 0),
                Width = 56,
                Height = 56,
                Padding = new Thickness(5.89, 5.89, 5.89, 5.89),
            };

            Grid container = new();

            // Two filled paths share one Grid cell, so they draw on top of each other to form the
            // badge icon.
            System.Windows.Shapes.Path keyModelTop = new()
            {
                Fill = Brushes.Black,
                Data = Geometry.Parse("M27.4209 17.0316C26.5663 17.0316 25.8736 17.7244 25.8736 18.5789C25.8736 19.4335 26.5663 20.1263 27.4209 20.1263C28.2755 20.1263 28.9683 19.4335 28.9683 18.5789C28.9683 17.7244 28.2755 17.0316 27.4209 17.0316ZM23.663 18.5789C23.663 16.5035 25.3455 14.821 27.4209 14.821C29.4963 14.821 31.1788 16.5035 31.1788 18.5789C31.1788 20.6544 29.4963 22.3368 27.4209 22.3368C25.3455 22.3368 23.663 20.6544 23.663 18.5789Z")
            };

            container.Children.Add(keyModelTop);

            System.Windows.Shapes.Path keyModelBottom = new()
            {
                Fill = Brushes.Black,
                Data = Geometry.Parse("M26.327 9.22345C25.0321 7.92855 22.9327 7.92855 21.6378 9.22345L15.3414 15.5198C14.7371 16.1241 14.7371 17.1039 15.3414 17.7081L19.3604 21.7272C19.5729 21.9397 19.6897 22.2295 19.6839 22.53C19.6782 22.8304 19.5503 23.1156 19.3298 23.3197L6.42098 35.2723V39.5789H9.12273V36.7543C9.12273 36.1439 9.61757 35.6491 10.228 35.6491H13.5438V32.3333C13.5438 31.7229 14.0386 31.228 14.649 31.228H18.3333C18.9437 31.228 19.4385 31.7229 19.4385 32.3333C19.4385 32.9437 18.9437 33.4386 18.3333 33.4386H15.7543V36.7543C15.7543 37.3648 15.2595 37.8596 14.649 37.8596H11.3333V40.6842C11.3333 41.2946 10.8384 41.7894 10.228 41.7894H5.31571C4.70529 41.7894 4.21045 41.2946 4.21045 40.6842V34.7894C4.21045 34.4815 4.33887 34.1876 4.56479 33.9784L16.9852 22.4781L13.7783 19.2712C12.3107 17.8037 12.3107 15.4243 13.7783 13.9568L20.0747 7.66037C22.2328 5.50221 25.7319 5.50221 27.8901 7.66037L38.3395 18.1098C40.4977 20.268 40.4977 23.767 38.3395 25.9252L32.0431 32.2216C30.5756 33.6891 28.1962 33.6891 26.7287 32.2216L23.2008 28.6938C22.7692 28.2621 22.7692 27.5623 23.2008 27.1307C23.6325 26.6991 24.3323 26.6991 24.7639 27.1307L28.2917 30.6585C28.896 31.2628 29.8758 31.2628 30.48 30.6585L36.7764 24.3621C38.0713 23.0672 38.0713 20.9678 36.7764 19.6729L26.327 9.22345Z")
            };

            container.Children.Add(keyModelBottom);

            keyBorder.Child = container;

            mainStackPanel.Children.Add(keyBorder);

            // The horizontal row of key text and copy button sits within fixed side margins of 203
            // and 184. That leaves 660 − 387 = 273 units for both.
            StackPanel KeyStack = new()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(203, 19, 184, 0),
                Height = 29,
            };

            TextBlock keyDisplayText = new()
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0),
                Foreground = Brushes.Black,
                FontSize = 18,
                FontWeight = FontWeights.Bold,
            };

            // Source = this ties the text to the key property, so raising its change notice
            // re-reads PublicKey.
            keyDisplayText.SetBinding(TextBlock.TextProperty, new Binding(nameof(key)) { Source = this });

            KeyStack.Children.Add(keyDisplayText);

            Button copyButton = new()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6, 0, 0, 0),
                Content = "COPY",
                FontSize = 14,
                FontWeight = FontWeights.Bold,
            };

            // The as cast yields null when the resource is not found, and the button keeps its
            // default style.
            copyButton.Style = copyButton.TryFindResource("HollowCornflowerButtonStyle") as Style;
            copyButton.Click += CopyButton_Click;

            KeyStack.Children.Add(copyButton);

            mainStackPanel.Children.Add(KeyStack);

            TextBlock timeSinceTextBlock = new()
            {
                Name = "GenerationTime",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 4, 0, 0),
                FontSize = 13,
                FontWeight = FontWeights.Normal,
                Foreground = Application.Current.FindResource("Raven") as SolidColorBrush,
            };

            // Fills the age string before the binding is made, so the first read already shows
            // text.
            UpdateKeyGenTime(null);
            timeSinceTextBlock.SetBinding(TextBlock.TextProperty, new Binding(nameof(timeSinceKeyGenerationString)) { Source = this });

            mainStackPanel.Children.Add(timeSinceTextBlock);

            mainBorder.Child = mainStackPanel;

            // Added after the card in the outer panel, so it sits below the white border rather
            // than inside it.
            Button regenerateKeysButton = new()
            {
                Height = 60,
                Margin = new Thickness(0, 10, 0, 0),
                FontWeight = FontWeights.Bold,
                FontSize = 17,
                Content = "Regenerate keys",
                Padding = new Thickness(0, 0, 0, 0),
            };

            regenerateKeysButton.Style = regenerateKeysButton.TryFindResource("DeepCornflowerButtonStyle") as System.Windows.Style;
            regenerateKeysButton.Click += RegenerateKeys_Clicked;

            returnPanel.Children.Add(mainBorder);
            returnPanel.Children.Add(regenerateKeysButton);

            return returnPanel;
        }
#pragma warning restore CA1416 // Validate platform compatibility

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies the full public key, not the 19-character preview shown on screen.
            Clipboard.SetText(SettingsService.Instance.PublicKey);
        }

        private async void RegenerateKeys_Clicked(object sender, RoutedEventArgs e)
        {
            // Keys are regenerated first; the key and age displays are then refreshed from the new
            // stored values.
            VpnService.Instance.GenerateKeys();
            // Assigning any value only fires the change notice; the displayed text still comes
            // from the key getter.
            key = ".";
            UpdateKeyGenTime(null);

            // If the user cancels, the current connection stays up and keeps using the old keys.
            // The new keys are already stored either way.
            if (VpnService.Instance.Connected)
            {
                MessageBoxResult choice = MessageBox.Show($"A new pair of keys have been generated. Would you like to reconnect with the new keys now?", "Regenerate Keys", MessageBoxButton.OKCancel, MessageBoxImage.Question);

                if(choice == MessageBoxResult.OK)
                {
                    await VpnService.DisconnectFromVPN(true);
                    await Task.Delay(500);
                    await VpnService.ConnectToVPN();
                }
            }
            else
            {
                MessageBox.Show($"A new pair of keys have been generated. You can now connect with the new key.", "Regenerate Keys", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void LearnMore_Clicked(object sender, RoutedEventArgs e)
        {
            Shared.Utilities.OpenInDefaultBrowser("https://help.example/articles/regenerating-your-vpn-key");
        }

        /// <summary>
        /// Picks the largest non-zero unit of the elapsed time and truncates it. For example, 2
        /// days 5 hours gives "Generated 2 days ago", and 3 hours 40 minutes gives "Generated 3
        /// hours ago".
        /// </summary>
        private string GetFormattedTimeSinceLastKeyGen()
        {
            string timeSinceLastText = "Generated ";
            // A default DateTime stands for no recorded generation, and it replaces the "Generated
            // " prefix entirely.
            if (VpnService.Instance.KeyGenerationDate == default)
            {
                timeSinceLastText = "Not generated yet";
            }
            else
            {
                TimeSpan timeSince = DateTime.Now - VpnService.Instance.KeyGenerationDate;
                // The TimeSpan components are checked in order, so a span of 59 minutes 59 seconds
                // reports minutes, not an hour.
                if (timeSince.Days > 0)
                {
                    timeSinceLastText += timeSince.Days == 1 ? " 1 day ago" : $"{timeSince.Days} days ago";
                }
                else if (timeSince.Hours > 0)
                {
                    timeSinceLastText += timeSince.Hours == 1 ? " 1 hour ago" : $"{timeSince.Hours} hours ago";
                }
                else if (timeSince.Minutes > 0)
                {
                    timeSinceLastText += timeSince.Minutes == 1 ? " 1 minute ago" : $"{timeSince.Minutes} minutes ago";
                }
                else if (timeSince.Seconds > 0)
                {
                    timeSinceLastText += timeSince.Seconds == 1 ? " 1 second ago" : $"{timeSince.Seconds} seconds ago";
                }
                else
                {
                    // Reached when the span is under one second, or negative if KeyGenerationDate
                    // lies ahead of now, since negative components never pass the > 0 tests.
                    timeSinceLastText += "just now";
                }
            }

            return timeSinceLastText;
        }

        /// <summary>
        /// The object parameter matches the TimerCallback delegate shape; the calls in this class
        /// pass null.
        /// </summary>
        private void UpdateKeyGenTime(object stateInfo)
        {
            timeSinceKeyGenerationString = GetFormattedTimeSinceLastKeyGen();
            OnPropertyChanged(nameof(timeSinceKeyGenerationString));
        }
    }
}
