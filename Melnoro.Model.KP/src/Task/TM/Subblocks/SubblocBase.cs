namespace Melnoro.Model.KP.Task.TM.Subblocks
{
    using System.Collections.Generic;
    using System.Linq;

    using Grid;
    using Grid.Logic;

    using Melnoro.IKPBasis.ObjId;
    using Melnoro.Model;

    /// <summary>
    /// Блок.
    /// </summary>
    public class SubblocBase : Device
    {
        /// <summary>
        /// Конструктор блока.
        /// </summary>
        /// <param name="controller">Контроллер.</param>
        /// <param name="module">Объект.</param>
        internal SubblocBase(Controller controller, IObjectBase module)
            : base(controller, module)
        {
            // The object's name is forced to the definition name on creation, and the Name setter
            // below ignores edits.
            this.Object.Name = this.Object.Definition.Name;
        }

        /// <summary>
        /// Гет: получить имя.
        /// Сет: задать имя.
        /// </summary>
        public override string Name
        {
            get
            {
                return this.Object.Definition.Name;
            }

            // The name cannot be changed; the getter always gives the definition name.
            set
            {
            }
        }

        /// <summary>
        /// Гет: получить адрес.
        /// Сет: задать адрес.
        /// </summary>
        public int DeviceAddress
        {
            get
            {
                return this.DeviceAddressProperty.Get(0);
            }

            set
            {
                this.DeviceAddressProperty.Set(value);
            }
        }

        /// <summary>
        /// Признак, может ли блок передавать Текущие Данные.
        /// </summary>
        public bool AllowCurrentData
        {
            get
            {
                // An unset flag means the block may send current data.
                return this.AllowCurrentDataProperty.Get<bool>(true);
            }

            set
            {
                this.AllowCurrentDataProperty.Set(value);
                RaisePropertyChanged("AllowCurrentData");
            }
        }

        /// <summary>
        /// Гет: получить свойство, определяющее возможность блока передавать Текущие Данные.
        /// </summary>
        public IPropertyBase AllowCurrentDataProperty
        {
            get { return this.Object[PropertyType.AllowCurrentData]; }
        }

        /// <summary>
        /// Строка для отображения.
        /// </summary>
        /// <returns>Строка.</returns>
        public override string ToString()
        {
            return NameView;
        }

        /// <summary>
        /// Подключен ли контроллер к серверу через последовательный порт.
        /// </summary>
        /// <returns> The <see cref="bool"/>. </returns>
        public bool LinkToSerialPort()
        {
            // This is decided by the underlying object; the block only passes the answer on.
            return this.Object.IsSubblokConnectedSerialPort();
        }

        /// <summary>
        /// Получить состояния.
        /// </summary>
        /// <returns>Состояния.</returns>
        public IEnumerable<DevState> States()
        {
            return this.Children.OfType<DevState>();
        }

        /// <summary>
        /// Получить входа конкретного состояния.
        /// </summary>
        /// <param name="number">Номер входа состояния.</param>
        /// <param name="type">Тип входа состояния.</param>
        /// <returns>Разъем.</returns>
        public DevState StateByNumber(int number, EOType type)
        {
            // Both pin and type must match; a pin number alone can be shared by states of
            // different types.
            return this.Children.OfType<DevState>().FirstOrDefault(p => p.Pinnum == number && p.NumType == type);
        }

        /// <summary>
        /// Номер-идентификатор устройства-результата DEVNUM
        /// </summary>
        public override short Devnum
        {
            get
            {
                // Devnum is derived from DeviceAddress through DecPlusValue and narrowed to short,
                // so a result outside the short range loses its upper bits.
                return (short)DeviceAddress.DecPlusValue();
            }
        }
    }
}
