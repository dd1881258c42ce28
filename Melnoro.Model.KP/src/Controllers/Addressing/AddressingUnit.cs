using Grid;
using Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.Controllers.Addressing
{
    /// <summary>
    /// Адрес ЕИ в КП
    /// </summary>
    public abstract class AddressingUnit : Base
    {
        #region Parent object

        /// <summary>
        /// Контроллер, которому относится адрес
        /// </summary>
        public Controller Controller
        {
            get
            {
                // The address may sit directly under a controller or one level deeper, such as
                // under an addressing table; the parent is checked first, then the grandparent.
                Controller controller = Parent as Controller;
                if (controller != null)
                    return controller;
                // Returns null when neither level is a Controller; if Parent itself is null this
                // line throws.
                return Parent.Parent as Controller;
            }
        }

        #endregion

        /// <summary>
        /// CommonProperties is built from the same object the derived class wraps, so both views
        /// read and write the same stored properties.
        /// </summary>
        public AddressingUnit(Base parent, IObjectBase @object) : base(parent, @object)
        {
             CommonProperties = new AddressingUnitProperties(@object);
        }

        #region Свойства

        /// <summary>
        /// Идентификатор объекта в таблице адресации
        /// </summary>
        public virtual TOI UniqueTOI { get; set; }

        /// <summary>
        /// Inf-адрес, по которому объект адресуется в КП
        /// </summary>
        public virtual uint AddressObjInf { get; set; }

        /// <summary>
        /// Объект свойств
        /// </summary>
        public AddressingUnitProperties CommonProperties { get; private set; }

        #endregion
    }

    /// <summary>
    /// Thin view over the stored object: every call looks the property up again, so nothing is
    /// cached here.
    /// </summary>
    public class AddressingUnitProperties
    {
        private readonly IObjectBase _object;

        public AddressingUnitProperties(IObjectBase objectBase)
        {
            _object = objectBase;
        }

        /// <summary>
        /// Строка уникальных идентификаторов объекта
        /// </summary>
        public IPropertyBase UniqueID { get { return _object[PropertyType.P_UNIQUE_ID]; } }

        /// <summary>
        /// Адрес, по которому объект адресуется в КП
        /// </summary>
        public IPropertyBase AddressObjInf { get { return _object[PropertyType.P_INF_ADDRESS]; } }
    }
}
