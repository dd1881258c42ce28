namespace Melnoro.Model.KP.Task.TM.Subblocks
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Grid;

    using Melnoro.IKPBasis.ObjId;
    using Melnoro.IKPBasis.TM;

    /// <summary>
    /// Блок БЭ ТИ / ТИ-2.
    /// </summary>
    public class SubblocTI : SubblocBase
    {
        /// <summary>
        /// Конструктор блока БЭ ТИ / ТИ-2.
        /// </summary>
        /// <param name="controller">Контроллер.</param>
        /// <param name="module">Объект.</param>
        protected internal SubblocTI(Controller controller, IObjectBase module)
            : base(controller, module)
        {
        }

        /// <summary>
        /// Гет: получить период опроса.
        /// Сет: задать период опроса.
        /// </summary>
        public uint PeriodMeasure
        {
            get
            {
                // The period is read as uint, with 0 when it is unset.
                return this.PeriodMeasureProp.Get<uint>(0);
            }

            set
            {
                this.PeriodMeasureProp.Set(value);
            }
        }

        /// <summary>
        /// Гет: получить свойство период опроса.
        /// </summary>
        public IPropertyBase PeriodMeasureProp
        {
            // This is the TI-specific property, separate from the PeriodMeasure that TI-2 reads
            // from its parent.
            get { return this.Object[PropertyType.PeriodMeasureTI]; }
        }

        /// <summary>
        /// Свойство, которое отвечает за модификацию.
        /// </summary>
        public IPropertyBase ModificationProp
        {
            get { return this.Object[PropertyType.MODIFICATION]; }
        }

        /// <summary>
        /// Перечислить аналоговые входные устройства.
        /// </summary>
        /// <returns>Аналоговые входные устройства.</returns>
        public IEnumerable<SubInputTI> AnalogInputs()
        {
            // Only direct children of type SubInputTI are listed; other input types under the
            // block are skipped.
            return this.Children.OfType<SubInputTI>();
        }

        /// <summary>
        /// Найти аналоговый вход по его номеру.
        /// </summary>
        /// <param name="number">Номер аналогового входного устройства.</param>
        /// <returns>Аналоговый вход.</returns>
        public SubInputTI AnalogInputByNumber(int number)
        {
            return InputByNumber<SubInputTI>(number);
        }
    }
}
