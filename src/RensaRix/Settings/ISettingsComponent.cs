/*
 * Contract for a settings entry that exposes a title, a description, the subscription services it
 * requires, and its rendered WPF element. A separate handler interface renders a sub-page for a
 * given entry.
 */
using System.Windows;
using RensaRix.Services;

namespace RensaRix.Settings;

public interface ISettingsComponent
{
    string Title { get; }
    string Description { get; }
    ApiService.SubscriptionServices RequiredSubscriptionServices { get; }
    UIElement Render();
}

internal interface ISettingsSubPageHandler
{
    void RenderSubPage(ISettingsComponent component);
}
