using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.Addressing;
using Melnoro.Logic.KP.Measurements;

namespace Melnoro.CfgFiles.Common.Addressing
{
    /// <summary>
    /// Данные адресации измерения
    /// </summary>
    public class MeasurementAddressingInfo
    {
        #region constructors

        /// <summary>
        /// Конструктор по строке ОИ
        /// </summary>
        /// <param name="oid">ОИ</param>
        /// <param name="address">Базовый адрес</param>
        /// <param name="moduleName">Имя модуля</param>
        /// <param name="name">Имя</param>
        /// <param name="description">Описание</param>
        /// <param name="isRetransmission">Является ли данным ретранслированным</param>
        public MeasurementAddressingInfo(string oid, uint address, string moduleName, string name, string description, bool isRetransmission)
        {
            // Built from a dotted OID string; the TOI is parsed from it here, so a string that
            // OID.FromOidString cannot parse fails in the constructor.
            IsRetransmission = isRetransmission;
            IsDTU = false;

            var oidObj = OID.FromOidString(oid);
            TOI = oidObj.ToToi();
            
            UniqueOID = oid;
            AddressObjInf = address;
            ModuleName = moduleName;
            Name = name;
            Description = description;

            // String-based entries always start with data type 0 and access mask 7; callers may
            // overwrite both later through the setters.
            DataType = DefaultDataType;
            MaskPermission = DefaultMaskPermission;

            // Empty rather than null, so writers can output the source fields without null checks;
            // UniqueOnOID and UniqueOffOID stay null here.
            SourceOID = string.Empty;
            DataSourceName = string.Empty;
        }

        /// <summary>
        /// Конструктор DTU
        /// </summary>
        /// <param name="oid">ОИ</param>
        /// <param name="oidOn">ОИ на команду вкл.</param>
        /// <param name="oidOff">ОИ на команду выкл.</param>
        /// <param name="address">Базовый адрес</param>
        /// <param name="moduleName">Имя модуля</param>
        /// <param name="name">Имя</param>
        /// <param name="description">Описание</param>
        public MeasurementAddressingInfo(string oid, string oidOn, string oidOff, uint address, string moduleName, string name, string description)
        {
            // DTU variant: it carries the OIDs of the on and off commands besides its own OID.
            IsRetransmission = false;
            IsDTU = true;

            var oidObj = OID.FromOidString(oid);
            TOI = oidObj.ToToi();

            UniqueOID = oid;
            UniqueOnOID = oidOn;
            UniqueOffOID = oidOff;
            AddressObjInf = address;
            ModuleName = moduleName;
            Name = name;
            Description = description;

            DataType = DefaultDataType;
            MaskPermission = DefaultMaskPermission;

            SourceOID = string.Empty;
            DataSourceName = string.Empty;
        }

        /// <summary>
        /// Default-table entry: the TOI, address and name all come from the same TOI type, so they
        /// describe one and the same signal of io.
        /// </summary>
        public MeasurementAddressingInfo(InputOutput io, DefaultProtoAddresing typeAddressing, ExtensionsIoa.TOIType typeTOI)
        {
            IsRetransmission = false;
            IsDTU = false;

            TOI = io.GetToiBy(typeTOI);
            var oid = OID.FromToi(TOI);
            // If no OID can be made from the TOI, UniqueOID stays null, and writers must allow for
            // that.
            if(oid != null)
            {
                UniqueOID = oid.ToStringNumeric();
            }

            // The address is cast to uint, so a negative value from the lookup wraps around into a
            // large address.
            AddressObjInf = (uint)io.GetIoaByTypeAddressing(typeTOI, typeAddressing);
            ModuleName = io.ParentName(false);
            Name = io.NameBy(typeTOI, true);
            Description = io.Description;

            DataType = DefaultDataType;
            MaskPermission = DefaultMaskPermission;

            SourceOID = string.Empty;
            DataSourceName = string.Empty;
        }

