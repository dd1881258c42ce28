/*
 * Shows one or more IObjectBase items as an ExpandoObject for a Telerik property grid, and adjusts
 * each row the grid generates for it. Setting GridItems clears the shared converter and rebuilds
 * ExpandoProperties from the new items, unless IsOff is set. Toggling IsOff reruns the rebuild
 * with the current items. The rebuild passes PropertiesTag, IsDeveloper, ShowMainProps and the
 * read-only names to the converter. As the grid generates a definition for each property, the
 * handler groups, orders, locks and re-templates it, using name lookups held by that same
 * converter.
 */
namespace TemplateSelectorControl {
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using Grid;
    using Telerik.Windows.Controls.Data.PropertyGrid;
    /// <summary>
    /// Interaction logic for PropertiesControl.xaml
    /// </summary>
    public partial class PropertiesControl : UserControl {

        private const string NameProp = "Имя";
        private const string IdObjProp = "Id";
        private const string DefProp = "Тип объекта";
        private const string IdDefProp = "ID типа объекта";

        /// <summary>
        /// Names placed in the first group when a single item is shown. ReadOnlyProps is the subset
        /// that is always locked in the grid, so NameProp stays editable.
        /// </summary>
        private static readonly List<string> MainProps = new List<string> { NameProp, IdObjProp, DefProp, IdDefProp };
        private static readonly List<string> ReadOnlyProps = new List<string> { IdObjProp, DefProp, IdDefProp };

        public static readonly DependencyProperty PropertiesTagProperty = DependencyProperty.Register("PropertiesTag",
            typeof(TagID), typeof(PropertiesControl), new PropertyMetadata(TagID.PropertiesTag));
        public TagID PropertiesTag {
            get { return (TagID)GetValue(PropertiesTagProperty); }
            set { SetValue(PropertiesTagProperty, value); }
        }

        public static readonly DependencyProperty GridItemsProperty = DependencyProperty.Register(
            "GridItems", typeof(IEnumerable<IObjectBase>), typeof(PropertiesControl), new FrameworkPropertyMetadata(
                                                                                           null, SelectedItemOnChanged));
        public IEnumerable<IObjectBase> GridItems {
            get { return (IEnumerable<IObjectBase>)GetValue(GridItemsProperty); }
            set { SetValue(GridItemsProperty, value); }
        }

        /// <summary>
        /// Filters out null entries lazily, so the result follows GridItems at enumeration time,
        /// and it is null when GridItems is null.
        /// </summary>
        public IEnumerable<IObjectBase> GridItemsActual {
            get {
                return GridItems == null ? null :
                    GridItems.Where(i => i != null);
            }
        }
        

        public static readonly DependencyProperty PropertiesProperty = DependencyProperty.Register(
            "ExpandoProperties", typeof(ExpandoObject), typeof(PropertiesControl), new PropertyMetadata(null));
        public ExpandoObject ExpandoProperties {
            get { return (ExpandoObject)GetValue(PropertiesProperty); }
            set { SetValue(PropertiesProperty, value); }
        }

        public static readonly DependencyProperty ShowMainPropsProperty = DependencyProperty.Register(
                    "ShowMainProps", typeof(bool), typeof(PropertiesControl), new PropertyMetadata(true));
        public bool ShowMainProps {
            get { return (bool)GetValue(ShowMainPropsProperty); }
            set { SetValue(ShowMainPropsProperty, value); }
        }

        public static readonly DependencyProperty IsOffProperty =
            DependencyProperty.Register("IsOff", typeof(bool), typeof(PropertiesControl), new FrameworkPropertyMetadata(false, IsOffOnChanged));

        /// <summary>
        /// Reruns the rebuild with the current items. Turning IsOff off rebuilds ExpandoProperties,
        /// while turning it on returns early in LoadAndSubscribe and keeps the previous expando in
        /// place.
        /// </summary>
        private static void IsOffOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var pc = d as PropertiesControl;
            if (pc == null) return;

