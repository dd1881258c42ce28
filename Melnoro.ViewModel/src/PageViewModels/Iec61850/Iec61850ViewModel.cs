/*
 * Lets the user pick a local folder, browse its .cid SCL files and create, rename, delete, upload
 * or download them on the IEC 61850 page. The CurrentDirectory and NeedFilterFilesByExtension
 * setters and a FileSystemWatcher on the chosen folder all call CurrentDirectoryChanged, which
 * re-raises Files and the availability flags so bindings enumerate the folder again. Write turns
 * the selected SCL file into a temporary configuration folder (model.cfg plus a copy named
 * kpr_model.cid), packs it as a gzip-compressed TAR in memory and sends it to the first selected
 * controller. Read does the reverse and keeps only the kpr_model.cid entry, saved under a unique
 * name in the current folder. Both run on a background task while a progress window closes itself
 * through NeedClose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Input;
using Dialogs;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Model.Services.IEC60870;
using Melnoro.Model.Services.Iec61850;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Utils;
using SharpCompress.Archives;
using SharpCompress.Archives.Tar;
using SharpCompress.Writers;
using SharpCompress.Common;
using SharpCompress.Writers;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.Iec870.USPD;
using Melnoro.ViewModel.Main;

namespace Melnoro.ViewModel.PageViewModels.Iec61850
{
    /// <summary>
    /// Page view model; each command below is created on the first read of its property and then
    /// reused, so every binding gets the same ICommand instance.
    /// </summary>
    public class Iec61850ViewModel : PageViewModel
    {
        #region Поля

        /// <summary>
        /// Command backing fields stay null until their property getter runs once.
        /// </summary>
        private ICommand openDirectory;

        private ICommand createTemplate;

        private ICommand readFile;

        private ICommand writeFile;

        private ICommand renameFile;
        
        private ICommand deleteFile;

        private ICommand run61850;

        /// <summary>
        /// Backing field for CurrentDirectory; it can point at a folder that does not exist, which
        /// IsCurrentDirectoryAvailable checks on every read.
        /// </summary>
        private DirectoryInfo currentDirectory;

        /// <summary>
        /// Backing field for CurrentFile; the FileInfo is not refreshed here, so deleting or moving
        /// the file does not clear it.
        /// </summary>
        private FileInfo currentFile;

        /// <summary>
        /// When true, Files yields only files whose extension is exactly ".cid"; the comparison is
        /// ordinal, so "A.CID" is left out.
        /// </summary>
        private bool needFilterFilesByExtension;

        /// <summary>
        /// Watcher for the open folder; WatchTheFolder disposes the previous one before creating a
        /// new one, and the finalizer disposes the last one.
        /// </summary>
        private FileSystemWatcher watcher;

        #endregion

        /// <summary>Конструктор</summary>
        public Iec61850ViewModel()
        {
            // The page title comes from the string resources.
            Title = Resources.IEC61850;

            // Assigned through the setter, not the field, so the directory notifications fire
            // already; with no folder chosen yet, Files is null.
            NeedFilterFilesByExtension = true;
        }

        /// <summary>
        /// The finalizer only releases the watcher.
        /// </summary>
        [ExcludeFromCodeCoverage]
        ~Iec61850ViewModel()
        {
            // Null-conditional because no watcher exists until a folder has been opened.
            watcher?.Dispose();
        }

        #region Доступные файлы и директории

        /// <summary>
        /// Файлы в выбранной директории
        /// </summary>
        public IEnumerable<FileInfo> Files => NeedFilterFilesByExtension ? CurrentDirectory?.EnumerateFiles().Where(f => f.Extension == ".cid") : CurrentDirectory?.EnumerateFiles();

        /// <summary>
        /// Активный файл
        /// </summary>
        public FileInfo CurrentFile
        {
            get { return currentFile; }
            set
            {
                currentFile = value;
                // There is no equality check, so assigning the same file still raises CurrentFile,
                // IsCurrentFileAvailable and Writable.
                CurrentFileChanged();
            }
        }

        /// <summary>
        /// Активная директория
        /// </summary>
        public DirectoryInfo CurrentDirectory
        {
            get { return currentDirectory; }
            set
            {
                currentDirectory = value;
                // Raises the directory-dependent properties even when the same folder is assigned
                // again.
                CurrentDirectoryChanged();
            }
        }

        /// <summary>
        /// Есть ли необходимость фильтровать файлы по расширению 
        /// </summary>
        public bool NeedFilterFilesByExtension
        {
            get { return needFilterFilesByExtension; }
            set
            {
                needFilterFilesByExtension = value;
                // The filter changes what Files yields, so the directory notifications are raised
                // to make the list enumerate again.
                CurrentDirectoryChanged();
            }
        }

        #endregion

        #region Доступность функций работы с файлами

        /// <summary>
        /// Доступность функции записи сборки файлов из обозревателя
        /// </summary>
        public bool Writable => IsCurrentDirectoryAvailable && IsCurrentFileAvailable;

        /// <summary>
        /// Доступность функции чтения сборки файлов в обозреватель
        /// </summary>
        public bool Readable => IsCurrentDirectoryAvailable;

        /// <summary>
        /// Доступность текущей директории
        /// </summary>
        public bool IsCurrentDirectoryAvailable => CurrentDirectory != null && CurrentDirectory.Exists;

        /// <summary>
        /// Доступность текущего файла
        /// </summary>
        public bool IsCurrentFileAvailable => CurrentFile != null && CurrentFile.Exists;

        #endregion

        /// <summary>
        /// Запускает FileSystemWatcher и подключает все необходимые обработчики для обновления
        /// свойства Files, если вдруг содержимое событием 'Создания' или 'Изменения'
        /// </summary>
        private bool WatchTheFolder(string path)
        {
            // One local handler serves all four watcher events; it ignores the event details and
            // just re-raises the directory notifications.
            void UpdateDirectory(object o, FileSystemEventArgs e) => CurrentDirectoryChanged();

            // A missing path returns false before the old watcher is touched, so the previously
            // watched folder keeps being watched.
            if (!Directory.Exists(path)) return false;

            // The previous watcher is disposed first so that only one folder raises events into
            // this view model.
            watcher?.Dispose();
            watcher = new FileSystemWatcher(path);
            // FileName covers creation, deletion and renaming, and LastWrite covers edits; other
            // change kinds, such as attributes, are not watched.
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
            watcher.EnableRaisingEvents = true;

            // Добавляем обработчики
            watcher.Changed += UpdateDirectory;
            watcher.Created += UpdateDirectory;
            watcher.Renamed += UpdateDirectory;
            watcher.Deleted += UpdateDirectory;

            // OpenDirectory ignores this result; OpenTheFolder has already thrown for a missing
            // folder by then.
            return true;
        }

        /// <summary>
        /// Открывает директорию по указанному пути, обновляет значение <b>CurrentDirectory</b>
        /// </summary>
        private void OpenTheFolder(string path)
        {
            // CurrentDirectory is assigned, and notifies, before the existence check, so a missing
            // path still becomes current when the exception is thrown.
            CurrentDirectory = new DirectoryInfo(path);
            if (!CurrentDirectory.Exists) throw new Exception("Folder does not exist.");
        }

        /// <summary>
        /// Сформировать из SCL файла в директории конфигурации
        /// </summary>
        private void MakeConfigurationDirectoryFromScl(FileInfo scl, DirectoryInfo configDirectory)
        {
            // Precondition: the SCL file must exist. The target folder is created when it is
            // missing.
            if (!scl.Exists) throw new Exception($"File [{scl}] does not exist.");
            if (!configDirectory.Exists) configDirectory.Create();

            // Формируем файл конфигурации
            var service = new SourceService();
            // The generator writes model.cfg at the folder root; after it finishes, the SCL source
            // is copied beside it as kpr_model.cid, the entry name Read later looks for.
            var fileConfigName = Path.Combine(configDirectory.FullName, "model.cfg");

            // Wait blocks the calling background thread until generation is done, so the copy and
            // the packing that follow see the finished model.cfg.
            service.Run61850(new[] { scl.FullName, fileConfigName }).Wait();

            // Копируем SCL файл в директорию конфигурации
            scl.CopyTo(Path.Combine(configDirectory.FullName, "kpr_model.cid"));
        }

        /// <summary>
        /// Сжать директорию с конфигурацией для передачи в виде TAR архива
        /// </summary>
        private void PackConfigurationDirectory(DirectoryInfo dirWithConfigFiles, Stream output)
        {
            if (!dirWithConfigFiles.Exists && dirWithConfigFiles.GetFiles().Length == 0)
                throw new Exception("Missing packaging target.");

            // Создаем архив
            using (var tarArchive = TarArchive.Create())
            {
                // Архив размещаем в памяти
                using (var memoryTarStream = new MemoryStream())
                {
                    // Добавлчем файлы в архив
                    tarArchive.AddAllFromDirectory(dirWithConfigFiles.FullName, "*.*", SearchOption.AllDirectories);

                    // Чтобы сжать архив, сначало его перегоняем в TAR
                    tarArchive.SaveTo(memoryTarStream, new WriterOptions(CompressionType.None));

                    // А после сжимам в GZip
                    using (var gZipStream = new GZipStream(output, CompressionMode.Compress))
                    {
                        // GetBuffer returns the stream's internal array, which can be longer than
                        // the data, so only Length bytes are written. Disposing the GZipStream
                        // flushes the gzip trailer and also closes output, because leaveOpen is
                        // not set; MemoryStream.ToArray in Write still works on the closed stream.
                        var tarBuffer = memoryTarStream.GetBuffer();
                        // Length is cast to int because the whole TAR sits in a single in-memory
                        // buffer.
                        gZipStream.Write(tarBuffer, 0, (int)memoryTarStream.Length);
                    }
                }
            }
        }

        /// <summary>Отправка файла на устройство + генерация</summary>
        public ICommand Run61850
        {
            get
            {
                // Lazily created and cached, like every command here.
                return run61850 ?? (run61850 = new MelnoroCommand(() =>
                {
                    var service = new SourceService();

                    try
                    {
                        // Precondition: a selected file that still exists on disk.
                        if (!IsCurrentFileAvailable)
                            throw new Exception("Configuration file not selected");

                        // Only the input path is passed, unlike MakeConfigurationDirectoryFromScl,
                        // which also passes the model.cfg output path.
                        service.Run61850(new[] {CurrentFile.FullName});
                    }
                    catch (Exception e)
                    {
                        // Errors are shown as a message; the command itself never throws to the
                        // caller from this block.
                        e.Message.ShowError();
                    }
                }));
            }
        }

        /// <summary>
        /// Command "Удалить текущий файл в редакторе"
        /// </summary>
        public ICommand DeleteFile
        {
            get
            {
                return deleteFile ?? (deleteFile = new MelnoroCommand(() =>
                {
                    try
                    {
                        if (!IsCurrentFileAvailable)
                            throw new Exception("Invalid file.");

                        // The file is deleted on disk. The watcher's Deleted event refreshes the
                        // list, and CurrentFile keeps pointing at the missing file, so
                        // IsCurrentFileAvailable becomes false on its next read.
                        CurrentFile.Delete();
                    }
                    catch (Exception e)
                    {
                            e.Message.ShowError();
                    }
                }));
            }
        }

        /// <summary>
        /// Command "Запись файла на КП"
        /// </summary>
        public ICommand Write
        {
            get
            {
                return writeFile ?? (writeFile = new MelnoroCommand(() =>
                                {
                                    // A single progress model is shared with the background task,
                                    // which updates Message and, in finally, sets NeedClose.
                                    var vm = new SimpleProgressViewModel(20);

                                    // The work starts on a thread-pool task before the progress
                                    // window is shown, and all of its exceptions are handled
                                    // inside the task.
                                    Task.Factory.StartNew(() =>
                                    {
                                        // A random name such as "x3k2qz1a.4nb" under the temp path
                                        // gives a fresh working folder; finally removes it.
                                        var tempFolderName = Path.GetRandomFileName();
                                        var tempPath = Path.Combine(Path.GetTempPath(), tempFolderName);

                                        try
                                        {
                                            // Проверяем наличие конфигурационного файла
                                            if (!IsCurrentFileAvailable)
                                                throw new Exception("Invalid configuration file.");

                                            // Created only after the file check passes, so a
                                            // missing SCL file leaves nothing to clean up.
                                            var tempDirecory = Directory.CreateDirectory(tempPath);

                                            vm.Message = "Генерация конфигурации.";

                                            // Подготавливаем директорию с конфигурацией
                                            MakeConfigurationDirectoryFromScl(CurrentFile, tempDirecory);

                                            // The archive is built in memory;
                                            // PackConfigurationDirectory closes this stream, but
                                            // ToArray below can still read it.
                                            using (var memoryStream = new MemoryStream())
                                            {
                                                vm.Message = "Создание архива.";
                                                
                                                // Двойное сжатие GZip(TAR)
                                                PackConfigurationDirectory(tempDirecory, memoryStream);

                                                // Only the first selected controller receives the
                                                // file. The later cast to AgentControllerIEC yields
                                                // null for any other controller type.
                                                var controller = Service.GetInstance<ViewModelState>().GetFirstSelectedAgentController();
                                                // The controller marked as the selected reserve is
                                                // addressed as the reserve, any other as the main one.
                                                var hotReserve =
                                                    Service.GetInstance<ControllersListViewModel>()
                                                        .IsSelectedReserveController(controller)
                                                        ? KP_HotReserveType.Reserve
                                                        : KP_HotReserveType.MainController;
                                            
                                                // Progress text is updated before the blocking send.
                                                vm.Message = "Отправка...";

                                                // A false result is turned into an exception so it
                                                // reaches the same error display as the other
                                                // failures.
                                                if (!IECConnectionService.WriteFile(controller as AgentControllerIEC, memoryStream.ToArray(), (uint)NOF_Mp04linux.Cfg61850TarGz, hotReserve))
                                                    throw new Exception("Error submitting configuration");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            // Covers generation, packing and sending failures
                                            // alike; the message is shown from the background
                                            // task.
                                            e.Message.ShowError();
                                        }
                                        finally
                                        {
                                            // A recursive delete removes model.cfg, the
                                            // kpr_model.cid copy and anything else the generator
                                            // wrote, whether the upload succeeded or not.
                                            if (Directory.Exists(tempPath))
                                                Directory.Delete(tempPath, true);
                                            // The window closes itself on success and on failure.
                                            vm.NeedClose = true;
                                        }
                                    });

                                    // The window closes when the property named "NeedClose" on vm
                                    // changes, so this name must match SimpleProgressViewModel's
                                    // property.
                                    Dialogs.Service.ShowWindowWithoutButtons(vm,Resources.IEC61850, new Config { AutoClosePropertyName = "NeedClose" });
                                }));
            }
        }

        /// <summary>
        /// Command "Чтение файла с КП"
        /// </summary>
        public ICommand Read
        {
            get
            {
                return readFile ?? (readFile = new MelnoroCommand(() =>
                                {
                                    var vm = new SimpleProgressViewModel(20);

                                    Task.Factory.StartNew(() =>
                                    {
                                        // GetTempFileName creates an empty file with a unique
                                        // name, so tempPath already exists; it is overwritten
                                        // below and deleted in finally.
                                        var tempPath = Path.GetTempFileName();
                                        try
                                        {
                                            // Precondition: a destination folder that exists.
                                            if (!IsCurrentDirectoryAvailable)
                                                throw new Exception("Destination directory not selected");

                                            var controller = Service.GetInstance<ViewModelState>().GetFirstSelectedAgentController();
                                            vm.Message = "Чтение конфигурации...";

                                            // Same rule as Write: the selected reserve controller
                                            // is addressed as the reserve, any other as the main
                                            // one.
                                            var hotReserve =
                                                Service.GetInstance<ControllersListViewModel>()
                                                    .IsSelectedReserveController(controller)
                                                    ? KP_HotReserveType.Reserve
                                                    : KP_HotReserveType.MainController;
                                            
                                            byte[] content;
                                            // The call's return value is not used; only a null
                                            // content below decides whether anything is unpacked.
                                            IECConnectionService.ReadFile(controller as AgentControllerIEC,(uint)NOF_Mp04linux.Cfg61850TarGz, hotReserve, out content);
                                            
                                            vm.Message = "Разархивация.";
                                            // With null content the unpacking is skipped, and the
                                            // dialog closes without writing a file or showing a
                                            // message.
                                            if (content != null)
                                            {
                                                using (var memoryStream = new MemoryStream(content))
                                                {
                                                    using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                                                    {
                                                        // The decompressed TAR is written to the temp file
                                                        // first so that TarArchive can open it from disk;
                                                        // this using closes the file before it is reopened.
                                                        using (var overallTarArchiveBinaryStream = File.Create(tempPath))
                                                        {
                                                            gZipStream.CopyTo(overallTarArchiveBinaryStream);
                                                        }
                                                        using (var overallTarArchive = TarArchive.Open(new FileInfo(tempPath)))
                                                        {
                                                            // Only an entry whose key is exactly "kpr_model.cid"
                                                            // is taken; other entries, such as model.cfg, are
                                                            // ignored.
                                                            var configFileInTarArchive = overallTarArchive.Entries.ToList().Find(e => e.Key == "kpr_model.cid");

                                                            if (configFileInTarArchive == null) throw new Exception("The archive does not contain a configuration file");

                                                            var filenameUniqueService = new FilenameUniqueService();       
                                                            // The existing names come from Files, so they depend
                                                            // on the extension filter: with it on, only .cid
                                                            // files are considered for clashes.
                                                            var newName = filenameUniqueService.Generate("kpr_model.cid", Files);
                                                            using (var sclFileStream = configFileInTarArchive.OpenEntryStream())
                                                            {
                                                                // File.Create overwrites a file that already has
                                                                // this name.
                                                                using (var FileStream = File.Create(Path.Combine(CurrentDirectory.FullName, newName)))
                                                                {
                                                                    sclFileStream.CopyTo(FileStream);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            e.Message.ShowError();
                                        }
                                        finally
                                        {
                                            // GetTempFileName already created the file, so it
                                            // exists even when an early step threw, and it is
                                            // removed here.
                                            if (File.Exists(tempPath))
                                                File.Delete(tempPath);
                                            // Always reached, so the progress window closes
                                            // whatever happened.
                                            vm.NeedClose = true;
                                        }
                                    });

                                    Dialogs.Service.ShowWindowWithoutButtons(vm,Resources.IEC61850, new Config { AutoClosePropertyName = "NeedClose" });
                                }));
            }
        }

        /// <summary>
        /// Command "Переименовать текущий файл в редакторе"
        /// </summary>
        public ICommand RenameFile
        {
            get
            {
                return renameFile ?? (renameFile = new MelnoroCommand(() =>
                                {
                                    try
                                    {
                                        if (!IsCurrentFileAvailable)
                                            throw new Exception("No file selected");

                                        // The save dialog is used only to pick the new path;
                                        // nothing is written through it.
                                        var saveFileDialog = new SaveFileDialog();
                                        saveFileDialog.FileName = CurrentFile.Name;
                                        saveFileDialog.InitialDirectory = CurrentDirectory.FullName;
                                        saveFileDialog.RestoreDirectory = true;
                                        saveFileDialog.DefaultExt = ".cid";
                                        saveFileDialog.Filter = "SCL Files (*.cid)|*.cid";
                                        // The default overwrite prompt lets the user choose an
                                        // existing file, but MoveTo then throws and its message is
                                        // shown instead.
                                        if (saveFileDialog.ShowDialog() == DialogResult.OK)
                                        {
                                            // MoveTo can place the file in another folder. The
                                            // FileInfo in CurrentFile then points at the new path,
                                            // and the watcher reports the change in the watched
                                            // folder.
                                            CurrentFile.MoveTo(saveFileDialog.FileName);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        e.Message.ShowError();
                                    }
                                }));
            }
        }
  
        /// <summary>
        /// Command that writes the SCL template text into a new .cid file in the current folder,
        /// named from "template" so that it avoids existing base names.
        /// </summary>
        public ICommand CreateTemplate
        {
            get
            {
                return createTemplate ?? (createTemplate = new MelnoroCommand(() =>
                                {
                                    try
                                    {
                                        // The extension ".cid" and the base name "template" are
                                        // split from one literal because uniqueness is checked on
                                        // base names only.
                                        string extension = Path.GetExtension("template.cid");
                                        string wantedBasename = Path.GetFileNameWithoutExtension("template.cid");
                                        // Precondition: the current folder exists.
                                        if (!IsCurrentDirectoryAvailable)
                                            throw new Exception("The directory is not available.");

                                        var uniqueService = new UniqueService();
                                        // Siblings come from Files, so the filter matters: with it
                                        // off, an existing "template.txt" also yields "template"
                                        // and forces another name; with it on, only .cid files
                                        // count.
                                        var siblings = Files.Select(f => Path.GetFileNameWithoutExtension(f.Name));
                                        string uniqueName = uniqueService.Generate(wantedBasename, siblings);
                                        // The unique base name gets the ".cid" extension back, for
                                        // example "template" becomes "template.cid".
                                        string destinationFile = Path.Combine(CurrentDirectory.FullName, uniqueName + extension);

                                        var service = new SourceService();                            
                                        // WriteAllText creates or overwrites the file and encodes
                                        // the text as UTF-8 without a BOM.
                                        File.WriteAllText(destinationFile, service.GetContentOfSclTemplateFile());
                                    }
                                    catch (Exception e)
                                    {
                                        e.Message.ShowError();
                                    }
                                }));
            }
        }

        /// <summary>
        /// Command "Выбор директории"
        /// </summary>
        public ICommand OpenDirectory
        {
            get
            {
                return openDirectory ?? (openDirectory = new MelnoroCommand(() =>
                {
                    try
                    {
                        var folder = new FolderBrowserDialog();
                        // Cancelling the dialog leaves the current folder and watcher unchanged.
                        if (folder.ShowDialog() != DialogResult.OK)
                            return;

                        // Open comes before watch: if OpenTheFolder throws for a missing folder,
                        // the watcher setup is skipped and the old watcher stays on the previous
                        // folder.
                        OpenTheFolder(folder.SelectedPath);
                        WatchTheFolder(folder.SelectedPath);
                    }
                    catch (Exception e)
                    {
                        e.Message.ShowError();
                    }
                }));
            }
        }

        /// <summary>Уведомление о том, что выбранный файл изменился</summary>
        private void CurrentFileChanged()
        {
            RaisePropertyChanged(nameof(CurrentFile));
            RaisePropertyChanged(nameof(IsCurrentFileAvailable));
            // Writable depends on both the folder and the file, but only file changes raise it;
            // directory changes raise Readable.
            RaisePropertyChanged(nameof(Writable));
        }

        /// <summary>Уведомление о том, что выбранная директория изменилась</summary>
        private void CurrentDirectoryChanged()
        {
            RaisePropertyChanged(nameof(CurrentDirectory));
            RaisePropertyChanged(nameof(IsCurrentDirectoryAvailable));
            // Files is re-raised on every change, including each watcher event, so bound lists
            // enumerate the folder again each time.
            RaisePropertyChanged(nameof(Files));
            RaisePropertyChanged(nameof(Readable));
        }

        internal override PageID ID => PageID.Iec61850;

        public override TagID Function => TagID.CONFIG_IEC61850;

        /// <summary>
        /// Every tag counts as supported here, unlike the measurer pages, which compare the tag
        /// against Function.
        /// </summary>
        public override bool FunctionSupported(TagID tagID = default(TagID))
        {
            return true;
        }

        /// <summary>
        /// Navigation requests are ignored on this page.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }
    }
}
