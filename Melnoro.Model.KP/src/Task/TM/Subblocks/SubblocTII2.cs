namespace Melnoro.Model.KP.Task.TM.Subblocks
{
    using System.Collections.Generic;
    using System.Linq;

    using Grid;

    using Melnoro.IKPBasis.ObjId;

    /// <summary>
    /// Блок БЭ ТИ-2.
    /// </summary>
    public class SubblocTII2 : SubblocBase
    {
        /// <summary>
        /// Конструктор БЭ ТИ-2.
        /// </summary>
        /// <param name="controller">Контроллер.</param>
        /// <param name="module">Объект.</param>
        protected internal SubblocTII2(Controller controller, IObjectBase module)
            : base(controller, module)
        {
        }

        /// <summary>
        /// Гет: получить период опроса.
        /// Сет: задать период опроса.
        /// </summary>
        public int PeriodMeasure
        {
            get
            {
                return this.PeriodMeasureProperty.Get(0);
            }

            set
            {
                this.PeriodMeasureProperty.Set(value);
                this.RaisePropertyChanged("PeriodMeasure");
            }
        }

        /// <summary>
        /// Перечислить дискретные входные устройства.
        /// </summary>
        /// <returns>Дискретные входные устройства.</returns>
        public IEnumerable<SubInputTII> DiscreteInputs()
        {
            return this.Children.OfType<SubInputTII>();
        }

        /// <summary>
        /// Найти дискретный вход по его номеру.
        /// </summary>
        /// <param name="number">Номер дискретного входного устройства.</param>
        /// <returns>Дискретный вход.</returns>
        public SubInputTII DiscreteInputByNumber(int number)
        {
            return InputByNumber<SubInputTII>(number);
        }

        /// <summary>
        /// Гет: получить свойство период опроса.
        /// </summary>
        public IPropertyBase PeriodMeasureProperty
        {
            // The polling period is kept on the parent object, so every TI-2 block under one
            // parent shares a single value.
            get { return Parent.Object[PropertyType.PeriodMeasure]; }
        }
    }
}