            pc.LoadAndSubscribe(pc.GridItems);
        }
        public bool IsOff {
            get { return (bool)GetValue(IsOffProperty); }
            set { SetValue(IsOffProperty, value); }
        }

        public static readonly DependencyProperty IsDeveloperProperty =
            DependencyProperty.Register("IsDeveloper", typeof(bool), typeof(PropertiesControl), new PropertyMetadata(false));

        public bool IsDeveloper {
            get { return (bool)GetValue(IsDeveloperProperty); }
            set { SetValue(IsDeveloperProperty, value); }
        }

        void LoadAndSubscribe(IEnumerable<IObjectBase> newItems) {
            // While IsOff is true nothing is built, so after a GridItems change ExpandoProperties
            // stays at the null set by Unsubscribe.
            if (IsOff) {
                return;
            }
            var actualProps = PropertiesTag;
            ExpandoProperties = _expandoConverter.GetExpando(
                newItems,
                actualProps,
                IsDeveloper,
                false,
                ShowMainProps,
                ReadOnlyProps);
        }

        void OnAutoGeneratingPropertyDefinition(object sender, AutoGeneratingPropertyDefinitionEventArgs e) {

            // Any exception thrown inside is swallowed, leaving the definition with whatever was
            // set before the failure.
            try {
                var propName = e.PropertyDefinition.DisplayName;

                // Grouping applies only when there is exactly one item and ShowMainProps is on.
                // Main names get order 0 and the rest get order 1, then SortGroup is added below.
                // For example, a non-main property with SortGroup 2 ends at index 3, while a main
                // one with SortGroup 2 ends at 2. Count() enumerates the whole sequence, nulls
                // included.
                if (GridItems.Count() == 1 && ShowMainProps) {
                    if (MainProps.Contains(propName)) {
                        e.PropertyDefinition.GroupName = "Основные";
                        e.PropertyDefinition.OrderIndex = 0;
                    } else {
                        e.PropertyDefinition.GroupName = "Расширенные";
                        e.PropertyDefinition.OrderIndex = 1;
                    }
                }

                e.PropertyDefinition.IsReadOnly = ReadOnlyProps.Contains(propName);

                IPropertyDefinition def;
                // Properties unknown to the converter keep the grouping and read-only flag set
                // above, but get no SortGroup offset and no custom editor.
                if (!_expandoConverter.NamesToDefs.TryGetValue(propName, out def))
                    return;

                IPropertyBase prop;
                // A missing entry leaves prop null, which is still passed to
                // ControlGenerator.Generate.
                _expandoConverter.NamesToProp.TryGetValue(propName, out prop);

                e.PropertyDefinition.OrderIndex += def.SortGroup;

                var dt = ControlGenerator.Generate(def, prop, e.PropertyDefinition.Binding);
                // A null template keeps the grid's default editor.
                if (dt != null) {
                    e.PropertyDefinition.EditorTemplate = dt;
                }
            } catch { }
        }

        /// <summary>
        /// Shared by the rebuild and the generation handler: the name-to-definition and
        /// name-to-property lookups are read from this instance, which also produced the current
        /// ExpandoProperties.
        /// </summary>
        private readonly ObjectToExpandoConverter _expandoConverter = new ObjectToExpandoConverter();

        static void SelectedItemOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs args) {
            var obj = d as PropertiesControl;
            if (obj == null)
                return;

            // Clearing first stops the converter and the bound expando from carrying properties of
            // the previous items. A null or non-matching new value is passed on as null.
            obj.Unsubscribe();
            obj.LoadAndSubscribe(args.NewValue as IEnumerable<IObjectBase>);
        }

        public PropertiesControl() {
            InitializeComponent();
        }

        void Unsubscribe() {
            _expandoConverter.ClearExpando(ReadOnlyProps);
            ExpandoProperties = null;
        }
    }
}
