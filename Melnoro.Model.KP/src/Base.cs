using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Grid;
using Melnoro.Common.Maths;
using Melnoro.Dictionary;
using Melnoro.Model.KP.Objects.Properties;

namespace Melnoro.Model.KP
{
    /// <summary>
    /// Базовый класс для классов в пространстве имен <see cref="Melnoro.Model.KP"/>
    /// </summary>
    public abstract class Base : INotifyPropertyChanged
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Base"/>.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="object">The object.</param>
        protected Base(Base parent, IObjectBase @object)
        {
            // Parameters is created after SetObject. Nothing in SetObject uses it, but code run
            // from there must not either.
            Children = new ObservableCollection<Base>();
            Parent = parent;
            SetObject(@object);
            Parameters = new Dictionary<PropertyType, Parameter>();
        }

        /// <summary>
        /// Создает свойства и устанавливает объект
        /// </summary>
        /// <param name="object">Объект, устанавливаемый</param>
        protected void SetObject(IObjectBase @object)
        {
            // Skipping the same object avoids subscribing the handler twice. Both the old and new
            // object may be null or not a MelnoroObject, in which case nothing is subscribed.
            if (ReferenceEquals(Object, @object))
                return;
            Unsubscribe(Object);
            Object = @object;
            Subscribe(Object);
        }

        /// <summary>
        /// Создает данные для casket'а, для доступа к адресному пространству
        /// </summary>
        /// <param name="space">Адресное пространство</param>
        /// <param name="logic">Логика</param>
        /// <param name="folderDocs">Документы</param>
        protected void SetAddressSpace(IAddressSpace space, IRightLogic logic, string folderDocs)
        {
            // The casket is one shared instance, so this replaces the address space, logic and
            // documents folder for every model object at once.
            var sets = InstanceCasket.GetInstance();
            sets.AddressSpace = space;
            sets.Logic = logic;
            sets.FolderDocs = folderDocs;
        }

        /// <summary>
        /// Добавляет параметр
        /// </summary>
        /// <param name="objectBase">IObjectBase</param>
        /// <param name="propertyType">Тип свойства</param>
        public Parameter AddParameter(IObjectBase objectBase, PropertyType propertyType)
        {
            // A missing property returns null and nothing is cached, so a later GetParameter call
            // tries again.
            var propertyBase = objectBase == null ? null : objectBase[propertyType];
            if (propertyBase == null)
                return null;
            var parameter = new Parameter(this, propertyBase);
            // Dictionary.Add throws on a duplicate type, so parameters are meant to be created
            // through GetParameter, which looks up first.
            Parameters.Add(propertyType, parameter);
            return parameter;
        }

        /// <summary>
        /// Возвращает параметр
        /// </summary>
        /// <param name="propertyType">Тип свойства</param>
        /// <param name="type">Тип преобразования</param>
        public Parameter GetParameter(PropertyType propertyType, TypeTransformOfValue type = TypeTransformOfValue.Default)
        {
            Parameter res;
            // Cached per property type. The transform type is reapplied on every call, so the last
            // caller's choice stays on the shared parameter.
            var par = Parameters.TryGetValue(propertyType, out res) ? res : AddParameter(Object, propertyType);
            if (par != null)
                par.SetValueTransformType(type);
            return par;
        }

        /// <summary>
        /// Определяет наличие проблем в объекте
        /// </summary>
        public virtual bool HaveProblems
        {
            get
            {
                var melnoroObject = Object as MelnoroObject;
                return melnoroObject != null && melnoroObject.HaveProblems;
            }
        }

        /// <summary>
        /// Перемещает устройство
        /// </summary>
        /// <param name="source">перемещаемый объект</param>
        /// <returns>истина - перемещен, ложь - нет</returns>
        public virtual bool CanMove(Base source)
        {
            return false;
        }

        /// <summary>
        /// Может ли быть удален данный объект
        /// </summary>
        /// <returns>истина - может, ложь - нет</returns>
        public virtual bool CanDelete()
        {
            return false;
        }

