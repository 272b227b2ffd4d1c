/*
 * A switch drawn as a rounded track holding a knob, with the ToggleButton's IsChecked state
 * driving the look. When on, the knob sits at the right over a Cornflower track; when off, it sits
 * at the left over an Iron track. User clicks go through OnToggle, which raises SwitchOn or
 * SwitchOff, while OnChecked and OnUnchecked refresh the look for any change of state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RensaRix.Views.Components
{
    public class ToggleSwitch : ToggleButton
    {
        /// <summary>
        /// Both events bubble, so a parent element can handle them for several switches at once.
        /// </summary>
        public static readonly RoutedEvent SwitchOnEvent = EventManager.RegisterRoutedEvent(nameof(SwitchOn), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ToggleSwitch));
        public static readonly RoutedEvent SwitchOffEvent = EventManager.RegisterRoutedEvent(nameof(SwitchOff), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ToggleSwitch));

        // Raised only when the user toggles the switch, not when IsOn is set from code
        public event RoutedEventHandler SwitchOn
        {
            add => AddHandler(SwitchOnEvent, value);
            remove => RemoveHandler(SwitchOnEvent, value);
        }

        public event RoutedEventHandler SwitchOff
        {
            add => AddHandler(SwitchOffEvent, value);
            remove => RemoveHandler(SwitchOffEvent, value);
        }

        public bool IsOn
        {
            // A null IsChecked reads as off.
            get => IsChecked == true;
            set => IsChecked = value;
        }

        private readonly Border Track = new()
        {
            Width = 40,
            Height = 22,
            CornerRadius = new CornerRadius(11),
            Padding = new Thickness(2),
        };

        private readonly Ellipse Knob = new()
        {
            Width = 18,
            Height = 18,
            Fill = Brushes.White,
        };

        public ToggleSwitch()
        {
            Template = new ControlTemplate(typeof(ToggleButton)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) };
            Cursor = Cursors.Hand;
            // The track's height of 22 minus 2 + 2 of padding leaves exactly the knob's 18.
            Track.Child = Knob;
            Content = Track;
            UpdateLook();
        }

        protected override void OnToggle()
        {
            base.OnToggle();
            // base.OnToggle has already flipped IsChecked, so IsOn holds the new state: a click
            // that turns the switch from off to on raises SwitchOn.
            RaiseEvent(new RoutedEventArgs(IsOn ? SwitchOnEvent : SwitchOffEvent, this));
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            UpdateLook();
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            UpdateLook();
        }

        private void UpdateLook()
        {
            Track.Background = Application.Current.FindResource(IsOn ? "Cornflower" : "Iron") as Brush;
            Knob.HorizontalAlignment = IsOn ? HorizontalAlignment.Right : HorizontalAlignment.Left;
        }
    }
}
