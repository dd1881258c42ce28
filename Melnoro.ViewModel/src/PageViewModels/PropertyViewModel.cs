/*
 * One editable row in a property list. It is bound to a Parameter through its SourceProperty, to
 * an IPropertyBase directly, or, with no model behind it, to a fixed enum list. Constructors wire
 * model events, and every model change goes through ChangedByModel, which copies Property.Value
 * into the SmartViewModel base, raises ValueChanged and notifies ServiceViewModel. Edits from the
 * view arrive in OnUpdateValue and are written back to Property. The property-based constructors
 * may reshape the definition with default integer ranges, ranges parsed from a string, or
 * replacement enum values. Dispose detaches the same handlers.
 */
using Grid;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using System.ComponentModel;
using CommonServiceLocator;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP;
using Valnevia.Controls.Smart.ViewModel;

namespace Melnoro.ViewModel.PageViewModels
{
    public class PropertyViewModel : SmartViewModel, IDisposable
    {
        private const string EmptyString = "";
        /// <summary>
        /// Name of the PropertyChanged notification that CalculatedProperty_PropertyChanged treats
        /// as a value change.
        /// </summary>
        private const string PropertyNameValue = "Value";
        /// <summary>
        /// Joins the name and the unit, for example "Voltage" and "V" give "Voltage, V".
        /// </summary>
        private const string NameTemplate = "{0}, {1}";
        private string _name;
        private readonly ICommand _command;
        private readonly ICommand _setDefaultCommand;
        private readonly TypeCommand _typeCommand;
        private bool _isVisible;
        private readonly bool _isEnabled;
        /// <summary>
        /// Set only by the enum-list constructor. It lets Visible be true although Property is
        /// null.
        /// </summary>
        private readonly bool _isStaticData;
        public PropertyViewModel(Parameter parameter, string name, bool enabled = true, Length length = Length.Normal, ICommand commandCLear = null)
            : base(parameter.Value, parameter.Definition, true)
        {
            Parameter = parameter;
            // Only the parameter's events are wired here, not the source property's. Dispose later
            // unsubscribes the parameter for the same reason.
            Subscribe(Parameter);
            Property = Parameter.SourceProperty;
            // A null or empty name falls back to the parameter's own name.
            _name = string.IsNullOrEmpty(name) ? parameter.Name : name;
            _isVisible = true;
            _isEnabled = enabled;
            Length = length;
            // The optional command is always treated as a clear command for parameter rows.
            _typeCommand = TypeCommand.Clear;
            _command = commandCLear;
        }
        /// <summary>
        /// Row bound to a model property: edits go to the property, its changes come back.
        /// </summary>
        /// <param name="ranges">Ranges of allowed values as the dictionary writes them, e.g. "[0..1]".</param>
        public PropertyViewModel(IPropertyBase property, string name, Length length = Length.Normal, ICommand commandCLear = null,
            bool useDefaultRanges = false, bool isComboBox = false, string ranges = "", string nullText = null)
            : this(property, name, TypeCommand.Clear, true, commandCLear, useDefaultRanges, isComboBox, ranges, null, length)
        {
            NullText = nullText;
        }
        /// <summary>
        /// Row bound to a model property, with a tool tip.
        /// </summary>
        public PropertyViewModel(IPropertyBase property, string name, string toolTip, Length length = Length.Normal, ICommand commandCLear = null,
            bool useDefaultRanges = false, bool isComboBox = false, string ranges = "")
            : this(property, name, TypeCommand.Clear, true, commandCLear, useDefaultRanges, isComboBox, ranges, null, length)
        {
            ToolTip = toolTip;
        }
        /// <summary>
        /// Row bound to a model property that may be read-only.
        /// </summary>
        public PropertyViewModel(IPropertyBase property, string name, bool enabled, Length length = Length.Normal, ICommand commandCLear = null)
            : this(property, name, TypeCommand.Clear, enabled, commandCLear, false, false, string.Empty, null, length)
        {
        }
        /// <summary>
        /// Row bound to a model property: the command is shown as a clear or a setting button, the
        /// allowed values come from the default ranges of the type or from the ranges string, and
        /// extended values replace the enum values of the definition.
        /// </summary>
        public PropertyViewModel(IPropertyBase property, string name, TypeCommand typeCommand, bool enabled, ICommand command,
            bool useDefaultRanges, bool isComboBox, string ranges, IEnumerable<OPCBase.IEnumValue> extendedValues, Length length)
            : base(property.Value, property.Definition, true)
        {
            // Subscribes to Changed and, for a CalculatedAddressProperty, also to PropertyChanged.
            Property = property;
            // Events are wired at construction, so Dispose must be called to detach this row from
            // the property.
            Subscribe(Property);
            _name = name;
            _isVisible = true;
            _isEnabled = enabled;
            Length = length;
            _typeCommand = typeCommand;
            _command = command;
            IsComboBox = isComboBox;
            // Ranges and enum values are changed on property.Definition itself, and only when it
            // is a PropertyDefinition. The dictionary is resolved from ServiceLocator.Current at
            // this point.
            TryLoadCommonInfo(property.Definition, Dictionary, useDefaultRanges, ranges, extendedValues);
        }
        /// <summary>
        /// Static row: the value is an index into AllValues, and the definition is built here as an
        /// I4 enum. No model is subscribed, and Property and Parameter stay null. The row is
        /// disabled and relies on _isStaticData to be visible.
        /// </summary>
        public PropertyViewModel(string name, ushort indexSelectedValue, IEnumerable<OPCBase.IEnumValue> AllValues, Length length = Length.Normal)
            : base(indexSelectedValue, new PropertyDefinition(PropertyValueType.I4, new OPCBase.EnumDefinition(1, string.Empty, AllValues.ToList())), false)
        {
            _name = name;
            _isEnabled = false;
            _isVisible = true;
            _isStaticData = true;
            Length = length;
        }
        /// <summary>
        /// Parameter rows detach from the parameter, other rows from the property. On a static row
        /// both are null, so nothing happens.
        /// </summary>
        public void Dispose()
        {
            if (Parameter != null)
            {
                Unsubscribe(Parameter);
            }
            else
            {
                Unsubscribe(Property);
            }
        }
        /// <summary> The value is chosen from a list </summary>
        public bool IsComboBox { get; }
        /// <summary> Text shown while the value is empty </summary>
        public string NullText { get; }
        /// <summary>
        /// Exposes the row itself as a bindable property.
        /// </summary>
        public PropertyViewModel This { get { return this; } }
        /// <summary> The value changed in the model, whether edited here or elsewhere </summary>
        public event EventHandler ValueChanged;
        /// <summary>
        /// The parameter's flag wins; otherwise only a MelnoroProperty can report problems.
        /// </summary>
        public bool HaveProblems { get { return Parameter?.HaveProblems ?? (Property as MelnoroProperty)?.HaveProblems ?? false; } }
        public bool Enabled { get { return _isEnabled; } }
        public bool Visible
        {
            // A parameter row whose SourceProperty is null is hidden, because Property is taken
            // from it.
            get { return (Property != null || _isStaticData) && _isVisible; }
            set
            {
                _isVisible = value;
                RaisePropertyChanged(nameof(Visible));
            }
        }
        [Obsolete]
        public IPropertyBase Property
        {
            get;
            private set;
        }
        public Parameter Parameter { get; }
        public string Name
        {
            get { return GetName(); }
            set
            {
                // Compares against the stored name, not the displayed name with its unit, so
                // assigning the displayed text sets a new name.
                if (_name == value) return;
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }
        /// <summary>
        /// Re-announces Name so a changed unit is shown without changing the name itself.
        /// </summary>
        public void RaisePropertyChanged()
        {
            RaisePropertyChanged(nameof(Name));
        }
        public string ToolTip { get; private set; }
        public bool ToolTipEnabled { get { return !string.IsNullOrWhiteSpace(ToolTip); } }
        public Length Length { get; private set; }
        [Obsolete]
        public bool IsClear { get { return _typeCommand == TypeCommand.Clear && _command != null; } }
        public ICommand CommandClear
        {
            get
            {
                // The clear command is returned only for clear rows. IsClear also requires the
                // command to be non-null.
                if (_typeCommand != TypeCommand.Clear) return null;
                return _command;
            }
        }
        /// <summary>
        /// The setting button needs both the Setting type and a command. Otherwise CommandSetting
        /// returns null or the row shows no button.
        /// </summary>
        public bool IsSetting { get { return _typeCommand == TypeCommand.Setting && _command != null; } }
        public ICommand CommandSetting
        {
            get
            {
                if (_typeCommand != TypeCommand.Setting) return null;
                return _command;
            }
        }
        /// <summary>
        /// The base value is updated first and then written to the model. For parameter rows
        /// Property is the parameter's SourceProperty, so edits go straight to that property.
        /// </summary>
        protected override void OnUpdateValue(object value)
        {
            base.OnUpdateValue(value);
            Property.Value = value;
        }
        /// <summary>
        /// Definitions that are not a PropertyDefinition are left alone. Default ranges and custom
        /// ranges are alternatives, and extended enum values are applied in either case.
        /// </summary>
        private void TryLoadCommonInfo(IPropertyDefinition definition,
            DictionaryMelnoro dictionary,
            bool useDefaultRanges = false,
            string valueRangesString = "",
            IEnumerable<OPCBase.IEnumValue> extendedValues = null)
        {
            var propertyDefinition = definition as PropertyDefinition;
            if (propertyDefinition == null) return;
            if (useDefaultRanges)
            {
                TrySetDefaultRanges(propertyDefinition);
            }
            else
            {
                TrySetCustomRange(propertyDefinition, valueRangesString, dictionary);
            }
            TrySetExtendedEnumValues(propertyDefinition, extendedValues);
        }
        private void TrySetDefaultRanges(PropertyDefinition definition)
        {
            if (definition == null) return;
            // Default ranges are added to the ranges already on the definition; nothing is cleared
            // first.
            var valueRange = GetDefaultRange(definition);
            if (valueRange != null)
            {
                definition.AddRange(valueRange);
            }
        }
        private void TrySetExtendedEnumValues(PropertyDefinition definition, IEnumerable<OPCBase.IEnumValue> extendedValues)
        {
            // When extendedValues has entries, the definition's enum values are replaced by them
            // in the given order.
            if ((definition == null) || extendedValues.IsNullOrEmpty()) { return; }
            definition.ValueEnum.Values.Clear();
            foreach (var value in extendedValues)
            {
                definition.ValueEnum.Values.Add(value);
            }
        }
        private void TrySetCustomRange(PropertyDefinition definition, string valueRanges, DictionaryMelnoro dictionary)
        {
            if (definition == null
                || string.IsNullOrWhiteSpace(valueRanges)
                || dictionary == null)
            { return; }
            // Parsing happens before ClearRange, so if GetRangesFrom throws, the old ranges stay.
            // A blank string or a missing dictionary keeps the definition unchanged.
            var ranges = ExtensionDicAdapter.GetRangesFrom(dictionary, valueRanges);
            definition.ClearRange();
            foreach (var r in ranges)
            {
                definition.AddRange(r);
            }
        }
        private string GetName()
        {
            // A parameter row reads the unit from its source property's definition but shows
            // Parameter.UnitMeasurement. With no unit name the plain name is returned, for example
            // "Ki: ".
            var property = Parameter != null ? Parameter.SourceProperty : Property;
            if (property == null) { return _name; }
            if (property.Definition.Unit == null || string.IsNullOrEmpty(property.Definition.Unit.Name))
            { return _name; }
            var unitMeasurement = property.Definition.Unit.Name;
            if (Parameter != null) { unitMeasurement = Parameter.UnitMeasurement; }
            return string.Format(NameTemplate, _name, unitMeasurement);
        }
        private ValueRange GetDefaultRange(IPropertyDefinition definition)
        {
            ValueRange result = null;
            if (definition == null) return result;
            // Only the four integer types get a full-width range with step 1, for example I2 gives
            // -32768 to 32767. Every other type returns null and nothing is added.
            switch (definition.ValueType)
            {
                case PropertyValueType.I4:
                    result = new ValueRange(string.Empty, Int32.MinValue, Int32.MaxValue, 1);
                    break;
                case PropertyValueType.UI4:
                    result = new ValueRange(string.Empty, UInt32.MinValue, UInt32.MaxValue, 1);
                    break;
                case PropertyValueType.I2:
                    result = new ValueRange(string.Empty, Int16.MinValue, Int16.MaxValue, 1);
                    break;
                case PropertyValueType.UI2:
                    result = new ValueRange(string.Empty, UInt16.MinValue, UInt16.MaxValue, 1);
                    break;
            }
            return result;
        }
        private void SetDefaultValue(object obj)
        {
            (obj as IPropertyBase).Set((obj as IPropertyBase).Definition.DefaultValue);
        }

        /// <summary>
        /// The value argument is ignored, and Property.Value is read instead. ServiceViewModel is
        /// resolved from the locator on every change.
        /// </summary>
        private void ChangedByModel(object sender, object value)
        {
            SetValue(Property.Value);
            ValueChanged?.Invoke(this, EventArgs.Empty);
            ServiceLocator.Current.GetInstance<Melnoro.ViewModel.PageViewModels.Service.ServiceViewModel>().OnPropertyChanged();
        }

        private void Parameter_Changed(object sender, ParameterChangedEventArgs e)
        {
            ChangedByModel(sender, e.Property.Value);
        }
        /// <summary>
        /// A change in the problem count only re-announces HaveProblems; the value is untouched.
        /// </summary>
        private void Parameter_ProblemsCountChanged(object sender, ParameterChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(HaveProblems));
        }
        private void Property_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            ChangedByModel(sender, e.NewValue);
        }
        private void CalculatedProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "Value" notifications count as value changes; other property names are ignored.
            if (e.PropertyName == PropertyNameValue)
            {
                ChangedByModel(sender, Property.Value);
            }
        }
        private void Subscribe(Parameter parameter)
        {
            if (parameter == null) { return; }
            parameter.Changed += Parameter_Changed;
            parameter.ProblemsCountChanged += Parameter_ProblemsCountChanged;
        }
        private void Unsubscribe(Parameter parameter)
        {
            if (parameter == null) { return; }
            parameter.Changed -= Parameter_Changed;
            parameter.ProblemsCountChanged -= Parameter_ProblemsCountChanged;
        }
        /// <summary>
        /// Unsubscribe must stay the exact mirror of this method. Otherwise a disposed row would
        /// keep receiving events from the model.
        /// </summary>
        private void Subscribe(IPropertyBase property)
        {
            if (property == null) { return; }
            property.Changed += Property_Changed;
            var calculated = property as CalculatedAddressProperty;
            if (calculated != null)
            {
                calculated.PropertyChanged += CalculatedProperty_PropertyChanged;
            }
        }
        private void Unsubscribe(IPropertyBase property)
        {
            if (property == null) { return; }
            property.Changed -= Property_Changed;
            var calculated = property as CalculatedAddressProperty;
            if (calculated != null)
            {
                calculated.PropertyChanged -= CalculatedProperty_PropertyChanged;
            }
        }
        private DictionaryMelnoro Dictionary
        {
            get
            {
                // Returns null when the registered IDictionary is not a DictionaryMelnoro. In that
                // case TrySetCustomRange does nothing.
                var dict = ServiceLocator.Current.GetInstance<IDictionary>() as DictionaryMelnoro;
                if (dict == null) { return null; }
                return dict;
            }
        }
    }
}
