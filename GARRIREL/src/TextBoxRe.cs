using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Media;

namespace GARRIREL
{
    /// <summary>
    /// Text box whose text must match the regular expression RegExpr; while it does not, the box is
    /// shown in the error colour and IsValid is false.
    /// </summary>
    public class TextBoxRe : TextBox
    {
        private string _regExpr;
        private Brush _normalBackground;

        public TextBoxRe()
        {
            TextChanged += (s, e) => Check();
        }

        public string RegExpr
        {
            get { return _regExpr; }
            set
            {
                _regExpr = value;
                Check();
            }
        }

        public bool IsValid { get; private set; } = true;

        private void Check()
        {
            var valid = true;
            if (!string.IsNullOrEmpty(_regExpr))
            {
                try
                {
                    valid = Regex.IsMatch(Text ?? string.Empty, "^(?:" + _regExpr + ")$");
                }
                catch (ArgumentException)
                {
                    valid = false;
                }
            }
            if (_normalBackground == null) _normalBackground = Background;
            IsValid = valid;
            Background = valid ? _normalBackground : Brushes.MistyRose;
        }
    }
}
