/*
 * Page that holds an ordered list of PropertyViewModel rows for one module and lays them out in
 * the given orientation. Rows come from the constructor, with nulls dropped, and later from
 * AddProperties or AddParameter. Cleanup empties the list before the base cleanup runs. IsVisible
 * combines a stored flag with whether any rows exist.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects.Properties;

namespace Melnoro.ViewModel.PageViewModels
{
    public class PropertyListViewModel : PageViewModel
    {
        protected readonly Base _module;
        private readonly List<PropertyViewModel> _properties;
        private bool _isVisible; // Флаг видимости списка свойств.
        public PropertyListViewModel(Base module, Orientation orientation = Orientation.Vertical,
            params PropertyViewModel[] properties)
        {
            Orientation = orientation;
            _module = module;
            // A null array gives an empty list, and null entries are filtered out. For example,
            // (a, null, b) keeps a and b.
            _properties = properties?.Where(p => p != null).ToList() ?? new List<PropertyViewModel>();
        }
        public PropertyListViewModel(Base module, params PropertyViewModel[] properties) : this(module, Orientation.Vertical, properties) { }
        #region PageViewModel members

        public override void Cleanup()
        {
            ClearProperties();
            base.Cleanup();
        }

        internal override PageID ID => PageID.PropertyList;
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null) { }
        /// <summary>
        /// Function is Undefined, which is also the default argument, so calling
        /// FunctionSupported() with no argument returns true.
        /// </summary>
        public override bool FunctionSupported(TagID tagID = TagID.Undefined) => tagID == Function;
        public override TagID Function => TagID.Undefined;
        #endregion
        #region Public properties
        public IEnumerable<PropertyViewModel> Properties { get { return _properties; } }
        public Orientation Orientation { get; }
        #endregion
        #region Public methods
        /// <summary>
        /// Returns true for a null list or for a list with no rows.
        /// </summary>
        public static bool IsNullOrEmpty(PropertyListViewModel propertyList)
        {
            return propertyList == null || propertyList.Properties == null || !propertyList.Properties.Any();
        }
        public void AddProperties(params PropertyViewModel[] properties)
        {
            // Rows are appended as given, without the constructor's null filter, and bindings are
            // told that Properties changed.
            _properties.AddRange(properties);
            RaisePropertyChanged(() => Properties);
        }
        /// <summary>
        /// Returns the new row so the caller can subscribe to it. A null parameter adds nothing and
        /// returns null, and this method raises no Properties notification.
        /// </summary>
        public PropertyViewModel AddParameter(Parameter parameter, string parameterName, bool enabled = true)
        {
            if (parameter == null) return null;
            var property = new PropertyViewModel(parameter, parameterName, enabled);
            _properties.Add(property);
            return property;
        }
        public void ClearProperties()
        {
            // Only removes rows from the list. Each row keeps its model subscriptions until its
            // own Dispose is called.
            _properties.Clear();
        }
        #endregion

        public bool IsVisible
        {
            get
            {
                // Setting true has no visible effect while the list is empty, because the getter
                // also requires at least one row.
                return _properties != null && _properties.Any() && _isVisible;
            }
            set
            {
                _isVisible = value;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }
    }
}
