/*
 * A single shared dashboard view model tracks the section shown, the client's subscription tier
 * and two status flags. Two multi-value converters pick the selected or unselected button styles.
 * Setting CurrentView notifies every dependent selection flag and icon brush, recomputes the
 * no-internet flag and executes UpdateDashboardViewCommand, whose ViewModel is exposed as
 * DashboardCurrentViewModel. The instance also listens to VpnService and ApiService events.
 * Internet changes recompute NoInternetConnection. Subscription changes update the tier, turn off
 * the Malware setting on FREE_RETENTION and disconnect the VPN once the subscription has expired.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using RensaRix.Commands;
using RensaRix.Models;
using RensaRix.Services;
using static RensaRix.Services.ApiService;
using RensaRix.Shared;

namespace RensaRix.ViewModels
{
    /// <summary>
    /// The binding must supply the element first, as the starting point of the resource lookup, and
    /// the selection flag second. TryFindResource returns null instead of throwing when the key is
    /// not found.
    /// </summary>
    public class ViewButtonStyleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var element = values[0] as FrameworkElement;
            var isSelected = (bool)values[1];

            return isSelected 
                ? element.TryFindResource("ViewButtonSelectedStyle") 
                : element.TryFindResource("ViewButtonUnselectedStyle");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Follows the same pattern as ViewButtonStyleConverter, but applies the label style keys to
    /// the button's label.
    /// </summary>
    public class ViewButtonLabelStyleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var element = values[0] as FrameworkElement;
            var isSelected = (bool)values[1];

            return isSelected
                ? element.TryFindResource("ViewButtonLabelSelectedStyle")
                : element.TryFindResource("ViewButtonLabelUnselectedStyle");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class Dashboard : SwitchableViewContainer
    {
        /// <summary>
        /// The derived flags and brushes are computed getters with no notification of their own.
        /// The setter therefore raises a notification for each of them, so bindings re-read them.
        /// </summary>
        public DashboardViews CurrentView
        {
            get { return _currentView; }
            set
            {
                _currentView = value;
                OnPropertyChanged(nameof(CurrentView));
                OnPropertyChanged(nameof(IsOverviewSelected));
                OnPropertyChanged(nameof(IsVPNSelected));
                OnPropertyChanged(nameof(IsAntivirusSelected));
                OnPropertyChanged(nameof(IsIDMonitoringSelected));
                OnPropertyChanged(nameof(IsDataRemovalSelected));
                OnPropertyChanged(nameof(IsAppSettingsSelected));

                OnPropertyChanged(nameof(OverviewIconColor));
                OnPropertyChanged(nameof(VpnIconColor));
                OnPropertyChanged(nameof(AntivirusIconColor));
                OnPropertyChanged(nameof(IDMonitoringIconColor));
                OnPropertyChanged(nameof(DataRemovalIconColor));
                OnPropertyChanged(nameof(AppSettingsIconColor));

                // NoInternetConnection depends on IsVpnView, so it is recomputed on every section
                // change, not only on internet events. For example, leaving the VPN section while
                // offline clears it.
                OnInternetConnectionChanged();

                // Runs last, after the field and all notifications are updated. Because the setter
                // uses this command, the constructor must create it before the first assignment.
                UpdateDashboardViewCommand.Execute(CurrentView);
            }
        }

        /// <summary>
        /// True for the main VPN view and its two sub-views. It reads the field directly and
        /// matches IsVPNSelected.
        /// </summary>
        public bool IsVpnView =>
            _currentView == DashboardViews.VPN ||
            _currentView == DashboardViews.VPN_RegionSelection ||
            _currentView == DashboardViews.VPN_Settings;

        /// <summary>
        /// Both values are read through to InfoService on every access, and no change notification
        /// is raised for them here.
        /// </summary>
        public string ClientName
        {
            get { return InfoService.Instance.ClientName; }
        }
        public string ClientEmail
        {
            get { return InfoService.Instance.ClientEmail; }
        }

        /// <summary>
        /// The setter notifies the three properties computed from the tier, so the badge text,
        /// color and plus marker update together.
        /// </summary>
        public SubscriptionTier ClientSubscriptionTier
        {
            get { return _ClientSubscriptionTier; }
            set 
            { 
                _ClientSubscriptionTier = value;

                OnPropertyChanged(nameof(ClientSubscriptionTier));
                OnPropertyChanged(nameof(SubscriptionTierName));
                OnPropertyChanged(nameof(BadgeBackgroundColor));
                OnPropertyChanged(nameof(BadgeHasPlus));
            }
        }
        /// <summary>
        /// Both VPN tiers read "VPN", and BadgeHasPlus tells them apart. VS_ONE reads "ONE", and
        /// any other tier, such as FREE_RETENTION, falls back to "VPN".
        /// </summary>
        public string SubscriptionTierName
        {
            get
            {
                return ClientSubscriptionTier switch
                {
                    SubscriptionTier.VPN_BASIC => "VPN",
                    SubscriptionTier.VPN_PLUS => "VPN",
                    SubscriptionTier.VS_ONE => "ONE",
                    _ => "VPN"
                };
            }
        }
        /// <summary>
        /// VS_ONE has its own badge color. Every other tier, both VPN tiers included, shares the
        /// second color.
        /// </summary>
        public Color BadgeBackgroundColor
        {
            get
            {
                if (ClientSubscriptionTier == SubscriptionTier.VS_ONE)
                    return Color.FromRgb(0xFB, 0x00, 0x23);
                else
                    return Color.FromRgb(0x77, 0x7E, 0x8D);
            }
        }

        public bool BadgeHasPlus =>
            ClientSubscriptionTier == SubscriptionTier.VPN_PLUS;

        /// <summary>
        /// These setters raise no notification. The handlers below assign them and then call
        /// OnPropertyChanged themselves, so an assignment elsewhere without that call leaves
        /// bindings stale.
        /// </summary>
        public bool NoInternetConnection { get; set; }
        public bool SubscriptionExpired { get; set; }

        /// <summary>
        /// The VPN flag groups the main VPN view with its region-selection and settings sub-views,
        /// so its icon stays highlighted in those too.
        /// </summary>
        public bool IsOverviewSelected => CurrentView == DashboardViews.Overview;
        public bool IsVPNSelected =>
            CurrentView == DashboardViews.VPN ||
            CurrentView == DashboardViews.VPN_RegionSelection ||
            CurrentView == DashboardViews.VPN_Settings;
        public bool IsAntivirusSelected => CurrentView == DashboardViews.Antivirus;
        public bool IsIDMonitoringSelected => CurrentView == DashboardViews.IDMonitoring;
        public bool IsDataRemovalSelected => CurrentView == DashboardViews.DataRemoval;
        public bool IsAppSettingsSelected => CurrentView == DashboardViews.App_Settings;

        public Geometry OverviewSVG => Utilities.OverviewSVG;
        /// <summary>
        /// A new brush is built from the two private colors on every read. The CurrentView setter
        /// notifies all six icon brushes, so a change of section repaints every icon.
        /// </summary>
        public SolidColorBrush OverviewIconColor
        {
            get
            {
                if (IsOverviewSelected)
                    return new SolidColorBrush(IconSelectedColor);
                else
                    return new SolidColorBrush(IconUnselectedColor);
            }
        }

        public Geometry VpnSVG =>
            Utilities.VpnSVG;
        public SolidColorBrush VpnIconColor
        {
            get
            {
                if (IsVPNSelected)
                    return new SolidColorBrush(IconSelectedColor);
                else 
                    return new SolidColorBrush(IconUnselectedColor);
            }
        }

        public Geometry AntivirusSVG => Utilities.AntivirusSVG;
        public SolidColorBrush AntivirusIconColor
        {
            get
            {
                if (IsAntivirusSelected)
                    return new SolidColorBrush(IconSelectedColor);
                else
                    return new SolidColorBrush(IconUnselectedColor);
            }
        }

        public Geometry IDMonitoringSVG => Utilities.IdMonitoringSVG;
        public SolidColorBrush IDMonitoringIconColor
        {
            get
            {
                if (IsIDMonitoringSelected)
                    return new SolidColorBrush(IconSelectedColor);
                else
                    return new SolidColorBrush(IconUnselectedColor);
            }
        }

        public Geometry DataRemovalSVG => Utilities.DataRemovalSVG;
        public Geometry AppSettingsSVG => Utilities.AppSettingsSVG;
        public SolidColorBrush DataRemovalIconColor
        {
            get
            {
                if (IsDataRemovalSelected)
                    return new SolidColorBrush(IconSelectedColor);
                else
                    return new SolidColorBrush(IconUnselectedColor);
            }
        }
        public SolidColorBrush AppSettingsIconColor
        {
            get
            {
                if (IsAppSettingsSelected)
                    return new SolidColorBrush(IconSelectedColor);
                else
                    return new SolidColorBrush(IconUnselectedColor);
            }
        }

        /// <summary>
        /// The constructor creates this command with the dashboard itself.
        /// DashboardCurrentViewModel reads the command's ViewModel on each access.
        /// </summary>
        public DashboardViewCommands UpdateDashboardViewCommand { get; set; }
        public BaseViewModel DashboardCurrentViewModel =>
            UpdateDashboardViewCommand.ViewModel;

        /// <summary>
        /// Created on first access with the VPN view as the starting section, and later reads
        /// return the same object. The constructor is private, so this is the only way to get a
        /// Dashboard.
        /// </summary>
        public static Dashboard Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new Dashboard(DashboardViews.VPN);
                return _instance;
            }
        }

        private Color IconSelectedColor = Color.FromRgb(105, 138, 255);
        private Color IconUnselectedColor = Color.FromRgb(176, 181, 194);
        private DashboardViews _currentView;
        private RensaRix.Services.ApiService.SubscriptionTier _ClientSubscriptionTier;
        private static Dashboard _instance;

        /// <summary>
        /// Order matters here because the CurrentView setter executes UpdateDashboardViewCommand,
        /// so the command is created before CurrentView is assigned.
        /// </summary>
        private Dashboard(DashboardViews startingView) : base()
        {
            Logger.Log(typeof(Dashboard), "Constructor MainDashboard", false, false, toDebug: !Utilities.Debug);
            UpdateDashboardViewCommand = new DashboardViewCommands(this);
            CurrentView = startingView;

            // no need to bother the user with resuming anything if the subscription has expired.
            // will be updated with values shortly after (OnSubscriptionAccessChanged).
            SubscriptionExpired = true;

            // Subscribe first, then run the subscription handler once. This makes the tier and
            // expiry flag reflect ApiService's current state instead of the placeholder set above.
            VpnService.Instance.InternetConnectionChanged += OnInternetConnectionChanged;
            ApiService.Instance.SubscriptionAccessChanged += OnSubscriptionAccessChanged;
            OnSubscriptionAccessChanged();
        }

        private void OnInternetConnectionChanged()
        {
            // True only when VpnService reports no internet and a VPN section is shown. Being
            // offline on the Antivirus section, for example, gives false.
            NoInternetConnection = (!VpnService.Instance.InternetConnected && IsVpnView);
            OnPropertyChanged(nameof(NoInternetConnection));
        }

        /// <summary>
        /// This is an async void event handler. When the disconnect below has to wait, control
        /// returns to the caller, and the SubscriptionExpired notification comes only after the
        /// disconnect finishes.
        /// </summary>
        private async void OnSubscriptionAccessChanged()
        {
            // Assigning through the property raises the badge notifications.
            ClientSubscriptionTier = ApiService.Instance.SubscriptionTierName;

            // disable selected monitoring options if the free tier level is set
            if (ClientSubscriptionTier == SubscriptionTier.FREE_RETENTION)
                SettingsService.Instance.Malware = Utilities.Malware.Off;

            // The VPN is disconnected as a user action only when the subscription is Expired and
            // VpnService reports a connection.
            SubscriptionExpired = ApiService.Instance.SubscriptionState == SubscriptionState.Expired;
            if (SubscriptionExpired && VpnService.Instance.Connected)
            {
                await VpnService.DisconnectFromVPN(userAction: true);
            }

            // Raised after any disconnect has finished, so bindings see the final flag.
            OnPropertyChanged(nameof(SubscriptionExpired));
        }
    }
}
