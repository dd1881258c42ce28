namespace Melnoro.Model.Services.Oscillograms
{
    /// <summary>
    /// One discrete (status) channel line of the configuration file.
    /// </summary>
    public class ChannelD
    {
        /// <summary>
        /// Empty text fields with a normal state of false.
        /// </summary>
        public ChannelD()
        {
            Init(string.Empty, string.Empty, string.Empty, false);
        }

        public ChannelD(string name, string phase, string circuit, bool normalState)
        {
            Init(name, phase, circuit, normalState);
        }

        /// <summary>
        /// Overwrites all four fields.
        /// </summary>
        public void Init(string name, string phase, string circuit, bool normalState)
        {
            Name = name;
            Phase = phase;
            Circuit = circuit;
            NormalState = normalState;
        }

        /// <summary>
        /// Название дискретного канала.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Обозначение фазы дискретного канала.
        /// </summary>
        public string Phase { get; set; }

        /// <summary>
        /// Обозначение измерительной, контролируемой или регулируемой цепи,
        /// для которой применим дискретный сигнал. Необязательное поле.
        /// </summary>
        public string Circuit { get; set; }

        /// <summary>
        /// Обычное состояние дискретного канала.
        /// </summary>
        public bool NormalState { get; set; }
    }
}
