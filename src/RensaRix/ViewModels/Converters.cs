/*
 * WPF one-way value converters that turn view-model values into what the XAML shows. A VPN region
 * becomes a visibility, depending on whether it is the Fastest selection. A VPN process status
 * becomes a short label and a longer description, and an image source becomes a visibility. Each
 * ConvertBack throws NotSupportedException, so these bindings must not write back. Each Convert
 * wraps its work in a try block, so an unexpected value gives a fallback result instead of an
 * exception during binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace RensaRix.ViewModels;

/// <summary>
/// Shows the element for any region other than the Fastest selection and hides it for Fastest. It
/// is the mirror of FastestToVisibilityConverter below.
/// </summary>
public class RegionWithFlagToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        try
        {
            // A value that is not a Region becomes null here, and the Equals call below then
            // throws. The catch turns that into Collapsed, so null and wrong-typed values hide the
            // element.
            var region = value as RensaRix.ViewModels.Vpn.Region; // Convert to a RensaRix.ViewModels.Vpn.Region object

            if (region.Equals(RensaRix.ViewModels.Vpn.RegionSelection.Fastest)) // fastest
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }
        catch (Exception)
        {
            return Visibility.Collapsed;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Visible only when the value equals RegionSelection.Fastest, as decided by Region.Equals. For a
/// non-null Region, exactly one of this converter and the one above gives Visible.
/// </summary>
public class FastestToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        try
        {
            var region = value as RensaRix.ViewModels.Vpn.Region; // Convert to a RensaRix.ViewModels.Vpn.Region object

            if (region.Equals(RensaRix.ViewModels.Vpn.RegionSelection.Fastest))
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed; 
        }
        catch (Exception)
        {
            return Visibility.Collapsed;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Both ConnectRequested and Connecting read "Connecting...", so the label does not tell a
/// requested connection from one in progress.
/// </summary>
public class ConnectionStatusToStatusTextConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        try
        {
            // The as-cast to a nullable enum gives null for null or any other type. Null equals
            // none of the statuses below, so such input falls through to "Disconnected".
            var status = value as Services.VpnProcessStatus?;

            if (status == Services.VpnProcessStatus.Connected)
            {
                return "Connected";
            }
            if (status == Services.VpnProcessStatus.Connecting)
            {
                return "Connecting...";
            }
            if (status == Services.VpnProcessStatus.Reconnecting)
            {
                return "Reconnecting...";
            }
            if (status == Services.VpnProcessStatus.Disconnecting)
            {
                return "Disconnecting...";
            }
            if (status == Services.VpnProcessStatus.Cancelling)
            {
                return "Cancelling...";
            }
            if (status == Services.VpnProcessStatus.ConnectRequested)
            {
                return "Connecting...";
            }
            if (status == Services.VpnProcessStatus.Idle)
            {
                return "Disconnected";
            }

            return "Disconnected";
        }
        catch (Exception)
        {
            return Visibility.Collapsed;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Uses the same status cases as the status-text converter but gives a one-line description.
/// ConnectRequested shares the Connecting text, and Idle shares the final fallback text.
/// </summary>
public class ConnectionStatusToDescriptionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        try
        {
            // Null or a wrong type matches no case here and reaches the final exposed-traffic
            // text.
            var status = value as Services.VpnProcessStatus?;

            if (status == Services.VpnProcessStatus.Connected)
            {
                return "Your internet traffic is encrypted";
            }
            if (status == Services.VpnProcessStatus.Connecting)
            {
                return "Establishing secure route";
            }
            if (status == Services.VpnProcessStatus.Reconnecting)
            {
                return "Switching secure route";
            }
            if (status == Services.VpnProcessStatus.Disconnecting)
            {
                return "Returning to exposed network";
            }
            if (status == Services.VpnProcessStatus.Cancelling)
            {
                return "";
            }
            if (status == Services.VpnProcessStatus.ConnectRequested)
            {
                return "Establishing secure route";
            }
            if (status == Services.VpnProcessStatus.Idle)
            {
                return "Your internet traffic is exposed";
            }

            return "Your internet traffic is exposed";
        }
        catch (Exception)
        {
            return Visibility.Collapsed;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Visible for any ImageSource instance, subclasses included. Null or any other type gives
/// Collapsed.
/// </summary>
public class ImageSourceToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        try
        {
            if (value is ImageSource)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }
        catch (Exception)
        {
            return Visibility.Collapsed;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
