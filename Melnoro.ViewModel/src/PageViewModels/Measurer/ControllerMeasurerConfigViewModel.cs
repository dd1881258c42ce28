/*
 * Exposes one controller's measurement connection settings for binding: voltage and current
 * transformation ratios, nominal and phase values, and a connection scheme image, all read through
 * Controller.Accession. The constructor subscribes to the Changed events of whichever voltage,
 * current and scheme properties exist, and Dispose removes the same handlers, so the owner must
 * call Dispose to detach from the controller. When a voltage or current changes, the handlers
 * re-raise the derived properties and, if the ratio falls below 1, set the primary value equal to
 * the secondary. Scheme changes map the scheme value to a packed image path.
 */
using System;
using System.Collections.Generic;
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;
using AddressSpaceExtentions = Grid.AddressSpaceExtentions;

namespace Melnoro.ViewModel.PageViewModels.Measurer
{
    /// <summary>
    /// Модель представления для конфигуратора ИЭ контроллера
    /// </summary>
    public class ControllerMeasurerConfigViewModel : PageViewModel, IDisposable
    {
        /// <summary>Контструктор</summary>
        public ControllerMeasurerConfigViewModel(Controller controller)
        {
            // The controller is set first because every property below reads through it.
            Controller = controller;

            // Для отображения схемы подключения
            if (ConnectingSchemeProperty != null)
            {
                // The image is resolved only when the controller has a scheme property; otherwise
                // ConnectingSchemeImageFilePath stays null.
                RefreshConnectingScheme();
            }

            // Handlers are attached once per instance; Dispose is the only place that detaches
            // them.
            Subscribe();
        }


        /// <summary>Поддержка межданного IDisposable</summary>
        public void Dispose()
        {
            Unsubscribe();
        }

        public Controller Controller { get; private set; }

        internal override PageID ID
        {
            get { return PageID.ControllerMeasurerConfig; }
        }

        public override TagID Function
        {
            // Function is tag 0, so FunctionSupported is true only for the default tag argument.
            get { return 0; }
        }

        public override bool FunctionSupported(TagID tagID = 0)
        {
            return tagID == Function;
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            
        }


        public double TransformationRatioVoltageValue
        {
            // Primary divided by secondary linear voltage, rounded to 4 digits; for example 10000
            // and 100 give 100.
            get { return GetRatioValues(Controller.Accession.LinearPrimaryVoltage, Controller.Accession.LinearSecondaryVoltage); }
        }

        public string TransformationRatioVoltage
        {
            // Formatted with the current culture, so a ratio of 57.7 can show as "57,7" under a
            // comma-decimal culture.
            get { return TransformationRatioVoltageValue.ToString(); }
        }

        public double TransformationRatioCurrentValue
        {
            // Primary divided by secondary current; for example 600 and 5 give 120.
            get { return GetRatioValues(Controller.Accession.PrimaryCurrent, Controller.Accession.SecondaryCurrent); }
        }

        public string TransformationRatioCurrent
        {
            get { return TransformationRatioCurrentValue.ToString(); }
        }

        /// <summary>
        /// Set only by RefreshConnectingScheme; it is an empty string for unknown schemes and null
        /// when no scheme property exists.
        /// </summary>
        public string ConnectingSchemeImageFilePath { get; private set; }
        

        public uint NominalVoltage
        {
            get
            {
                return Controller.Accession.NominalVoltage;
            }
        }

        public uint NominalCurrent
        {
            get
            {
                return Controller.Accession.NominalCurrent;
            }
        }

        public uint PhasePrimaryVoltage
        {
            get
            {
                return Controller.Accession.PhasePrimaryVoltage;
            }
        }

        public uint PhaseSecondaryVoltage
        {
            get
            {
                return Controller.Accession.PhaseSecondaryVoltage;
            }
        }

        public bool DirectInclusionVoltage
        {
            get
            {
                // Direct inclusion means a ratio of exactly 1, with primary equal to secondary.
                return Controller.Accession.LinearPrimaryVoltage == Controller.Accession.LinearSecondaryVoltage;
            }
            set
            {
                // Setting false does nothing because there is no earlier primary value to restore;
                // only true changes the data.
                if(!value)
                    return;

                // Устанавливаем коэффициент трансформации = 1.0
                Controller.Accession.LinearPrimaryVoltage = Controller.Accession.LinearSecondaryVoltage;
                RaisePropertyChanged(() => DirectInclusionVoltage);
                // Raised because the primary value changed underneath the selected value.
                RaisePropertyChanged(() => SelectedLinearPrimaryVoltageValue);
            }
        }

