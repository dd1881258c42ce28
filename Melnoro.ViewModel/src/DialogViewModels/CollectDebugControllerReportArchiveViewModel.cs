/*
 * Pulls debug logs from a controller and saves them as a zip archive in a location the user picks.
 * The constructor runs the whole job at once. It runs the step functions in order, merges their
 * name-to-bytes results into one dictionary, shows a save dialog, and writes each non-null entry
 * to the archive under its key. Each step adds a share of Progress set from the step count, and
 * StateMessage reports a save failure. Both values are announced to the view only at the end.
 */
using System;
using System.IO;
using System.Windows.Forms;
using NLog;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.ViewModel.Utils;
using SharpCompress.Common;
using SharpCompress.Writers;

namespace Melnoro.ViewModel.DialogViewModels
{
    public class CollectDebugControllerReportArchiveViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private double _percentStep;
        private readonly Controller _controller;
        /// <summary>
        /// The date and time parts are filled in without padding, followed by the extension.
        /// </summary>
        private const string FileNameDebugFormat = "DebugControllerReport-{0}_{1}_{2}_{3}_{4}_{5}.{6}";
        private const string FilterDebugFile = "Archive (.zip)|*.zip";
        private const string ZipExt = "zip";

        public double Progress { get; set; }
        public string StateMessage { get; set; }
        public bool StateColor { get; set; }

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public CollectDebugControllerReportArchiveViewModel(Controller controller)
        {
            _controller = controller;
            // Collection, the dialog and saving all happen inside construction, on the calling
            // thread.
            CollectInfo();
        }

        public void CollectInfo()
        {
            StateMessage = "Получение отладочной информации с контроллера\n";
            Progress = 0;
            Func<System.Collections.Generic.IDictionary<string, byte[]>>[] funcs = InitializeSteps(new Func<System.Collections.Generic.IDictionary<string, byte[]>>[]
                {
                    LoadTULog
                });

            var allData = new System.Collections.Generic.Dictionary<string, byte[]>();

            int commandCounter = 1;     // Для удобства отладки
            try
            {
                foreach (var func in funcs)
                {
                    // A key already returned by an earlier step is overwritten by a later one.
                    foreach (var pair in func.Invoke())
                    {
                        allData[pair.Key] = pair.Value;
                    }
                    commandCounter++;
                }
            }
            catch (Exception ex)
            {
                // A failing step stops the job: it is logged with its position, nothing is saved
                // and no notices are raised.
                _logger.Error(string.Format("Ошибка при выполнении команды №{0}: {1}", commandCounter, ex.Message));
                return;
            }

            try
            {
                DateTime now = DateTime.Now;
                var saveFileDialog = new SaveFileDialog
                                         {
                                             InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                             FileName = string.Format(FileNameDebugFormat, now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, ZipExt),
                                             Filter = FilterDebugFile,
                                             FilterIndex = 1
                                         };
                DialogResult dialogResult = saveFileDialog.ShowDialog();
                // Cancelling the dialog also returns without raising the final notices.
                if (dialogResult != DialogResult.OK)
                    return;
                using (FileStream stream = (FileStream)saveFileDialog.OpenFile())
                {
                    using (IWriter writer = WriterFactory.Open(stream, ArchiveType.Zip, CompressionType.Deflate))
                    {
                        foreach (var data in allData)
                        {
                            // Null entries are skipped, so no entry is written for them.
                            if (data.Value != null)
                            {
                                using (var memStream = new MemoryStream(data.Value))
                                {
                                    writer.Write(data.Key, memStream);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                StateMessage = "Сохранение в файл не удалось. " + ex.StackTrace;
            }

            RaisePropertyChanged(() => StateMessage);
            RaisePropertyChanged(() => Progress);
        }

        private Func<System.Collections.Generic.IDictionary<string, byte[]>>[] InitializeSteps(Func<System.Collections.Generic.IDictionary<string, byte[]>>[] funcs)
        {
            // Each step adds this share to Progress, so all steps together reach 1.0; with the
            // single log step here the share is 1.0. An empty array would give positive infinity,
            // but then no step would run to add it.
            _percentStep = 1.0/funcs.Length;
            return funcs;
        }

        private System.Collections.Generic.IDictionary<string, byte[]> LoadTULog()
        {
            Progress += _percentStep;
            var result = new System.Collections.Generic.Dictionary<string, byte[]>();

            string[] tuLogPaths = { "/TM/logs/tulog.txt", "/TM/logs/tulog84.txt" };
            bool success;
            // The paths are handed to the file service first, and then each one is read from
            // FileCache for this controller.
            FileService.RecieveFiles(out success, false, tuLogPaths);

            foreach (var tuLogPath in tuLogPaths)
            {
                byte[] data = FileCache.ReadFile(_controller, tuLogPath);
                // A path whose read gives null is left out of the result. A path that is read is
                // removed from the cache, so the cache keeps no copy once the bytes are in the
                // dictionary.
                if (data != null)
                {
                    result[tuLogPath] = data;
                    FileCache.RemoveFile(_controller, tuLogPath);
                }
            }

            return result;
        }
    }
}
