// Stand-in for WPF's PresentationCore at run time under Mono: the text wrapping modes (WPF's values) that the
// report window's error notice (ReportLibrary ReportDialogViewModel, a TextBox shown in a RadWindow alert) sets.
namespace System.Windows
{
    public enum TextWrapping
    {
        WrapWithOverflow = 0,
        NoWrap = 1,
        Wrap = 2
    }
}
