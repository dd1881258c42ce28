// Stand-in for Telerik UI for WPF: RadPropertyGrid, which asks its handlers for a property definition
// (name, group, order, editor) of each public property of its Item.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.Data.PropertyGrid;

namespace Telerik.Windows.Controls
{
    public class RadPropertyGrid : Control
    {
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(object), typeof(RadPropertyGrid), new PropertyMetadata(null, OnItemChanged));

        public object Item
        {
            get { return GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        public ObservableCollection<PropertyDefinition> PropertyDefinitions { get; } = new ObservableCollection<PropertyDefinition>();

        public event EventHandler<AutoGeneratingPropertyDefinitionEventArgs> AutoGeneratingPropertyDefinition;

        private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadPropertyGrid)d).Generate(e.NewValue);
        }

        private void Generate(object item)
        {
            PropertyDefinitions.Clear();
            if (item == null) return;
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(item))
            {
                var definition = new PropertyDefinition
                {
                    DisplayName = descriptor.DisplayName,
                    IsReadOnly = descriptor.IsReadOnly,
                    Binding = new Binding(descriptor.Name) { Mode = descriptor.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay }
                };
                var args = new AutoGeneratingPropertyDefinitionEventArgs(definition);
                AutoGeneratingPropertyDefinition?.Invoke(this, args);
                if (!args.Cancel) PropertyDefinitions.Add(definition);
            }
        }
    }
}

namespace Telerik.Windows.Controls.Data.PropertyGrid
{
    public class PropertyDefinition
    {
        public string DisplayName { get; set; }
        public string GroupName { get; set; }
        public int OrderIndex { get; set; }
        public bool IsReadOnly { get; set; }
        public BindingBase Binding { get; set; }
        public DataTemplate EditorTemplate { get; set; }
    }

    public class AutoGeneratingPropertyDefinitionEventArgs : EventArgs
    {
        public AutoGeneratingPropertyDefinitionEventArgs(PropertyDefinition propertyDefinition)
        {
            PropertyDefinition = propertyDefinition;
        }

        public PropertyDefinition PropertyDefinition { get; }
        public bool Cancel { get; set; }
    }
}
