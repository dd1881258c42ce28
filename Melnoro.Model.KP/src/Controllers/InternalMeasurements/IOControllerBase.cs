namespace Melnoro.Model.KP.Controllers.InternalMeasurements
{
    using Grid;
    using Grid.Logic;

    using Melnoro.IKPBasis.ObjId;

    /// <summary>
    /// Параметрировка внутренних аналоговых измерений КП
    /// </summary>
    public class IOControllerBase : InputOutputPU8<IO_CenterBase>
    {
        /// <summary>
        /// Отрицательное значение номера
        /// </summary>
        private const int NegativePinnum = -1;

        /// <summary>
        /// Значение по умолчанию
        /// </summary>
        private const int DefaultPinnum = 0;

        /// <summary>
        /// Инициализирует новый экземпляр класса 'IOControllerBase'
        /// Параметрировка внутренних аналоговых измерений КП
        /// </summary>
        /// <param name="device">Контроллер</param>
        /// <param name="inputOutput">Объект вход/выход</param>
        internal IOControllerBase(Controller device, IObjectBase inputOutput)
            : base(device, inputOutput)
        {
            EModule module;
            this.GetPinnum(out module);
            // The module comes from the first pin property that is set, while the pin number is
            // written separately right after, through SetPinnum.
            this.Toi.Set(module, (short)DefaultPinnum);
            this.Toi.SetPinnum(this.Pinnum);
        }

        /// <summary>
        /// Номер вывода микросхемы процессора, который соответствует данному входу
        /// </summary>
        public override int Pinnum
        {
            get
            {
                EModule module;
                return this.GetPinnum(out module);
            }
        }

        /// <summary>
        /// Метод для получения номера вывода
        /// </summary>
        /// <param name="module">Тип модуля</param>
        /// <returns>Результат получения номера вывода</returns>
        private int GetPinnum(out EModule module)
        {
            module = EModule.IO_CENTER_BASE;
            // Pin properties are checked in a fixed order: center base, then PU8, then center base
            // 1016; the first one not equal to -1 wins.
            var pinnumCenterBase = this.Object.GetPropStatic<int>((PropertyType)IO_CenterBase.Needs.PARAM_PIN_NUMBER_IN_CENTER_BASE, NegativePinnum);
            if (pinnumCenterBase != NegativePinnum)
            {
                module = EModule.IO_CENTER_BASE;
                return pinnumCenterBase;
            }

            var pinnumPU8 = this.Object.GetPropStatic<int>((PropertyType)IO_CenterBase.Needs.PARAM_PIN_NUMBER_IN_PU8, NegativePinnum);
            if (pinnumPU8 != NegativePinnum)
            {
                module = EModule.KP_GLOBAL;
                return pinnumPU8;
            }

            var pinnumCenterBase1016 = this.Object.GetPropStatic<int>((PropertyType)IO_CenterBase.Needs.PARAM_PIN_NUMBER_IN_CENTER_BASE_1016, NegativePinnum);
            if (pinnumCenterBase1016 != NegativePinnum)
            {
                module = EModule.IO_CENTER_BASE_1016;
                return pinnumCenterBase1016;
            }

            // When no pin property is set, pin 0 is returned with module IO_CENTER_BASE, which
            // matches a real pin 0.
            return DefaultPinnum;
        }

        /// <summary>
        /// Метод получения адреса (TOI + Id)
        /// </summary>
        /// <returns>Полный адрес</returns>
        public override TOI GetToi()
        {
            // The TOI was filled in once in the constructor, so later pin property changes are not
            // reflected here.
            return this.Toi;
        }
    }
}
