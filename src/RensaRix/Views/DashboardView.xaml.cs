/*
 * Dashboard navigation: each button's Tag holds a DashboardViews value, and a click makes that the
 * current view.
 */
using System.Windows;
using System.Windows.Controls;
using RensaRix.ViewModels;

namespace RensaRix.Views;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
    }

    private void ViewButton_Click(object sender, RoutedEventArgs e)
    {
        Dashboard.Instance.CurrentView = (DashboardViews)((Button)sender).Tag;
    }
}
