// Stand-in for the lib60870 fork's parameter values (ParamVariant, PVType, StringZ, ParamVariantWithDateTime):
// a typed value as the controller's parameters carry it, written from the calls of the tree.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using lib60870.CS101;

namespace lib60870
{
    /// <summary>Type of the value a <see cref="ParamVariant"/> holds.</summary>
    public enum PVType
    {
        None = 0,
        Bool,
        Byte,
        Int16,
        UInt16,
        Int32,
        UInt32,
        Float,
        Double,
        StringZ,
        Bytes,
        // The fork's types of values in the controller's configuration files: kept apart from the types above.
        Int,
        UInt,
        Unsigned,
        Unsigned2Byte,
    }

    /// <summary>A zero-terminated string parameter.</summary>
    public class StringZ
    {
        public StringZ(string value)
        {
            Value = value ?? string.Empty;
        }

        public string Value { get; }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>A parameter value of one of the <see cref="PVType"/> types.</summary>
    public class ParamVariant
    {
        /// <summary>Texts are coded in the controller's code page.</summary>
        public static readonly Encoding TextEncoding = Encoding.GetEncoding(1251);

        public ParamVariant()
        {
        }

        public ParamVariant(ParamVariant other)
        {
            if (other != null)
            {
                Type = other.Type;
                Value = other.Value;
                _iecType = other._iecType;
            }
        }

        public PVType Type { get; private set; }

        public object Value { get; private set; }

        public void SetValue(bool value) { Set(PVType.Bool, value); }
        public void SetValue(byte value) { Set(PVType.Byte, value); }
        public void SetValue(short value) { Set(PVType.Int16, value); }
        public void SetValue(ushort value) { Set(PVType.UInt16, value); }
        public void SetValue(int value) { Set(PVType.Int32, value); }
        public void SetValue(uint value) { Set(PVType.UInt32, value); }
        public void SetValue(float value) { Set(PVType.Float, value); }
        public void SetValue(double value) { Set(PVType.Double, value); }
        public void SetValue(StringZ value) { Set(PVType.StringZ, value?.Value ?? string.Empty); }
        public void SetValue(string value) { Set(PVType.StringZ, value ?? string.Empty); }
        public void SetValue(byte[] value) { Set(PVType.Bytes, value ?? new byte[0]); }

        /// <summary>A value stored under the given IEC type (a record of iecsets.bin): IecType gives that type back.</summary>
        public void SetValue(object value, TypeID iecType)
        {
            if (value is float f) SetValue(f);
            else if (value is uint u) SetValue(u);
            else if (value is int i) SetValue(i);
            else Set(PVType.None, value);
            _iecType = iecType;
        }

        private TypeID? _iecType;

        private void Set(PVType type, object value)
        {
            Type = type;
            Value = value;
            _iecType = null;
        }

        /// <summary>The IEC type that carries a value of this type on the wire.</summary>
        public TypeID IecType
        {
            get
            {
                if (_iecType.HasValue) return _iecType.Value;
                switch (Type)
                {
                    case PVType.Bool: return TypeID.M_SP_NA_1;
                    case PVType.Byte:
                    case PVType.Int16:
                    case PVType.UInt16: return TypeID.M_ME_NB_1;
                    case PVType.Int32:
                    case PVType.UInt32: return TypeID.M_BO_NA_1;
                    case PVType.Float:
                    case PVType.Double: return TypeID.M_ME_NC_1;
                    case PVType.StringZ:
                    case PVType.Bytes: return TypeID.P_AC_NA_1;
                    default: return 0;
                }
            }
        }

        public int ToInt() { return unchecked((int)Convert.ToInt64(Numeric(), CultureInfo.InvariantCulture)); }
        public uint ToUInt() { return unchecked((uint)Convert.ToInt64(Numeric(), CultureInfo.InvariantCulture)); }
        public bool ToBool() { return Convert.ToBoolean(Numeric(), CultureInfo.InvariantCulture); }
        public double ToDouble() { return Convert.ToDouble(Numeric(), CultureInfo.InvariantCulture); }

        private object Numeric()
        {
            if (Value == null) return 0;
            if (Value is string s) return s.Length == 0 ? (object)0 : long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? (object)n : s;
            if (Value is byte[] b) return b.Length == 0 ? 0 : (object)b[0];
            return Value;
        }

