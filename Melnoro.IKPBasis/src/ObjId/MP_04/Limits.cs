namespace Melnoro.IKPBasis.ObjId.MP_04
{
    /// <summary> Данные по ТС </summary>
    public enum Limits
    {
        /// <summary> Максимальное количество внутренних ТС </summary>
        MAX_INT_TS = 2,
        /// <summary>  Максимальное количество внутренних ТС2 </summary>
        MAX_TSx2 = 1,

        /// <summary> Максимальное количество внутренних ТУ </summary>
        MAX_INT_TU = 2,

        /// <summary> Максимальное количество интерфейсов Ethernet </summary>
        MAX_ETH = 3,

        /// <summary> Максимальное количество каналов </summary>
        MAX_CHANNELS_ADDR = 8,

        /// <summary> Максимальное кол-во элементов в ячейках </summary>
        MAX_NUMBER_PINS_IN_GRID = 32
    }
}
