namespace Melnoro.Channel.Direct.IEC
{
    /// <summary>
    /// Новое значение параметра, полученное в общем опросе
    /// </summary>
    public class ParameterChanged
    {
        public ParameterChanged(uint address, object value)
        {
            Address = address;
            Value = value;
        }

        /// <summary>
        /// Адрес параметра
        /// </summary>
        public uint Address { get; private set; }

        public object Value { get; private set; }
    }
}
