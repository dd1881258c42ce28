using System;
using Grid;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Model.KP.Interfaces
{
    /// <summary>
    /// Interface whose rack type change is reported both as property changes and as a general
    /// change event.
    /// </summary>
    public class InterfaceI41 : InterfaceKP
    {
        /// <summary>
        /// Обозначение корпуса ОМЖ. То же самое, что и тип стойки
        /// </summary>
        private readonly string _imageCaseingOmj;

        internal InterfaceI41(Controller controller, KP_Interface ident) : base(controller, ident)
        {
            // Subscribes through the getter, which also reads the rack value.
            TypeRack.Changed += PropOnChanged;
            _imageCaseingOmj = string.Empty;
        }

        private void PropOnChanged(object sender, PropertyBaseChangedEventArg arg)
        {
            RaisePropertyChanged(nameof(TypeRack));
            RaisePropertyChanged(nameof(ImageCaseingOmj));
            SetPropertiesChangedEvent();
        }

        /// <summary>
        /// Тип стойки модема
        /// </summary>
        public IPropertyBase TypeRack
        {
            get
            {
                // The assignment is discarded by the empty setter, so ImageCaseingOmj always stays
                // an empty string.
                var rack = Object[IPrId.TYPE_RACK];
                if (rack != null)
                    ImageCaseingOmj = rack.Value.ToString();

                return rack;
            }
            set
            {
                // Сбрасываем текущее значение,дабы привести параметр в корректное состояние.
                TypeRack.SetProp(value);
                ImageCaseingOmj = value.ToString();
            }
        }

        /// <summary>
        /// Обозначение корпуса ОМЖ. То же самое, что и тип стойки
        /// </summary>
        public string ImageCaseingOmj
        {
            get => _imageCaseingOmj;
            // Writes are ignored on purpose so the value stays fixed.
            set { }
        }
    }
}
