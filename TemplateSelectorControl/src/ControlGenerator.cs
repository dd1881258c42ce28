/*
 * Builds a sealed DataTemplate holding one editor control for a grid property. Generate asks
 * GetControl for a FrameworkElementFactory, and returns null when building throws or when no
 * control is chosen. GetControl sends any property instance, and any definition linked with an
 * enum, to SmartControl. Otherwise it picks by value category: TimeSpan and Timestamp get
 * DateTimePickerEx, Date gets a RadDatePicker and Time gets a RadTimePicker, and each of these
 * binds SelectedValue to the caller's binding.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Grid;
using Telerik.Windows.Controls;
using Grid.SmartGUI2;

namespace TemplateSelectorControl
{
	public static class ControlGenerator
	{
		/// <summary>
		/// One converter instance is shared by every combo box that GetComboBox builds for a bool
		/// property.
		/// </summary>
		private static readonly IValueConverter BoolEnumConverter = new EnumToBoolConverter();
		/// <summary>
		/// For a bool property whose ValueEnum has this ID, GetComboBox returns null instead of
		/// building a combo box.
		/// </summary>
		const int YesNoEnumID = 1;

		public static DataTemplate Generate(IPropertyDefinition definition,
			IPropertyBase prop, BindingBase binding)
		{
			FrameworkElementFactory control;
			try
			{
				control = GetControl(definition, prop, binding);
			}
			catch
			{
				// Any exception while choosing the control ends as a null template, for example a
				// null definition reaching LinkedWithEnum.
				return null;
			}

			if (control == null) return null;

			var tmpl = new DataTemplate
			{
				VisualTree = control
			};

			// Sealing makes the template read-only, so its factory tree can no longer be changed.
			tmpl.Seal();

			return tmpl;
		}

		private static FrameworkElementFactory GetControl(IPropertyDefinition definition, IPropertyBase prop, BindingBase binding)
		{
			if (prop != null) return GetSmartGuiSelector(definition, prop, binding);
			// This line is reached only when prop is null, so the SmartControl gets a binding
			// whose Source is null.
			if (definition.LinkedWithEnum()) return GetSmartGuiSelector(definition, prop, binding);

			// по категориям
			switch (definition.ValueCategory)
			{
				case PropertyValueCategory.TimeSpan:
				case PropertyValueCategory.Timestamp:
					return GetDateTimeSelector(binding);

				case PropertyValueCategory.Date:
					return GetDateSelector(binding);

				case PropertyValueCategory.Time:
					return GetTimeSelector(binding);

				case PropertyValueCategory.Bool:
				case PropertyValueCategory.Enum:
				case PropertyValueCategory.Double:
				case PropertyValueCategory.ID:
				case PropertyValueCategory.Int:
				case PropertyValueCategory.ObjectRefTypeObj:
				case PropertyValueCategory.ObjectRefTypeProp:
				case PropertyValueCategory.ObjectRefTypeThis:
				case PropertyValueCategory.PropRef:
				case PropertyValueCategory.SState:
				case PropertyValueCategory.String:
				case PropertyValueCategory.Text:
				case PropertyValueCategory.Unknown:
				case PropertyValueCategory.TypeRef:
					// These categories have no dedicated editor here, and returning null makes
					// Generate return null.
					return null;
				default:
					return null;
			}
		}

		private static FrameworkElementFactory GetComboBox(IPropertyDefinition definition, BindingBase binding)
		{
			if (definition.TypeOfValue == typeof (bool))
			{
				if (definition.ValueEnum.ID == YesNoEnumID) return null;
				var checkBoxBinding = binding as Binding;
				if (checkBoxBinding == null) return null;
				// The converter is set on the caller's own Binding object, so true selects the
				// item whose Value is 1 and false selects the item whose Value is 0.
				checkBoxBinding.Converter = BoolEnumConverter;
			}

			var combobox =
				new FrameworkElementFactory(typeof (RadComboBox));
			combobox.SetValue(RadComboBox.ItemsSourceProperty, definition.ValueEnum.Values);
			combobox.SetValue(RadComboBox.DisplayMemberPathProperty, "ValueDescription");
			// Items show their ValueDescription, while selection reads and writes their Value
			// member through the binding.
			combobox.SetValue(RadComboBox.SelectedValuePathProperty, "Value");
			combobox.SetBinding(RadComboBox.SelectedValueProperty, binding);
			return combobox;
		}

		private static FrameworkElementFactory GetDateTimeSelector(BindingBase binding)
		{
			var fe = new FrameworkElementFactory(typeof (DateTimePickerEx));
			fe.SetBinding(DateTimePickerEx.SelectedValueProperty, binding);
			return fe;
		}

		private static FrameworkElementFactory GetDateSelector(BindingBase binding)
		{
			var datePicker = new FrameworkElementFactory(typeof (RadDatePicker));
			datePicker.SetBinding(RadDateTimePicker.SelectedValueProperty, binding);
			return datePicker;
		}

		private static FrameworkElementFactory GetTimeSelector(BindingBase binding)
		{
			var timePicker = new FrameworkElementFactory(typeof (RadTimePicker));
			timePicker.SetBinding(RadDateTimePicker.SelectedValueProperty, binding);
			return timePicker;
		}

		private static FrameworkElementFactory GetSmartGuiSelector(IPropertyDefinition definition, IPropertyBase prop, BindingBase binding)
		{
			var smart = new FrameworkElementFactory(typeof (SmartControl));
			var smartBinding = new Binding
			{
				Source = prop
			};
			smart.SetValue(SmartControl.ObjectPropertyProperty, smartBinding);
			return smart;
		}
	}
}
