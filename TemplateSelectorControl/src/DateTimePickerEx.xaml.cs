/*
 * Code-behind for a date-and-time picker control that exposes a two-way SelectedValue DateTime,
 * plus ViewTheme and IsReadOnly dependency properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TemplateSelectorControl
{
	/// <summary>
	/// Interaction logic for DateTimePickerEx.xaml
	/// </summary>
	public partial class DateTimePickerEx : UserControl
	{
		/// <summary>
		/// Bindings are two-way by default, and each new value is pushed to the binding source as
		/// soon as it changes.
		/// </summary>
		public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register(
			"SelectedValue",
			typeof(DateTime),
			typeof(DateTimePickerEx),
			new FrameworkPropertyMetadata(default(DateTime))
			{
				BindsTwoWayByDefault = true,
				DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
			});

		public static readonly DependencyProperty ViewThemeProperty =
			DependencyProperty.Register("ViewTheme", typeof(object), typeof(DateTimePickerEx), new PropertyMetadata(null));


		public static readonly DependencyProperty IsReadOnlyProperty =
			DependencyProperty.Register("IsReadOnly", typeof (bool), typeof (DateTimePickerEx), new FrameworkPropertyMetadata(false));

		public DateTimePickerEx()
		{
			InitializeComponent();
		}

		public DateTime SelectedValue
		{
			get { return (DateTime)GetValue(SelectedValueProperty); }
			set { SetValue(SelectedValueProperty, value); }
		}

		public object ViewTheme
		{
			get { return GetValue(ViewThemeProperty); }
			set { SetValue(ViewThemeProperty, value); }
		}

		public bool IsReadOnly
		{
			get { return (bool) GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

		/// <summary>
		/// Keeps the selected time of day and moves it onto today's date, so 14:35:20 on any day
		/// becomes today at 14:35:20 and milliseconds are dropped.
		/// </summary>
		private void SetTodayClick(object sender, RoutedEventArgs e)
		{
			DateTime today = DateTime.Today;
			today = today.AddHours(SelectedValue.Hour);
			today = today.AddMinutes(SelectedValue.Minute);
			// Each component is read from SelectedValue before the single final assignment, so all
			// three come from the old value.
			SelectedValue = today.AddSeconds(SelectedValue.Second);
		}
	}
}
