/*
 * Wraps any ISettingsComponent in a rounded settings card: a title and description on the left
 * and, on the right, either the component's own control or a navigation chevron. Render first
 * checks that every subscription service the component requires is among
 * ApiService.Instance.SubscribedServices. When the check passes, the card becomes an invisible
 * button with a hover shadow, and it opens a sub page on click only if a sub-page handler was
 * supplied. When it fails, the card instead shows an Upgrade button that opens the account
 * dashboard in the browser, plus a phone image.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RensaRix.Services;
using RensaRix.Views;

namespace RensaRix.Settings
{
    internal class SettingBaseComponent
    {
        private ISettingsComponent Component;
        private ISettingsSubPageHandler? SubPageHandler;

        /// <summary>
        /// The sub-page handler is optional. Leaving it null embeds the component's own control
        /// instead of a chevron.
        /// </summary>
        public SettingBaseComponent(ISettingsComponent component, ISettingsSubPageHandler subPageHandler = null)
        {
            Component = component;
            SubPageHandler = subPageHandler;
        }

        public UIElement Render()
        {
            Grid mainGrid = new() { Margin = new Thickness(0, 0, 0, 4) };

            Border border = new()
            {
                Background = Brushes.White,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(18, 18, 18, 18),
            };

            // Replaces the white background set just above with a vertical gradient, from white at
            // the top to #FFFAFAFA at the bottom.
            LinearGradientBrush gradient = new LinearGradientBrush();
            gradient.StartPoint = new Point(0, 0);
            gradient.EndPoint = new Point(0, 1);
            gradient.GradientStops.Add(new GradientStop(Colors.White, 0.0));
            gradient.GradientStops.Add(new GradientStop((Color)ColorConverter.ConvertFromString("#FFFAFAFA"), 1.0));

            border.Background = gradient;

            Grid grid = new()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ShowGridLines = false,
                Background = Brushes.Transparent,
                Margin = new Thickness(17, 17, 20, 17),
            };

            ColumnDefinition col1 = new ColumnDefinition();
            ColumnDefinition col2 = new ColumnDefinition();

            // The first column is auto-sized to the title and description. The second keeps the
            // default star width and takes whatever remains.
            col1.Width = GridLength.Auto;

            grid.ColumnDefinitions.Add(col1);
            grid.ColumnDefinitions.Add(col2);

            RowDefinition row1 = new RowDefinition();

            grid.RowDefinitions.Add(row1);

            StackPanel insideStackPanel = new()
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(0, 0, 0, 0),
            };

            Label titleAsLabel = new()
            {
                Content = Component.Title,
                FontWeight = FontWeights.Bold,
                FontSize = 16,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
            };

            insideStackPanel.Children.Add(titleAsLabel);

            TextBlock descriptionAsTextBlock = new()
            {
                Text = Component.Description,
                FontSize = 13,
                Foreground = new BrushConverter().ConvertFrom("#787E8D") as SolidColorBrush,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
            };

            insideStackPanel.Children.Add(descriptionAsTextBlock);

            Grid.SetRow(insideStackPanel, 0);
            Grid.SetColumn(insideStackPanel, 0);

            grid.Children.Add(insideStackPanel);

            // Passes only when every required flag is set in the subscribed flags. For example,
            // required VPN against subscribed VPN plus other flags masks to VPN and matches. A
            // zero requirement always passes.
            if ((Component.RequiredSubscriptionServices & ApiService.Instance.SubscribedServices) == Component.RequiredSubscriptionServices)
            {
                StackPanel rightStack = new()
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Right,
                };

                // Sits in the same grid cell as the button, added before it, so its hover shadow
                // shows behind the card.
                Border shadowBorder = new()
                {
                    Background = Brushes.White,
                    BorderBrush = Brushes.Transparent,
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(18, 18, 18, 18),
                };

                Button outerComponentButton = new()
                {
                    Style = (Style)Application.Current.Resources["BaseInvisibleButtonStyle"],
                };

                // The shadow is created on enter and cleared on leave, so only a hovered card
                // casts it.
                outerComponentButton.MouseEnter += (object sender, MouseEventArgs args) =>
                {
                    shadowBorder.Effect = new System.Windows.Media.Effects.DropShadowEffect
                        {
                            Color = Color.FromRgb(0, 0, 0),
                            Direction = 270,
                            ShadowDepth = 3,
                            BlurRadius = 14,
                            Opacity = 0.2,
                        };
                };

                outerComponentButton.MouseLeave += (object sender, MouseEventArgs args) =>
                {
                    shadowBorder.Effect = null;
                };

                // With a handler the right side shows only a chevron; the component's own control
                // is not rendered here.
                if (SubPageHandler != null)
                {
                    System.Windows.Shapes.Path arrow = new()
                    {
                        Style = (Style)Application.Current.Resources["RightChevronViewbox"],
                    };

                    rightStack.Children.Add(arrow);
                }
                else
                {
                    // Each call builds a new control from the component, such as a toggle switch
                    // set from the current stored value.
                    rightStack.Children.Add(Component.Render());
                }

                Grid.SetRow(rightStack, 0);
                Grid.SetColumn(rightStack, 1);

                grid.Children.Add(rightStack);

                border.Child = grid;

                outerComponentButton.Content = border;

                // Only cards with a sub-page handler react to clicks; cards with an embedded
                // control get no click handler.
                if (SubPageHandler != null) { outerComponentButton.Click += (object sender, RoutedEventArgs args) => { SubPageHandler.RenderSubPage(Component); }; }

                mainGrid.Children.Add(shadowBorder);
                mainGrid.Children.Add(outerComponentButton);
            }
            else
            {
                // In the upgrade layout the description wraps at a width of 500, leaving room for
                // the Upgrade button below it.
                descriptionAsTextBlock.TextWrapping = TextWrapping.Wrap;
                descriptionAsTextBlock.Width = 500;

                Button updateButton = new()
                {
                    Content = "Upgrade",
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Margin = new Thickness(0, 26, 22, 0),
                    Width = 128,
                    Height = 36,
                };

                updateButton.Style = updateButton.TryFindResource("UpdateButtonForSettingsStyle") as System.Windows.Style;
                updateButton.Click += UpdateButtonClick;

                insideStackPanel.Children.Add(updateButton);

                ImageSource PhoneImageSource = Shared.Utilities.ImageManipulation.LoadEmbeddedResource("Assets/VS_phone.png");

                // The −17 top margin cancels the inner grid's 17-unit top margin, so the image
                // starts at the card's top edge.
                Image PhoneImage = new Image
                {
                    Source = PhoneImageSource,
                    Width = 210,
                    Height = 132,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(0, -17, 30, 0),
                };

                // A render transform, so layout still reserves 210×132 while the image draws at
                // 252×158.4, growing right and down from its top-left corner.
                PhoneImage.RenderTransform = new ScaleTransform(1.2, 1.2);

                PhoneImage.BitmapEffect = new System.Windows.Media.Effects.DropShadowBitmapEffect
                {
                    Color = Color.FromRgb(0, 0, 0),
                    Direction = 270,
                    ShadowDepth = 15,
                    Softness = 0.66,
                    Opacity = 0.1,
                };

                Grid.SetColumn(PhoneImage, 1);
                // Only one row is defined, so the row span of 2 has no visible effect beyond that
                // single row.
                Grid.SetRowSpan(PhoneImage, 2);

                grid.Children.Add(PhoneImage);

                border.Child = grid;

                mainGrid.Children.Add(border);
            }

            // Set on the outer grid so that every text element in the card inherits display text
            // formatting.
            TextOptions.SetTextFormattingMode(mainGrid, System.Windows.Media.TextFormattingMode.Display);

            return mainGrid;
        }

        /// <summary>
        /// Used only by the Upgrade button that the unsubscribed layout shows.
        /// </summary>
        private void UpdateButtonClick(object sender, RoutedEventArgs e)
        {
            Shared.Utilities.OpenInDefaultBrowser("https://account.example/dashboard");
        }
    }
}
