// Stand-in for WPF's PresentationFramework at run time under Mono: the control classes that the library's
// XAML controls and views derive from (ReportLibrary's report window and tree, the dialogs of Dialogs, Melnoro.ViewModel's controls) and the
// interface their generated code implements, and the text box of the report window's error notice, so that their assembly's types load outside WPF (the report
// library lists its reports by Assembly.GetTypes); no control is shown under Mono.
namespace System.Windows.Controls
{
    using System.Windows;

    public class ContentControl
    {
    }

    public class UserControl : ContentControl
    {
    }

    public class HeaderedContentControl : ContentControl
    {
    }

    public class ItemsControl
    {
    }

    public class TextBox
    {
        public string Text { get; set; }

        public TextWrapping TextWrapping { get; set; }
    }

    public class DataTemplateSelector
    {
    }
}

namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
}
