/*
 * Ignores both item and container and always returns whatever StringDataTemplate holds, which is
 * null if unset.
 */
using System.Windows;
using System.Windows.Controls;

namespace TemplateSelectorControl
{
	public class FieldTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			return StringDataTemplate;
		}

		public DataTemplate StringDataTemplate { get; set; }
	}
}