        /// <summary>
        /// Удаляет объект
        /// </summary>
        public virtual void Remove()
        {
            // Children are removed first, working over a copy, since removing a child may change
            // this collection. The model link is dropped before the address-space object is
            // deleted.
            foreach (var child in Children.ToArray())
                child.Remove();
            this.RemoveFromParent();
            RemoveObject(Object);
        }

        /// <summary>
        /// Получить свойство по имени
        /// </summary>
        /// <param name="name">имя</param>
        /// <returns>свойство</returns>
        public IPropertyBase PropertyByName(string name)
        {
            return FindPropByName(Object, name);
        }

        /// <summary>
        /// Получить свойство по типу
        /// </summary>
        /// <param name="type">тип</param>
        /// <returns>свойство</returns>
        public IPropertyBase PropertyByType(PropertyType type)
        {
            return FindPropByType(Object, type);
        }

        /// <summary>
        /// Получить имена протокола по имени
        /// </summary>
        /// <param name="name">имя</param>
        /// <returns>свойства</returns>
        public IEnumerable<IPropertyBase> PropertiesByNameProtocol(string name)
        {
            return Object.FindPropertiesByNameProtocol(name, true);
        }

        /// <summary>
        /// Родитель объекта
        /// </summary>
        /// <value>The parent.</value>
        public Base Parent { get; internal set; }

        /// <summary>
        /// Объект адресного пространства
        /// </summary>
        /// <value>The object.</value>
        public IObjectBase Object { get; private set; }

        /// <summary>
        /// Список потомков
        /// </summary>
        /// <value>The children.</value>
        public ObservableCollection<Base> Children { get; private set; }

