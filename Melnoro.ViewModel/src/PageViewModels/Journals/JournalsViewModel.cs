/*
 * Loads device journals over the IEC connection and turns them into row objects for display. The
 * Upload commands resolve the first selected agent controller, pick main or reserve according to
 * the controllers list, and read the journal file on a worker task while a progress window is
 * shown. KP journals arrive as a gzip-compressed tar whose last entry holds the data; IVKE
 * journals are parsed directly. The bytes are parsed with Kaitai into KpJournal or IvkeJournal,
 * wrapped per item, and assigned to Records, whose setter also refreshes RecordsExists.
 * UspdJournalViewModel keys journals by string, JournalViewModel by the JournalType enum, and
 * Builder assembles JournalViewModel's domain-and-declaration menu.
 */
using Grid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using Melnoro.CfgFiles.Common.Journals.Wrappers;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services;
using Melnoro.Model.Services.IEC60870;
using Melnoro.ViewModel.DialogViewModels;
using Dialogs;
using Melnoro.ViewModel.Main;
using Valnevia.Melnoro.Journals;
using Kaitai;
using Melnoro.Strings.Properties;
using SharpCompress.Archives;
using SharpCompress.Archives.Tar;
using Melnoro.IKPBasis.KP;
using Common.Strings.Properties;

namespace Melnoro.ViewModel.PageViewModels.Journals
{
    /// <summary>
    /// Page container for the user-journal function; creates its UspdJournalViewModel and
    /// PkeJournalViewModel once, in the constructor.
    /// </summary>
    public class JournalsViewModel : PageViewModel
    {
        public JournalsViewModel()
        {
            Uspd = new UspdJournalViewModel();
            Pke = new PkeJournalViewModel();
        }

        private IServiceLocator Locator()
        {
            return ServiceLocator.Current;
        }

        internal override PageID ID
        {
            get { return PageID.Journals; }
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = default(PropertyType?))
        {
        }

        public override bool FunctionSupported(TagID tagID = TagID.None)
        {
            return tagID == Function;
        }
        /// <summary>
        /// FunctionSupported is therefore true only for TagID.UserJournal.
        /// </summary>
        public override TagID Function { get { return TagID.UserJournal; } }

        public UspdJournalViewModel Uspd { get; private set; }

        public PkeJournalViewModel Pke { get; private set; }
    }

    public class UspdJournalViewModel : ViewModelBase
    {
        /// <summary>
        /// Created on first access of Upload and reused afterwards.
        /// </summary>
        private ICommand upload;
        private ICollection records;

        /// <summary>
        /// The setter also raises RecordsExists because that value is derived from records.
        /// </summary>
        public ICollection Records
        {
            get => records;
            set
            {
                records = value;
                RaisePropertyChanged("Records");
                RaisePropertyChanged("RecordsExists");
            }
        }