        public bool DirectInclusionCurrent
        {
            get
            {
                return Controller.Accession.PrimaryCurrent == Controller.Accession.SecondaryCurrent;
            }
            set
            {
                // As with voltage, only true has an effect.
                if (!value)
                    return;

                // Устанавливаем коэффициент трансформации = 1.0
                Controller.Accession.PrimaryCurrent = Controller.Accession.SecondaryCurrent;
                RaisePropertyChanged(() => DirectInclusionCurrent);
                // The selected primary current changed underneath its binding, so it is raised as
                // well.
                RaisePropertyChanged(() => SelectedPrimaryCurrentValue);
            }
        }

        public IEnumerable<OPCBase.IEnumValue> PrimaryCurrentValues
        {
            get { return PrimaryCurrentProperty.Definition.ValueEnum.Values; }
        }

        public uint SelectedPrimaryCurrentValue
        {
            get
            {
                return AddressSpaceExtentions.GetTypedValue(PrimaryCurrentProperty.Value, (uint)1);
            }
            set
            {
                // Values outside the definition's ranges are ignored, with no error and no
                // notification.
                if (!PrimaryCurrentProperty.Definition.InRanges(value))
                    return;

                PrimaryCurrentProperty.Set(value);
                RaisePropertyChanged(() => SelectedPrimaryCurrentValue);
            }
        }

        public IEnumerable<OPCBase.IEnumValue> LinearPrimaryVoltageValues
        {
            get { return LinearPrimaryVoltageProperty.Definition.ValueEnum.Values; }
        }

        public uint SelectedLinearPrimaryVoltageValue
        {
            get
            {
                return AddressSpaceExtentions.GetTypedValue(LinearPrimaryVoltageProperty.Value, (uint)1);
            }
            set
            {
                // The same range guard as for current: out-of-range voltages are dropped silently.
                if (!LinearPrimaryVoltageProperty.Definition.InRanges(value))
                    return;

                LinearPrimaryVoltageProperty.Set(value);
                RaisePropertyChanged(() => SelectedLinearPrimaryVoltageValue);
            }
        }

        public IPropertyBase LinearPrimaryVoltageProperty
        {
            get { return Controller.Accession.Properties.LinearPrimaryVoltage; }
        }

        public IPropertyBase LinearSecondaryVoltageProperty
        {
            get { return Controller.Accession.Properties.LinearSecondaryVoltage; }
        }

        public IPropertyBase PrimaryCurrentProperty
        {
            get { return Controller.Accession.Properties.PrimaryCurrent; }
        }

        public IPropertyBase SecondaryCurrentProperty
        {
            get { return Controller.Accession.Properties.SecondaryCurrent; }
        }

        /// <summary>
        /// Can be null for controllers without this setting; the Visible flags, the constructor and
        /// Subscribe test for that.
        /// </summary>
        public IPropertyBase ConnectingSchemeProperty
        {
            get { return Controller.Accession.Properties.ConnectingScheme; }
        }

        public IPropertyBase MeterProhibitionProperty
        {
            get { return Controller.Accession.Properties.MeterProhibition; }
        }

        public bool ConnectingSchemeVisible
        {
            get { return ConnectingSchemeProperty != null; }
        }

        public bool MeterProhibitionVisible
        {
            get { return MeterProhibitionProperty != null; }
        }

        private double GetRatioValues(double firstValue, double secondValue, int accuracyDigits = 4)
        {
            // Rounds with Math.Round's default to-even rule; for example 1 and 3 give 0.3333. A
            // zero divisor returns 0 instead of infinity or NaN, and because 0 is below 1 the
            // Changed handlers then set the primary to 0 as well.
            return Math.Round(secondValue == 0 ? 0 : firstValue / secondValue, accuracyDigits);
        }
        
