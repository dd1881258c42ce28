// Stand-in for WPF's PresentationCore at run time under Mono: System.Windows.Media.Color and the named colours the
// tree's non-visual code uses, with their standard values.
namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public static Color FromRgb(byte r, byte g, byte b)
        {
            return FromArgb(255, r, g, b);
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromRgb(0x00, 0x00, 0x00); } }
        public static Color DarkBlue { get { return Color.FromRgb(0x00, 0x00, 0x8B); } }
        public static Color DarkGray { get { return Color.FromRgb(0xA9, 0xA9, 0xA9); } }
        public static Color DarkRed { get { return Color.FromRgb(0x8B, 0x00, 0x00); } }
        public static Color DimGray { get { return Color.FromRgb(0x69, 0x69, 0x69); } }
        public static Color LightGray { get { return Color.FromRgb(0xD3, 0xD3, 0xD3); } }
        public static Color PaleGreen { get { return Color.FromRgb(0x98, 0xFB, 0x98); } }
        public static Color Red { get { return Color.FromRgb(0xFF, 0x00, 0x00); } }
        public static Color Transparent { get { return Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF); } }
    }
}
