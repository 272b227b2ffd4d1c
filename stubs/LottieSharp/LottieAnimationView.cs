// Stand-in for LottieSharp's LottieAnimationView (the package is not served): a renderer, so it draws nothing.
// It holds the file it is bound to and the repeat count, and never plays.
using System.Windows;
using System.Windows.Controls;

namespace LottieSharp.WPF
{
    public class LottieAnimationView : Control
    {
        public static readonly DependencyProperty FileNameProperty =
            DependencyProperty.Register(nameof(FileName), typeof(string), typeof(LottieAnimationView));

        public static readonly DependencyProperty RepeatCountProperty =
            DependencyProperty.Register(nameof(RepeatCount), typeof(int), typeof(LottieAnimationView), new PropertyMetadata(0));

        public string FileName
        {
            get => (string)GetValue(FileNameProperty);
            set => SetValue(FileNameProperty, value);
        }

        public int RepeatCount
        {
            get => (int)GetValue(RepeatCountProperty);
            set => SetValue(RepeatCountProperty, value);
        }

        public bool IsPlaying => false;
    }
}
