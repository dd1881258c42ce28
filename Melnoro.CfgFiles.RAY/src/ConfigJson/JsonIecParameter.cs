/*
 * Models named configuration parameters, keyed by an integer Id, that render themselves as single
 * JSON "name":value pairs. The base class quotes the value, while the integer, unsigned and double
 * subclasses write it unquoted. Equality and hashing use only Id, so in sets or dictionary keys,
 * parameters with the same Id count as duplicates whatever their name or value.
 */
using System;
using System.Globalization;

namespace Melnoro.CfgFiles.RAY.ConfigJson
{
    public class JsonIecParameter : IEquatable<JsonIecParameter>
    {
        protected const string ParamWithQuotesFormat = "\"{0}\":\"{1}\"";

        protected const string ParamWithoutQuotesFormat = "\"{0}\":{1}";

        protected const string ParamDoubleFormat = "R";

        internal const char ParamDelimeter = ',';

        internal const char ParamDelimeterNext = '\n';

        internal const char ParamDelimeterValue = ':';

        public JsonIecParameter(int id, string name, object value)
        {
            Id = id;
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Quotes the value's ToString output, so a string abc named mode gives "mode":"abc".
        /// </summary>
        public virtual string GetPairNameValue()
        {
            return String.Format(ParamWithQuotesFormat, Name, Value);
        }

        public bool Equals(JsonIecParameter other)
        {
            if (ReferenceEquals(this, other))
    			return true;
    		if (this == null || other == null)
    			return false;

    		return Id == other.Id;
        }

        /// <summary>
        /// Objects that are not a JsonIecParameter fall back to reference equality, so they never
        /// equal a parameter.
        /// </summary>
        public override bool Equals(object obj)
        {
            var jsonIec = obj as JsonIecParameter;
            if (jsonIec == null)
                return base.Equals(obj);
            return Equals(jsonIec);
        }

        public override int GetHashCode()
        {
            return Id;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }

    public class JsonStringParameter : JsonIecParameter
    {
        /// <summary>
        /// The hiding Value keeps the string typed. The base Value, set by the base constructor,
        /// holds the same string for the inherited quoted GetPairNameValue.
        /// </summary>
        public JsonStringParameter(int id, string name, string value) : base(id, name, value)
        {
            Value = value;
        }

        public new string Value { get; private set; }
    }

    public class JsonIntegerParameter : JsonIecParameter
    {
        public JsonIntegerParameter(int id, string name, int value) : base(id, name, value)
        {
            Value = value;
        }

        /// <summary>
        /// Inside the subclass, Value binds to the hiding int property, so 42 named n gives "n":42.
        /// </summary>
        public override string GetPairNameValue()
        {
            return String.Format(ParamWithoutQuotesFormat, Name, Value);
        }

        public new int Value { get; private set; }
    }

    public class JsonUIntegerParameter : JsonIecParameter
    {
        public JsonUIntegerParameter(int id, string name, uint value) : base(id, name, value)
        {
            Value = value;
        }

        public override string GetPairNameValue()
        {
            return String.Format(ParamWithoutQuotesFormat, Name, Value);
        }

        public new uint Value { get; private set; }
    }

    public class JsonDoubleParameter : JsonIecParameter
    {
        public JsonDoubleParameter(int id, string name, double value) : base(id, name, value) 
        {
            Value = value;
        }

        /// <summary>
        /// Uses six fixed decimals and the invariant culture, so the separator is a dot; 1.5
        /// becomes 1.500000, and digits beyond the sixth are rounded.
        /// </summary>
        public override string GetPairNameValue()
        {
            return String.Format(ParamWithoutQuotesFormat, Name, Value.ToString("F6", CultureInfo.InvariantCulture));
        }

        public new double Value { get; private set; }
    }
}
