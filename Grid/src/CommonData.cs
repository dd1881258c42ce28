/*
 * Serializable data carriers for creating objects. ObjectPropertyInfo holds one property value
 * with an optional timestamp and quality. AddObjectInfo describes a new object by definition id,
 * with an optional parent, name and initial properties, and AddObjectInfoEx adds a coefficient and
 * link install and uninstall times. Every field is private, readonly and marked [DataMember], so
 * data contract serializers write and restore the fields directly while callers see only getters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Grid
{
    [Serializable]
    [DataContract]
    public struct ObjectPropertyInfo
    {
        /// <summary>
        /// The enum is kept as a plain integer so the contract stores a number; the Type getter
        /// casts it back to PropertyType.
        /// </summary>
        [DataMember]
        private readonly int _type;
        [DataMember]
        private readonly object _value;
        [DataMember]
        private readonly DateTime? _time;
        /// <summary>
        /// Null means the two-argument constructor was used and no quality was given; the
        /// four-argument constructor stores the Quality narrowed through short, and the getter
        /// converts back through short.
        /// </summary>
        [DataMember]
        private readonly int? _quality;

        public ObjectPropertyInfo(PropertyType type, object value)
        {
            _type = (int)type;
            _value = value;
            _time = null;
            _quality = null;
        }

        public ObjectPropertyInfo(PropertyType type, object value, DateTime time, Quality quality)
        {
            _type = (int)type;
            _value = value;
            _time = time;
            _quality = (short)quality;
        }

        public PropertyType Type { get { return (PropertyType)_type; } }
        public object Value { get { return _value; } }
        public DateTime? Time { get { return _time; } }
        public Quality? Quality { get { return _quality == null ? null : (Quality?)(short)_quality.Value; } }
    }

    [Serializable]
    [DataContract]
    public class AddObjectInfo
    {
        [DataMember]
        private readonly int? _parentId;
        [DataMember]
        private readonly int _definitionId;
        [DataMember]
        private readonly ObjectPropertyInfo[] _properties;
        [DataMember]
        private readonly string _name;

        public AddObjectInfo(int definitionId)
        {
            _parentId = null;
            _definitionId = definitionId;
            _properties = null;
            _name = null;
        }

        public AddObjectInfo(int definitionId, IEnumerable<ObjectPropertyInfo> properties)
        {
            _parentId = null;
            _definitionId = definitionId;
            // The sequence is copied into a new array once, so later changes to a lazy or mutable
            // source do not reach this object; a null sequence stays null rather than becoming an
            // empty array.
            _properties = properties != null ? properties.ToArray() : null;
            _name = null;
        }

        /// <summary>
        /// The two-int overload takes the parent first, whereas in the one-int overload the single
        /// int is the definition id.
        /// </summary>
        public AddObjectInfo(int parentId, int definitionId)
        {
            _parentId = parentId;
            _definitionId = definitionId;
            _properties = null;
            _name = null;
        }

        public AddObjectInfo(int parentId, int definitionId, IEnumerable<ObjectPropertyInfo> properties)
        {
            _parentId = parentId;
            _definitionId = definitionId;
            _properties = properties != null ? properties.ToArray() : null;
            _name = null;
        }

        public AddObjectInfo(int parentId, int definitionId, string name, IEnumerable<ObjectPropertyInfo> properties)
        {
            _parentId = parentId;
            _definitionId = definitionId;
            _properties = properties != null ? properties.ToArray() : null;
            _name = name;
        }

        public int? ParentId { get { return _parentId; } }
        public int DefinitionId { get { return _definitionId; } }
        public string Name { get { return _name; } }
        public ObjectPropertyInfo[] Properties { get { return _properties; } }
    }

    [Serializable]
    [DataContract]
    public class AddObjectInfoEx : AddObjectInfo
    {
        [DataMember]
        private readonly double _coef;
        [DataMember]
        private readonly DateTime? _linkTimeInstall;
        [DataMember]
        private readonly DateTime? _linkTimeUninstall;

        /// <summary>
        /// Always goes through the parent-plus-name base constructor, so ParentId is always set for
        /// this type.
        /// </summary>
        public AddObjectInfoEx(int parentId, int definitionId, string name, double coef,
            DateTime? timeInstall, DateTime? timeUninstall,
            IEnumerable<ObjectPropertyInfo> properties)
            : base(parentId, definitionId, name, properties)
        {
            _linkTimeInstall = timeInstall;
            _linkTimeUninstall = timeUninstall;
            _coef = coef;
        }

        public double Coef { get { return _coef; } }
        public DateTime? LinkTimeInstall { get { return _linkTimeInstall; } }
        public DateTime? LinkTimeUninstall { get { return _linkTimeUninstall; } }
    }
}
