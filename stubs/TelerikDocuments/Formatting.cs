// Stand-in for Telerik Document Processing (Telerik.Windows.Documents.Spreadsheet.Model): colours, borders, fills,
// alignment and number formats of cells.
using System.Windows.Media;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public class ThemableColor
    {
        public ThemableColor(Color color)
        {
            LocalValue = color;
        }

        public Color LocalValue { get; private set; }

        public static ThemableColor FromArgb(byte alpha, byte red, byte green, byte blue)
        {
            return new ThemableColor(Color.FromArgb(alpha, red, green, blue));
        }
    }

    public enum CellBorderStyle
    {
        None,
        Thin,
        Medium,
        Thick
    }

    public class CellBorder
    {
        public CellBorder(CellBorderStyle style, ThemableColor color)
        {
            Style = style;
            Color = color;
        }

        public CellBorderStyle Style { get; private set; }

        public ThemableColor Color { get; private set; }
    }

    public class CellBorders
    {
        public CellBorders(CellBorder left, CellBorder top, CellBorder right, CellBorder bottom,
            CellBorder insideHorizontal, CellBorder insideVertical, CellBorder diagonalUp, CellBorder diagonalDown)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
            InsideHorizontal = insideHorizontal;
            InsideVertical = insideVertical;
            DiagonalUp = diagonalUp;
            DiagonalDown = diagonalDown;
        }

        public CellBorder Left { get; set; }
        public CellBorder Top { get; set; }
        public CellBorder Right { get; set; }
        public CellBorder Bottom { get; set; }
        public CellBorder InsideHorizontal { get; set; }
        public CellBorder InsideVertical { get; set; }
        public CellBorder DiagonalUp { get; set; }
        public CellBorder DiagonalDown { get; set; }
    }

    public interface IFill
    {
    }

    public enum PatternType
    {
        Solid
    }

    public class PatternFill : IFill
    {
        public PatternFill(PatternType patternType, Color patternColor, Color backgroundColor)
        {
            PatternType = patternType;
            PatternColor = patternColor;
            BackgroundColor = backgroundColor;
        }

        public PatternType PatternType { get; private set; }

        public Color PatternColor { get; private set; }

        public Color BackgroundColor { get; private set; }
    }

    public enum RadHorizontalAlignment
    {
        General,
        Left,
        Center,
        Right
    }

    /// <summary>An Excel number format such as "0.00%" or "dd.mm.yyyy hh:mm:ss".</summary>
    public class CellValueFormat
    {
        public CellValueFormat(string formatString)
        {
            FormatString = formatString;
        }

        public string FormatString { get; private set; }
    }
}
