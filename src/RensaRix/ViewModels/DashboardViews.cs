/*
 * The dashboard's pages; DashboardView buttons carry these values as Tags to switch pages.
 */
namespace RensaRix.ViewModels;

public enum DashboardViews
{
    Overview,
    VPN,
    Antivirus,
    IDMonitoring,
    DataRemoval,
    VPN_RegionSelection,
    VPN_Settings,
    Notifications,
    App_Settings
}
