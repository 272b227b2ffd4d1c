/*
 * Exposes the antivirus service's on/off state for binding, and re-raises a change notice for
 * IsTurnedOn whenever the service reports a status change.
 */
using RensaRix.Services;

namespace RensaRix.ViewModels.Antivirus
{
    public class Antivirus : BaseViewModel
    {
        private bool _issuesDetected;

        public bool IsTurnedOn => AntivirusService.Instance.IsOn;
        public string IssueDetected
        {
            get
            {
                return _issuesDetected ? "Issue detected" : "No issues detected";
            }
        }

        public Antivirus()
        {
            // The handler is attached once per instance, so each status change makes bindings
            // re-read IsTurnedOn from the service.
            AntivirusService.Instance.OnStatusChanged += OnAntivirusStatusChanged;
        }

        private void OnAntivirusStatusChanged()
        {
            OnPropertyChanged("IsTurnedOn");
        }
    }
}
