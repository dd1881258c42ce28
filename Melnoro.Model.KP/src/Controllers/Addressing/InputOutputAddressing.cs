/*
 * Presents one addressing-table row as typed properties over an IObjectBase: each property reads
 * or writes a stored value through InputOutputAddressingProperties, falls back to a default when
 * the value is unset, and raises a change notification after writing. A row can also be bound in
 * memory to an InputOutput, whose description and parent device then take precedence over the
 * row's own data. Equals and Copy compare and transfer the stored fields between two rows.
 */
using System;
using Grid;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.Controllers.Addressing
{
    public class InputOutputAddressing : AddressingUnit
    {
        /// <summary>
        /// Held only in memory, not in the IObjectBase, so Copy does not carry the link over to
        /// another row.
        /// </summary>
        private InputOutput _linkedIO;

        public InputOutputAddressing(TableAddressing parent, IObjectBase objectBase) : base(parent, objectBase)
        {
            // Wraps the same object as the base CommonProperties, so UniqueID and AddressObjInf
            // can be reached through either wrapper.
            Properties = new InputOutputAddressingProperties(objectBase);
        }

        public bool Equals(InputOutputAddressing io)
        {
            // Description and LinkedIO are left out of the comparison, so two rows that differ
            // only in description or binding count as equal.
            return UniqueTOI.Equals(io.UniqueTOI) &&
                   AddressObjInf == io.AddressObjInf && 
                   DataType == io.DataType &&
                   MaskPermission == io.MaskPermission &&
                   Name == io.Name;
        }

        public void Copy(InputOutputAddressing io)
        {
            // Assigns through the setters, so each field raises its own change notification; the
            // identifier is copied as its raw string.
            UniqueID = io.UniqueID;
            AddressObjInf = io.AddressObjInf;
            DataType = io.DataType;
            MaskPermission = io.MaskPermission;
            Name = io.Name;
            // Reads io through its overriding getter, so when io is linked, the linked signal's
            // description is what gets stored in this row.
            Description = io.Description;
        }

        #region Родительский объект

        /// <summary>
        /// Имя устройства родительского контроллера
        /// </summary>
        public string ParentDeviceName
        {
            get
            {
                // Yields an empty string both when no signal is linked and when the linked
                // signal's parent is not a Device.
                return LinkedIO != null && LinkedIO.Parent is Device
                           ? ( (Device) LinkedIO.Parent ).NameView
                           : string.Empty;
            }
        }

        #endregion Родительский объект

        #region Свойства

        public override string Description
        {
            // A linked signal's description hides the stored one on read, while the setter always
            // writes the stored value, so a written description shows only after the link is
            // cleared.
            get { return LinkedIO != null ? LinkedIO.Description : base.Description; }
            set { base.Description = value; }
        }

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

        /// <summary>
        /// Идентификатор объекта в таблице адресации
        /// </summary>
        public override TOI UniqueTOI
        {
            // The TOI is not stored on its own; it is rebuilt from the UniqueID string on every
            // read, so setting it raises UniqueID and then UniqueTOI.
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
            // An unset identifier reads as an empty string.
            get { return Properties.UniqueID.Get(string.Empty); }
            set
            {
                Properties.UniqueID.Set(value);
                RaisePropertyChanged("UniqueID");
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

        /// <summary>
        /// Входной сигнал, к которому привязан адрес
        /// </summary>
        public InputOutput LinkedIO
        {
            get { return _linkedIO; }
            set
            {
                _linkedIO = value;
                // Only LinkedIO is announced, although Description and ParentDeviceName are
                // derived from it.
                RaisePropertyChanged("LinkedIO");
            }
        }

        #endregion

        /// <summary>
        /// Объект свойств
        /// </summary>
        public InputOutputAddressingProperties Properties { get; private set; }
    }

    /// <summary>
    /// Each accessor indexes the wrapped object by its PropertyType key on every call and returns
    /// the property handle, not a cached value.
    /// </summary>
    public class InputOutputAddressingProperties
    {
        private readonly IObjectBase _object;

        public InputOutputAddressingProperties(IObjectBase objectBase)
        {
            _object = objectBase;
        }

        /// <summary>
        /// Строка уникальных идентификаторов объекта
        /// </summary>
        public IPropertyBase UniqueID { get { return _object[PropertyType.P_UNIQUE_ID]; } }

        /// <summary>
        /// Адрес, по которому входной сигнал адресуется в КП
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