        public MeasurementAddressingInfo(InputOutput io, TOI offTU, TOI onTU, DefaultProtoAddresing typeAddressing)
        {
            IsRetransmission = false;
            IsDTU = true;

                // DTU in a default table: the TOI type Common is tried first, then Command; the type
                // that is found also selects the address and name.
                ExtensionsIoa.TOIType useAddressingType = ExtensionsIoa.TOIType.Common;
                TOI = io.GetToiBy(useAddressingType);
                if (TOI == null)
                {
                    useAddressingType = ExtensionsIoa.TOIType.Command;
                    TOI = io.GetToiBy(useAddressingType);
                }

                var oidToi = OID.FromToi(TOI);
                if (oidToi != null)
                {
                    UniqueOID = oidToi.ToStringNumeric();
                }

                // A missing off or on command TOI leaves that OID string null, not empty.
                var oidOff = OID.FromToi(offTU);
                if (oidOff != null)
                {
                    UniqueOffOID = oidOff.ToStringNumeric();
                }
                var oidOn = OID.FromToi(onTU);
                if (oidOn != null)
                {
                    UniqueOnOID = oidOn.ToStringNumeric();
                }

                AddressObjInf = (uint)io.GetIoaByTypeAddressing(useAddressingType, typeAddressing);
                ModuleName = io.ParentName(false);
                Name = io.NameBy(useAddressingType, true);
                Description = io.Description;

                DataType = DefaultDataType;
                MaskPermission = DefaultMaskPermission;

                SourceOID = string.Empty;
                DataSourceName = string.Empty;

        }

        /// <summary>
        /// Custom-table entry: the data type and mask come from the table row, not from the
        /// defaults. A name that is empty or whitespace falls back to the row's NameView.
        /// </summary>
        public MeasurementAddressingInfo(InputOutputAddressing ioAddressing, string name)
        {
            IsRetransmission = false;
            IsDTU = false;

            // This check guards only TOI; the lines after it still dereference ioAddressing.
            if (ioAddressing != null)
            {
                TOI = ioAddressing.UniqueTOI;
            }
            var oid = OID.FromToi(ioAddressing.UniqueTOI);
            if (oid != null)
            {
                UniqueOID = oid.ToStringNumeric();
            }
            AddressObjInf = ioAddressing.AddressObjInf;
            ModuleName = ioAddressing.ParentDeviceName;
            Name = string.IsNullOrWhiteSpace(name) ? ioAddressing.NameView : name;
            Description = ioAddressing.Description;

            DataType = ioAddressing.DataType;
            MaskPermission = ioAddressing.MaskPermission;

            SourceOID = string.Empty;
            DataSourceName = string.Empty;
        }

        public MeasurementAddressingInfo(InputOutputAddressing ioAddressing, TOI offTU, TOI onTU, string name)
        {
            IsRetransmission = false;
            IsDTU = true;

            if (ioAddressing != null)
            {
                TOI = ioAddressing.UniqueTOI;
            }

            var oidIn = OID.FromToi(ioAddressing.UniqueTOI);
            if (oidIn != null)
            {
                UniqueOID = oidIn.ToStringNumeric();
            }
            var oidOff = OID.FromToi(offTU);
            if (oidOff != null)
            {
                UniqueOffOID = oidOff.ToStringNumeric();
            }
            var oidOn = OID.FromToi(onTU);
            if (oidOn != null)
            {
                UniqueOnOID = oidOn.ToStringNumeric();
            }

            AddressObjInf = ioAddressing.AddressObjInf;
            ModuleName = ioAddressing.ParentDeviceName;
            Name = string.IsNullOrWhiteSpace(name) ? ioAddressing.NameView : name;
            Description = ioAddressing.Description;

            DataType = ioAddressing.DataType;
            MaskPermission = ioAddressing.MaskPermission;

            SourceOID = string.Empty;
            DataSourceName = string.Empty;
        }

