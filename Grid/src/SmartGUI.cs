/*
 * Builds WPF editor controls for property objects. Each property's value category and constraint
 * string pick the control, which is bound two-way to the property's Value so that edits flow
 * straight back. The public Generate overloads pass properties through PropertiesProcessing and
 * ProcessProperty. These wrap each control in a GUIPair with a label and add the Quality overlay
 * when requested. Exception messages are collected into an errors string instead of being thrown.
 * GenerateTU instead pairs a command property with a target property, showing the target's current
 * value disabled next to a command control. Two constructor flags, fixed per instance, decide
 * whether tooltip refresh runs and whether quality overlays are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using
 System.Windows.Controls;
using System.Windows;
using GARRIREL;
using System.Windows.Data;
using Valnevia.Controls.DateTime;
using OPCBase;
using Telerik.Windows.Controls;
using Syncfusion.Windows.Shared;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using
System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Media;
using Grid;

namespace Grid
{
    /// <summary>
    /// Генератор нужных контролов для набора объектов/параметров.
    /// </summary>
    public class SmartGUI
    {
        /// <summary>
        /// Set once in the constructor. When true, ProcessProperty routes every property through
        /// GetBodyControlEx, which adds the quality overlay; otherwise it uses GetBodyControl.
        /// </summary>
        private readonly bool _showUncertain;
        /// <summary>
        /// The converters are created once per instance and shared by every binding this generator
        /// builds, so any state they hold is shared by all generated controls.
        /// </summary>
        readonly IValueConverter _booleanConverter = new BooleanConverter();
        readonly IValueConverter _hexStrConverter = new HexStrConverter();
        readonly IValueConverter _int64ToTextConverter = new Int64ToTextConverter();
        readonly IValueConverter _int64ToDecimal = new Int64ToDecimal();
        readonly IValueConverter _int64ToDouble = new Int64ToDouble();
        /// <summary>
        /// The two quality converters get the same Visible/Collapsed pair in swapped order, so for
        /// any one Quality value the uncertainty label and the value control always take opposite
        /// visibility.
        /// </summary>
        readonly IValueConverter _uncertainToVisible = new UncertainToObjectConverter(Visibility.Visible, Visibility.Collapsed);
        readonly IValueConverter _uncertainToInvisible = new UncertainToObjectConverter(Visibility.Collapsed, Visibility.Visible);
        /// <summary>
        /// The initializer value is always overwritten by the constructor. The flag gates
        /// Body_TextBoxDataContextChanged, which returns at once when it is false, so no tooltips
        /// are refreshed.
        /// </summary>
        private readonly  bool _badCodeEnabled = true;
        /// <summary>
        /// Генератор нужных контролов для набора объектов/параметров.
        /// </summary>
        /// <param name="badCodeEnabled">Позволяет выбрать качество реализации генерации контролов. В случае false реализация более строгая, в случае true - более толерантна к ошибкам. Разработан и используется, чтобы переключить функционал ТуТ на толерантный, так как ставить защиты повсюду нельзя, потребовало бы значительных ресурсов.</param>
        /// <param name="showUncertain">Аналогично позволяет выбрать отображать ли качество параметров(их неопределенность).</param>
        public SmartGUI(bool badCodeEnabled, bool showUncertain)
        {
            _badCodeEnabled = badCodeEnabled;
            _showUncertain = showUncertain;
        }

        /// <summary>
        /// Every editable control goes through this binding: path "Value" on the property itself,
        /// TwoWay, pushed on each PropertyChanged, so every keystroke or click writes back without
        /// waiting for focus loss. A null converter passes values through unchanged.
        /// </summary>
        private System.Windows.Data.Binding GetBinding(IProperty property, 
            IValueConverter converter = null)
        {
            return new System.Windows.Data.Binding("Value")
            {
                Mode = BindingMode.TwoWay,
                Source = property,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = converter
            };
        }

        /// <summary>
        /// Parses the constraint string for MinLength(n) and MaxLength(n). Only when both are
        /// present, both parse, and they are equal does it build a fixed-width hex box. For
        /// example, "MinLength(4) MaxLength(4)" gives a TextBoxHexFixed with 4 digits and returns
        /// true. The returned flag tells GenerateByteArray which concrete type resBody holds.
        /// </summary>
        private bool CreateHexTextBox(ref Control resBody, string mask)
        {
            int minHexBoxSymbols = 0;
            int maxHexBoxSymbols = 0;

            Match matchMinLength = Regex.Match(mask, @"MinLength\(\d+\)");
            Match matchMaxLength = Regex.Match(mask, @"MaxLength\(\d+\)");

            // Both markers are required; a mask with only one of them falls back to the
            // free-length hex box.
            if (!matchMaxLength.Success || !matchMinLength.Success)
            {
                resBody = new TextBoxHex();
                resBody.DataContextChanged += Body_TextBoxDataContextChanged;
                return false;
            }

            Match matchMinDigits = Regex.Match(matchMinLength.Value, @"\d+");
            Match matchMaxDigits = Regex.Match(matchMaxLength.Value, @"\d+");

            // The \d+ match cannot be empty here, but a digit run too long for int makes TryParse
            // fail, which also leads to the free-length box.
            if (!int.TryParse(matchMinDigits.Value, out minHexBoxSymbols) ||
                !int.TryParse(matchMaxDigits.Value, out maxHexBoxSymbols))
            {
                resBody = new TextBoxHex();
                resBody.DataContextChanged += Body_TextBoxDataContextChanged;
                return false;
            }
            // Unequal bounds such as MinLength(2) MaxLength(8) describe a variable length, which
            // the fixed box cannot express.
            if (maxHexBoxSymbols != minHexBoxSymbols)
            {
                resBody = new TextBoxHex();
                resBody.DataContextChanged += Body_TextBoxDataContextChanged;
                return false;
            }

            // The DataContextChanged handler is attached on every path so the tooltip logic sees
            // hex boxes of either kind.
            resBody = new TextBoxHexFixed();
            resBody.DataContextChanged += Body_TextBoxDataContextChanged;
            (resBody as TextBoxHexFixed).NumberOfDigits = minHexBoxSymbols;

            return true;
        }

        /// <summary>
        /// Extracts the argument of the tb marker from the constraint string and uses it as the
        /// regular expression of a password box. Trace with mask "RegExpr((a|b))": indexReg is 0,
        /// the stripped mask is "(a|b))", GetEndPosInRegEx returns 5, and Substring(0, 5) yields
        /// "(a|b)".
        /// </summary>
        private Control GenerateRegExpPassword(IProperty property, string mask, string tb)
        {
            // The marker's index in the original string equals the argument's start in the
            // stripped string, because Replace closes the gap exactly at that position. Replace
            // removes every occurrence of the marker, not only the first.
            var indexReg = mask.IndexOf(tb, 0);
            mask = mask.Replace(tb, "");
            var indexEnd = GetEndPosInRegEx(mask);
            // With no unmatched closing parenthesis, the whole stripped string is kept, including
            // any text that preceded the marker.
            if (indexEnd != -1)
                mask = mask.Substring(indexReg, indexEnd - indexReg);

            PasswordTextBox pwBox = new PasswordTextBox();
            pwBox.RegExpr = mask;
            // When the property has no value, the extracted mask itself is shown as the initial
            // password text until the binding supplies a value.
            pwBox.Password = property.IsValueNull ? mask : property.Value.ToString().Trim();
            pwBox.DataContextChanged += Body_TextBoxDataContextChanged;
            // The password is bound without a converter, so the property's Value must accept the
            // raw string.
            var pw = GetBinding(property);

            pwBox.SetBinding(PasswordTextBox.PasswordProperty, pw);
            return pwBox;
        }

        /// <summary>
        /// Uses the same marker extraction as GenerateRegExpPassword, but builds a visible
        /// TextBoxRe that honours the property's read-only state. It is used for RegExpr
        /// constraints on non-password properties.
        /// </summary>
        private Control GenerateRegExpTextBox(IProperty property, string mask, string tb)
        {
            var indexReg = mask.IndexOf(tb, 0);
            mask = mask.Replace(tb, "");
            var indexEnd = GetEndPosInRegEx(mask);
            if (indexEnd != -1)
                mask = mask.Substring(indexReg, indexEnd - indexReg);


            TextBoxRe reBox = new TextBoxRe();
            reBox.RegExpr = mask;

            // As in the password case, a null value leaves the regular expression text in the box
            // as its initial content.
            reBox.Text = property.IsValueNull ? mask : property.Value.ToString().Trim();

            reBox.IsReadOnly = property.ReadOnly();
            reBox.DataContextChanged += Body_TextBoxDataContextChanged;

            var tb_binding = GetBinding(property);

            reBox.SetBinding(TextBoxRe.TextProperty, tb_binding);
            return reBox;
        }

        /// <summary>
        /// Handles MaskEdit(...) constraints by the same extraction rule as the RegExpr variants.
        /// For example, "MaskEdit(000-000)" becomes the mask "000-000". The one masked box serves
        /// both plain and password properties, switching which dependency property is bound.
        /// </summary>
        private Control GenerateMaskEditBox(IProperty property, string mask, string me)
        {
                var maskedEditBox = new MaskedTextBoxEx();
                maskedEditBox.DataContextChanged += Body_TextBoxDataContextChanged;
                var indexMask = mask.IndexOf(me, 0);
                mask = mask.Replace(me, "");
                var indexEnd = GetEndPosInRegEx(mask);
                if (indexEnd != -1)
                    mask = mask.Substring(indexMask, indexEnd - indexMask);
                maskedEditBox.Mask = mask;

                maskedEditBox.VerticalContentAlignment = VerticalAlignment.Center;

                maskedEditBox.IsReadOnly = property.ReadOnly();

                var binding = GetBinding(property);

                // Password properties bind PasswordProperty instead of TextProperty, so the secret
                // never goes through the visible Text binding.
                if (property.Definition.ValueCategory == PropertyValueCategory.Password)
                {
                    maskedEditBox.IsPassword = true;
                    maskedEditBox.Password = property.IsValueNull ? mask : property.Value.ToString().Trim();
                    maskedEditBox.SetBinding(MaskedTextBoxEx.PasswordProperty, binding);
                }
                else
                {
                    maskedEditBox.Text = property.IsValueNull ? mask : property.Value.ToString().Trim();
                    maskedEditBox.SetBinding(MaskedTextBoxEx.TextProperty, binding);
                }

                return maskedEditBox;
        }

        /// <summary>
        /// Builds an integer editor in one of three forms. A ValueSlider is used when
        /// IsNeedRangeControl says the ranges matter. A plain read-only text box is used for
        /// read-only properties. Otherwise it is a Syncfusion UpDown with zero decimal places,
        /// whose limits come from the last range or, failing that, from the value type.
        /// </summary>
        private Control GenerateDecimalSlider(IProperty property,  string sValue)
        {
            long MinValue = 0;
            long MaxValue = 0;

            // The slider's IsEnabled follows ReadOnly, because read-only properties with ranges
            // still take this branch.
            if (IsNeedRangeControl(property))
            {
                ValueSlider td = new ValueSlider{ IsEnabled = !property.ReadOnly()};
                td.DataContextChanged += Body_TextBoxDataContextChanged;

                foreach (IValueRange range in property.Definition.Ranges)
                    td.AddRange(range.Min, range.Max, range.Step, range.Name);

                td.Text = sValue;

                // The slider exchanges text, so the Int64 value is converted to and from text in
                // the binding.
                Binding tbb = GetBinding(property, _int64ToTextConverter);

                td.SetBinding(ValueSlider.TextProperty, tbb);
                return td;

            }
            else
            {
                // Read-only integers skip the spinner entirely and bind Value straight to Text
                // with no converter.
                if (property.ReadOnly())
                {
                    TextBox textBox = new TextBox
                    {
                        VerticalContentAlignment = VerticalAlignment.Center,
                        HorizontalContentAlignment = HorizontalAlignment.Right,
                        TextAlignment = TextAlignment.Right,
                        IsReadOnly = true
                    };

                    Binding textBinding = GetBinding(property);
                    textBox.SetBinding(TextBox.TextProperty, textBinding);
                    return textBox;
                }

                double MaxDouble = 0;
                double MinDouble = 0;

                // The loop keeps only the last range's Max and Min; its name and step are read but
                // not used here.
                if (property.Definition.Ranges != null)
                {
                    foreach (var range in property.Definition.Ranges)
                    {
                        var rangeName = range.Name;
                        var step = range.Step;
                        MaxDouble = range.Max;
                        MinDouble = range.Min;
                    }
                }

                Syncfusion.Windows.Shared.UpDown tb = new Syncfusion.Windows.Shared.UpDown
                {
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    TextAlignment = TextAlignment.Right,
                    NumberDecimalDigits = 0,
                    AnimationSpeed = 0
                };
                tb.DataContextChanged += Body_TextBoxDataContextChanged;

                // Max <= Min covers both "no ranges", where both stay 0, and a degenerate range.
                // For example, a UI1 property without ranges ends with MinValue 0 and MaxValue
                // 255. Convert.ToInt64 rounds a fractional range bound to the nearest integer,
                // ties to even.
                if (MaxDouble <= MinDouble)
                {
                    MaxValue = Convert.ToInt64(MaxDouble);
                    MinValue = Convert.ToInt64(MinDouble);
                    // For value types not listed in GetMinMaxPropValueType_Decimal, the method
                    // changes nothing, so the limits stay at the converted range values, for
                    // example 0 and 0.
                    GetMinMaxPropValueType_Decimal(property, ref MinValue, ref MaxValue);
                    tb.MaxValue = MaxValue;
                    tb.MinValue = MinValue;
                }
                else
                {
                    tb.MaxValue = Convert.ToInt64(MaxDouble);
                    tb.MinValue = Convert.ToInt64(MinDouble);
                }

                // The initial value is parsed with the current culture, matching the string that
                // Value.ToString() produced in GetBodyControl.
                tb.Value = sValue.ConvertToDoubleNull(CultureInfo.CurrentCulture, NumberFormatInfo.CurrentInfo);
                // The UpDown works in double while the property holds Int64, so this converter
                // bridges the two in both directions.
                Binding tbb = GetBinding(property, _int64ToDouble);
                tb.SetBinding(UpDown.ValueProperty, tbb);
                
                return tb;

            }
        }

        /// <summary>
        /// Floating-point counterpart of GenerateDecimalSlider. It uses the same slider-or-spinner
        /// choice, but it has no separate read-only text box branch: read-only spinners are locked
        /// instead. The spinner shows six decimal places.
        /// </summary>
        private Control GenerateFloatSlider(IProperty property, string sValue)
        {
            // One binding without a converter serves both branches, because slider text and
            // spinner value exchange the value as is.
            Binding tbb = GetBinding(property);

            if (IsNeedRangeControl(property))
            {
                ValueSlider td = new ValueSlider{ IsEnabled = !property.ReadOnly()};
                td.DataContextChanged += Body_TextBoxDataContextChanged;

                foreach (IValueRange range in property.Definition.Ranges)
                    td.AddRange(range.Min, range.Max, range.Step, range.Name);

                td.Text = sValue;
                td.SetBinding(ValueSlider.TextProperty, tbb);
                return td;
            }
            else
            {
                double DoubleMax = 0;
                double DoubleMin = 0;

                // As in the integer case, only the last range's bounds survive the loop.
                if (property.Definition.Ranges != null)
                {
                    foreach (var range in property.Definition.Ranges)
                    {
                        var rangeName = range.Name;
                        var step = range.Step;
                        DoubleMax = range.Max;
                        DoubleMin = range.Min;
                    }
                }

                var tb = new Syncfusion.Windows.Shared.UpDown
                {
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Right,
                    AnimationSpeed = 0,
                    NumberDecimalDigits = 6,
                    TextAlignment = TextAlignment.Right
                };
                tb.DataContextChanged += Body_TextBoxDataContextChanged;

                // With no usable range, R4 properties get ±float.MaxValue and R8 properties get
                // ±double.MaxValue. Any other value type keeps the zero or degenerate range.
                if (DoubleMax <= DoubleMin)
                {
                    GetMinMaxPropValueType_Real(property, ref DoubleMin, ref DoubleMax);
                }

                tb.MaxValue = DoubleMax;
                tb.MinValue = DoubleMin;

                // The initial value is set before the binding so the spinner shows the current
                // value immediately.
                tb.Value = sValue.ConvertToDoubleNull(CultureInfo.CurrentCulture, NumberFormatInfo.CurrentInfo);

                // Both flags are set: AllowEdit blocks typing and IsReadOnly blocks the spin
                // buttons.
                if (property.ReadOnly())
                {
                    tb.AllowEdit = false;
                    tb.IsReadOnly = true;
                }

                tb.SetBinding(UpDown.ValueProperty, tbb);

                return tb;
            }
        }

        /// <summary>
        /// Combined date and time selector. The unboxing cast requires Value to hold a DateTime;
        /// anything else throws, and ProcessProperty records the exception message and drops the
        /// property.
        /// </summary>
        private Control GenerateDateTimePicker(IProperty property)
        {
            DateTimeSelection res = new DateTimeSelection
            {
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Right,
                DateTime = (DateTime)property.Value,
                IsEnabled = !property.ReadOnly()
            };

            res.DataContextChanged += Body_TextBoxDataContextChanged;

            Binding tbb = GetBinding(property);
            res.SetBinding(DateTimeSelection.DateTimeProperty, tbb);
            return res;
        }

        /// <summary>
        /// Date-only picker. It uses the same DateTime cast rule as GenerateDateTimePicker, and
        /// both DisplayDate and SelectedDate are seeded from it.
        /// </summary>
        private Control GenerateDatePicker(IProperty property)
        {
            DatePicker dp = new DatePicker
            {
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Right
            };
            dp.DataContextChanged += Body_TextBoxDataContextChanged;
            // DisplayDate makes the calendar open on the stored month rather than the current one.
            dp.DisplayDate = (DateTime)property.Value;
            dp.SelectedDate = (DateTime)property.Value;

            dp.IsEnabled = !property.ReadOnly();

            Binding tbb = GetBinding(property);
            dp.SetBinding(DatePicker.SelectedDateProperty, tbb);
            return dp;
        }

        /// <summary>
        /// Time entry through a masked Telerik input with a fixed 24-hour "HH:mm:ss" mask. The
        /// clear button is hidden so the value cannot be emptied from the control.
        /// </summary>
        private Control GenerateTimePicker(IProperty property)
        {
            var tp = new RadMaskedDateTimeInput();

            tp.IsClearButtonVisible = false;
            tp.Mask = "HH:mm:ss";

            tp.VerticalContentAlignment = VerticalAlignment.Center;
            tp.HorizontalContentAlignment = HorizontalAlignment.Right;
            tp.HorizontalAlignment = HorizontalAlignment.Stretch;
            tp.DataContextChanged += Body_TextBoxDataContextChanged;
            tp.Value = (DateTime)property.Value;
            tp.IsEnabled = !property.ReadOnly();

            var tbb = GetBinding(property);
            tp.SetBinding(RadMaskedDateTimeInput.ValueProperty, tbb);
            return tp;
        }

        /// <summary>
        /// Boolean properties map to a check box. The converter translates between the stored value
        /// and IsChecked.
        /// </summary>
        private Control GenerateBoolFlag(IProperty property)
        {
            CheckBox res = new CheckBox
            {
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Right,
                IsEnabled = !property.ReadOnly()
            };

            // IsChecked is bound through ToggleButton's dependency property, which CheckBox
            // inherits.
            Binding tbb = GetBinding(property, _booleanConverter);
            res.SetBinding(ToggleButton.IsCheckedProperty, tbb);
            return res;
        }

        /// <summary>
        /// Byte arrays are shown as hex text. CreateHexTextBox decides between a fixed-width and a
        /// free-length box from the constraint string. Both kinds bind their TextLastValid
        /// property, so the property only receives text the box has accepted.
        /// </summary>
        private Control GenerateByteArray(IProperty property, 
            bool isReadonly = false)
        {
            Control resBody = null;

            string mask = property.Definition.ConstraintSet;
            // The returned flag is true only for TextBoxHexFixed, and the casts below rely on it
            // matching resBody's actual type.
            bool fixedtextbox = CreateHexTextBox(ref resBody, mask);

            var tbb = GetBinding(property, _hexStrConverter);

            // Read-only status combines the property's own right with the caller's isReadonly
            // argument.
            if (fixedtextbox)
            {
               (resBody as TextBoxHexFixed).IsReadOnly = property.ReadOnly() || isReadonly;
                resBody.SetBinding(TextBoxHexFixed.TextLastValidProperty, tbb);
            }
            else
            {
                (resBody as TextBoxHex).IsReadOnly = property.ReadOnly() || isReadonly;
                resBody.SetBinding(TextBoxHex.TextLastValidProperty, tbb);
            }

            return resBody;
        }

        /// <summary>
        /// Dispatches constrained strings to a specialised editor. GetBodyControl only routes here
        /// when ConstraintSet is not blank, so mask is never empty here. RegExpr takes priority
        /// over MaskEdit when both markers appear. With neither marker, a plain text box is built.
        /// </summary>
        private Control GeneratePassword(IProperty property, string sValue)
        {
            Control returnControl = null;

            const string me = "MaskEdit(";
            const string reg = "RegExpr(";
            var mask = property.Definition.ConstraintSet;
            // Under RegExpr, only true Password properties get the hidden password box.
            // Constrained plain strings, which GetBodyControl relabels as Password, get the
            // visible regex box because their Definition category is still String.
            if (mask.Contains(reg))
            {
                if (property.Definition.ValueCategory == PropertyValueCategory.Password)
                    returnControl = GenerateRegExpPassword(property, mask, reg);
                else
                    returnControl = GenerateRegExpTextBox(property, mask, reg);
            }
            else if (mask.Contains(me))
            {
                returnControl = GenerateMaskEditBox(property, mask, me);
            }
            else returnControl = GenerateTextBox(property, sValue);
            return returnControl;
        }

        /// <summary>
        /// Folder path editor. The initial text is set before the binding so the path is visible at
        /// once.
        /// </summary>
        private Control GenerateWinFolderSelector(IProperty property, string sValue)
        {
            var control = new FolderEdit
            {
                Text = sValue,
                IsReadOnly = property.ReadOnly()
            };
            control.DataContextChanged += Body_TextBoxDataContextChanged;

            var binding = GetBinding(property);
            control.SetBinding(FolderEdit.TextProperty, binding);
            return control;
        }

        /// <summary>
        /// File path editor built like the folder selector, with the same two-way text binding.
        /// </summary>
        private Control GenerateWinFileSelector(IProperty property, string sValue)
        {
            var control = new FilePathEdit
            {
                Text = sValue,
                IsReadOnly = property.ReadOnly()
            };

            var binding = GetBinding(property);
            control.SetBinding(FilePathEdit.TextProperty, binding);
            return control;
        }

        /// <summary>
        /// General fallback editor. A value of true for isReadonly or a read-only property both
        /// make it read-only. The Enter key handler is attached only here, which is what lets
        /// SmartGUITxtBox_KeyUp cast its sender to TextBox.
        /// </summary>
        private Control GenerateTextBox(IProperty property, string sValue, 
            bool isReadonly = false)
        {
            var tb = new TextBox
            {
                VerticalContentAlignment = VerticalAlignment.Center,
                Text = sValue
            };
            tb.IsReadOnly = isReadonly || property.ReadOnly();

            tb.DataContextChanged += Body_TextBoxDataContextChanged;
            tb.KeyUp += SmartGUITxtBox_KeyUp;

            var tbb = GetBinding(property);
            tb.SetBinding(TextBox.TextProperty, tbb);
            return tb;
        }

        /// <summary>
        /// Command control for date-time commands. It only carries the property name and has no
        /// binding, so the control itself is responsible for any value handling.
        /// </summary>
        private Control GenerateButtonedCalendar(IProperty property)
        {
            Control resBody = new ButtonedCalendar();

            (resBody as ButtonedCalendar).TextName = property.Definition.Name;

            return resBody;
        }

        /// <summary>
        /// Builds the command combo box listing enum descriptions. For numeric categories, an entry
        /// is kept only if its Value parses as a double within Definition's MinValue..MaxValue. For
        /// example, with Min 0 and Max 10, "12" is dropped and "5" kept. Non-numeric entries are
        /// skipped, and a range with Min &gt;= Max disables the filter.
        /// </summary>
        private Control GenerateButtonsComboBox(IProperty property)
        {
            Control resBody = null;

            resBody = new ButtonsComboBox();

            (resBody as ButtonsComboBox).TextName = property.Definition.Name;

            foreach (IEnumValue enumItem in property.ValueEnum.Values)
            {
                // проверяем не выходит ли значение за граници Min / Max значений параметра
                if (property.Definition.ValueCategory == PropertyValueCategory.Int32
                    || property.Definition.ValueCategory == PropertyValueCategory.UInt8
                    || property.Definition.ValueCategory == PropertyValueCategory.Float)
                {
                    if (property.Definition.MinValue < property.Definition.MaxValue)
                    {
                        double value = 0;
                        if (!double.TryParse(enumItem.Value, out value))
                            continue;
                        if (value >= property.Definition.MinValue && value <= property.Definition.MaxValue)
                            (resBody as ButtonsComboBox).Items.Add(enumItem.ValueDescription);
                    }
                    else
                        (resBody as ButtonsComboBox).Items.Add(enumItem.ValueDescription);
                }
                else
                    (resBody as ButtonsComboBox).Items.Add(enumItem.ValueDescription);
            }

            return resBody;
        }

        /// <summary>
        /// Returns whether an enum entry may be offered. If Definition's MinValue &gt;= MaxValue
        /// and the property has no ranges, everything is allowed at once. Otherwise, numeric
        /// entries must lie in at least one property range (when ranges exist) and inside
        /// MinValue..MaxValue (when that span is proper). Other categories always pass.
        /// </summary>
        private bool CheckEnumInRanges(IEnumValue enumItem, IPropertyBase property)
        {

            //Если задана область разрешенных значений в свойстве, проверяем что enum-значение в ней находится.
            if (property.Definition.MinValue >= property.Definition.MaxValue)
                if (property.Ranges == null || !property.Ranges.Any()) return true;

            
            switch (property.Definition.ValueCategory)
            {
                    
                case PropertyValueCategory.UInt8:
                case PropertyValueCategory.Float:
                case PropertyValueCategory.Int32:
                    double value = Convert.ToDouble(enumItem.Value);

                    // Ranges are inclusive at both ends. For example, value 5 passes a range of 5
                    // to 10.
                    if (property.Ranges != null && property.Ranges.Any())
                        if (!property.Ranges.Any(r => value >= r.Min && value <= r.Max))
                            return false;

                    // This check runs as well as the range check, so an entry must satisfy both
                    // limits when both are defined.
                    if (property.Definition.MinValue < property.Definition.MaxValue)
                        if (value < property.Definition.MinValue || value > property.Definition.MaxValue)
                            return false;

                    break;
                
            }

            return true;
        }

        /// <summary>
        /// Enum combo box listing only descriptions that pass CheckEnumInRanges. The current entry
        /// is found by comparing each OPCValue with the property's OPCEnumValue. The selection test
        /// runs for every enum value, whatever the range filter decided.
        /// </summary>
        private Control GenerateSimpleComboBox(IProperty property)
        {
            ComboBox result = new ComboBox
            {
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                IsReadOnly = property.ReadOnly(),
                IsEnabled = !property.ReadOnly()
            };

            foreach (IEnumValue enumItem in property.ValueEnum.Values)
            {
                if (CheckEnumInRanges(enumItem, property as IPropertyBase) )
                    result.Items.Add(enumItem.ValueDescription);

                if (enumItem.OPCValue == property.OPCEnumValue)
                    result.SelectedItem = enumItem.ValueDescription;
            }


            // The handler copies the chosen description into the tooltip after each selection.
            result.SelectionChanged += Body_SelectionChanged;

            Binding tbb = GetBinding(property);
            // The path is replaced after GetBinding, so the combo box exchanges the property's
            // ValueDescription rather than Value, matching the description strings held in Items.
            tbb.Path = new PropertyPath("ValueDescription");
            result.SetBinding(Selector.SelectedItemProperty, tbb);
            return result;
        }

        /// <summary>
        /// The caller's enabled flag overrides the IsEnabled that GenerateSimpleComboBox derived
        /// from ReadOnly. GetBodyControl passes the access-right result, and the TU path passes
        /// false.
        /// </summary>
        private Control GenerateComboBox(IProperty property, 
            bool is_acceptable = false, bool is_enabled = true)
        {
            Control res = GenerateSimpleComboBox(property);
            // Assigned after construction, so this value wins over the one set in the initializer.
            res.IsEnabled = is_enabled;
            return res;
        }

        /// <summary>
        /// Shared builder for both check-list variants. Each enum value becomes an item carrying
        /// its description, numeric OPC value and string value. Five rows are visible at a time,
        /// and the caller adds the binding.
        /// </summary>
        private Control GenerateCheckBoxList(IProperty property)
        {
            Control resBody = null;
            resBody = new CheckedListBox();
            List<CheckBoxListItem> lst = new List<CheckBoxListItem>();
            foreach (IEnumValue enumItem in property.ValueEnum.Values)
            {
                CheckBoxListItem cbli = new CheckBoxListItem();
                cbli.description_text = enumItem.ValueDescription;
                cbli.dec_value = (UInt32)enumItem.OPCValue;
                cbli.str_value = enumItem.Value;
                lst.Add(cbli);
             }

            (resBody as CheckedListBox).items = lst;
            (resBody as CheckedListBox).VisibleItemCount = 5;

            return resBody;
        }

        /// <summary>
        /// Bit-mask variant: the integer mask is bound to SelMaskProperty and the parsed starting
        /// value is applied as SelMaskValue.
        /// </summary>
        private Control GenerateCheckBoxList(IProperty property, UInt32 Value)
        {
            Control resBody = GenerateCheckBoxList(property);
            Binding tbb = GetBinding(property);
            resBody.SetBinding(CheckedListBox.SelMaskProperty, tbb);
            (resBody as CheckedListBox).SelMaskValue = Value;
            return resBody;
        }

        /// <summary>
        /// String variant: the starting bits are applied first, then SelMaskStrbitsProperty is
        /// bound to the property's Value.
        /// </summary>
        private Control GenerateCheckBoxList(IProperty property, string Value)
        {
            Control resBody = GenerateCheckBoxList(property);
            (resBody as CheckedListBox).SelMaskStrbits = Value;
            Binding tbb = GetBinding(property);
            resBody.SetBinding(CheckedListBox.SelMaskStrbitsProperty, tbb);
            return resBody;
        }

        /// <summary>
        /// Plain command button labelled with the property name. It has no binding or click handler
        /// here.
        /// </summary>
        private Control GenerateButton(IProperty property)
        {
            return new Button { Content = property.Definition.Name };
        }

        /// <summary>
        /// Runs every property through ProcessProperty. Failures add text to errors and yield null,
        /// which is left out. The result can therefore be shorter than the input, and the public
        /// Generate methods report its count.
        /// </summary>
        private IEnumerable<GUIPair> PropertiesProcessing(IEnumerable<IProperty> properties, 
            out string errors)
        {
            var result = new List<GUIPair>();

            errors = "";
            foreach (var prop in properties)
            {
                var item = ProcessProperty(prop, ref errors);
                if (item != null)
                    result.Add(item);
            }

            return result;
        }
        /// <summary>
        /// Builds one label-and-control pair. The label is the definition name followed by "
        /// (unit):" or just ":". For example, Name "Speed" with unit "m/s" becomes "Speed (m/s):".
        /// Any exception while building the control is caught, appended to errors as a new line
        /// "Name: message", and turned into a null result.
        /// </summary>
        private GUIPair ProcessProperty(IProperty property, ref string errors)
        {
            try
            {
                var item = new GUIPair()
                {
                    Name = { Content = property.Definition.Name },
                    Property = property
                };
                var name = item.Name;
                name.Content = name.Content + (string.IsNullOrWhiteSpace(property.Definition.Unit?.Name) ? ":" : " (" + property.Definition.Unit.Name + "):");

                // The choice between the plain control and the quality-wrapped control is fixed
                // for the whole instance by the constructor flag.
                item.Body = _showUncertain ? GetBodyControlEx(property) : GetBodyControl(property);
                // Hidden properties still get a pair, with both label and control collapsed, so
                // callers receive one entry per successfully processed property.
                item.Name.Visibility = item.Body.Visibility = property.Hidden ? Visibility.Collapsed : Visibility.Visible;
                return item;
            }
            catch (Exception e)
            {
                errors += "\n" + property.Definition.Name + ": " + e.Message;
                return null;
            }
        }

        /// <summary>
        /// Chooses and builds the editor for one property. A missing value is filled first: the
        /// default value if one exists, otherwise, for numeric definitions, 0 when MinValue equals
        /// MaxValue or 0 lies inside the range, else MinValue. For example, Min 5 and Max 10 set 5,
        /// while Min -3 and Max 7 set 0. This write goes to the property itself.
        /// </summary>
        private Control GetBodyControl(IProperty property)
        {
            if (property.Value == null)
            {
             if (property.Definition.DefaultValue != null)
             {
                 property.Value = property.Definition.DefaultValue;
             }
             else  if (property.Definition.IsNumberic())
                            if (property.Definition.MinValue == property.Definition.MaxValue ||
                                (property.Definition.MinValue <= 0 && property.Definition.MaxValue >= 0))
                                property.Value = 0;
                            else
                                property.Value = property.Definition.MinValue;
            }

            // Enum-valued properties always become combo boxes, before any category rules apply.
            // They are disabled when the access right is None or Read.
            if (property.IsOPCEnumValue())
            {
                var is_readonly = property.Definition.AccessRight == AccessRight.None ||
                                  property.Definition.AccessRight == AccessRight.Read;
                return GenerateComboBox(property, false, !is_readonly);
            }

            var value_category = property.Definition.ValueCategory;

            // A non-blank constraint on a string sends it through GeneratePassword, which reads
            // the RegExpr or MaskEdit markers. A blank constraint on a password sends it to the
            // plain text box. After these two steps, GeneratePassword never receives an empty
            // constraint.
            if (!string.IsNullOrWhiteSpace(property.Definition.ConstraintSet) &&
                value_category == PropertyValueCategory.String)
                value_category = PropertyValueCategory.Password;

            if (string.IsNullOrWhiteSpace(property.Definition.ConstraintSet) &&
                value_category == PropertyValueCategory.Password)
                value_category = PropertyValueCategory.String;

            // The trimmed text of the value is passed to the builders that need an initial string.
            // A null value becomes an empty string.
            var sval = property.IsValueNull ? "" : property.Value.ToString().Trim();
            switch (value_category)
            {
                case PropertyValueCategory.Int32:
                case PropertyValueCategory.UInt8:
                    return GenerateDecimalSlider(property, sval);
                case PropertyValueCategory.Float:
                    return GenerateFloatSlider(property, sval);
                case PropertyValueCategory.DateTime:
                case PropertyValueCategory.DateTimeMs:
                    return GenerateDateTimePicker(property);
                case PropertyValueCategory.Date:
                    return GenerateDatePicker(property);
                case PropertyValueCategory.Time:
                    return GenerateTimePicker(property);
                case PropertyValueCategory.Bool:
                    return GenerateBoolFlag(property);
                case PropertyValueCategory.ByteArray:
                    return GenerateByteArray(property);
                case PropertyValueCategory.Password:
                    return GeneratePassword(property, sval);
                case PropertyValueCategory.WinFolder:
                    return GenerateWinFolderSelector(property, sval);
                case PropertyValueCategory.WinFile:
                    return GenerateWinFileSelector(property, sval);
                case PropertyValueCategory.CheckBoxList:
                    return GenerateCheckBoxList(property, sval);
                case PropertyValueCategory.CheckBoxListInt:
                    uint int_value;
                    // If the text does not parse as a UInt32, for example "" or "-1", the switch
                    // breaks and the property falls through to the plain text box below.
                    if (UInt32.TryParse(sval, out int_value))
                        return GenerateCheckBoxList(property, int_value);
                    break;

                default:
                    break;
            }
            // default
            return GenerateTextBox(property, sval);
        }

        /// <summary>
        /// Wraps the editor so that its Quality can hide it behind a label. The outer
        /// ContentControl stretches and takes no focus itself. GetBodyControl is invoked twice, and
        /// the first control is always replaced by the second one below.
        /// </summary>
        private Control GetBodyControlEx(IProperty property)
        {

                var contentControl = new ContentControl
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    VerticalContentAlignment = VerticalAlignment.Stretch,
                    Content = GetBodyControl(property),
                    Focusable = false
                };
            var ctrl = GetBodyControl(property);
            var roo = property != null && property.Owner != null ? (property.Owner as IObjectBase)?.GetRoot() : null;
            // When the owner's root object has definition ID 502000, the control is shown without
            // the quality label or the visibility binding.
            if (roo != null && roo.Definition.ID == 502000){

                contentControl.Content = ctrl;
            }
            else
            {
                // The label and the control share the single cell of this grid. The two opposite
                // Quality bindings make sure only one of them is visible at a time.
                var outer = new System.Windows.Controls.Grid
                {
                    Focusable = false
                };
                outer.Children.Add(UnceratainPropertyLabel(property));
                // The control's Visibility follows Quality through the inverse converter, so it
                // collapses exactly when the label appears.
                ctrl.SetBinding(UIElement.VisibilityProperty, GetQualityBinding(property, _uncertainToInvisible));
                outer.Children.Add(ctrl);
                contentControl.Content = outer;
            }

            return contentControl;
        }

        /// <summary>
        /// Bold italic text label whose Visibility is driven by the property's Quality through the
        /// converter paired against the value control's.
        /// </summary>
        private UIElement UnceratainPropertyLabel(IProperty property)
        {
            var txb = new TextBlock
            {
                Text = "Неизвестно",
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeights.Bold,
                FontStyle = FontStyles.Italic
            };
            txb.SetBinding(UIElement.VisibilityProperty, GetQualityBinding(property, _uncertainToVisible));
            return txb;
        }

        /// <summary>
        /// Quality is read-only from the UI's point of view, so this binding is OneWay and only
        /// reacts to change notifications from the property.
        /// </summary>
        private BindingBase GetQualityBinding(IProperty property, IValueConverter converter)
        {
            return new Binding("Quality")
            {
                Source = property,
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = converter
            };
        }

        /// <summary>
        /// Builds one row per pair for command screens. Item2 supplies the disabled current-value
        /// display and Item1 the command control. A failure in either records "Name: message" and
        /// skips that pair. Because targetProperty is reassigned partway through, an error message
        /// names Item2 if the failure happens while building the display and Item1 otherwise.
        /// </summary>
        private IEnumerable<GUIPairTU> PropertiesTUProcessing(IEnumerable<Tuple<IProperty,IProperty>> properties, 
            out string errors)
        {
            var result = new List<GUIPairTU>();

            errors = "";
            string value;
            foreach (var prop in properties)
            {
                var targetProperty = prop.Item2;
                try
                {
                    value = targetProperty.IsValueNull ? "" : targetProperty.Value.ToString().Trim();

                    GUIPairTU item = new GUIPairTU { Property = prop.Item1 };


                    // Date, DateTime, Time and integer values get their usual editors (integers as
                    // read-only text). Every other category, Float and String included, is shown
                    // through the enum combo box, which expects ValueEnum to be present.
                    switch (targetProperty.Definition.ValueCategory)
                    {
                        case PropertyValueCategory.Date:
                            item.CurrValue = GenerateDatePicker(targetProperty);
                            item.CurrValue.Margin = new Thickness(0);
                            item.CurrValue.HorizontalAlignment = HorizontalAlignment.Stretch;
                            break;
                        case PropertyValueCategory.DateTime:
                        case PropertyValueCategory.DateTimeMs:
                            item.CurrValue = GenerateDateTimePicker(targetProperty);
                            item.CurrValue.Margin = new Thickness(0);
                            item.CurrValue.HorizontalAlignment = HorizontalAlignment.Stretch;
                            break;
                        case PropertyValueCategory.Time:
                            item.CurrValue = GenerateTimePicker(targetProperty);
                            item.CurrValue.Margin = new Thickness(0);
                            item.CurrValue.HorizontalAlignment = HorizontalAlignment.Stretch;
                            break;
                        case PropertyValueCategory.Int32:
                        case PropertyValueCategory.UInt8:
                            item.CurrValue = GenerateTextBox(targetProperty, value, true);
                            item.CurrValue.Margin = new Thickness(0);
                            item.CurrValue.HorizontalAlignment = HorizontalAlignment.Stretch;
                            break;
                        default:
                            item.CurrValue = GenerateComboBox(targetProperty, false, false);
                            item.CurrValue.Margin = new Thickness(0);
                            item.CurrValue.HorizontalAlignment = HorizontalAlignment.Stretch;
                            break;
                    }
                    // The current-value control is always disabled after the switch, whichever
                    // builder produced it.
                    item.CurrValue.IsEnabled = false;
                    // From here on, the command property Item1 decides the control. Enum-linked
                    // non-Bool properties get a button combo box, DateTime and DateTimeMs get the
                    // calendar, and everything else gets a plain button.
                    targetProperty = prop.Item1;
                    if (targetProperty.LinkedWithEnum() && (targetProperty.Definition.ValueCategory != PropertyValueCategory.Bool))
                        item.Body = GenerateButtonsComboBox(targetProperty);
                    else if (targetProperty.Definition.ValueCategory == PropertyValueCategory.DateTime || targetProperty.Definition.ValueCategory == PropertyValueCategory.DateTimeMs)
                        item.Body = GenerateButtonedCalendar(targetProperty);
                    else
                        item.Body = GenerateButton(targetProperty);

                    item.Body.Margin = new Thickness(0);
                    item.Body.HorizontalAlignment = HorizontalAlignment.Stretch;
                    result.Add(item);

                }
                catch (Exception e)
                {
                    errors += "\n" + targetProperty.Definition.Name + ": " + e.Message;
                }
            }

            return result;
        }

        /// <summary>
        /// Only PasswordTextBox controls react: they switch between hidden and visible text. Any
        /// other control, including a masked password box, is left unchanged.
        /// </summary>
        public void OnChangeShowHiddenElements(Control control, bool showHidden)
        {
            PasswordTextBox txb = control as PasswordTextBox;
            if (txb != null)
                txb.ShowHidden = showHidden;
        }

        /// <summary>
        /// Fills the full range of the integer value type and returns true. For example, UI2 gives
        /// 0 and 65535. Any other type leaves both values unchanged and returns false.
        /// </summary>
        private bool GetMinMaxPropValueType_Decimal(IProperty property, ref long MinValue, ref long MaxValue)
        {
            bool result = false;
            switch (property.Definition.ValueType)
            {
                case PropertyValueType.I1:
                    MinValue = (long)sbyte.MinValue;
                    MaxValue = (long)sbyte.MaxValue;
                    result = true;
                    break;
                case PropertyValueType.I2:
                    MinValue = short.MinValue;
                    MaxValue = short.MaxValue;
                    result = true;
                    break;
                case PropertyValueType.I4:
                    MinValue = int.MinValue;
                    MaxValue = int.MaxValue;
                    result = true;
                    break;

                case PropertyValueType.UI1:
                    MinValue = (long)byte.MinValue;
                    MaxValue = (long)byte.MaxValue;
                    result = true;
                    break;
                case PropertyValueType.UI2:
                    MinValue = (long)ushort.MinValue;
                    MaxValue = (long)ushort.MaxValue;
                    result = true;
                    break;
                case PropertyValueType.UI4:
                    MinValue = (long)uint.MinValue;
                    MaxValue = (long)uint.MaxValue;
                    result = true;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Fills the range of the floating value type; types other than R4 and R8 leave both values
        /// unchanged. The returned flag stays false in every case.
        /// </summary>
        private bool GetMinMaxPropValueType_Real(IProperty property, ref double MinValue, ref double MaxValue)
        {
            bool result = false;
            switch (property.Definition.ValueType)
            {

                case PropertyValueType.R4:
                    MinValue = (double)float.MinValue;
                    MaxValue = (double)float.MaxValue;
                    break;
                case PropertyValueType.R8:
                    MinValue = double.MinValue;
                    MaxValue = double.MaxValue;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Finds where the argument of a constraint marker ends, given the text after the marker.
        /// Scanning from the right, each unescaped '(' is paired with the first ')' after it, and
        /// both characters are replaced by '~'. The first ')' left over is the closing bracket of
        /// the marker. For example, "(a|b))" becomes "~a|b~)" and the method returns 5. It returns
        /// -1 when no closing bracket is left.
        /// </summary>
        private int GetEndPosInRegEx(string src)
        {
            int tmpEndPos = 0;
            // Scanning from the end means inner and later groups are consumed first, so each '('
            // always meets the nearest unconsumed ')'.
            for (var i = src.Length - 1; i > -1; i--)
            {

                if (i == 0 && src[i] == '(')
                {
                    tmpEndPos = src.IndexOf(')', i);
                    if (tmpEndPos != -1)
                    {
                        src = src.Insert(i, "~");
                        src = src.Remove(i + 1, 1);
                        src = src.Insert(tmpEndPos, "~");
                        src = src.Remove(tmpEndPos + 1, 1);
                    }
                }
                else if (i > 0 && src[i] == '(' && src[i - 1] != '\\')
                {
                    tmpEndPos = src.IndexOf(')', i);
                    if (tmpEndPos != -1)
                    {
                        src = src.Insert(i, "~");
                        src = src.Remove(i + 1, 1);
                        src = src.Insert(tmpEndPos, "~");
                        src = src.Remove(tmpEndPos + 1, 1);
                    }
                }
            }
            // Only the local copy of src was altered; the caller's string is unchanged, so the
            // index applies directly to it.
            return src.IndexOf(')');
        }

        /// <summary>
        /// Decides whether a ValueSlider is worth showing. It requires non-null ranges on a
        /// writable definition. A single range qualifies only if it has a name or a step other than
        /// 1, so an unnamed range with step 1 gets the spinner instead. Several ranges, or an empty
        /// but non-null set (Count 0 takes the else branch), return true.
        /// </summary>
        private bool IsNeedRangeControl(IProperty property)
        {
            bool result = false;
            if (property.Definition.Ranges != null && property.Definition.IsWriteableValue())
            {
                if (property.Definition.Ranges.Count() == 1)
                {
                    string name="";
                    double step=0;

                    foreach (var range in property.Definition.Ranges)
                    {
                        name = range.Name;
                        step = range.Step;
                    }
                    if (!string.IsNullOrEmpty(name) || step != 1)
                        result = true;

                }
                else
                    result = true;
            }
            return result;
        }

        /// <summary>
        /// Copies the control's current text or value into its ToolTip whenever its DataContext
        /// changes, so that long values can be read in full. Empty text leaves any existing tooltip
        /// as it was.
        /// </summary>
        private void Body_TextBoxDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            if (!_badCodeEnabled) return;
                // The specific control types are tested before the general TextBox branch. If any
                // of them derives from TextBox, moving the TextBox test earlier would send it to
                // the generic branch.
                if (sender is ValueSlider)
                {
                    if ((sender as ValueSlider).Text != string.Empty)
                        (sender as ValueSlider).ToolTip = (sender as ValueSlider).Text;
                }
                else if (sender is UpDown)
                {
                    if ((sender as UpDown).Value != null)
                        (sender as UpDown).ToolTip = (sender as UpDown).Value.ToString();
                }
                else if (sender is TextBoxHex)
                {
                    if ((sender as TextBoxHex).Text != string.Empty)
                        (sender as TextBoxHex).ToolTip = (sender as TextBoxHex).Text;
                }
                else if (sender is TextBoxHexFixed)
                {
                    if ((sender as TextBoxHexFixed).Text != string.Empty)
                        (sender as TextBoxHexFixed).ToolTip = (sender as TextBoxHexFixed).Text;
                }
                else if (sender is TextBoxRe)
                {
                    if ((sender as TextBoxRe).Text != string.Empty)
                        (sender as TextBoxRe).ToolTip = (sender as TextBoxRe).Text;
                }
                else if (sender is DateTimeSelection)
                {
                    (sender as DateTimeSelection).ToolTip = sender.ToString();
                }
                else if (sender is RadTimePicker)
                {
                    (sender as RadTimePicker).ToolTip = sender.ToString();
                }
                else if (sender is DatePicker)
                {
                    if ((sender as DatePicker).Text != string.Empty)
                    {
                        (sender as DatePicker).ToolTip = sender.ToString();
                    }
                }
                else if (sender is MaskedTextBoxEx)
                {
                    if ((sender as MaskedTextBoxEx).Text != string.Empty)
                        (sender as MaskedTextBoxEx).ToolTip = (sender as MaskedTextBoxEx).Text;
                }
                else if (sender is TextBox)
                {
                    if ((sender as TextBox).Text != string.Empty)
                        (sender as TextBox).ToolTip = (sender as TextBox).Text;
                }
                else if (sender is FolderEdit)
                {
                    if ((sender as FolderEdit).Text != string.Empty)
                        (sender as FolderEdit).ToolTip = (sender as FolderEdit).Text;
                }
        }

        /// <summary>
        /// Shows the selected description as the tooltip. Any exception, such as a sender that is
        /// not a ComboBox, is swallowed so that selection is never interrupted.
        /// </summary>
        private void Body_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                (sender as ComboBox).ToolTip = (sender as ComboBox).SelectedItem;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only attached in GenerateTextBox, so the cast always sees a TextBox. On Return, it
        /// reassigns the Text dependency property with its current content; other keys do nothing.
        /// </summary>
        private void SmartGUITxtBox_KeyUp(object sender, KeyEventArgs e)
        {
            var txb = (TextBox)sender;
            if (e.Key == Key.Return)
            {
                txb.SetValue(TextBox.TextProperty, txb.Text);
                return;
            }
        }


        /// <summary>
        /// Генератор контролов по указанному объекту
        /// </summary>
        /// <param name="owner">входной объект, на основе которого генерируем контролы</param>
        /// <param name="result">выходная коллекция заименований и нужных контролов</param>
        /// <param name="errors">выходное сообщение об ошибках при работе с генератором</param>
        /// <returns>количество сгенерированных контролов</returns>
        public int Generate(IObject owner, out IEnumerable<GUIPair> result, out string errors)
        {
            // The object's whole property list is processed. The returned count equals the number
            // of pairs built, which excludes properties that failed.
            IEnumerable<IProperty> properties = owner.Properties;
            result = PropertiesProcessing(properties, out errors);
            return result.Count();
        }

        /// <summary>
        /// Генератор контролов по указанному объекту
        /// </summary>
        /// <param name="properties">входной набор объекта, на основе которого генерируем контролы</param>
        /// <param name="result">выходная коллекция заименований и нужных контролов</param>
        /// <param name="errors">выходное сообщение об ошибках при работе с генератором</param>
        /// <returns>количество сгенерированных контролов</returns>
        public int Generate(IEnumerable<IProperty> properties, 
            out IEnumerable<GUIPair> result, out string errors)
        {
            // Same as the object overload, for a property set that the caller has already chosen.
            result = PropertiesProcessing(properties, out errors);
            return result.Count();
        }

        /// <summary>
        /// Генератор контрола по указанному параметру.
        /// </summary>
        /// <param name="property">Параметр по которому генерируем контрол.</param>
        /// <param name="errors">выходное сообщение об ошибках при работе с генератором</param>
        /// <returns>сгенерированный контрол</returns>
        public Control Generate(IProperty property, out string errors)
        {
            // errors is reset to empty here. A failure returns null, with the exception message
            // recorded in errors.
            errors = "";
            return ProcessProperty(property, ref errors)?.Body;
        }

        /// <summary>
        /// Генератор контролов на основе входных объектов
        /// </summary>
        /// <param name="properties">входная коллекция свойств</param>
        /// <param name="result">выходная коллекция наборов контролов для TU</param>
        /// <param name="errors">выходное сообщение об ошибках при работе с генератором</param>
        /// <returns>количество сгенерированных контролов</returns>
        public int GenerateTU(IEnumerable<Tuple<IProperty,IProperty>> Properties, out IEnumerable<GUIPairTU> result, out string errors)
        {
            // The count is taken from the materialised list, so it equals the number of pairs that
            // were built successfully.
            result = PropertiesTUProcessing(Properties, out errors);
            return result.Count();
        }
    }
}
