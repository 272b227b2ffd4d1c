/*
 * Code-behind for the dashboard overview page. It binds to the overview view model taken from the
 * dashboard's selected view model. It forwards each VPN, antivirus or alerts click to that view
 * model's view-switching methods.
 */
using System.Windows;
using System.Windows.Controls;
using RensaRix.Services;
using static RensaRix.Shared.Utilities;
using RensaRix.ViewModels;
using ImageManipulation = RensaRix.Shared.Utilities.ImageManipulation;

namespace RensaRix.Views;

public partial class Overview
{
    private RensaRix.ViewModels.Overview viewModel;

    public Overview()
    {
        InitializeComponent();
        // SetupAlertsButton runs after the control has loaded, once InitializeComponent has
        // created NewNotificationMarker.
        Loaded += (_, _) =>
        {
            SetupAlertsButton();
        };

        // The cast uses as, so viewModel is null when the selected view model is of another type.
        viewModel = Dashboard.Instance.SelectedViewModel as RensaRix.ViewModels.Overview;
        DataContext = viewModel;
    }

    private async void SetupAlertsButton()
    {
        ImageManipulation.LoadEmbeddedResource("Assets/Dashboard/Bell.png");
        NewNotificationMarker.Visibility = Visibility.Visible;
    }

    void VPN_details_Click(object sender, RoutedEventArgs e)
    {
        viewModel.SwitchViewToVPN();
    }

    void Antivirus_details_Click(object sender, RoutedEventArgs e)
    {
        viewModel.SwitchViewToAntivirus();
    }

    void AlertsButton_Click(object sender, RoutedEventArgs e)
    {
        viewModel.SwitchViewToNotifications();
    }
}
