// Stand-in for Telerik UI for WPF: grid view column and column group, localization manager, automation
// mode, theme, visual tree helpers (ParentOfType, ChildrenOfType) and the enum data source.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class GridViewColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(GridViewColumn), new PropertyMetadata(true));

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>The Name of the column group the column stands under.</summary>
        public string ColumnGroupName { get; set; }
    }

    public class GridViewColumnGroup : DependencyObject
    {
        public string Name { get; set; }
        public object Header { get; set; }
    }

    /// <summary>Gives the controls their texts from the ResourceManager set here.</summary>
    public class LocalizationManager
    {
        private static LocalizationManager _manager = new LocalizationManager();

        public static LocalizationManager Manager
        {
            get { return _manager; }
            set { _manager = value ?? new LocalizationManager(); }
        }

        public ResourceManager ResourceManager { get; set; }

        public virtual string GetStringOverride(string key)
        {
            return ResourceManager?.GetString(key);
        }

        public static string GetString(string key)
        {
            return Manager.GetStringOverride(key) ?? key;
        }
    }

    /// <summary>A named visual theme of the controls.</summary>
    public class Theme
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Name ?? GetType().Name;
        }
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>The nearest ancestor of type T in the visual (else logical) tree, or null.</summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element == null) return null;
            var parent = GetParent(element);
            while (parent != null)
            {
                if (parent is T found) return found;
                parent = GetParent(parent);
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            return LogicalTreeHelper.GetParent(element);
        }
    }

    public static class ChildrenOfTypeExtensions
    {
        /// <summary>Every descendant of type T in the visual tree, depth first.</summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element == null) yield break;
            var count = VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T found) yield return found;
                foreach (var nested in child.ChildrenOfType<T>())
                    yield return nested;
            }
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    public enum AutomationMode
    {
        Disabled,
        Basic,
        Advanced
    }

    public static class AutomationManager
    {
        public static AutomationMode AutomationMode { get; set; } = AutomationMode.Advanced;
    }
}

namespace Telerik.Windows.Data
{
    /// <summary>One member of an enum: its value, name and the text of its Description attribute.</summary>
    public class EnumMemberViewModel
    {
        public EnumMemberViewModel(object value, string name, string displayName, string description)
        {
            Value = value;
            Name = name;
            DisplayName = displayName;
            Description = description;
        }

        public object Value { get; }
        public string Name { get; }
        public string DisplayName { get; }
        public string Description { get; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    public static class EnumDataSource
    {
        /// <summary>The members of the enum that are browsable, in declaration order.</summary>
        public static IEnumerable<EnumMemberViewModel> FromType<T>()
        {
            return FromType(typeof(T));
        }

        public static IEnumerable<EnumMemberViewModel> FromType(Type enumType)
        {
            foreach (var field in enumType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                var browsable = field.GetCustomAttributes(typeof(BrowsableAttribute), false).OfType<BrowsableAttribute>().FirstOrDefault();
                if (browsable != null && !browsable.Browsable) continue;
                var description = field.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault()?.Description;
                yield return new EnumMemberViewModel(field.GetValue(null), field.Name, description ?? field.Name, description);
            }
        }
    }
}
