/*
 * Switches the dashboard's displayed view model. Execute casts its parameter to DashboardViews and
 * assigns the matching view model to the shared container's SelectedViewModel. Most cases build a
 * fresh instance on every call, so that view's previous state is dropped. Region selection reuses
 * RegionSelection.Instance instead. A null parameter leaves the selection unchanged, and any
 * unmatched value falls back to Overview. CanExecute always returns true, and CanExecuteChanged is
 * never raised here.
 */
using RensaRix.ViewModels;
using RensaRix.ViewModels.Antivirus;
using RensaRix.ViewModels.DataRemoval;
using RensaRix.ViewModels.IDMonitoring;
using RensaRix.ViewModels.Settings;
using RensaRix.ViewModels.Vpn;

namespace RensaRix.Commands;

public class DashboardViewCommands : System.Windows.Input.ICommand
{
    /// <summary>
    /// Reads through to the container rather than caching, so it always reflects whatever Execute
    /// last assigned.
    /// </summary>
    public BaseViewModel ViewModel => viewModel.SelectedViewModel;
    private SwitchableViewContainer viewModel;
    public DashboardViewCommands(SwitchableViewContainer viewModel)
    {
        this.viewModel = viewModel;
    }

    public event EventHandler? CanExecuteChanged;
    public bool CanExecute(object? parameter) => true;
    public void Execute(object? parameter)
    {
        if (parameter != null)
        {
            // This is an unboxing cast: a boxed DashboardViews or its underlying integer works,
            // but a string parameter, for example, throws InvalidCastException.
            switch ((DashboardViews)parameter)
            {
                case (DashboardViews.Overview):
                    viewModel.SelectedViewModel = new Overview();
                    break;
                case (DashboardViews.VPN):
                    viewModel.SelectedViewModel = new RensaRix.ViewModels.Vpn.VPN();
                    break;
                case (DashboardViews.Antivirus):
                    viewModel.SelectedViewModel = new Antivirus();
                    break;
                case (DashboardViews.IDMonitoring):
                    viewModel.SelectedViewModel = new IDMonitoring();
                    break;
                case (DashboardViews.DataRemoval):
                    viewModel.SelectedViewModel = new DataRemoval();
                    break;
                case (DashboardViews.VPN_RegionSelection):
                    // The same RegionSelection object is shown on every visit, so anything it
                    // holds survives navigating away and back.
                    viewModel.SelectedViewModel = RegionSelection.Instance;
                    break;
                case (DashboardViews.VPN_Settings):
                    viewModel.SelectedViewModel = new VpnSettings();
                    break;
                case (DashboardViews.Notifications):
                    viewModel.SelectedViewModel = new RensaRix.ViewModels.Notifications();
                    break;
                case (DashboardViews.App_Settings):
                    viewModel.SelectedViewModel = new AppSettings();
                    break;
                default:
                    // Reached for enum values with no case above, including integers outside the
                    // defined members.
                    viewModel.SelectedViewModel = new Overview();
                    break;
            }
        }
    }
}