        /// <summary>
        /// Retransmitted entry: ModuleName is never set and stays null, and the source fields come
        /// from the retransmission row instead of being empty.
        /// </summary>
        public MeasurementAddressingInfo(RetransmissionInputOutputAddressing rioAddressing)
        {
            // The row is dereferenced here, before the null check below.
            IsRetransmission = true;
            SourceOID = rioAddressing.SourceID;
            DataSourceName = rioAddressing.DataSourceName;

            if (rioAddressing != null)
            {
                TOI = rioAddressing.UniqueTOI;
            }
            var oid = OID.FromToi(rioAddressing.UniqueTOI);
            if (oid != null)
            {
                UniqueOID = oid.ToStringNumeric();
            }
            AddressObjInf = rioAddressing.AddressObjInf;
            Name = rioAddressing.Name;
            Description = rioAddressing.Description;

            DataType = rioAddressing.DataType;
            MaskPermission = rioAddressing.MaskPermission;
        }

        /// <summary>
        /// True only while DataType still equals the default value 0.
        /// </summary>
        public bool IsDefaultDataType()
        {
            return DataType == DefaultDataType;
        }

        /// <summary>
        /// Сравнить два объекта <see cref="MeasurementAddressingInfo"/> по их базовому адресу
        /// </summary>
        /// <param name="x">Объект 1</param>
        /// <param name="y">Объект 2</param>
        /// <returns>
        /// Отрицательное целое число, если значение x меньше y;
        /// ноль, если значения равны меж собой;
        /// положительное целое число, если x больше y.
        /// </returns>
        public static int CompareMeasurementAddressingByAddress(MeasurementAddressingInfo x, MeasurementAddressingInfo y)
        {
            // Если оба объекта null - возвращаем 0
            if (x == null && y == null)
            {
                // Nulls sort first. For example, (null, a) gives -1 and (a, null) gives 1, so
                // sorting is valid on lists that hold null entries.
                return 0;
            }

            // Если объект «x» равен null, а «y» - нет, возвращаем меньше нуля
            if (x == null && y != null)
            {
                return -1;
            }

            // Если объект «x» не равен null, а «y» - равен, возвращаем больше нуля
            if (x != null && y == null)
            {
                return 1;
            }

            // Иначе сравниваем адреса
            return x.AddressObjInf.CompareTo(y.AddressObjInf);
        }

        #endregion

        #region properties

        /// <summary>
        /// Defaults used by the constructors that take no table row: data type 0 and access mask 7.
        /// </summary>
        private const int DefaultDataType = 0;
        private const uint DefaultMaskPermission = 7u;

        /// <summary>
        /// Является ли данное DTU
        /// </summary>
        public bool IsDTU { get; }

        /// <summary>
        /// Данное является ретранслированным
        /// </summary>
        public bool IsRetransmission { get; }

        /// <summary>
        /// ID источника ретранслированного данного
        /// </summary>
        public string SourceOID { get; set; }

        /// <summary>
        /// Источник ретранслированного данного
        /// </summary>
        public string DataSourceName { get; set; }

        /// <summary>
        /// Уникальный идентификатор измерения в чистом формате <seealso cref="TOI"/>
        /// </summary>
        public TOI TOI { get; set; }

        /// <summary>
        /// Строка OID с точками.
        /// </summary>
        public string UniqueOID { get; }

        /// <summary>
        /// OID strings of the off and on commands; they are set only for DTU entries and are null
        /// otherwise.
        /// </summary>
        public string UniqueOffOID { get; }

        public string UniqueOnOID { get; }

        /// <summary>
        /// Базовый адрес инф. объекта
        /// </summary>
        public uint AddressObjInf { get; }

        /// <summary>
        /// Имя модуля в котором находится данное
        /// </summary>
        public string ModuleName { get; }

        /// <summary>
        /// Наименование данного (как оно представлено в таблице адресации)
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Описание данного
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Тип данных
        /// </summary>
        public int DataType { get; set; }

        /// <summary>
        /// Маска доступа
        /// </summary>
        public uint MaskPermission { get; set; }

        #endregion
    }
}
