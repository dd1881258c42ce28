// Stand-in for Telerik Document Processing, xlsx part: collects the distinct cell formats of a workbook into the
// fonts, fills, borders, number formats and cell formats of an Office Open XML style sheet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using Telerik.Windows.Documents.Spreadsheet.Model;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx
{
    internal class StyleTable
    {
        private const double DefaultFontSize = 11;
        private const uint DateTimeFormatId = 22;

        private readonly List<string> _fonts = new List<string>();
        private readonly List<string> _fills = new List<string>();
        private readonly List<string> _borders = new List<string>();
        private readonly List<string> _formats = new List<string>();
        private readonly List<string> _xfs = new List<string>();

        private readonly X.Fonts _fontsXml = new X.Fonts();
        private readonly X.Fills _fillsXml = new X.Fills();
        private readonly X.Borders _bordersXml = new X.Borders();
        private readonly X.NumberingFormats _formatsXml = new X.NumberingFormats();
        private readonly X.CellFormats _xfsXml = new X.CellFormats();

        public StyleTable()
        {
            Font(false, null, null);
            // The first two fills are reserved by the format: none and gray125.
            _fills.Add("none");
            _fillsXml.Append(new X.Fill(new X.PatternFill { PatternType = X.PatternValues.None }));
            _fills.Add("gray125");
            _fillsXml.Append(new X.Fill(new X.PatternFill { PatternType = X.PatternValues.Gray125 }));
            Border(null);
            IndexOf(new Cell());
        }

        /// <summary>The index of the cell format of this cell, added when new; 0 is the default.</summary>
        public uint IndexOf(Cell cell)
        {
            var font = Font(cell.IsBold, cell.FontSize, cell.ForeColor);
            var fill = Fill(cell.Fill as PatternFill);
            var border = Border(cell.Borders);
            var format = NumberFormat(cell);
            var key = string.Join("|", font, fill, border, format, cell.HorizontalAlignment);
            var index = _xfs.IndexOf(key);
            if (index >= 0)
                return (uint)index;

            var xf = new X.CellFormat { FontId = font, FillId = fill, BorderId = border, NumberFormatId = format, FormatId = 0 };
            if (font != 0) xf.ApplyFont = true;
            if (fill != 0) xf.ApplyFill = true;
            if (border != 0) xf.ApplyBorder = true;
            if (format != 0) xf.ApplyNumberFormat = true;
            if (cell.HorizontalAlignment != null && cell.HorizontalAlignment != RadHorizontalAlignment.General)
            {
                xf.ApplyAlignment = true;
                xf.Alignment = new X.Alignment { Horizontal = Horizontal(cell.HorizontalAlignment.Value) };
            }
            _xfs.Add(key);
            _xfsXml.Append(xf);
            return (uint)(_xfs.Count - 1);
        }

        public X.Stylesheet ToStylesheet()
        {
            var sheet = new X.Stylesheet();
            if (_formats.Count > 0)
            {
                _formatsXml.Count = (uint)_formats.Count;
                sheet.Append(_formatsXml);
            }
            _fontsXml.Count = (uint)_fonts.Count;
            _fillsXml.Count = (uint)_fills.Count;
            _bordersXml.Count = (uint)_borders.Count;
            _xfsXml.Count = (uint)_xfs.Count;
            sheet.Append(_fontsXml, _fillsXml, _bordersXml,
                new X.CellStyleFormats(new X.CellFormat { FontId = 0, FillId = 0, BorderId = 0, NumberFormatId = 0 }) { Count = 1 },
                _xfsXml);
            return sheet;
        }

        private uint Font(bool bold, double? size, ThemableColor color)
        {
            var key = string.Join("|", bold, size, color == null ? null : Argb(color.LocalValue));
            var index = _fonts.IndexOf(key);
            if (index >= 0)
                return (uint)index;
            var font = new X.Font();
            if (bold)
                font.Append(new X.Bold());
            font.Append(new X.FontSize { Val = size ?? DefaultFontSize });
            if (color != null)
                font.Append(new X.Color { Rgb = Argb(color.LocalValue) });
            font.Append(new X.FontName { Val = "Calibri" });
            _fonts.Add(key);
            _fontsXml.Append(font);
            return (uint)(_fonts.Count - 1);
        }

        private uint Fill(PatternFill fill)
        {
            if (fill == null)
                return 0;
            var key = "solid|" + Argb(fill.PatternColor) + "|" + Argb(fill.BackgroundColor);
            var index = _fills.IndexOf(key);
            if (index >= 0)
                return (uint)index;
            _fills.Add(key);
            _fillsXml.Append(new X.Fill(new X.PatternFill(
                new X.ForegroundColor { Rgb = Argb(fill.PatternColor) },
                new X.BackgroundColor { Rgb = Argb(fill.BackgroundColor) }) { PatternType = X.PatternValues.Solid }));
            return (uint)(_fills.Count - 1);
        }

        private uint Border(CellBorders borders)
        {
            var key = borders == null ? "none" : string.Join("|", Key(borders.Left), Key(borders.Right), Key(borders.Top), Key(borders.Bottom));
            var index = _borders.IndexOf(key);
            if (index >= 0)
                return (uint)index;
            var border = new X.Border();
            border.Append(
                Edge(new X.LeftBorder(), borders == null ? null : borders.Left),
                Edge(new X.RightBorder(), borders == null ? null : borders.Right),
                Edge(new X.TopBorder(), borders == null ? null : borders.Top),
                Edge(new X.BottomBorder(), borders == null ? null : borders.Bottom),
                new X.DiagonalBorder());
            _borders.Add(key);
            _bordersXml.Append(border);
            return (uint)(_borders.Count - 1);
        }

        private static string Key(CellBorder border)
        {
            return border == null || border.Style == CellBorderStyle.None ? "none"
                : border.Style + (border.Color == null ? string.Empty : Argb(border.Color.LocalValue));
        }

        private static T Edge<T>(T edge, CellBorder border) where T : X.BorderPropertiesType
        {
            if (border == null || border.Style == CellBorderStyle.None)
                return edge;
            edge.Style = border.Style == CellBorderStyle.Thin ? X.BorderStyleValues.Thin
                : border.Style == CellBorderStyle.Medium ? X.BorderStyleValues.Medium : X.BorderStyleValues.Thick;
            if (border.Color != null)
                edge.Append(new X.Color { Rgb = Argb(border.Color.LocalValue) });
            return edge;
        }

        private uint NumberFormat(Cell cell)
        {
            if (string.IsNullOrEmpty(cell.Format))
                return cell.Value is DateTime ? DateTimeFormatId : 0;
            if (cell.Format == "0")
                return 1;
            if (cell.Format == "0.00%")
                return 10;
            var index = _formats.IndexOf(cell.Format);
            if (index < 0)
            {
                _formats.Add(cell.Format);
                index = _formats.Count - 1;
                _formatsXml.Append(new X.NumberingFormat { NumberFormatId = (uint)(164 + index), FormatCode = cell.Format });
            }
            return (uint)(164 + index);
        }

        private static X.HorizontalAlignmentValues Horizontal(RadHorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case RadHorizontalAlignment.Left: return X.HorizontalAlignmentValues.Left;
                case RadHorizontalAlignment.Center: return X.HorizontalAlignmentValues.Center;
                case RadHorizontalAlignment.Right: return X.HorizontalAlignmentValues.Right;
                default: return X.HorizontalAlignmentValues.General;
            }
        }

        private static string Argb(Color color)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }
    }
}
