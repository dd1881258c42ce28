using Grid;
using Grid.Logic;
using JetBrains.Annotations;
using Melnoro.IKPBasis.CEE;

namespace Melnoro.Model.KP.Task.IU
{
    /// <summary>
    /// 	Модель импульсного (энергетического) выхода ИУ
    /// </summary>
    public class IuEnergyOutput : IuIOBase
    {
        internal IuEnergyOutput([NotNull] Device device, [NotNull] IObjectBase inputOutput)
            : base(device, inputOutput, true)
        {
        }

        /// <summary>
        /// Запись индикации учёта: сохранённый номер (свойство 2602), а при его отсутствии - по имени объекта.
        /// </summary>
        public override PinnumUchet PinnumUchet
        {
            get
            {
                var pinnumUchet = Object.GetPropStatic(PropertyType.NumberInputAccounting, (PinnumUchet)(-1));
                return (int)pinnumUchet > -1 ? pinnumUchet : PinnumUchetExtension.GetTypeByName(Object.Name, pinnumUchet);
            }
        }
    }
}
