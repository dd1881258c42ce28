// Stand-in for WPF's PresentationCore at run time under Mono: System.Windows.Media.Brush, SolidColorBrush and the named
// brushes that the view models' colour properties hand to their views (Melnoro.ViewModel AccessLevelViewModel.ForegroundMessage,
// FoundedDeviceViewModel.Background), with their standard colours.
namespace System.Windows.Media
{
    public abstract class Brush
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public static class Brushes
    {
        private static readonly SolidColorBrush GreenBrush = new SolidColorBrush(Color.FromRgb(0x00, 0x80, 0x00));
        private static readonly SolidColorBrush RedBrush = new SolidColorBrush(Colors.Red);

        public static SolidColorBrush Green { get { return GreenBrush; } }
        public static SolidColorBrush Red { get { return RedBrush; } }
    }
}
