/*
 * Empty notifications view model; everything it has comes from BaseViewModel.
 */
namespace RensaRix.ViewModels
{
    public class Notifications : BaseViewModel
    {
        public Notifications()
        {

        }
    }
}
