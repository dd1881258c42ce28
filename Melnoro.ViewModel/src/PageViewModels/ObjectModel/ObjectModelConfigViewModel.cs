/*
 * Edits the object model settings of one ControllerKPR01M. Every value is read from and written to
 * Controller.ObjectModel, which is looked up again on each access. When the controller or its
 * object model is null, reads fall back to false or an empty mask, and writes are dropped. Each
 * Use flag maps one MaskObjectModelParameters member onto a bool: the getter tests that member in
 * the mask, and the setter builds a new mask with GetUpdateValue and stores it back through
 * MaskPermission.
 */
namespace Melnoro.ViewModel.PageViewModels.ObjectModel
{
    using System.Linq.Expressions;

    using Grid;

    using Melnoro.IKPBasis.ObjectModel;
    using Melnoro.Model.KP;
    using Melnoro.Model.KP.Controllers;
    using Melnoro.Strings.Properties;

    public class ObjectModelConfigViewModel : PageViewModel
    {
        #region Constructors and Destructors

        public ObjectModelConfigViewModel(ControllerKPR01M controller)
        {
            // The page title comes from the localized string resources.
            Title = Resources.ObjectModel;
            Controller = controller;
        }

        #endregion

        #region Public Properties

        internal override PageID ID
        {
            get
            {
                return PageID.ObjectModelConfig;
            }
        }

        #endregion

        #region Properties

        public override TagID Function
        {
            get
            {
                return TagID.ID_None;
            }
        }

        public bool Activity
        {
            get
            {
                // Reads true only when both Activity and UseBypassSwitch are set. For example,
                // Activity true with UseBypassSwitch false reads as false.
                return Config != null && Config.Activity && Config.UseBypassSwitch;
            }
            set
            {
                // With no config, nothing is stored and no change is raised. The Use flags below
                // behave differently: they raise even when the write is dropped.
                if (Config == null)
                {
                    return;
                }
                // Both flags get the same value, so after a set they agree and the getter returns
                // what was set. Setting true on the mixed state above also turns UseBypassSwitch
                // on.
                Config.Activity = value;
                Config.UseBypassSwitch = value;
                RaisePropertyChanged(() => Activity);
            }
        }

        public MaskObjectModelParameters MaskPermission
        {
            get
            {
                // The 0 acts as an empty mask when there is no config, so every Use flag is
                // computed against 0 in that case.
                return Config == null ? 0 : Config.MaskParameters;
            }
            set
            {
                // A null config silently discards the new mask. This setter raises no change
                // itself, and each Use setter raises only its own name, so views bound to
                // MaskPermission or to the other flags are not notified.
                if (Config == null)
                {
                    return;
                }
                Config.MaskParameters = value;
            }
        }

