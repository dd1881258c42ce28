/*
 * Builds an ExpandoObject for a Telerik property grid from a list of IPropertyBase values and
 * attaches custom editors to the generated rows. Each PropertyList change clears the converter,
 * nulls ExpandoProperties and rebuilds it from the new list, with no switch to suspend this. The
 * generation handler then offsets each row's order by its definition's SortGroup and applies the
 * template from ControlGenerator, using lookups held by the converter that built the expando.
 */
namespace TemplateSelectorControl {
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Windows;
    using System.Windows.Controls;
    using Grid;
    using Telerik.Windows.Controls.Data.PropertyGrid;

    /// <summary>
    /// Interaction logic for PropertyListGeneratorControl.xaml
    /// </summary>
    public partial class PropertyListGeneratorControl : UserControl {

        public static readonly DependencyProperty PropertyListProperty = DependencyProperty.Register(
            "PropertyList", typeof(IEnumerable<IPropertyBase>), typeof(PropertyListGeneratorControl), new FrameworkPropertyMetadata(
                                                                                           null, PropertyListOnChanged));

        public static readonly DependencyProperty PropertiesProperty = DependencyProperty.Register(
            "ExpandoProperties", typeof(ExpandoObject), typeof(PropertyListGeneratorControl), new PropertyMetadata(null));
        public ExpandoObject ExpandoProperties {
            get { return (ExpandoObject)GetValue(PropertiesProperty); }
            set { SetValue(PropertiesProperty, value); }
        }

        public IEnumerable<IPropertyBase> PropertyList {
            get {
                return (IEnumerable<IPropertyBase>)GetValue(PropertyListProperty);
            }
            set { SetValue(PropertyListProperty, value); }
        }

        void OnAutoGeneratingPropertyDefinition(object sender, AutoGeneratingPropertyDefinitionEventArgs e) {

            // Any exception is swallowed, so a failing lookup or template leaves the row as
            // generated. Names missing from NamesToDefs are left untouched, and no grouping or
            // read-only handling happens here.
            try {
                var propName = e.PropertyDefinition.DisplayName;
                IPropertyDefinition def;
                if (!_expandoConverter.NamesToDefs.TryGetValue(propName, out def))
                    return;

                IPropertyBase prop;
                _expandoConverter.NamesToProp.TryGetValue(propName, out prop);

                // Adds to the grid's own OrderIndex, so a definition with SortGroup 1 moves one
                // place later than its generated index.
                e.PropertyDefinition.OrderIndex += def.SortGroup;

                var dt = ControlGenerator.Generate(def, prop, e.PropertyDefinition.Binding);
                if (dt != null) {
                    e.PropertyDefinition.EditorTemplate = dt;
                }
            } catch { }
        }

        private readonly ObjectToExpandoConverter _expandoConverter = new ObjectToExpandoConverter();

        static void PropertyListOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs args) {
            var obj = d as PropertyListGeneratorControl;
            if (obj == null)
                return;

            obj.Unsubscribe();
            obj.LoadAndSubscribe(args.NewValue as IEnumerable<IPropertyBase>);
        }

        public PropertyListGeneratorControl() {
            InitializeComponent();
        }

        void Unsubscribe() {
            // Unlike PropertiesControl, no read-only names are passed to the clear.
            _expandoConverter.ClearExpando(new List<string>());
            ExpandoProperties = null;
        }
        /// <summary>
        /// Uses the single-argument GetExpando. A null list from a non-matching value is passed
        /// straight through.
        /// </summary>
        void LoadAndSubscribe(IEnumerable<IPropertyBase> newItems) {
            ExpandoProperties = _expandoConverter.GetExpando(
                newItems);
        }
    }
}
