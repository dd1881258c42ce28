using Melnoro.IKPBasis.ObjId;

namespace Melnoro.CfgFiles.Common.Addressing
{
    /// <summary>
    /// Класс-хранилище данных адресации измерений
    /// </summary>
    public class MeasurementAddressingData
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public MeasurementAddressingData()
        {
            // Starts with an empty TOI, so TOIStr has a value to format even before one is
            // assigned.
            TOI = new TOI();
        }

        /// <summary>
        /// Конструктор с инициализацией по <see cref="TOI"/>
        /// </summary>
        /// <param name="toi">Идентификатор измерения в КП</param>
        public MeasurementAddressingData(TOI toi)
        {
            TOI = toi;
        }

        /// <summary>
        /// Конструктор копирования
        /// </summary>
        /// <param name="data">Данные измерения</param>
        public MeasurementAddressingData(MeasurementAddressingData data)
        {
            // Copying null yields an empty object whose TOI is null and not a new TOI, unlike the
            // default constructor.
            if (data == null) return;

            ModuleName = data.ModuleName;
            Name = data.Name;
            Description = data.Description;
            // The TOI reference is shared, not cloned, so the copy and the source point to the
            // same identifier.
            TOI = data.TOI;
            Address = data.Address;
        }

        /// <summary>
        /// Имя устройства
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// Имя данного
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Описание данного
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Строковая запись уникального идентификатора измерения
        /// </summary>
        public string TOIStr
        {
            // A null TOI reads back as an empty string rather than null.
            get
            {
                if (TOI != null)
                {
                    return TOI.ToStringNumeric();
                }
                return string.Empty;
            }
            // Setting this replaces the TOI with one built from the string, and formatting rules
            // are left to TOI.
            set => TOI = new TOI(value);
        }

        /// <summary>
        /// Gives outside code read access to the TOI, whose property is protected.
        /// </summary>
        public TOI GetToi()
        {
            return TOI;
        }

        /// <summary>
        /// Уникальный идентификатор измерения в чистом формате <seealso cref="TOI"/>
        /// </summary>
        protected TOI TOI { get; set; }

        /// <summary>
        /// Адрес базовый адрес присвоенный данному в таблице адресации.
        /// </summary>
        public uint? Address { get; set; }
    }
}
