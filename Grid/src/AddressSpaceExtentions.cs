namespace Grid
{
	#region Using Directives

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Threading;
	using Commands;
	using OPCBase;

	#endregion

	/// <summary>
	/// Extension helpers for IAddressSpace. Most of them look up definitions by ID in
	/// addressSpace.Dictionary.
	/// </summary>
	public static class AddressSpaceExtentions
	{
		/// <summary>
		/// Returns the first root whose definition ID matches. Only when none exists and create is
		/// true is a new root added, through AddObject with a null owner. An unknown ID then yields
		/// null.
		/// </summary>
		public static IObjectBase Root(this IAddressSpace addressSpace, int definitionId, bool create = false)
		{
            var result = addressSpace.Roots.FirstOrDefault(r => r.Definition.ID == definitionId);
            if (result == null && create)
            {
                return addressSpace.AddObject(null, definitionId);
            }

            return result;
		}

        public static IObjectBase Root(this IAddressSpace addressSpace, ObjectConsts type, bool create = false)
        {
            return addressSpace.Root((int)type, create);
        }

        /// <summary>
        /// A null address space or endpoint returns null without throwing. The relation used is the
        /// first one in from.Definition.Relations whose target definition is the same reference as
        /// to.Definition.
        /// </summary>
        public static ILinkBase AddLink(this IAddressSpace addressSpace, IObjectBase from, IObjectBase to)
        {
            if (addressSpace == null || from == null || to == null)
                return null;
            IObjectRelation defRelation = from.Definition.Relations.FirstOrDefault(r => r.Object == to.Definition);
            // When the definitions have no relation between them, EAddressSpace is thrown.
            if (defRelation == null)
                throw new EAddressSpace("Тип связи по умолчанию не найден");
            return addressSpace.AddLink(from, to, defRelation.Type);
        }

        /// <summary>
        /// Same lookup as AddLink, but the link also carries installDate.
        /// </summary>
        public static ILinkBase AddLink2(this IAddressSpace addressSpace, IObjectBase from, IObjectBase to, DateTime installDate)
        {
            if (addressSpace == null || from == null || to == null)
                return null;
            IObjectRelation defRelation = from.Definition.Relations.FirstOrDefault(r => r.Object == to.Definition);
            if (defRelation == null)
                throw new EAddressSpace("Тип связи по умолчанию не найден");
            return addressSpace.AddLink2(from, to, defRelation.Type, installDate);
        }


		/// <summary>
		/// An unknown definition ID returns null, not an exception.
		/// </summary>
		public static IObjectBase AddObject(this IAddressSpace addressSpace, IObjectBase owner, int objectDefinitionId)
		{
			IObjectDefinition definition = addressSpace.Dictionary.GetObjectByID(objectDefinitionId);
			if (definition == null)
				return null;

			return addressSpace.AddObject(owner, definition);
		}

		public static IObjectBase AddObject( this IAddressSpace addressSpace, IObjectBase owner, ObjectConsts objectDefinitionId )
		{
			return addressSpace.AddObject( owner, (int)objectDefinitionId );
		}

		/// <summary>
		/// Creates the object, then replaces only its first incoming link when that link's relation
		/// differs from the requested one.
		/// </summary>
		public static IObjectBase AddObject(this IAddressSpace addressSpace, IObjectBase owner, int objectDefinitionId, Relation relation)
		{
			if (addressSpace == null)
				return null;
			IObjectDefinition definition = addressSpace.Dictionary.GetObjectByID(objectDefinitionId);
			if (definition == null)
				return null;
			IObjectBase result = addressSpace.AddObject(owner, definition);
			// With no incoming links there is nothing to replace, and the object is returned as
			// created.
			if (result == null || !result.IncomingLinks.Any())
				return result;
			ILinkBase link = result.IncomingLinks.First();
			if (link.Relation == relation)
				return result;

			// The new link is added before the old one is removed, so the object keeps an incoming
			// link between the two steps.
			addressSpace.AddLink(owner, result, relation);
			addressSpace.RemoveLink(link);
			return result;
		}

        public static IObjectBase AddObjectClone(this IAddressSpace addressSpace, IObjectBase owner, IObjectBase @object)
        {
            IObjectBase newObject = addressSpace.AddObject(owner, @object.Definition);
            foreach (IPropertyBase property in @object.Properties.Where(property => property.Definition.AllowSetAndCopyPropertyValue()))
            {
                newObject.Set<object>(property.Definition.Type, property.Value, property.Timestamp, property.Quality);
            }
            return newObject;
        }

        /// <summary>
        /// Возвращает все объекты в адресном пространстве по определению объекта
        /// </summary>
        /// <param name="addressSpace">Адресное пространство</param>
        /// <param name="id">ID определения типа объекта с константного набора</param>
        public static IEnumerable<IObjectBase> ObjectsByDefinitionId(this IAddressSpace addressSpace, ObjectConsts id)
        {
            return addressSpace.ObjectsByDefinitionId((int)id);
        }

        /// <summary>
        /// Функция позволяет создать копию заданного объекта.
        /// </summary>
        /// <param name="addressSpace"> Адресное простарнство</param>
        /// <param name="object"> Объект прототип</param>
        /// <returns></returns>
        public static IObjectBase CreateObjectClone(this IAddressSpace addressSpace, IObjectBase @object)
        {
            // Unlike AddObjectClone, this uses CreateObjectInstance with no owner. Copied values
            // get a null timestamp and Good | LocalOverride quality.
            if (@object == null)
                return null;
            var result = addressSpace.CreateObjectInstance(@object.Definition);

            foreach (var property in @object.Properties)
            {
                if(property.Definition.AllowSetAndCopyPropertyValue())
                    result.Set<object>(property.Definition.Type, property.Value, null, Quality.Good | Quality.LocalOverride);
            }
            return result;
        }

        /// <summary>
        /// Функция позволяет создать объект заданного типа и вернуть созданный объект
        /// </summary>
        /// <param name="addressSpace">Адресное пространство</param>
        /// <param name="definitionId"> ID определения типа объекта</param>
        /// <returns>Вновь созданный объект</returns>
        public static IObjectBase CreateObjectInstance(this IAddressSpace addressSpace, int definitionId)
        {
            // An unknown ID throws here, while AddObject returns null for the same case.
            IObjectDefinition definition = addressSpace.Dictionary.GetObjectByID(definitionId);
            if (definition == null)
                throw new ArgumentException(string.Format("В справочнике не найдно определения типа объекта с идентификатором {0}", definitionId));
            return addressSpace.CreateObjectInstance(definition);
        }

        /// <summary>
        /// Функция для нормалзованного преобразования значения.
        /// </summary>
        /// <typeparam name="T">Тип значения результата</typeparam>
        /// <param name="value">Преобразуемое значение</param>
        /// <returns></returns>
        public static T GetTypedValue<T>(this object value, T defValue = default(T))
        {
            // A null value gives defValue. Otherwise conversion failures propagate from
            // Convert.ChangeType or Guid.Parse.
            if (value == null)
                return defValue;
            var t = typeof(T);
            // Convert.ChangeType cannot target Nullable<T>, so the underlying type is used. For
            // example, "42" to int? gives 42.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof (Nullable<>))
            {
                t = Nullable.GetUnderlyingType(typeof (T));
            }
            // Guid is not IConvertible, so it is parsed from the value's text instead.
            if( t == typeof(Guid))return (T) (object) Guid.Parse(value.ToString());
            return (T) Convert.ChangeType(value, t);
        }
        /// <summary>
        /// Функция для преоборазования значения указанного свойства к нужному типу.
        /// </summary>
        /// <typeparam name="T"> Тип значения результата</typeparam>
        /// <param name="props"> Список интерфейсов свойств.</param>
        /// <param name="propDefId">Идентификатор типа свойства</param>
        /// <param name="defValue">Значение по умолчанию, возвращается если свойство не найдено</param>
        /// <returns></returns>
        public static T GetPropertyValue<T>(this IEnumerable<IPropertyBase> props, PropertyType propDefId, T defValue = default(T))
        {
            // Takes the first property with the given type and converts its value through
            // GetTypedValue.
            return (props.FirstOrDefault(p => p.Definition.Type == propDefId)?.Value).GetTypedValue(defValue);
        }

        /// <summary>
        /// Функция ля создания объекта команды по её типу
        /// </summary>
        /// <param name="addressSpace">Адресное пространство</param>
        /// <param name="commandType">Тип команды</param>
        /// <returns>Созданный объект</returns>
        public static IObjectBase CreateCommandDataInstance(this IAddressSpace addressSpace, CommandType commandType)
        {
            // The numeric value of commandType must be an object definition ID, or
            // CreateObjectInstance throws ArgumentException.
            return addressSpace.CreateObjectInstance((int) commandType);
        }

        public static void RemoveLink(this IAddressSpace addressSpace, IObjectBase from, IObjectBase to)
        {
            // Removes every outgoing link from from to to, whatever its relation. ToList snapshots
            // the links because removal changes from.Links while it is being enumerated.
            foreach (var link in from.Links.Where(l => l.To == to).ToList())
                addressSpace.RemoveLink(link);
        }

        public static void RemoveLink2(this IAddressSpace addressSpace, IObjectBase from, IObjectBase to, DateTime deleteTime)
        {
            // Same snapshot reason as RemoveLink. Each link is removed with deleteTime.
            foreach (var link in from.Links.Where(l => l.To == to).ToList())
                addressSpace.RemoveLink2(link, deleteTime);
        }

        /// <summary>
        /// Joins the names of all parents with dots, root first. For example, root "A" with child
        /// "B" gives "A.B". A null object gives an empty string.
        /// </summary>
        public static string FullName(this IObjectBase @object)
        {
            if (@object == null)
                return string.Empty;

            var parent = @object.Parent();
            if (parent == null)
                return @object.Name;
            return parent.FullName() + "." + @object.Name;
        }

        public static void Clear(this IAddressSpace addressSpace)
        {
            // Roots is snapshotted because RemoveObject changes it during the loop.
            foreach (var root in addressSpace.Roots.ToList())
            {
                addressSpace.RemoveObject(root);
            }
        }

    }

    #region Class: InsertObjectsNotifier

    /// <summary>
    /// Brackets a batch of inserts with BeginInsertObjects and EndInsertObjects. It does nothing
    /// when the space does not implement IAddressSpaceInternals. Use it in a using block.
    /// </summary>
    public class InsertObjectsNotifier: IDisposable
	{
		#region Fields
		
		private IAddressSpaceInternals _addressSpace;
		
        #endregion

		#region C-tors
		
        public InsertObjectsNotifier(IAddressSpace addressSpace)
		{
			_addressSpace = addressSpace as IAddressSpaceInternals;

			if (_addressSpace != null)
				_addressSpace.BeginInsertObjects();
		}

		/// <summary>
		/// Calls Dispose so that EndInsertObjects still runs for an instance that was never
		/// disposed.
		/// </summary>
		~InsertObjectsNotifier()
		{
			Dispose();
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			// Atomically takes the field and sets it to null, so EndInsertObjects runs at most
			// once across repeated Dispose calls or the finalizer.
			var addressSpace = Interlocked.CompareExchange(ref _addressSpace, null, _addressSpace);
			if (addressSpace != null)
				addressSpace.EndInsertObjects();

			GC.SuppressFinalize(this);
		}

		#endregion
	}
	#endregion

	#region Class AddResultInfo

    /// <summary>
    /// Serializable result of an add operation. default(AddResultInfo) has Id 0 and a null
    /// ParentId.
    /// </summary>
    [Serializable]
    [DataContract]
    public struct AddResultInfo
	{
        [DataMember]
		private readonly int _id;

        [DataMember]
		private readonly AddResult _result;

        [DataMember]
        private readonly int? _parentId;

        [DataMember]
        private readonly int _definitionId;
 
        public AddResultInfo(int? parentId, int definitionId, int id, AddResult result)
		{
            _parentId = parentId;
            _definitionId = definitionId;
            _id = id;
			_result = result;
		}

        /// <summary>
        /// Id is set to -1 when no object ID is known.
        /// </summary>
        public AddResultInfo(int? parentId, int definitionId, AddResult result)
        {
            _parentId = parentId;
            _definitionId = definitionId;
            _id = -1;
            _result = result;
        }

        /// <summary>
        /// Возвращает идентификатор родительского объекта
        /// </summary>
        public int? ParentId
        {
            get { return _parentId; }
        }
        /// <summary>
        /// Возвращает идентификатор определения создаваемого объекта
        /// </summary>
        public int DefinitionId
        {
            get { return _definitionId; }
        }
        public int Id
		{
			get { return _id; }
		}

		public AddResult Result
		{
			get { return _result; }
		}
	}

	#endregion

    public static class IEnumerableExtensions
    {
        /// <summary>
        /// A null or empty sequence gives true. Any() starts enumerating a lazy sequence.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }
    }

    public static class DictionaryExtentions
    {
        /// <summary>
        /// True when the definition carries any of the listed input, output or channel-reference
        /// tags.
        /// </summary>
        public static bool IsMeasurmentChannel(this IObjectDefinition Object)
        {
            return Object.Tags.Any((tag =>
                                        {
                                            switch (tag.ID)
                                            {
                                                case TagID.AnalogInput:
                                                case TagID.IntergalInput:
                                                case TagID.CountedInput:
                                                case TagID.IUDiscreteInput:
                                                case TagID.IUAnalogInput:
                                                case TagID.DiscreteInput:
                                                case TagID.IUDiscreteOutput:
                                                case TagID.DiscreteOutput:
                                                case TagID.ChannelGroupReference:
                                                case TagID.ChannelReference:
                                                    return true;
                                            }
                                            return false;
                                        }));
        }

        /// <summary>
        /// Compares the definition ID with the constant's numeric value.
        /// </summary>
        public static bool Is(this IObjectDefinition obj, ObjectConsts type)
        {
            return obj.ID == (int)type;
        }

        /// <summary>
        /// A definition with a profile tag that is also a measurement channel is not treated as a
        /// profile.
        /// </summary>
        public static bool IsProfile(this IObjectDefinition Object)
        {
            return Object.Tags.Any(tag => tag.ID == TagID.IUAnalogInputProfile || tag.ID == TagID.IUDiscreteInputProfile)
                && !Object.IsMeasurmentChannel();
        }
    }
}
