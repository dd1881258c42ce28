using System;

namespace OPCBase
{
    /// <summary>
    /// Quality of a property value as an OPC DA code: the top two bits (mask 0xC0) give Bad (0x00),
    /// Uncertain (0x40) or Good (0xC0); QualityType holds the same codes.
    /// </summary>
    public class PropertyQuality : IQuality
    {
        private const short StatusMask = 0xC0;
        private short _value;

        public PropertyQuality(short value)
        {
            _value = value;
        }

        public PropertyQuality(QualityType type) : this((short)type)
        {
        }

        public short Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                    return;
                short old = _value;
                _value = value;
                QualityChanged?.Invoke(this, new QualityChangeArg(this, old));
            }
        }

        public QualityType Type
        {
            get { return (QualityType)_value; }
            set { Value = (short)value; }
        }

        public bool Good
        {
            get { return (_value & StatusMask) == (short)QualityType.Good; }
        }

        public bool Bad
        {
            get { return !NA && (_value & StatusMask) == (short)QualityType.Bad; }
        }

        public bool NA
        {
            get { return _value == (short)QualityType.NA || _value == (short)QualityType.NA1; }
        }

        public bool Uncertain
        {
            get { return (_value & StatusMask) == (short)QualityType.Uncertain; }
        }

        public event EventHandler<QualityChangeArg> QualityChanged;

        public void SilentSet(QualityType type)
        {
            _value = (short)type;
        }

        public override string ToString()
        {
            return Type.ToString();
        }
    }
}
