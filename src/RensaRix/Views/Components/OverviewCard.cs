/*
 * A button with a hand cursor, styled by the BaseInvisibleButtonStyle resource, with its content
 * stretched to the card's full width.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RensaRix.Views.Components
{
    public class OverviewCard : Button
    {
        public OverviewCard()
        {
            Style = (Style)Application.Current.FindResource("BaseInvisibleButtonStyle");
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            Cursor = Cursors.Hand;
        }
    }
}
