/*
 * Models an addressing-table row for a retransmitted signal, which records, besides its own
 * identifier, address, data type and mask, the identifier of the source object and the name of the
 * database it comes from. All values live in an IObjectBase and are reached through
 * RetransmissionInputOutputAddressingProperties; getters fall back to defaults when a value is
 * unset, and setters raise change notifications. Each identifier is stored as a numeric string and
 * rebuilt on read as a TOI and then as an OID, so the OID, TOI and string properties are three
 * views of one stored value. Equals and Copy compare and transfer these fields between rows.
 */
using System;
using Grid;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.Controllers.Addressing
{
    /// <summary>
    /// Адрес для ретранслируемых входов/выходов
    /// </summary>
    public class RetransmissionInputOutputAddressing : AddressingUnit
    {

        public RetransmissionInputOutputAddressing(TableAddressing parent, IObjectBase objectBase) : base(parent, objectBase)
        {
            // Wraps the same object as the base CommonProperties, so UniqueID and AddressObjInf
            // are shared between both wrappers.
            Properties = new RetransmissionInputOutputAddressingProperties(objectBase);
        }

        public bool Equals(RetransmissionInputOutputAddressing io)
        {
            // DataSourceName and Description are not compared; each SourceOID side is a fresh
            // conversion, so the first check relies on OID.Equals comparing contents.
            return SourceOID.Equals(io.SourceOID) &&
                   UniqueTOI.Equals(io.UniqueTOI) &&
                   AddressObjInf == io.AddressObjInf &&
                   DataType == io.DataType &&
                   MaskPermission == io.MaskPermission &&
                   Name == io.Name;

        }

        public void Copy(RetransmissionInputOutputAddressing io)
        {
            // Transfers the raw SourceID and UniqueID strings rather than the derived OIDs;
            // DataSourceName is not copied, so the target keeps its own database name.
            SourceID = io.SourceID;
            UniqueID = io.UniqueID;
            AddressObjInf = io.AddressObjInf;
            DataType = io.DataType;
            MaskPermission = io.MaskPermission;
            Name = io.Name;
        }

        #region Родительский объект

        /// <summary>
        /// Имя таблицы адресации
        /// </summary>
        public string ParentName
        {
            get
            {
                var parent = Parent as TableAddressing;
                // Empty string when the parent is not a TableAddressing.
                return parent != null ? parent.Name : string.Empty;
            }
        }

        #endregion Родительский объект

        #region Свойства

        /// <summary>
        /// OID в таблице адресации
        /// </summary>
        public OID UniqueOID
        {
            get
            {
                // Builds a new OID from UniqueTOI on each read, so changes made to the returned
                // object are not stored; only assignment through the setter writes back.
                OID oid = new OID();
                oid.ConvertFromToi(UniqueTOI);
                return oid;
            }
            set
            {
                // A null OID is ignored: nothing is stored and no notification is raised.
                if (value == null)
                    return;
                // Goes OID to TOI to numeric string in UniqueID, so one assignment raises
                // UniqueID, UniqueTOI and UniqueOID in that order.
                UniqueTOI = value.ToToi();
                RaisePropertyChanged("UniqueOID");
            }
        }

        /// <summary>
        /// Идентификатор объекта в таблице адресации
        /// </summary>
        public override TOI UniqueTOI
        {
            // Rebuilt from the UniqueID string on every read.
            get { return new TOI(UniqueID); }
            set
            {
                UniqueID = value.ToStringNumeric();
                RaisePropertyChanged("UniqueTOI");
            }
        }

        /// <summary>
        /// Строка уникальных идентификаторов объекта
        /// </summary>
        public string UniqueID
        {
            get { return Properties.UniqueID.Get(string.Empty); }
            set
            {
                Properties.UniqueID.Set(value);
                RaisePropertyChanged("UniqueID");
            }
        }

        /// <summary>
        /// OID источника
        /// </summary>
        public OID SourceOID
        {
            get
            {
                OID oid = new OID();
                // Converted from SourceTOI on each read, so edits to the returned object are not
                // stored.
                oid.ConvertFromToi( SourceTOI );
                return oid;
            }
            set
            {
                if (value == null)
                    return;
                // Passes through SourceTOI, which stores the numeric string in SourceID.
                SourceTOI = value.ToToi();
                RaisePropertyChanged("SourceOID");
            }
        }

        /// <summary>
        /// TOI источника
        /// </summary>
        public TOI SourceTOI
        {
            get { return new TOI( SourceID ); }
            set
            {
                // A null TOI leaves the stored source identifier unchanged.
                if (value == null)
                    return; 
                SourceID = value.ToStringNumeric();
                RaisePropertyChanged("SourceID");
            }
        }

        /// <summary>
        /// Имя базы данных для получения сигнала
        /// </summary>
        public string DataSourceName
        {
            // An unset name reads as an empty string; the name takes part in neither Equals nor
            // Copy.
            get { return Properties.DataSourceName.Get(string.Empty); }
            set
            {
                Properties.DataSourceName.Set(value);
                RaisePropertyChanged("DataSourceName");
            }
        }

        /// <summary>
        /// Строка уникальных идентификаторов объекта хранения
        /// </summary>
        public string SourceID
        {
            // An unset source identifier reads as an empty string, which SourceTOI and SourceOID
            // then convert.
            get { return Properties.SourceID.Get(string.Empty); }
            set
            {
                Properties.SourceID.Set(value);
                RaisePropertyChanged("SourceID");
            }
        }

        /// <summary>
        /// Адрес, по которому объект адресуется в КП
        /// </summary>
        public override uint AddressObjInf
        {
            // An unset address reads as 0.
            get { return Properties.AddressObjInf.Get<uint>(0u); }
            set
            {
                Properties.AddressObjInf.Set(value);
                RaisePropertyChanged("AddressObjInf");
            }
        }

        /// <summary>
        /// Тип данных
        /// </summary>
        public int DataType
        {
            // An unset type reads as -1, so it stays distinct from a stored type of 0.
            get { return Properties.DataType.Get(-1); }
            set
            {
                Properties.DataType.Set(value);
                RaisePropertyChanged("DataType");
            }
        }

        /// <summary>
        /// Битовая маска для распознавания источника
        /// </summary>
        public uint MaskPermission
        {
            // An unset mask reads as 0.
            get { return Properties.MaskPermission.Get<uint>(0u); }
            set
            {
                Properties.MaskPermission.Set(value);
                RaisePropertyChanged("MaskPermission");
            }
        }

        #endregion

        /// <summary>
        /// Объект свойств
        /// </summary>
        public RetransmissionInputOutputAddressingProperties Properties { get; private set; }
    }

    /// <summary>
    /// Indexes the wrapped object by PropertyType key on every access; SourceID and DataSourceName
    /// are the keys that InputOutputAddressingProperties lacks.
    /// </summary>
    public class RetransmissionInputOutputAddressingProperties
    {
        private readonly IObjectBase _object;

        public RetransmissionInputOutputAddressingProperties(IObjectBase objectBase)
        {
            _object = objectBase;
        }

        /// <summary>
        /// Строка уникальных идентификаторов объекта
        /// </summary>
        public IPropertyBase UniqueID { get { return _object[PropertyType.P_UNIQUE_ID]; } }

        /// <summary>
        /// Строка уникальных идентификаторов объекта хранения
        /// </summary>
        public IPropertyBase SourceID { get { return _object[PropertyType.P_SOURCE_ID]; } }

        /// <summary>
        /// Имя базы данных для получения сигнала
        /// </summary>
        public IPropertyBase DataSourceName { get { return _object[PropertyType.DataSourceName]; } }

        /// <summary>
        /// Адрес, по которому объект адресуется в КП
        /// </summary>
        public IPropertyBase AddressObjInf { get { return _object[PropertyType.P_INF_ADDRESS]; } }

        /// <summary>
        /// Тип данных
        /// </summary>
        public IPropertyBase DataType { get { return _object[PropertyType.P_HARD_NORM_DATATYPE]; } }

        /// <summary>
        /// Битовая маска для распознавания источника
        /// </summary>
        public IPropertyBase MaskPermission { get { return _object[PropertyType.MaskPermission]; } }
    }
}