        /// <summary>The value's bytes, low byte first, as in the controller's files; a string without its zero.</summary>
        public byte[] ToBytes()
        {
            switch (Type)
            {
                case PVType.Bool: return new[] { (byte)((bool)Value ? 1 : 0) };
                case PVType.Byte: return new[] { (byte)Value };
                case PVType.Int16: return BitConverter.GetBytes((short)Value);
                case PVType.UInt16: return BitConverter.GetBytes((ushort)Value);
                case PVType.Int32: return BitConverter.GetBytes((int)Value);
                case PVType.UInt32: return BitConverter.GetBytes((uint)Value);
                case PVType.Float: return BitConverter.GetBytes((float)Value);
                case PVType.Double: return BitConverter.GetBytes((double)Value);
                case PVType.StringZ: return TextEncoding.GetBytes((string)Value);
                case PVType.Bytes: return ((byte[])Value).ToArray();
                default: return new byte[0];
            }
        }

        /// <summary>The value's bytes (<see cref="ToBytes"/>) as hexadecimal digits, two a byte.</summary>
        public string ToHexString()
        {
            return string.Concat(ToBytes().Select(b => b.ToString("X2")));
        }

        /// <summary>The bits of <paramref name="value"/> under <paramref name="mask"/>, shifted down to bit 0.</summary>
        public static ParamVariant ByMask(ParamVariant value, uint mask)
        {
            var result = new ParamVariant();
            if (value == null || mask == 0)
            {
                result.SetValue(0u);
                return result;
            }
            uint raw = value.ToUInt() & mask;
            uint m = mask;
            while ((m & 1) == 0)
            {
                m >>= 1;
                raw >>= 1;
            }
            result.SetValue(raw);
            return result;
        }

        public override string ToString()
        {
            switch (Type)
            {
                case PVType.None: return string.Empty;
                case PVType.Bool: return (bool)Value ? "1" : "0";
                case PVType.Float: return ((float)Value).ToString(CultureInfo.InvariantCulture);
                case PVType.Double: return ((double)Value).ToString(CultureInfo.InvariantCulture);
                case PVType.Bytes: return BitConverter.ToString((byte[])Value);
                default: return Convert.ToString(Value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Bits of two values of one address (parts of a word under different masks) put together; null when
        /// either is not an integer.</summary>
        public static ParamVariant operator |(ParamVariant a, ParamVariant b)
        {
            if (a == null) return b;
            if (b == null) return a;
            if (!IsInteger(a.Type) || !IsInteger(b.Type)) return null;
            var result = new ParamVariant();
            uint bits = a.ToUInt() | b.ToUInt();
            switch (a.Type)
            {
                case PVType.Bool: result.SetValue(bits != 0); break;
                case PVType.Byte: result.SetValue((byte)bits); break;
                case PVType.Int16: result.SetValue(unchecked((short)bits)); break;
                case PVType.UInt16: result.SetValue((ushort)bits); break;
                case PVType.Int32: result.SetValue(unchecked((int)bits)); break;
                default: result.SetValue(bits); break;
            }
            return result;
        }

        private static bool IsInteger(PVType t)
        {
            return t >= PVType.Bool && t <= PVType.UInt32;
        }

        public static explicit operator bool(ParamVariant p) { return p.ToBool(); }
        public static explicit operator short(ParamVariant p) { return unchecked((short)Convert.ToInt64(p.Numeric(), CultureInfo.InvariantCulture)); }
        public static explicit operator ushort(ParamVariant p) { return unchecked((ushort)Convert.ToInt64(p.Numeric(), CultureInfo.InvariantCulture)); }
        public static explicit operator int(ParamVariant p) { return unchecked((int)Convert.ToInt64(p.Numeric(), CultureInfo.InvariantCulture)); }
        public static explicit operator uint(ParamVariant p) { return p.ToUInt(); }
        public static explicit operator float(ParamVariant p) { return Convert.ToSingle(p.Numeric(), CultureInfo.InvariantCulture); }
    }

    /// <summary>A value read with its time tag.</summary>
    public class ParamVariantWithDateTime : ParamVariant
    {
        public ParamVariantWithDateTime(ParamVariant value, DateTime timestamp) : base(value)
        {
            Timestamp = timestamp;
        }

        public DateTime Timestamp { get; }
    }
}
