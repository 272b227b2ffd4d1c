/*
 * Holds whether the password text is shown and picks the matching eye geometry from
 * Shared.Utilities; setting PasswordIsVisible raises notices for both properties, so a bound icon
 * flips with the toggle.
 */
using System.Windows.Media;

namespace RensaRix.ViewModels.Intro
{
    class Login : BaseViewModel
    {
        bool _PasswordIsVisible = false;
        public bool PasswordIsVisible
        {
            get
            {
                return _PasswordIsVisible;
            }
            set
            {
                _PasswordIsVisible = value;
                // EyeIcon has no backing field and is derived from PasswordIsVisible, so it must
                // be announced here or its binding would keep the old icon.
                OnPropertyChanged("EyeIcon");
                OnPropertyChanged("PasswordIsVisible");
            }
        }
        public Geometry EyeIcon
        {
            get
            {
                return PasswordIsVisible ? Shared.Utilities.EyeOpenSVG : Shared.Utilities.EyeClosedSVG;
            }
        }
    }
}
