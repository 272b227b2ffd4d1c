/*
 * Abstract base for view models that show one child view model at a time; setting
 * SelectedViewModel stores it and raises a change notification so a bound view can swap content.
 */
namespace RensaRix.ViewModels;

public abstract class SwitchableViewContainer : BaseViewModel
{
    #region Data and Properties

    protected BaseViewModel _selectedViewModel;
    public BaseViewModel SelectedViewModel
    {
        get { return _selectedViewModel; }
        set { _selectedViewModel = value; OnPropertyChanged("SelectedViewModel"); }
    }

    #endregion

    #region Constructor

    protected SwitchableViewContainer()
    {
    }

    #endregion
}