        /// <summary>
        /// This is the pattern for all Use flags. The getter passes the current mask and the Ia
        /// member to IsEnabled. The setter reads the mask, lets GetUpdateValue produce the changed
        /// mask and writes it back through MaskPermission, which is a read-modify-write on
        /// Config.MaskParameters.
        /// </summary>
        public bool UseIa
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Ia);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Ia);
                // Raised even when the config is null and the write was dropped, so a binding that
                // re-reads the property gets the value computed from mask 0 again.
                RaisePropertyChanged(() => UseIa);
            }
        }

        /// <summary>
        /// Same pattern on the Ib member. Only UseIb is announced, so a view showing UseIa or
        /// MaskPermission keeps its old value.
        /// </summary>
        public bool UseIb
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Ib);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Ib);
                RaisePropertyChanged(() => UseIb);
            }
        }

        /// <summary>
        /// Ic member. The setter has no equality check, so setting the current value still writes
        /// the mask back to Config and raises UseIc.
        /// </summary>
        public bool UseIc
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Ic);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Ic);
                RaisePropertyChanged(() => UseIc);
            }
        }

        /// <summary>
        /// Ua member. Like every flag it reads through MaskPermission, so with no controller it is
        /// computed against mask 0.
        /// </summary>
        public bool UseUa
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Ua);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Ua);
                RaisePropertyChanged(() => UseUa);
            }
        }

        public bool UseUb
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Ub);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Ub);
                RaisePropertyChanged(() => UseUb);
            }
        }

        public bool UseUc
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Uc);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Uc);
                RaisePropertyChanged(() => UseUc);
            }
        }

        /// <summary>
        /// In member. The name is passed to RaisePropertyChanged as an expression, so renaming the
        /// property keeps the notification in step.
        /// </summary>
        public bool UseIn
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.In);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.In);
                RaisePropertyChanged(() => UseIn);
            }
        }

        /// <summary>
        /// Sa member. The getter's result depends only on IsEnabled applied to the stored mask, so
        /// masks set elsewhere on the config show up once the view re-reads the property.
        /// </summary>
        public bool UseSa
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Sa);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Sa);
                RaisePropertyChanged(() => UseSa);
            }
        }

        public bool UseSb
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Sb);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Sb);
                RaisePropertyChanged(() => UseSb);
            }
        }

        public bool UseSc
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Sc);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Sc);
                RaisePropertyChanged(() => UseSc);
            }
        }

        /// <summary>
        /// Pa member. No flag checks Activity, so flags can be changed while Activity reads false.
        /// </summary>
        public bool UsePa
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Pa);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Pa);
                RaisePropertyChanged(() => UsePa);
            }
        }

        public bool UsePb
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Pb);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Pb);
                RaisePropertyChanged(() => UsePb);
            }
        }

        public bool UsePc
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Pc);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Pc);
                RaisePropertyChanged(() => UsePc);
            }
        }

        /// <summary>
        /// Qa member. When Config is null, a set still calls GetUpdateValue with mask 0 before the
        /// result is discarded.
        /// </summary>
        public bool UseQa
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Qa);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Qa);
                RaisePropertyChanged(() => UseQa);
            }
        }

        public bool UseQb
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Qb);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Qb);
                RaisePropertyChanged(() => UseQb);
            }
        }

        public bool UseQc
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Qc);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Qc);
                RaisePropertyChanged(() => UseQc);
            }
        }

        /// <summary>
        /// Uab member, the first of three two-letter members handled the same way.
        /// </summary>
        public bool UseUab
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Uab);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Uab);
                RaisePropertyChanged(() => UseUab);
            }
        }

        public bool UseUbc
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Ubc);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Ubc);
                RaisePropertyChanged(() => UseUbc);
            }
        }

        public bool UseUca
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Uca);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Uca);
                RaisePropertyChanged(() => UseUca);
            }
        }

        /// <summary>
        /// F member. Like the others, it changes only the stored mask and leaves the config's other
        /// settings untouched.
        /// </summary>
        public bool UseF
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.F);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.F);
                RaisePropertyChanged(() => UseF);
            }
        }

        /// <summary>
        /// CosA member, the first of the three Cos flags. Each of the three reads and writes its
        /// own member.
        /// </summary>
        public bool UseCosA
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.CosA);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.CosA);
                RaisePropertyChanged(() => UseCosA);
            }
        }

        public bool UseCosB
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.CosB);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.CosB);
                RaisePropertyChanged(() => UseCosB);
            }
        }

        public bool UseCosC
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.CosC);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.CosC);
                RaisePropertyChanged(() => UseCosC);
            }
        }

        /// <summary>
        /// Ps member. The Ps, Qs, Ss, T and Coss flags use the same read-modify-write with no extra
        /// rules.
        /// </summary>
        public bool UsePs
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Ps);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Ps);
                RaisePropertyChanged(() => UsePs);
            }
        }

        public bool UseQs
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Qs);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Qs);
                RaisePropertyChanged(() => UseQs);
            }
        }

        public bool UseSs
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Ss);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Ss);
                RaisePropertyChanged(() => UseSs);
            }
        }

        public bool UseT
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.T);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.T);
                RaisePropertyChanged(() => UseT);
            }
        }

        public bool UseCoss
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.Coss);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.Coss);
                RaisePropertyChanged(() => UseCoss);
            }
        }

        /// <summary>
        /// I1 member. The I1, I2, I0 group and the U1, U2, U0 group below are wired the same way,
        /// with one mask member per property.
        /// </summary>
        public bool UseI1
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.I1);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.I1);
                RaisePropertyChanged(() => UseI1);
            }
        }

        public bool UseI2
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.I2);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.I2);
                RaisePropertyChanged(() => UseI2);
            }
        }

        public bool UseI0
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.I0);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.I0);
                RaisePropertyChanged(() => UseI0);
            }
        }

        public bool UseU1
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.U1);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.U1);
                RaisePropertyChanged(() => UseU1);
            }
        }

        public bool UseU2
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.U2);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.U2);
                RaisePropertyChanged(() => UseU2);
            }
        }

        public bool UseU0
        {
            get
            {
                return MaskPermission.IsEnabled(MaskObjectModelParameters.U0);
            }
            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, MaskObjectModelParameters.U0);
                RaisePropertyChanged(() => UseU0);
            }
        }

        /// <summary>
        /// Set once in the constructor and never replaced in this class. A null controller leaves
        /// every property on its fallback.
        /// </summary>
        public ControllerKPR01M Controller { get; private set; }

        public ObjectModelConfig Config
        {
            get
            {
                // Looked up on every access, so if the controller swaps its ObjectModel the page
                // follows it. However, no change is raised for Config or the flags when that
                // happens.
                return Controller == null ? null : Controller.ObjectModel;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Function is ID_None, so this returns true only for ID_None, which is also the default
        /// when no argument is passed.
        /// </summary>
        public override bool FunctionSupported(TagID tagID = TagID.ID_None)
        {
            return tagID == Function;
        }

        /// <summary>
        /// This page has no navigation target, so the call does nothing.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        #endregion
    }
}
