/*
 * Shows a fixed "Active" status button for IPv6 protection. It reads no setting and has no click
 * handler, so it only displays.
 */
using System.Windows;
using System.Windows.Controls;
using static RensaRix.Services.ApiService;

namespace RensaRix.Settings
{
    internal class IPv6Protection : ISettingsComponent
    {
        public string Title => "IPv6 Protection";
        public string Description => "All IPv6 traffic protected while connected to VPN";

        public SubscriptionServices RequiredSubscriptionServices => SubscriptionServices.VPN;

        public IPv6Protection()
        {
        }

        public UIElement Render()
        {
            return new Button()
            {
                Padding = new Thickness(10, 6, 10, 6),
                Style = Application.Current.FindResource("StatusButtonStyle") as Style,
                Content = "Active",
            };
        }
    }
}
