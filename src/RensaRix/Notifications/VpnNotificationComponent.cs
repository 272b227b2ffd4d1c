/*
 * Builds a WPF card for a VPN notification entirely in code, with no XAML. The constructor accepts
 * any BaseNotification but keeps it only if it is a VpnNotification, otherwise it throws, so Alert
 * always returns a VpnNotification. Render creates a new element tree on each call. That tree is a
 * rounded, top-to-bottom gradient border around a vertical stack holding a close button, icon,
 * title, subtitle, a white description panel and an action button. The alert's texts are copied
 * into the controls at render time, so later changes to the alert do not show until Render is
 * called again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RensaRix.Models;

namespace RensaRix.Notifications;

internal class VpnNotificationComponent : INotificationComponent
{
    private VpnNotification _Alert;
    public BaseNotification Alert => _Alert;

    /// <summary>
    /// Typed as the base class so callers can pass any notification; a non-VPN notification throws
    /// here instead of leaving _Alert null.
    /// </summary>
    public VpnNotificationComponent(BaseNotification vpnNotificationObject)
    {
        if (vpnNotificationObject is VpnNotification vpnNotification)
        {
            _Alert = vpnNotification;
        }
        else
        {
            throw new System.Exception("Invalid notification object passed to VpnNotificationComponent");
        }
    }

    /// <summary>
    /// Returns a new tree per call because a WPF element can have only one logical parent, so each
    /// host needs its own copy. The subtitle brush comes from
    /// Application.Current.FindResource("AthensGray"), which throws if no such resource exists. The
    /// icon loads from a pack URI application resource.
    /// </summary>
    public UIElement Render()
    {
        Border border = new()
        {
            Background = new LinearGradientBrush
            {
                StartPoint = new(0, 0),
                EndPoint = new(0, 1),
                GradientStops = new GradientStopCollection {
                            new() { Color = Colors.White, Offset = 0 },
                            new() {Color = Color.FromRgb(245, 246, 248), Offset = 1}
                }
            },
            CornerRadius = new CornerRadius(10),
            DataContext = this,
            Child = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Background = Brushes.Transparent,
                Margin = new(0, 0, 0, 0),
                Children = {
                    //close button
                    new Button()
                    {
                        // The close button's content is a centered × glyph in a 16-point black
                        // TextBlock.
                        Content =  new TextBlock()
                        {
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                            Foreground = Brushes.Black,
                            FontSize = 16,
                            Text = "×",
                        }
                    },
                    //alert icon
                    new Image()
                    {
                        Source = new BitmapImage(new("pack://application:,,,/Assets/Dashboard/VPN.png")),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Width = 64,
                        Height = 64,
                        Margin = new Thickness(0, 10, 0, 0)
                    },
                    // alert title
                    new TextBlock()
                    {
                        HorizontalAlignment =  HorizontalAlignment.Center,
                        VerticalAlignment =  VerticalAlignment.Center,
                        Foreground = Brushes.Black,
                        FontSize = 16,
                        Text = _Alert.AlertTitle,
                    },
                    new TextBlock()
                    {
                        HorizontalAlignment =  HorizontalAlignment.Center,
                        VerticalAlignment =  VerticalAlignment.Center,
                        Foreground = (Application.Current.FindResource("AthensGray") as SolidColorBrush),
                        FontSize = 16,
                        Text = _Alert.AlertSubtitle,
                    },

                    //explanation
                    new Border()
                    {
                        CornerRadius = new CornerRadius(10),
                        Background = Brushes.White,
                        Child = new StackPanel()
                        {
                            Children =
                            {
                                new TextBlock
                                {
                                    // The description title and body are left-aligned inside the
                                    // white panel and set no font size, so they use the inherited
                                    // defaults rather than the 16 points used above.
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    Text = _Alert.DescriptionTitle,
                                },
                                new TextBlock
                                {
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    Text = _Alert.Description,
                                }
                            }
                        }
                    },

                    // action button
                    new Button()
                    {
                        Content = _Alert.ButtonText
                    },


                }
            }
        };
        // The outer border is the root, so a caller places this single element in its own
        // container.
        return border;
    }
}
