namespace Melnoro.Model.KP.Task.TM.Subblocks
{
    using System.Collections.Generic;
    using System.Linq;

    using Grid;

    using Melnoro.IKPBasis.ObjId;

    /// <summary>
    /// БЭ ТС-3
    /// </summary>
    public class SubblocTS3 : SubblocBase
    {
        /// <summary>
        /// Конструктор БЭ ТС-3.
        /// </summary>
        /// <param name="controller">Контроллер.</param>
        /// <param name="module">Объект.</param>
        protected internal SubblocTS3(Controller controller, IObjectBase module)
            : base(controller, module)
        {
        }

        /// <summary>
        /// Получить все входы ТС.
        /// </summary>
        /// <returns> Входы ТС. </returns>
        public IEnumerable<SubInputTS3> InputsTS()
        {
            // Only children of type SubInputTS3 are listed.
            return this.Children.OfType<SubInputTS3>();
        }

        /// <summary>
        /// Получить вход ТС по номеру.
        /// </summary>
        /// <param name="number">Номер входа ТС.</param>
        /// <returns>Вход ТС.</returns>
        public SubInputTS3 InputsTSByNumber(int number)
        {
            // Returns whatever InputByNumber gives when no input has that number.
            return this.InputByNumber<SubInputTS3>(number);
        }
    }
}
