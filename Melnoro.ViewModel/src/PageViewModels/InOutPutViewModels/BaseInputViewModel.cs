/*
 * Wraps one InputOutput model object as a page view model for table display and editing. Most
 * properties read from and write to Input and raise only their own change notification. The
 * constructor subscribes to the input's PropertyChanged, and Input_PropertyChanged re-raises a
 * fixed set of mirrored properties and notifies the shared service view model, so changes made
 * elsewhere reach this view model. IsReadOnly1 to IsReadOnly8 each ask GetSupportedCenterTypes
 * about one section index, 0 to 7, and HintReadOnly builds a tooltip from the same supported
 * types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Grid;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers.Extensions;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels
{
    public class BaseInputViewModel : PageViewModel
    {
        protected readonly CurrentMeterings.CurrentMeteringsMainViewModel CurrentMetering;
        /// <summary>
        /// Read once in the constructor, so Toi keeps the value taken from the first Input even if
        /// the Input property is later reassigned.
        /// </summary>
        private readonly TOI _toi;
        public BaseInputViewModel(InputOutput input,
            CurrentMeterings.CurrentMeteringsMainViewModel currentMeterings)
        {
            Input = input;
            _toi = Input.GetToi();
            // Subscribed here; Cleanup detaches this handler so the input no longer keeps this
            // object reachable.
            Input.PropertyChanged += Input_PropertyChanged;
            CurrentMetering = currentMeterings;
        }

        #region Property

        public InputOutput Input { get; set; }
        /// <summary>
        /// Null when Input is null or has no controller; Groups relies on this to fall back to an
        /// empty dictionary.
        /// </summary>
        public Controller KP => Input?.Controller;
        /// <summary>
        ///     Проверка активности ТС
        /// </summary>
        public virtual bool Activity
        {
            get { return Input.Activity; }
            set
            {
                // RePinnum runs only on an off-to-on change and before Activity is set, so it sees
                // the input still inactive; setting true on an already active input skips it.
                if (value && !Input.Activity)
                {
                    ExtensionsIdentifcation.RePinnum(Input);
                }
                Input.Activity = value;
                RaisePropertyChanged(() => Activity);
            }
        }
        /// <summary>
        ///     Вывод наименования ТС в таблицу
        /// </summary>
        public string Name => Input.Name;

        /// <summary>
        ///     Вывод наименования устройства
        /// </summary>
        public string ParentName => Input.ParentName();

        /// <summary>
        ///     Вывод или редактирование описания в таблице
        /// </summary>
        public string Description
        {
            get { return Input.Description; }
            set
            {
                Input.Description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        /// <summary>
        /// A new empty dictionary is built on each read when KP is null, so edits made to it are
        /// never kept.
        /// </summary>
        public virtual Dictionary<int, string> Groups
                => KP == null ? new Dictionary<int, string>() : KP.Groups;
        public int MeasurementID
        {
            get { return Input.MeasurementID; }
            set
            {
                Input.MeasurementID = value;
                RaisePropertyChanged(() => MeasurementID);
            }
        }

        /// <summary>
        /// Returns null when the input's parent is not a Controller, when numberSection is outside
        /// 0 to MaxChannels(KP) - 1, or when no ChannelPU has that section. Otherwise the first
        /// ChannelPU in that section decides: the input's supported types are narrowed to that
        /// channel's TypeServer, unless the input reports none, in which case that null or empty
        /// value is returned as is. Example: supported {A, B} and channel type B give {B}; channel
        /// type C gives an empty sequence.
        /// </summary>
        private IEnumerable<TypeServer> GetSupportedCenterTypes(int numberSection)
        {
            if (!(Input.Parent is Controller) || numberSection < 0
                || numberSection >= ExtensionBaseInfo.MaxChannels(KP))
            {
                return null;
            }
            // Iterates over a copy of Centers; a channel in the matching section that is not a
            // ChannelPU is skipped and the search goes on.
            foreach (var ch in ((Controller)Input.Parent).Centers.ToList())
            {
                if (ch.NumberSection == numberSection)
                {
                    var pu = ch as ChannelPU;
                    if (pu == null) continue;
                    var type = pu.TypeServer;

                    var types = Input.SupportedCenterTypes();
                    if (types != null && types.Any())
                    {
                        // The filter is deferred, so the comparison runs each time the caller
                        // enumerates the result.
                        types = types.Where(t => t == type);
                    }
                    return types;
                }
            }
            return null;

        }
        /// <summary>
        /// True only when the input declares at least one supported type and section 0 yields none,
        /// meaning no channel, an out-of-range section, or a channel type the input does not
        /// support; an input with no supported types is never read-only. IsReadOnly2 to IsReadOnly8
        /// repeat this for sections 1 to 7.
        /// </summary>
        public bool IsReadOnly1
        {
            get
            {
                var typesChannel = GetSupportedCenterTypes(0);
                var types = Input.SupportedCenterTypes();

                if (typesChannel == null || !typesChannel.Any())
                {
                    return types != null && types.Any();
                }
                return false;
            }
        }
        public bool IsReadOnly2
        {
            get
            {
                var typesChannel = GetSupportedCenterTypes(1);
                var types = Input.SupportedCenterTypes();

                if (typesChannel == null || !typesChannel.Any())
                {
                    return types != null && types.Any();
                }
                return false;
            }
        }

        public bool IsReadOnly3
        {
            get
            {
                var typesChannel = GetSupportedCenterTypes(2);

                var types = Input.SupportedCenterTypes();

                if (typesChannel == null || !typesChannel.Any())
                {
                    return types != null && types.Any();
                }
                return false;
            }
        }
        public bool IsReadOnly4
        {
            get
            {
                var typesChannel = GetSupportedCenterTypes(3);

                var types = Input.SupportedCenterTypes();

                if (typesChannel == null || !typesChannel.Any())
                {
                    return types != null && types.Any();
                }
                return false;
            }
        }
        public bool IsReadOnly5
        {
            get
            {
                var typesChannel = GetSupportedCenterTypes(4);

                var types = Input.SupportedCenterTypes();

                if (typesChannel == null || !typesChannel.Any())
                {
                    return types != null && types.Any();
                }
                return false;
            }
        }

        public bool IsReadOnly6
        {
            get
            {
                var typesChannel = GetSupportedCenterTypes(5);

                var types = Input.SupportedCenterTypes();

                if (typesChannel == null || !typesChannel.Any())
                {
                    return types != null && types.Any();
                }
                return false;
            }
        }
        public bool IsReadOnly7
        {
            get
            {
                var typesChannel = GetSupportedCenterTypes(6);

                var types = Input.SupportedCenterTypes();

                if (typesChannel == null || !typesChannel.Any())
                {
                    return types != null && types.Any();
                }
                return false;
            }
        }
        public bool IsReadOnly8
        {
            get
            {
                var typesChannel = GetSupportedCenterTypes(7);

                var types = Input.SupportedCenterTypes();

                if (typesChannel == null || !typesChannel.Any())
                {
                    return types != null && types.Any();
                }
                return false;
            }
        }

        /// <summary>
        /// Empty when the input has no supported types; otherwise each type's DescriptionExt is
        /// joined with a comma and no space, and the list is placed into the
        /// ToolTipSupportedTypeServer format resource. Example: two types A and B give their two
        /// descriptions as "descA,descB".
        /// </summary>
        public string HintReadOnly
        {
            get
            {
                var tooltip = String.Empty;
                var types = Input.SupportedCenterTypes();
                if (types == null || !types.Any()) return tooltip;
                var nameType = String.Empty;
                var delimiter = ',';
                foreach (var t in types)
                {
                    nameType += t.DescriptionExt();
                    // The comma is left out for any item equal to the last element, which keeps
                    // the text from ending with a delimiter.
                    if (t != types.Last())
                    {
                        nameType += delimiter;
                    }
                }
                if (nameType.Length > 0)
                {
                    tooltip = String.Format(Melnoro.Strings.Properties.Resources.ToolTipSupportedTypeServer, nameType);
                }
                return tooltip;
            }
        }

        /// <summary>
        /// Active1 to Active8 pass straight through to the input; Input_PropertyChanged re-raises
        /// all eight whenever the input changes.
        /// </summary>
        public bool Active1
        {
            get { return Input.Active1; }
            set
            {
                Input.Active1 = value;
                RaisePropertyChanged(() => Active1);
            }
        }

        public bool Active2
        {
            get { return Input.Active2; }
            set
            {
                Input.Active2 = value;
                RaisePropertyChanged(() => Active2);
            }
        }

        public bool Active3
        {
            get { return Input.Active3; }
            set
            {
                Input.Active3 = value;
                RaisePropertyChanged(() => Active3);
            }
        }

        public bool Active4
        {
            get { return Input.Active4; }
            set
            {
                Input.Active4 = value;
                RaisePropertyChanged(() => Active4);
            }
        }

        public bool Active5
        {
            get { return Input.Active5; }
            set
            {
                Input.Active5 = value;
                RaisePropertyChanged(() => Active5);
            }
        }

        public bool Active6
        {
            get { return Input.Active6; }
            set
            {
                Input.Active6 = value;
                RaisePropertyChanged(() => Active6);
            }
        }
        public bool Active7
        {
            get { return Input.Active7; }
            set
            {
                Input.Active7 = value;
                RaisePropertyChanged(() => Active7);
            }
        }

        public bool Active8
        {
            get { return Input.Active8; }
            set
            {
                Input.Active8 = value;
                RaisePropertyChanged(() => Active8);
            }
        }

        public bool UniqueSets
        {
            get { return Input.UniqueSets; }
            set
            {
                Input.UniqueSets = value;
                RaisePropertyChanged(() => UniqueSets);
                // Runs after the notification so overrides of UpdateColumn see the new UniqueSets
                // value; the base version does nothing.
                UpdateColumn();
            }
        }

        public TOI Toi => _toi;

        #endregion

        #region Methods

        public virtual void UpdateColumn()
        {
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            throw new NotImplementedException();
        }

        public override bool FunctionSupported(TagID tagID = default(TagID))
        {
            return tagID == Function;
        }

        public override TagID Function
        {
            get { throw new NotImplementedException(); }
        }

        internal override PageID ID
        {
            get { throw new NotImplementedException(); }
        }

        public override void Show()
        {
        }

        public override void Cleanup()
        {
            // The handler is detached before the base cleanup runs; the null check covers Input
            // having been set to null through its public setter.
            if (Input != null) Input.PropertyChanged -= Input_PropertyChanged;
            base.Cleanup();
        }
        
        public virtual void RefreshPropertiesByName(IEnumerable<string> names)
        {
            // Stops at once when IsNullOrEmpty reports the sequence null or empty; otherwise one
            // notification is raised per name, duplicates included.
            if(names.IsNullOrEmpty()) { return; }
            foreach (var name in names)
            {
                RaisePropertyChanged(name);
            }
        }
        #endregion
        
        #region Service method

        protected void OnUpdateProperties()
        {
            // Notifies the ServiceViewModel instance obtained from Service that its properties
            // changed.
            Service.GetInstance<Service.ServiceViewModel>().OnPropertyChanged();
        }

        #endregion
        #region Event object

        /// <summary>
        /// Any property change on the input re-raises every mirrored property listed here,
        /// whichever one changed; Name, ParentName, MeasurementID, Groups and the IsReadOnly and
        /// hint properties are not re-raised.
        /// </summary>
        private void Input_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => Activity);
            RaisePropertyChanged(() => Active1);
            RaisePropertyChanged(() => Active2);
            RaisePropertyChanged(() => Active3);
            RaisePropertyChanged(() => Active4);
            RaisePropertyChanged(() => Active5);
            RaisePropertyChanged(() => Active6);
            RaisePropertyChanged(() => Active7);
            RaisePropertyChanged(() => Active8);
            RaisePropertyChanged(() => UniqueSets);
            RaisePropertyChanged(() => Description);

            // A change to HaveProblems still refreshes this view model's properties but does not
            // notify the service view model.
            if (e.PropertyName != "HaveProblems") OnUpdateProperties();
        }

        #endregion
    }
}
