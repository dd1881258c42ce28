namespace Melnoro.Model.KP.Controllers.InternalMeasurements
{
    using Grid;

    using Melnoro.IKPBasis.ObjId;

    /// <summary>
    /// Параметрировка входа ДТС в цепь КП
    /// </summary>
    public class InputDTS_KPR : InputOutputPU8<IO_CenterBase>
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса 'InputDTS_KPR'
        /// Параметрировка входа ДТС в цепь КП
        /// </summary>
        /// <param name="device">Контроллер</param>
        /// <param name="inputOutput">Объект вход/выход</param>
        public InputDTS_KPR(Controller device, IObjectBase inputOutput)
            : base(device, inputOutput)
        {
            // The module is fixed to KP_GLOBAL; the pin is set every time GetToi is called.
            this.Toi.Set(EModule.KP_GLOBAL, (short)0);
        }

        /// <summary>
        /// Номер вывода микросхемы процессора, который соответствует данному входу
        /// </summary>
        public override int Pinnum
        {
            get
            {
                // Offset by 1200 from the base pin, for example base pin 5 gives 1205.
                return 1200 + base.Pinnum;
            }
        }

        /// <summary>
        /// Метод получения адреса (TOI + Id)
        /// </summary>
        /// <returns>Полный адрес</returns>
        public override TOI GetToi()
        {
            // The pin is refreshed on every call, so the TOI follows the current pin properties.
            this.Toi.SetPinnum(this.Pinnum);
            return this.Toi;
        }
    }
}
