/*
 * Contract pairing a notification with a method that builds the WPF element displaying it.
 */
using System.Windows;
using RensaRix.Models;

namespace RensaRix.Notifications;

public interface INotificationComponent
{
    BaseNotification Alert { get; }
    UIElement Render();
}