        /// <summary>
        /// Описание объекта адресного пространства
        /// </summary>
        public virtual string Description
        {
            get
            {
                return DescriptionProp.Get(string.Empty);
            }

            set
            {
                DescriptionProp.Set(value);
                RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// Свойство описания устройства
        /// </summary>
        protected IPropertyBase DescriptionProp
        {
            get { return Object[MelnoroDefinitionsProperties.Comment]; }
        }

        /// <summary>
        /// Свойство наименования
        /// </summary>
        protected IPropertyBase NameProp
        {
            get { return Object[PropertyType.Name]; }
        }

        /// <summary>
        /// Имя устройства
        /// </summary>
        /// <value>The name.</value>
        public virtual string Name
        {
            get
            {
                return Object.Name;
            }
            set
            {
                // Renaming also overwrites the description with the same text. Device overrides
                // Name and does not do this.
                Object.Name = value;
                Description = value;
                RaiseChangeName();
            }
        }

        /// <summary>
        /// Показываемое имя устройства
        /// </summary>
        /// <value>Показываемое имя устройства</value>
        public virtual string NameView
        {
            get
            {
                return Name;
            }

            set
            {
                Name = value;
            }
        }

        /// <summary>
        /// Number устройства
        /// </summary>
        /// <value>The Number устройства.</value>
        public int Number
        {
            get
            {
                return Object.GetNumber(1);
            }

            set
            {
                Object.SetNumber(value);
            }
        }

        /// <summary>
        /// GUID объекта
        /// </summary>
        public Guid GUID
        {
            get
            {
                return Object.GetGuidProperty();
            }
            set
            {
                Object.Set(MelnoroDefinitionsProperties.GUID, value.ToString());
            }
        }

        private IPropertyBase this[PropertyType type]
        {
            get { return PropertyByType(type); }
        }

        /// <summary>
        /// Параметры
        /// </summary>
        public Dictionary<PropertyType, Parameter> Parameters { get; private set; }

        protected void RegistrateSimple<T>(T item) where T : Base
        {
            if (item == null)
                return;
            // Keeps at most one child of type T. Other children of that type are removed, and the
            // item is added only when no child of type T existed before.
            var olds = Children.OfType<T>().ToArray();
            foreach (var child in olds.Where(child => !ReferenceEquals(child, item)))
                Children.Remove(child);
            if (!olds.Any())
                Children.Add(item);
        }

        protected internal virtual void RemoveChild(Base model)
        {
            Children.Remove(model);
        }

        /// <summary>
        /// Поиск свойства по имени протокола NAME
        /// </summary>
        /// <param name="node">Где ищем</param>
        /// <param name="name">Имя свойства из NAME</param>
        /// <returns>Найденое свойство</returns>
        protected IPropertyBase FindPropByName(IObjectBase node, string name)
        {
            // Searches properties tagged with protocol "NAME", first on this node and then
            // depth-first through composition links. The first match wins.
            var res = node.Properties.FirstOrDefault(
                p =>
                p.Definition.ProtocolSpecifications.Any(
                    spec => spec.Protocol == "NAME" && spec.Specification == name));
            if (res != null)
                return res;
            
            foreach (var link in node.Links.Where(link => link.Relation == Relation.Composition))
            {
                res = FindPropByName(link.To, name);
                if (res != null)
                    break;
            }
            return res;
        }

        /// <summary>
        /// Поиск свойства по типу
        /// </summary>
        /// <param name="node">Где ищем</param>
        /// <param name="type">Тип PropertyType</param>
        /// <returns>Найденое свойство</returns>
        protected IPropertyBase FindPropByType(IObjectBase node, PropertyType type)
        {
            return node[type];
        }

        public IAddressSpace AddressSpace
        {
            // Every model object reads the shared casket, so nothing here works until
            // SetAddressSpace has run.
            get { return InstanceCasket.GetInstance().AddressSpace; }
        }

        public IRightLogic RightLogicObject
        {
            get { return InstanceCasket.GetInstance().Logic; }
        }

        protected IObjectBase Templates()
        {
            return AddressSpace.MelnoroTemplates();
        }

        protected void RestoreName(IObjectBase @object)
        {
            @object.Name = RightLogicObject.NameObject(@object);
        }

        protected internal void RemoveObject(IObjectBase node)
        {
            AddressSpace.RemoveObject(node);
        }

        protected void RemoveLink(ILinkBase link)
        {
            AddressSpace.RemoveLink(link);
        }

        protected internal IObjectBase CreateObject(IObjectBase owner, int definitionId)
        {
            var desc = AddressSpace.Dictionary.GetObjectByID(definitionId);
            if (desc == null)
                return null;
            // -1 is passed as the position, in contrast to the explicit 1-based position used for
            // centre objects. Returns null when the definition id is unknown.
            return RightLogicObject.AddObject(owner, desc, -1);
        }

        protected internal IObjectBase CreateObject(IObjectBase owner, IObjectDefinition objectDefinition)
        {
            return RightLogicObject.AddObject(owner, objectDefinition, -1);
        }

        protected void AddLink(IObjectBase parent, IObjectBase child, Relation relation)
        {
            RightLogicObject.AddLink(parent, child, relation);
        }

        /// <summary>
        /// Событие об измение свойства
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Вызывает событие об измением свойства
        /// </summary>
        /// <param name="name">имя объекта</param>
        protected internal void RaisePropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        private void OnObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the object's HaveProblems change is forwarded, so bindings to HaveProblems on
            // the model update.
            if (e.PropertyName == "HaveProblems")
                RaisePropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Подпись на изменение параметров
        /// </summary>
        protected void Subscribe(IObjectBase @object)
        {
            var obj = @object as MelnoroObject;
            if (obj == null)
                return;
            obj.PropertyChanged += OnObjectPropertyChanged;
        }

        protected void Unsubscribe(IObjectBase @object)
        {
            var obj = @object as MelnoroObject;
            if (obj == null)
                return;
            obj.PropertyChanged -= OnObjectPropertyChanged;
        }

        protected void RaiseChangeName()
        {
            // All name-derived properties are raised, because each is computed from Name.
            RaisePropertyChanged("Name");
            RaisePropertyChanged("NameType");
            RaisePropertyChanged("NameView");
            RaisePropertyChanged("NameWithType");
        }
    }
}
