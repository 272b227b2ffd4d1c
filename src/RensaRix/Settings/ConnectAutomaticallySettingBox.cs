using System.Windows;
using System.Windows.Controls;
using static RensaRix.Shared.Utilities;

namespace RensaRix.Settings
{
    /// <summary>
    /// _Setting is matched against SettingsService.Instance.ConnectOn to find the selected row.
    /// Description supplies the panel's inner description, and Content is the title shown.
    /// </summary>
    public class ConnectAutomaticallySettingBox : ListBoxItem
    {
        public readonly ConnectAutomatically _Setting;
        public readonly string Description;

        public ConnectAutomaticallySettingBox(string title, ConnectAutomatically setting, string description)
        {
            Content = title;
            _Setting = setting;
            Description = description;
            HorizontalContentAlignment = HorizontalAlignment.Left;
            VerticalContentAlignment = VerticalAlignment.Center;
        }
    }
}
