/*
 * Supplies the dashboard overview screen with display values that are computed on every read from
 * shared singletons: login data from ApiService, connection state from VpnService, IP and region
 * details from InfoService, and saved notifications from settings. Nothing is cached, so bindings
 * stay current through change notifications raised when ApiService reports a new IP or VpnService
 * reports a connection change. Connection state decides most values. While connected, the region
 * name and flag come from the detected IP country. While disconnected, they come from the
 * confirmed region selection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using RensaRix.Services;
using RensaRix.ViewModels.Vpn;
using RensaRix.Properties;
using RensaRix.Shared;
using static RensaRix.Shared.Utilities;
using Application = System.Windows.Application;

namespace RensaRix.ViewModels;

public class Overview : BaseViewModel
{
    #region Property/Data Members

    public ICommand Commands { get; set; } = null;
    
    /// <summary>
    /// With no login data the title is "Welcome back!"; otherwise the first name follows a comma,
    /// giving "Welcome back, &lt;first name&gt;!".
    /// </summary>
    public string WelcomeTitle => "Welcome back" + (ApiService.Instance.LoginData == null ? "" : ", " + ApiService.Instance.LoginData.firstName) + "!";

    /// <summary>
    /// A missing list and an empty list both read as zero, and a count of one uses the singular
    /// noun. Any other count, for example 3, gives "3 important notifications.".
    /// </summary>
    public string NotificationText
    {
        get
        {
            if (Properties.Settings.Default.Notifications == null || Properties.Settings.Default.Notifications.Count == 0)
                return "0 important notifications.";
            if (Properties.Settings.Default.Notifications.Count == 1)
                return "1 important notification.";
            return $"{Properties.Settings.Default.Notifications.Count} important notifications.";
        }
    }

    public Geometry VPNIconGeometry => Utilities.VpnSVG;
    public Geometry AntivirusIconGeometry => Utilities.AntivirusSVG;
    public Geometry IdMonitoringIconGeometry => Utilities.IdMonitoringSVG;
    public Geometry DataRemovalIconGeometry => Utilities.DataRemovalSVG;

    public Boolean NewNotification => true;

    private double _SecurityAngle;
    public double SecurityAngle
    {
        get { return _SecurityAngle; }
        set
        {
            _SecurityAngle = value;
            OnPropertyChanged("SecurityAngle");
        }
    }

    public string ConnectedStatus
    {
        get
        {
            if (!VpnService.Instance.Connected)
                return "Disconnected";
            else
                return "Connected";
        }
    }

    /// <summary>
    /// The `as Color?` cast yields null both when the key is absent and when the resource is not a
    /// Color, so either case falls back to the literal RGB value for that state.
    /// </summary>
    public Color VPNStatusColor
    {
        get
        {
            Color? c;
            if (VpnService.Instance.Connected)
            {
                c = Application.Current.Resources["ForestGreenColor"] as Color?;
                if (c != null)
                    return (Color)c;
                return Color.FromRgb(26, 178, 51);
            }
            else
            {
                c = Application.Current.Resources["CadetColor"] as Color?;
                if (c != null)
                    return (Color)c;
                return Color.FromRgb(176, 181, 194);
            }
        }
    }

    /// <summary>
    /// Connected returns the ForestGreen85 resource or, if it is absent, a new green brush at 0.85
    /// opacity. Disconnected returns the Mischka resource if present, and only a disconnected state
    /// without Mischka reaches the final grey brush. A resource of another type comes back as null
    /// through the `as` cast.
    /// </summary>
    public SolidColorBrush VPNIconColorBrush
    {
        get
        {
            if (VpnService.Instance.Connected)
                if (Application.Current.Resources.Contains("ForestGreen85"))
                    return Application.Current.Resources["ForestGreen85"] as SolidColorBrush;
                else
                    return new SolidColorBrush(Color.FromRgb(26, 178, 51)) { Opacity = 0.85 };
            else
                if (Application.Current.Resources.Contains("Mischka"))
                return Application.Current.Resources["Mischka"] as SolidColorBrush;
            return new SolidColorBrush(Color.FromRgb(210, 214, 224));
        }
    }

    public string CurrentIpAddress => InfoService.Instance.CurrentIpAddress;
    public Vpn.Region ConfirmedSelectedRegion => InfoService.Instance.ConfirmedSelectedRegion;
    /// <summary>
    /// Connected shows the country detected from the current IP, not the chosen region.
    /// Disconnected with no selection or the Fastest selection shows "Fastest"; otherwise it shows
    /// the region's DisplayName.
    /// </summary>
    public string ConnectionRegionName
    {
        get
        {
            if (VpnService.Instance.Connected)
                return DetectedCountryFullName;
            if (ConfirmedSelectedRegion == null || ConfirmedSelectedRegion.Equals(RegionSelection.Fastest))
                return "Fastest";
            return ConfirmedSelectedRegion.DisplayName;
        }
    }

    /// <summary>
    /// FastestIconShow and CountryFlagShow are exact opposites in every case, so exactly one of the
    /// Fastest icon and the flag is shown.
    /// </summary>
    public bool FastestIconShow
    {
        get
        {
            if (VpnService.Instance.Connected)
                return false;
            return ConfirmedSelectedRegion == null || ConfirmedSelectedRegion.Equals(RegionSelection.Fastest);
        }
    }

    public bool CountryFlagShow
    {
        get
        {
            if (VpnService.Instance.Connected)
                return true;
            if (ConfirmedSelectedRegion == null || ConfirmedSelectedRegion.Equals(RegionSelection.Fastest))
                return false;
            return true;
        }
    }

    /// <summary>
    /// While connected, the flag path is built from the IP country code, so code DE gives
    /// "Assets/Flags/FlagDE.png". Disconnected uses the selected region's Flag, or null with no
    /// selection.
    /// </summary>
    public ImageSource SelectedOrDetectedCountryFlag
    {
        get
        {
            if (VpnService.Instance.Connected)
                return ImageManipulation.LoadEmbeddedResource("Assets/Flags/Flag" + DetectedCountryCode + ".png");
            if (ConfirmedSelectedRegion != null)
                return ConfirmedSelectedRegion.Flag;
            return null;
        }
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||. This is true when a region exists and either the
    /// state-selection setting is on and the region is marked fastest, or the region equals the
    /// Fastest selection.
    /// </summary>
    public bool AlgorithmicFastestSelection =>
        ConfirmedSelectedRegion != null &&
        (Properties.Settings.Default.state_selection && ConfirmedSelectedRegion.IsFastest || ConfirmedSelectedRegion.Equals(RegionSelection.Fastest));

    private string DetectedCountryFullName => InfoService.Instance.CurrentIpCountryFullName;
    private string DetectedCountryCode => InfoService.Instance.CurrentIpCountryCode;

    #endregion

    #region Constructor

    /// <summary>
    /// OnConnectionChanged runs once before subscribing so that bindings read current values at
    /// creation; the handlers then repeat this on each later event.
    /// </summary>
    public Overview()
    {
        OnConnectionChanged();
        ApiService.Instance.CurrentIpChanged += OnCurrentIpChanged;
        VpnService.Instance.ConnectionChanged += OnConnectionChanged;
    }

    /// <summary>
    /// Refreshes the values derived from the detected IP, while selection-dependent values are
    /// refreshed by OnConnectionChanged.
    /// </summary>
    private void OnCurrentIpChanged()
    {
        OnPropertyChanged("CurrentIpAddress");
        OnPropertyChanged("ConnectionRegionName");
        OnPropertyChanged("CountryFlagShow");
        OnPropertyChanged("SelectedOrDetectedCountryFlag");
        OnPropertyChanged("DetectedCountryFullName");
    }

    private void OnConnectionChanged()
    {
        OnPropertyChanged("ConfirmedSelectedRegion");
        OnPropertyChanged("FastestIconShow");
        OnPropertyChanged("AlgorithmicFastestSelection");
        OnPropertyChanged("VPNIconGeometry");
        OnPropertyChanged("VPNIconColorBrush");
        OnPropertyChanged("ConnectedStatus");
        OnPropertyChanged("VPNStatusColor");
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Each of these sets the singleton Dashboard's CurrentView to one fixed view.
    /// </summary>
    public void SwitchViewToVPN()
    {
        Dashboard.Instance.CurrentView = DashboardViews.VPN;
    }

    public void SwitchViewToAntivirus()
    {
        Dashboard.Instance.CurrentView = DashboardViews.Antivirus;
    }

    public void SwitchViewToNotifications()
    {
        Dashboard.Instance.CurrentView = DashboardViews.Notifications;
    }

    #endregion
}
