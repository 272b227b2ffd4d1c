using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using RensaRix.Models;
using RensaRix.Notifications;
using RensaRix.Properties;
using RensaRix.ViewModels;

namespace RensaRix.Views;

public partial class Notifications
{
    /// <summary>
    /// The top of this stack is the sub-page on screen. An empty stack means the notification list
    /// is on screen.
    /// </summary>
    private readonly Stack<UIElement> subPageStack = new();

    public Notifications()
    {
        InitializeComponent();
        var testItems = new List<BaseNotification>
        {
            new VpnNotification()
            {
                Title = "VPN Connected",
                RecordedDate = new DateTime(2021, 1, 1),
                TypeOfAlert = AlertType.Vpn,
                AlertTitle = "VPN Connected",
                AlertSubtitle = "You are now connected to the VPN.",
                DescriptionTitle = "You are now connected to the VPN.",
                Description = "You are now connected to the VPN.",
                ButtonText = "Disconnect"
            }
        };
        // The stored list is replaced, not added to, each time this view is built. After
        // construction it holds only the items built above.
        Properties.Settings.Default.Notifications = new System.Collections.Specialized.StringCollection();
        foreach (var item in testItems)
        {
            Properties.Settings.Default.Notifications.Add(JsonConvert.SerializeObject(item));
        }

        RenderNotificationList();
    }
    
    private void RenderNotificationList()
    {
        AlertsStackPanel.Children.Clear();
        AlertsStackPanel.Visibility = Visibility.Visible;
        AlertInformation.Visibility = Visibility.Hidden;
        
        foreach (var item in Properties.Settings.Default.Notifications)
        {
            // The item is first read as the base type only to get TypeOfAlert. The same string is
            // then read again as the concrete type so that type's own fields are kept.
            var data = JsonConvert.DeserializeObject<BaseNotification>(item);

            NotificationBaseComponent? component = null;

            if (data.TypeOfAlert == AlertType.Vpn)
            {
                component = new NotificationBaseComponent(JsonConvert.DeserializeObject<VpnNotification>(item), RenderSubPage);
            }
            
            AlertsStackPanel.Children.Add(component.Render());
        }
        
        AlertsStackPanel.InvalidateVisual();
    }

    public void RenderSubPage(UIElement componentUI)
    {
        AlertsStackPanel.Visibility = Visibility.Hidden;
        AlertInformation.Visibility = Visibility.Visible;
        AlertInformation.Children.Clear();
        AlertInformation.Children.Add(componentUI);
        subPageStack.Push(componentUI);
    }

    private void BackButton_Clicked(object sender, RoutedEventArgs e)
    {
        // Nothing is pushed while the list is on screen, so Back leaves the notifications for the
        // overview.
        if (subPageStack.Count == 0)
        {
            // This isn't great, we are required to access dashboard to change the active view, but it's not a big deal.
            Dashboard.Instance.CurrentView = DashboardViews.Overview;
            return;
        }

        subPageStack.Pop();
        
        if (subPageStack.Count == 0)
        {
            RenderNotificationList();
            return;
        }
        
        // Popping the page below and pushing it again through RenderSubPage keeps the depth right.
        // For example, [A, B] loses B, then A is popped and pushed back, giving [A].
        RenderSubPage(subPageStack.Pop());
    }
}