        /// <summary>
        /// Hidden for both null and an empty collection, Visible otherwise.
        /// </summary>
        public Visibility RecordsExists
        {
            get
            {
                if (records == null || records.Count <= 0)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Maps the command's string parameter to the numeric file id passed to ReadFile; any other
        /// string gives -1, which is passed on as is.
        /// </summary>
        private int JournalType(string v)
        {
            if (v == "kp_event") return 151;
            if (v == "kp_tdiff") return 150;
            if (v == "ivke_event") return 38;
            if (v == "ivke_tdiff") return 39;
            return -1;
        }

        /// <summary>
        /// The result comes from IECConnectionService.ReadFile; the cast with "as" yields null when
        /// the selected controller is not an AgentControllerIEC. The choice of Reserve versus
        /// MainController depends on whether the controllers list reports the selected controller
        /// as a reserve one.
        /// </summary>
        public bool UploadJournal(string type, out byte[] result)
        {
            var agentController = SimpleIoc.Default.GetInstance<ViewModelState>().GetFirstSelectedAgentController();

            var hotReserveType = SimpleIoc.Default.GetInstance<ControllersListViewModel>()
                    .IsSelectedReserveController(agentController)
                ? KP_HotReserveType.Reserve
                : KP_HotReserveType.MainController;

            return IECConnectionService.ReadFile(agentController as AgentControllerIEC, JournalType(type), hotReserveType, out result);
        }

        /// <summary>
        /// KP keys parse a KpJournal and wrap each item as KpEvent or KpTdiff; IVKE events come
        /// from Items while IVKE time-difference rows come from CorrItems. An unrecognised key
        /// yields an empty list.
        /// </summary>
        private ICollection Exe(byte[] buffer, string type)
        {
            switch (type)
            {
                case "kp_event":
                case "kp_tdiff":
                    var items1 = new KpJournal(new KaitaiStream(buffer)).Items;
                    if (type == "kp_event")
                        return new List<object>(items1.Select(i => new KpEvent(i)));
                    return new List<object>(items1.Select(i => new KpTdiff(i)));

                case "ivke_event":
                case "ivke_tdiff":
                    var journal2 = new IvkeJournal(new KaitaiStream(buffer));
                    if (type == "ivke_event")
                        return new List<object>(journal2.Items.Select(i => new IvkeEvent(i)));
                    return new List<object>(journal2.CorrItems.Select(i => new IvkeTdiff(i)));
            }

            return new List<object>();
        }

        /// <summary>
        /// The read runs on a Task while the progress window, shown without buttons, closes itself
        /// once NeedClose is set; the finally block sets it whether the read fails, throws or
        /// succeeds. Records is assigned from the worker task.
        /// </summary>
        public ICommand Upload => upload ?? (upload = new MelnoroCommand<string>(type =>
        {
            var vm = new SimpleProgressViewModel(20);

            Task.Factory.StartNew(() =>
            {
                try
                {
                    vm.Message = "Загрузка журнала";

                    if (UploadJournal(type, out var result))
                    {
                        // Only KP journals are unpacked: the gzip stream is written to a random
                        // temp file so TarArchive.Open can read it from disk, and the last tar
                        // entry's bytes replace result.
                        if (type == "kp_event" || type == "kp_tdiff")
                        {
                            using (var ms = new MemoryStream(result))
                            using (var gz = new GZipStream(ms, CompressionMode.Decompress))
                            {
                                var fileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                                using (var fileStream = new FileStream(fileName, FileMode.Create))
                                {
                                    gz.CopyTo(fileStream);
                                }

                                using (var archive = TarArchive.Open(new FileInfo(fileName)))
                                {
                                    // Last() throws on an archive with no entries; the catch below
                                    // then shows the message.
                                    using (var stream = archive.Entries.Last().OpenEntryStream())
                                    {
                                        using (var ms1 = new MemoryStream())
                                        {
                                            stream.CopyTo(ms1);
                                            result = ms1.ToArray();
                                        }
                                    }
                                }
                            }
                        }

                        // When ReadFile returns false, Records is left unchanged and no error is
                        // shown.
                        Records = Exe(result, type);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, from reading, unpacking or parsing, is reported only through
                    // an error dialog.
                    global::Dialogs.Service.ShowError(ex.Message);
                }
                finally
                {
                    vm.NeedClose = true;
                }
            });

            global::Dialogs.Service.ShowWindowWithoutButtons(vm, global::Common.Strings.Properties.Resources.Journal,
                new global::Dialogs.Config { AutoClosePropertyName = "NeedClose" });
        }));
    }


    /// <summary>
    /// Variant of the journal page keyed by JournalType, with a Domains menu built at construction.
    /// </summary>
    public class JournalViewModel : PageViewModel
    {
        private ICommand upload;
        private ICollection records;

        /// <summary>
        /// The initializer's list is replaced by the Builder result in the constructor.
        /// </summary>
        public List<JournalDomain> Domains { get; } = new List<JournalDomain>();

        public JournalViewModel()
        {
            // Each Domain call starts a group and the following Declaration calls attach to it;
            // Build closes the last group, so this yields three domains with two, two and five
            // declarations.
            Domains = new Builder()
                .Domain("Кп")
                    .Declaration("Журнал событий", JournalType.Events)
                    .Declaration("Журнал СОЕВ", JournalType.Tdiff)
                .Domain("ИВКЭ")
                    .Declaration("Журнал событий", JournalType.EventsIvke)
                    .Declaration("Журнал СОЕВ", JournalType.TdiffIvke)
                .Domain("ПКЭ")
                    .Declaration("Отлконения напряжения", JournalType.PkeDiff)
                    .Declaration("Отклонения частоты", JournalType.PkeFreq)
                    .Declaration("Несинусоидальность", JournalType.PkeSin)
                    .Declaration("Симметричные составляющие", JournalType.PkeSymm)
                    .Declaration("Провалы и перенапряжения", JournalType.PkeRms)
                .Build();
        }

        public ICollection Records
        {
            get => records;
            set
            {
                records = value;
                RaisePropertyChanged("Records");
                RaisePropertyChanged("RecordsExists");
            }
        }

        public Visibility RecordsExists
        {
            get
            {
                if (records == null || records.Count <= 0)
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// The command delegates to the private UploadJournal overload that drives the progress
        /// window.
        /// </summary>
        public ICommand Upload => upload ?? (upload = new MelnoroCommand<JournalType>(UploadJournal));

        public bool UploadJournal(JournalType type, out byte[] result)
        {
            var agentController = Service.GetInstance<ViewModelState>().GetFirstSelectedAgentController();

            var hotReserveType = Service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(agentController)
                                 ? KP_HotReserveType.Reserve
                                 : KP_HotReserveType.MainController;

            // The JournalType value itself, cast to int, is the file id sent to the device.
            return IECConnectionService.ReadFile(agentController as AgentControllerIEC, (int) type, hotReserveType, out result);
        }

        private void UploadJournal(JournalType type)
        {
            var vm = new SimpleProgressViewModel(20);

            Task.Factory.StartNew(() =>
            {
                try
                {
                    vm.Message = "Загрузка журнала";

                    if (UploadJournal(type, out var result))
                    {
                        // Only Events and Tdiff arrive as gzip tar and are unpacked before
                        // parsing; the others are parsed as received.
                        if (type == JournalType.Events || type == JournalType.Tdiff)
                        {
                            using (var ms = new MemoryStream(result))
                            using (var gz = new GZipStream(ms, CompressionMode.Decompress))
                            {
                                var fileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                                using (var fileStream = new FileStream(fileName, FileMode.Create))
                                {
                                    gz.CopyTo(fileStream);
                                }

                                using (var archive = TarArchive.Open(new FileInfo(fileName)))
                                {
                                    using (var stream = archive.Entries.Last().OpenEntryStream())
                                    {
                                        using (var ms1 = new MemoryStream())
                                        {
                                            stream.CopyTo(ms1);
                                            result = ms1.ToArray();
                                        }
                                    }
                                }
                            }
                        }

                        Records = Exe(result, type);
                    }
                }
                catch (Exception ex)
                {
                    global::Dialogs.Service.ShowError(ex.Message);
                }
                finally
                {
                    vm.NeedClose = true;
                }
            });

            global::Dialogs.Service.ShowWindowWithoutButtons(vm, global::Melnoro.Strings.Properties.Resources.Journal,
                new global::Dialogs.Config { AutoClosePropertyName = "NeedClose" });
        }

        /// <summary>
        /// Any JournalType not listed here, including the Pke types, yields an empty list.
        /// </summary>
        private ICollection Exe(byte[] buffer, JournalType type)
        {
            switch (type)
            {
                case JournalType.EventsIvke:
                case JournalType.TdiffIvke:
                    var journal2 = new IvkeJournal(new KaitaiStream(buffer));
                    if (type == JournalType.EventsIvke)
                        return new List<object>(journal2.Items.Select(i => new IvkeEvent(i)));
                    return new List<object>(journal2.CorrItems.Select(i => new IvkeTdiff(i)));

                case JournalType.Events:
                case JournalType.Tdiff:
                    var items1 = new KpJournal(new KaitaiStream(buffer)).Items;
                    if (type == JournalType.Events)
                        return new List<object>(items1.Select(i => new KpEvent(i)));
                    return new List<object>(items1.Select(i => new KpTdiff(i)));
            }

            return new List<object>();
        }

        internal override PageID ID
        {
            get { return PageID.Journal; }
        }

        public override bool FunctionSupported(TagID tagID = TagID.None)
        {
            return tagID == Function;
        }

        public override TagID Function { get { return TagID.UserJournal; } }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = default(PropertyType?))
        {
        }
    }

    /// <summary>
    /// One menu group: a title and the journals listed under it.
    /// </summary>
    public class JournalDomain
    {
        public string Title { get; set; }

        public List<JournalDeclaration> Declarations { get; set; }
    }

    /// <summary>
    /// One menu entry: its title and the JournalType passed to Upload.
    /// </summary>
    public class JournalDeclaration
    {
        public string Title { get; set; }

        public JournalType Type { get; set; }
    }

    /// <summary>
    /// Fluent builder holding the current group in tempDomain and tempDeclarations until the next
    /// Domain or Build call commits it to domains.
    /// </summary>
    public class Builder
    {
        private List<JournalDomain> domains;
        private JournalDomain tempDomain;
        private List<JournalDeclaration> tempDeclarations;

        public Builder()
        {
            Init();
        }

        /// <summary>
        /// Commits the pending domain with its declarations, or an empty list if it had none, then
        /// starts a new one. Declarations added before the first Domain call are not reset and end
        /// up in that first domain.
        /// </summary>
        public Builder Domain(string title)
        {
            if (tempDomain != null)
            {
                tempDomain.Declarations = tempDeclarations ?? new List<JournalDeclaration>();
                domains.Add(tempDomain);
                tempDeclarations = null;
            }

            tempDomain = new JournalDomain
                         {
                             Title = title
                         };
            return this;
        }

        public Builder Declaration(string title, JournalType type)
        {
            var declaration = new JournalDeclaration
                              {
                                  Title = title,
                                  Type = type
                              };

            if (tempDeclarations == null)
                tempDeclarations = new List<JournalDeclaration>();

            tempDeclarations.Add(declaration);
            return this;
        }

        /// <summary>
        /// Domain(null) commits the last real domain and leaves a null-titled placeholder that Init
        /// discards; Init in finally gives the builder a fresh list, so the returned list is not
        /// shared with later builds.
        /// </summary>
        public List<JournalDomain> Build()
        {
            try
            {
                Domain(null);
                return domains;
            }
            finally
            {
                Init();
            }
        }

        private void Init()
        {
            tempDomain = null;
            tempDeclarations = null;
            domains = new List<JournalDomain>();
        }
    }
}
