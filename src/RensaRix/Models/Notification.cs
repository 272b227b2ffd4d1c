/*
 * Notification data types. AlertType tags the area an alert belongs to. BaseNotification derives
 * from BaseViewModel and carries a title, recorded date and type. Its subclasses add VPN texts,
 * antivirus or ID-monitoring resolution lists, or, for data removal, nothing.
 * VpnNotificationComponent checks for the VpnNotification subtype when it is constructed.
 */
using RensaRix.ViewModels;

namespace RensaRix.Models;

public enum AlertType
{
    Vpn,
    Antivirus,
    IdMonitoring,
    DataRemoval,
    Application,
}

public class BaseNotification : BaseViewModel
{
    public string Title { get; set; }
    public DateTime RecordedDate { get; set; }
    /// <summary>
    /// Set separately from the subclass, so nothing here ties TypeOfAlert to the notification's
    /// actual subtype.
    /// </summary>
    public AlertType TypeOfAlert { get; set; }
}

public class VpnNotification : BaseNotification
{
    public string AlertTitle { get; set; }
    public string AlertSubtitle { get; set; }
    public string DescriptionTitle { get; set; }
    public string Description { get; set; }
    public string ButtonText { get; set; }
}

public class AntivirusNotification : BaseNotification
{
    public List<AntivirusResolution>? Resolutions { get; set; }
}

public class IdMonitoringNotification : BaseNotification
{
    public string Email { get; set; }
    public string SiteName { get; set; }
    public string BreachName { get; set; }
    public DateTime DateFound { get; set; }
    public List<IdMonitoringResolution>? Resolutions { get; set; }
}

public class DataRemovalNotification : BaseNotification
{

}
