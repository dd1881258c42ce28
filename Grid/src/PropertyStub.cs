/*
 * PropertyStub answers every read from its definition alone: value, ranges and descriptions come
 * from the definition's default value and ranges. Assignments to value, description, unit, ranges,
 * dirty flag, timestamp and quality are discarded, and both Set overloads do nothing. Members that
 * need a real owner, id or handle throw NotImplementedException. PropertyValue is a separate
 * immutable pair of a PropertyType and a value.
 */
namespace Grid
{
    using System;
    using System.Collections.Generic;
    using OPCBase;

    internal class PropertyStub : IPropertyBase, IPropertyBaseEvents
    {
        private readonly IPropertyDefinition _definition;

        public PropertyStub(IPropertyDefinition definition)
        {
            _definition = definition;
        }

        /// <summary>
        /// Id, Handle and Owner throw when read, so callers holding a stub must avoid them.
        /// </summary>
        public int Id
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The only member here that keeps what is assigned to it.
        /// </summary>
        public OPCBase.IProperty OpcProperty { get; set; }

        public int Handle
        {
            get { throw new NotImplementedException(); }
        }

        public IObjectBase Owner
        {
            get { throw new NotImplementedException(); }
        }

        public IPropertyDefinition Definition
        {
            get { return _definition; }
        }

        public bool Dirty
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Reads always return the definition's DefaultValue; since assignments are dropped, this
        /// class never raises Changed.
        /// </summary>
        public object Value
        {
            get { return _definition.DefaultValue; }
            set { }
        }

        public string ValueDescription
        {
            // Resolved through the extension, which passes the definition's ranges and default
            // value.
            get { return this.GetValueDescription(); }
            set { }
        }

        /// <summary>
        /// The unit name is appended only when the description parses as an int: default 5 with
        /// unit "V" gives "5 V", while "Open" or "2.5" is returned alone.
        /// </summary>
        public string ValueUnit
        {
            get
            {
                int numValue;
                var val = this.GetValueDescription();
                if (!int.TryParse(val, out numValue))
                    return val;
                return string.Format("{0} {1}", val, Definition.Unit == null ? string.Empty : Definition.Unit.Name);
            }
            set { }
        }

        public IEnumerable<IValueRange> Ranges
        {
            get { return _definition.Ranges; }
            set { }
        }


        public event EventHandler<PropertyBaseChangedEventArg> Changed;

        public event EventHandler<PropertyBaseCanChangedEventArg> CanChanged;

        public event EventHandler RangesChanged;

        public bool Assigned => true;

        /// <summary>
        /// Timestamp is the current clock time on each read and Quality is always Good; both ignore
        /// assignments.
        /// </summary>
        public DateTime Timestamp { get => DateTime.Now; set { } }

        public Quality Quality { get => Quality.Good; set { } }

        /// <summary>
        /// Both Set overloads ignore their value, timestamp and quality.
        /// </summary>
        public void Set(object value, DateTime? timestamp, Quality quality = Quality.LocalOverride)
        { }

        public void Set(object source, object value, DateTime? timestamp = null, Quality quality = Quality.LocalOverride) { }
    }

    /// <summary>
    /// Immutable pairing of a PropertyType with a value; nothing here checks that the value fits
    /// the type.
    /// </summary>
    public class PropertyValue
    {
        public readonly PropertyType Type;
        public readonly object Value;

        public PropertyValue(PropertyType type, object value)
        {
            Type = type;
            Value = value;
        }
    }
}
