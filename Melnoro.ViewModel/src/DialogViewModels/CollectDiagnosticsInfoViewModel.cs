/*
 * Gathers diagnostic text from a controller by running a fixed list of steps. The constructor
 * picks the job by DiagnosticType: a default collection saved first as a text file or as a zip, or
 * the hot-reserve collection; any other type does nothing. Each job wraps its step functions in
 * InitializeSteps, which sets the share held in _percentStep. It then runs the steps in order;
 * each adds that share to Progress before its work and returns text that is appended to one
 * summary. The default collection then offers a save dialog and announces StateMessage and
 * Progress once at its end.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NLog;
using Melnoro.Model.KP;
using Melnoro.ViewModel.Utils;
using SharpCompress.Common;
using SharpCompress.Writers;

namespace Melnoro.ViewModel.DialogViewModels
{
    public class CollectDiagnosticsInfoViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// This is the share of Progress added by each step. InitializeSteps sets it before the
        /// steps run, and every Get method reads it.
        /// </summary>
        private double _percentStep;

        //Команды сбора диагностики устройства
        // Информация о "железе"
        private const string HardwareInfo = "sin info";

        // Информация о запущенных процессах
        private const string RunningProcesses = "sin";

        // Информация об исполняемых файлах
        private const string ProgramVersions = "sin version";

        // Информация об использовании памяти
        private const string DisksSizes = "df -h";

        // Информация об изделии
        private const string DetectInfo = "/test/detect";

        // Информация о системных таймерах
        private const string RealtimeTimers = "sin rt";

        //Информация о текущих сетевых подключениях
        private const string AllActiveConnections = "netstat -a";

        // Информация о рамерах директорий
        private const string DuRoot = "/TM/melnoro -dud/";

        /// <summary>
        /// The date and time parts fill the first six slots without padding; the last slot is the
        /// extension.
        /// </summary>
        private const string FileNameDiagnosticsFormat = "diagInfo-{0}_{1}_{2}_{3}_{4}_{5}.{6}";
        /// <summary>
        /// The text entry is filter index 1 and the archive entry is index 2; CollectDefaultInfo
        /// relies on these positions.
        /// </summary>
        private const string FilterDiagnosticsFile = "Text file (.txt)|*.txt|Archive (.zip)|*.zip";
        private const string ZipExt = "zip";
        private const string TxtExt = "txt";

        public double Progress { get; set; }
        public string StateMessage { get; set; }
        public bool StateColor { get; set; }

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public CollectDiagnosticsInfoViewModel(Controller controller, DiagnosticType type)
        {
            switch (type)
            {
                case DiagnosticType.QnxDefaultTxtFile:
                    {
                        CollectDefaultInfo(false);
                    }
                    break;

                case DiagnosticType.QnxDefaultArchive:
                    {
                        CollectDefaultInfo(true);
                    }
                    break;
                case DiagnosticType.LinuxHotReserveArchive:
                    {
                        CollectHotReserveAllData();
                    }
                    break;
            }
        }

        public void CollectHotReserveAllData()
        {
            StateMessage = "Получение информации о системе, работающей в горячем резерве\n";
            Progress = 0;
            string summaryInfo = string.Empty;

            // Five steps give a share of 0.2 each, so Progress reaches 1.0 after the last one.
            // Each step blocks the calling thread for its given milliseconds, 12.5 seconds in
            // total, and returns empty text.
            Func<string>[] funcs = InitializeSteps(new Func<string>[]
                {
                    () => GetStubCalculateHotReserveInfo(2500),
                    () => GetStubCalculateHotReserveInfo(4000),
                    () => GetStubCalculateHotReserveInfo(3000),
                    () => GetStubCalculateHotReserveInfo(2000),
                    () => GetStubCalculateHotReserveInfo(1000)
                });

            int commandCounter = 1;     // Для удобства отладки
            try
            {
                foreach (var func in funcs)
                {
                    summaryInfo += func.Invoke();
                    commandCounter++;
                }
            }
            catch (Exception ex)
            {
                // A failing step is logged with its position and the job ends.
                _logger.Error(string.Format("Ошибка при задачи сбора №{0}: {1}", commandCounter, ex.Message));
                return;
            }
        }

        public void CollectDefaultInfo(bool isZipFirst)
        {
            StateMessage = "Получение информации о системе\n";
            Progress = 0;

            // The preferred format only presets the file name extension and the filter shown
            // first; what is written depends on the filter the user leaves selected.
            string extFile = isZipFirst ? ZipExt : TxtExt;
            int filterIndex = isZipFirst ? 2 : 1;

            string summaryInfo = string.Empty;

            // Eight steps give a share of 0.125 each, and the summary holds their outputs in this
            // order.
            Func<string>[] funcs = InitializeSteps(new Func<string>[]
                {
                        GetDisksSizes,
                        GetHardwareInfo,
                        GetProgramVersions, 
                        GetRunningProcesses,
                        GetDetectInfo,
                        GetRealtimeTimers,
                        GetDuRoot,
                        GetAllActiveConnections
                    });

            int commandCounter = 1;     // Для удобства отладки
            try
            {
                foreach (var func in funcs)
                {
                    summaryInfo += func.Invoke();
                    commandCounter++;
                }
            }
            catch (Exception ex)
            {
                // When a step fails, nothing is saved and no notices are raised, so the view keeps
                // its earlier Progress and message.
                _logger.Error(string.Format("Ошибка при выполнении команды №{0}: {1}", commandCounter, ex.Message));
                return;
            }

            try
            {
                DateTime now = DateTime.Now;
                var saveFileDialog = new SaveFileDialog
                                         {
                                             InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                             FileName = string.Format(FileNameDiagnosticsFormat, now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, extFile),
                                             Filter = FilterDiagnosticsFile,
                                             FilterIndex = filterIndex
                                         };
                DialogResult dialogResult = saveFileDialog.ShowDialog();
                // Cancelling also returns before the final notices.
                if (dialogResult != DialogResult.OK)
                    return;
                using (var stream = (FileStream)saveFileDialog.OpenFile())
                {
                    byte[] summaryBytes = Encoding.UTF8.GetBytes(summaryInfo);
                    // FilterIndex is read back after the dialog closes, so the user's choice of
                    // type wins over the preset. Index 1 writes the UTF-8 summary straight into
                    // the chosen file. Index 2 writes the summary to a temporary .txt path derived
                    // from the chosen name, adds that file to the zip and then deletes it.
                    switch (saveFileDialog.FilterIndex)
                    {
                        case 1:
                            stream.Write(summaryBytes, 0, summaryBytes.Length);
                            break;
                        case 2:
                            string fileToArchivePath = saveFileDialog.FileName.Replace(ZipExt, TxtExt);

                            using (IWriter writer = WriterFactory.Open(stream, ArchiveType.Zip, CompressionType.Deflate))
                            {
                                var fileWriter = File.OpenWrite(fileToArchivePath);
                                fileWriter.Write(summaryBytes, 0, summaryBytes.Length);
                                fileWriter.Close();

                                var fileReader = File.OpenRead(fileToArchivePath);
                                // The entry name is the part of the temporary path from its last
                                // backslash onward.
                                writer.Write(fileToArchivePath.Substring(fileToArchivePath.LastIndexOf('\\')), fileReader);
                                fileReader.Close();
                                File.Delete(fileToArchivePath);
                            }

                            break;
                    }
                    stream.Close();
                }
            }
            catch (Exception ex)
            {
                // A save error is shown in StateMessage together with the stack trace, and the
                // notices below still run.
                StateMessage = "Сохранение в файл не удалось. " + ex.StackTrace;
            }

            RaisePropertyChanged(() => StateMessage);
            RaisePropertyChanged(() => Progress);
        }

        private Func<string>[] InitializeSteps(Func<string>[] funcs)
        {
            // The shares are split evenly: n steps give 1.0/n each.
            _percentStep = 1.0/funcs.Length;
            return funcs;
        }

        private string GetStubCalculateHotReserveInfo(int timeoutMs)
        {
            Progress += _percentStep;
            System.Threading.Thread.Sleep(timeoutMs);
            return string.Empty;
        }

        /// <summary>
        /// Each Get method below has this shape: it adds one share to Progress before the command
        /// runs and returns the command's text for the summary. The first argument describes the
        /// step and is passed along with the command.
        /// </summary>
        private string GetHardwareInfo()
        {
            Progress += _percentStep;
            return CommandLineService.ExecuteCommandLine("Сбор информации о \"железе\"", HardwareInfo);
        }

        private string GetRunningProcesses()
        {
            Progress += _percentStep;
            return CommandLineService.ExecuteCommandLine("Сбор информации о запущенных процессах", RunningProcesses);
        }

        private string GetProgramVersions()
        {
            Progress += _percentStep;
            return CommandLineService.ExecuteCommandLine("Сбор информации о версии ПО", ProgramVersions);
        }

        private string GetDisksSizes()
        {
            Progress += _percentStep;
            return CommandLineService.ExecuteCommandLine("Сбор информации о размере постоянной памяти", DisksSizes);
        }

        private string GetDetectInfo()
        {
            Progress += _percentStep;
            return CommandLineService.ExecuteCommandLine("Сбор информации об изделии", DetectInfo);
        }

        private string GetRealtimeTimers()
        {
            Progress += _percentStep;
            return CommandLineService.ExecuteCommandLine("Сбор информации о системных таймерах", RealtimeTimers);
        }

        private string GetDuRoot()
        {
            Progress += _percentStep;
            return CommandLineService.ExecuteCommandLine("Сбор информации о рамерах директорий", DuRoot);
        }

        private string GetAllActiveConnections()
        {
            Progress += _percentStep;
            return CommandLineService.ExecuteCommandLine("Сбор информации о текущих сетевых подключениях", AllActiveConnections);
        }
    }
}
