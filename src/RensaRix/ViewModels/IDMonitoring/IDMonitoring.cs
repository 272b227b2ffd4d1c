/*
 * Declares an empty view model that takes all its behavior from BaseViewModel.
 */
namespace RensaRix.ViewModels.IDMonitoring
{
    public class IDMonitoring : BaseViewModel {}
}
