// Stand-in for WPF's PresentationFramework at run time under Mono: the open and save file dialogs (Microsoft.Win32)
// that the dialog service (Dialogs.Service) and the reports (ReportLibrary) show. No window can be shown under Mono: the
// dialog is handed to the operator's answer, a Func<object, bool> kept in the application domain's data under
// "Microsoft.Win32.FileDialog" (whoever plays the operator, e.g. a test, sets it and fills FileName); without one,
// nobody answers and the dialog is cancelled.
using System;
using System.IO;

namespace Microsoft.Win32
{
    public abstract class CommonDialog
    {
        public bool? ShowDialog()
        {
            var answer = AppDomain.CurrentDomain.GetData("Microsoft.Win32.FileDialog") as Func<object, bool>;
            return answer != null && answer(this);
        }
    }

    public abstract class FileDialog : CommonDialog
    {
        private string[] _fileNames = new string[0];

        public string Filter { get; set; }

        public int FilterIndex { get; set; } = 1;

        public string DefaultExt { get; set; }

        public string InitialDirectory { get; set; }

        public string Title { get; set; }

        public bool CheckFileExists { get; set; }

        public bool CheckPathExists { get; set; } = true;

        public string FileName
        {
            get { return _fileNames.Length == 0 ? string.Empty : _fileNames[0]; }
            set { _fileNames = string.IsNullOrEmpty(value) ? new string[0] : new[] { value }; }
        }

        public string[] FileNames
        {
            get { return (string[])_fileNames.Clone(); }
            set { _fileNames = value ?? new string[0]; }
        }

        public string SafeFileName => Path.GetFileName(FileName);
    }

    public sealed class OpenFileDialog : FileDialog
    {
        public bool Multiselect { get; set; }

        public Stream OpenFile() => File.OpenRead(FileName);
    }

    public sealed class SaveFileDialog : FileDialog
    {
        public Stream OpenFile() => File.Create(FileName);
    }
}
