using System;
using static RensaRix.Shared.Utilities;

namespace RensaRix.Services
{
    /// <summary>
    /// Antivirus is on while the account's subscription includes it
    /// </summary>
    public class AntivirusService
    {
        private static readonly Lazy<AntivirusService> Lazy = new(() => new AntivirusService());

        public static AntivirusService Instance => Lazy.Value;

        public event Notification OnStatusChanged = () => { };

        public bool IsOn { get; private set; }

        private AntivirusService()
        {
            ApiService.Instance.SubscriptionAccessChanged += OnSubscriptionAccessChanged;
            OnSubscriptionAccessChanged();
        }

        private void OnSubscriptionAccessChanged()
        {
            IsOn = ApiService.Instance.SubscribedServices.HasFlag(ApiService.SubscriptionServices.Antivirus);
            OnStatusChanged?.Invoke();
        }
    }
}
