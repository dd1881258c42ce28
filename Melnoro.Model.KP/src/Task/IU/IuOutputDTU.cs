/*
 * Models a DTU output relay driven by two TU command outputs of the same meter, one for switching
 * off and one for switching on. The links are stored as the TU outputs' identifiers in
 * NumberInputOff and NumberInputOn. SourceOff and SourceOn translate between those numbers and the
 * sibling IuOutputTU objects, first giving a TU an identifier if it has none. The pin is kept in
 * NumberInput3, and GetToi and GetToiCommand both address it through the IED module of the parent
 * meter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using JetBrains.Annotations;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.Task.IU
{
    /// <summary>
    /// Модель выходных реле ДТУ центральной платы ПУ8_УЗИА
    /// </summary> 
    public class IuOutputDTU : IuInOutBase, IOutputDtu, IOutputTu
    {
        internal IuOutputDTU([NotNull] Device module, [NotNull] IObjectBase inputOutput)
            : base(module, inputOutput)
        {
            // Configures the TOI for the OutputDTU pin type at construction, before any GetToi
            // call.
            SetToiInputZeroNumber(ETypePin.OutputDTU);
        }

        public int NumberOutputOff
        {
            get { return Properties.NumberInputOff.Get(0); }
            set
            {
                Properties.NumberInputOff.Set(value);
                // The change is announced under the name SelectedInputOff, not under this
                // property's name.
                RaisePropertyChanged("SelectedInputOff");
            }
        }

        public int NumberOutputOn
        {
            get { return Properties.NumberInputOn.Get(0); }
            set
            {
                Properties.NumberInputOn.Set(value);
                RaisePropertyChanged("SelectedInputOn");
            }
        }

        /// <summary>
        /// Коллекция доступных ТУ
        /// </summary>
        public IEnumerable<IuOutputTU> Source
        {
            get { return Parent.ChildrenOfType<IuOutputTU>(); }
        }

        public IuOutputTU SourceOff
        {
            // Returns the sibling TU whose identifier matches the stored number, or null when none
            // matches.
            get { return Source.FirstOrDefault(i => i.Identifier == NumberOutputOff); }
            set
            {
                // A null value is ignored and leaves the stored link unchanged; otherwise
                // InitIdentifier runs first so that a TU without an identifier gets one before its
                // number is stored.
                if (value != null)
                {
                    value.InitIdentifier();
                    NumberOutputOff = value.Identifier;
                }
            }
        }

        public IuOutputTU SourceOn
        {
            get { return Source.FirstOrDefault(i => i.Identifier == NumberOutputOn); }
            set
            {
                if (value != null)
                {
                    value.InitIdentifier();
                    NumberOutputOn = value.Identifier;
                }
            }
        }

        #region IOutputDtu

        public IOutputTu BaseSourceOff
        {
            get { return SourceOff; }
            // A source that is not an IuOutputTU becomes null through the cast and is then ignored
            // by SourceOff.
            set { SourceOff = value as IuOutputTU; }
        }

        public IOutputTu BaseSourceOn
        {
            get { return SourceOn; }
            set { SourceOn = value as IuOutputTU; }
        }

        public IEnumerable<IOutputTu> BaseSources
        {
            get { return Source; }
        }

        public InputOutput Self
        {
            get { return this; }
        }       

        #endregion

        #region Переопределение свойств IO

        public override int Pinnum
        {
            get { return Object.Get(PropertyType.NumberInput3, 0); }
            set
            {
                var old = Pinnum;
                var prop = Object[PropertyType.NumberInput3];
                Object.Set(PropertyType.NumberInput3, value);
                RaiseChangedPinnum(prop, old, Pinnum);
            }
        }

        public override bool Activity
        {
            get { return Properties.Activity.Get(true); }
            set
            {
                // Reads the current value before storing the new one, so RePinnumIuDTU runs
                // whenever the output was inactive before this call, whatever the new value.
                if (!Activity)
                {
                    this.RePinnumIuDTU();
                }
                Properties.Activity.Set(value);
                RaisePropertyChanged("Activity");
                RaiseAddress();
            }
        }

        /// <summary>
        /// Текст высвечиваемый для состояния «Вкл», «Включено», «Сработано», «В».
        /// </summary>
        public string TextTrue
        {
            get { return Object.GetTextTrue(); }
            set
            {
                Object.SetTextTrue(value);
                RaisePropertyChanged("TextTrue");
            }
        }

        /// <summary>
        /// Текст высвечиваемый для состояния «Откл», «Отключено», «Несработано», «Выкл».
        /// </summary>
        public string TextFalse
        {
            get { return Object.GetTextFalse(); }
            set
            {
                Object.SetTextFalse(value);
                RaisePropertyChanged("TextFalse");
            }
        }

        public override TOI GetToiCommand()
        {
            return GetToi();
        }
        public override TOI GetToi()
        {
            Toi.Set(EModule.IED, Meter().DevnumIU());
            Toi.SetPinnum(Pinnum);
            return Toi;
        }

        #endregion
    }
}