        private void RefreshConnectingScheme()
        {
            // Scheme01 to Scheme08 map in order to the images scheme.0 to scheme.7 in the View
            // assembly's resources; any other value clears the path to an empty string.
            switch (Controller.Accession.ConnectingScheme)
            {
                case KP_ConnectingScheme.Scheme01: ConnectingSchemeImageFilePath = "/Melnoro.View;component/Images/ConnectionSchemes/scheme.0.tiff"; break;
                case KP_ConnectingScheme.Scheme02: ConnectingSchemeImageFilePath = "/Melnoro.View;component/Images/ConnectionSchemes/scheme.1.tiff"; break;
                case KP_ConnectingScheme.Scheme03: ConnectingSchemeImageFilePath = "/Melnoro.View;component/Images/ConnectionSchemes/scheme.2.tiff"; break;
                case KP_ConnectingScheme.Scheme04: ConnectingSchemeImageFilePath = "/Melnoro.View;component/Images/ConnectionSchemes/scheme.3.tiff"; break;
                case KP_ConnectingScheme.Scheme05: ConnectingSchemeImageFilePath = "/Melnoro.View;component/Images/ConnectionSchemes/scheme.4.tiff"; break;
                case KP_ConnectingScheme.Scheme06: ConnectingSchemeImageFilePath = "/Melnoro.View;component/Images/ConnectionSchemes/scheme.5.tiff"; break;
                case KP_ConnectingScheme.Scheme07: ConnectingSchemeImageFilePath = "/Melnoro.View;component/Images/ConnectionSchemes/scheme.6.tiff"; break;
                case KP_ConnectingScheme.Scheme08: ConnectingSchemeImageFilePath = "/Melnoro.View;component/Images/ConnectionSchemes/scheme.7.tiff"; break;

                default: ConnectingSchemeImageFilePath = string.Empty; break;
            }
            // Raised after every refresh, including the empty-path case, so the image binding
            // clears too.
            RaisePropertyChanged(() => ConnectingSchemeImageFilePath);
        }

        /// <summary>
        /// Handlers are attached only to properties that exist; Unsubscribe repeats the same null
        /// checks so the two stay paired.
        /// </summary>
        private void Subscribe()
        {

            if (LinearPrimaryVoltageProperty != null)
            {
                // Primary and secondary share one handler because either side changes the ratio.
                LinearPrimaryVoltageProperty.Changed += VoltageProperty_Changed;
            }

            if (LinearSecondaryVoltageProperty != null)
            {
                LinearSecondaryVoltageProperty.Changed += VoltageProperty_Changed;
            }

            if (PrimaryCurrentProperty != null)
            {
                PrimaryCurrentProperty.Changed += CurrentProperty_Changed;
            }

            if (SecondaryCurrentProperty != null)
            {
                SecondaryCurrentProperty.Changed += CurrentProperty_Changed;
            }

            if (ConnectingSchemeProperty != null)
            {
                ConnectingSchemeProperty.Changed += ConnectingSchemeProperty_Changed;
            }
        }

        private void Unsubscribe()
        {
            if (LinearPrimaryVoltageProperty != null)
            {
                LinearPrimaryVoltageProperty.Changed -= VoltageProperty_Changed;
            }

            if (LinearSecondaryVoltageProperty != null)
            {
                LinearSecondaryVoltageProperty.Changed -= VoltageProperty_Changed;
            }

            if (PrimaryCurrentProperty != null)
            {
                PrimaryCurrentProperty.Changed -= CurrentProperty_Changed;
            }

            if (SecondaryCurrentProperty != null)
            {
                SecondaryCurrentProperty.Changed -= CurrentProperty_Changed;
            }

            if (ConnectingSchemeProperty != null)
            {
                ConnectingSchemeProperty.Changed -= ConnectingSchemeProperty_Changed;
            }
        }


        private void ConnectingSchemeProperty_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            // Recomputes the image path from the scheme's current value.
            RefreshConnectingScheme();
        }

        private void VoltageProperty_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            // Every voltage-derived property is re-raised together, the phase values included.
            RaisePropertyChanged(() => DirectInclusionVoltage);
            RaisePropertyChanged(() => PhasePrimaryVoltage);
            RaisePropertyChanged(() => PhaseSecondaryVoltage);
            RaisePropertyChanged(() => TransformationRatioVoltageValue);
            RaisePropertyChanged(() => TransformationRatioVoltage);

            // Если при изменении первичного или вторичного отредактированного напряжения  Ктр  получается меньше «1», 
            // то при выходе из элемента редактирования первичное приводится к равенству с вторичным.
            if (TransformationRatioVoltageValue < 1)
            {
                // A ratio below 1, for example primary 100 with secondary 400 giving 0.25, resets
                // the primary to the secondary so the ratio becomes 1. If that assignment raises
                // Changed again, the ratio is then 1, so this branch is not taken a second time.
                DirectInclusionVoltage = true;
            }
        }

        private void CurrentProperty_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            RaisePropertyChanged(() => DirectInclusionCurrent);
            RaisePropertyChanged(() => TransformationRatioCurrentValue);
            RaisePropertyChanged(() => TransformationRatioCurrent);

            // Если при изменении первичного или вторичного отредактированного тока  Ктр  получается меньше «1», 
            // то при выходе из элемента редактирования первичное приводится к равенству с вторичным.
            if (TransformationRatioCurrentValue < 1)
            {
                // Same rule for current: primary 1 with secondary 5 gives 0.2, so the primary
                // becomes 5.
                DirectInclusionCurrent = true;
            }
        }

    }
}
