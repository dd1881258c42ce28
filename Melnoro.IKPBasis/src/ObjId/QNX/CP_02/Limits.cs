namespace Melnoro.IKPBasis.ObjId.QNX.CP_02
{
    /// <summary> Данные по ТС </summary>
    public enum Limits
    {
        /// <summary> Максимальное количество внутренних ТС </summary>
        MAX_INT_TS = 3,

        /// <summary> Максимальное количество каналов </summary>
        MAX_CHANNELS_ADDR_OLD = 6,

        /// <summary> Максимальное кол-во элементов в ячейках </summary>
        MAX_NUMBER_PINS_IN_GRID = 32
    }
}
