namespace Melnoro.IKPBasis.ObjId.Linux.KPR_01M
{
    /// <summary> Данные по ТС </summary>
    public enum IoaLimits
    {
        /// <summary>
        /// MAX_RANGE_TS and MAX_RANGE_TU have the same value, so converting 32 to a name is
        /// ambiguous.
        /// </summary>
        MAX_RANGE_TS = 32, // максимальное количество каналов одного типа пользовательских ТС + ТУ //32
        MAX_RANGE_TU = 32, // максимальное количество каналов одного типа пользовательских ТС + ТУ //32
        MAX_NAME_IOAS = 16, // максимальная длина строк чераз вертикальные черты (всю длину строки вместе со всеми чертами)
        /// <summary>
        /// ACC_PARAMS_COUNT is 421.
        /// </summary>
        ACC_PARAMS_COUNT = 421
    }

    /// <summary> Данные по ТС </summary>
    public enum kprioa
    {
        /// <summary> Начало диапазона измерений на запрос пользователя с параметром IoaRangeFromQnx </summary>
        RangeFromQnx_begin = 8232,

        /// <summary> Конец диапазона измерений на запрос пользователя с параметром IoaRangeFromQnx </summary>
        RangeFromQnx_end = 8232 + 4 * 192,

        /// <summary> Начало диапазона измерений статистики канала </summary>
        AllChannelStats_begin = 9712,

        /// <summary> Начало диапазона измерений статистики канала </summary>
        AllChannelStats = AllChannelStats_begin,

        /// <summary> Конец диапазона измерений статистики канала </summary>
        AllChannelStats_end = AllChannelStats + (int)Limits.ch_stats_last * 8
    }

    /// <summary>
    /// Values differ from the same-named members of MP_04.Limits and CP_02.Limits, so use the enum
    /// for the device in question.
    /// </summary>
    public enum Limits
    {
        /// <summary> Максимальное количество внутренних ТС </summary>
        MAX_INT_TS = 8,
        /// <summary>  Максимальное количество внутренних ТС2 </summary>
        MAX_TSx2 = 4,

        /// <summary> Максимальное количество внутренних ТУ </summary>
        MAX_INT_TU = 2,

        /// <summary> Максимальное количество интерфейсов Ethernet </summary>
        MAX_ETH = 1,

        /// <summary> Максимальное количество каналов </summary>
        MAX_CHANNELS_ADDR = 8,

        /// <summary> Максимальное количество точек учета для МР </summary>
        MAX_DTS_ADDR = 16,

        /// <summary> Максимальное количество внутренних GOOSE </summary>
        MAX_GOOSE = 32,

        /// <summary> Максимальное кол-во элементов в ячейках </summary>
        MAX_NUMBER_PINS_IN_GRID = 32,

        /// <summary> Максимальное кол-во ДИО </summary>
        MAX_DIO_COUNT = 255,

        /// <summary>
        /// 7 * 256 = 1792.
        /// </summary>
        MAX_COUNT_ALGORITHMS_IOA = 7 * 256,

        MIN_NUM = 0,

        MAX_NAME_POINT_METER = 13,

        IOA_FOR_PASS_DLMS = 4,

        kpr_meas_partial_end = 34,

        /** максимальный номер последней статистики канала **/
        ch_stats_last = 10,

        PKE_HARMONICS = 40,
        PKE_HARMONICS_EX = 51,
    }


    /// <summary>
    /// Members follow in declaration order from 0; eioPar0_min_time is 21, so eioPar0_size is 24,
    /// leaving two slots past the last parameter.
    /// </summary>
    internal enum sets_item_adm
    {
         // fnValues: sets_item_adm, names: sets_item_adm
        //push_adm: names, types ENUM, filter ej mp switches
        eioPar0_thr0 = 0,
        eioPar0_thr1,
        eioPar0_thr2,
        eioPar0_thr3,
        eioPar0_delta,
        /// <summary>
        /// The ranges in these comments describe parameter limits only; the enum values are
        /// indices.
        /// </summary>
        eioPar0_hist,       // push_adm: names, min 0, max 999, default 30
        eioPar0_timeout,    // push_adm: names, min 5, max 9999, default 30
        eioPar0_time_sec,   // push_adm: names, min 5, max 9999, default 30
        //------ общая ------
        eioPar0_max_signal,
        //------ Thresholds ------
        eioPar0_en_thr,     // push_adm: names, types ENUM, filter ej switches
        eioPar0_en_delta,   // push_adm: names, types ENUM, filter ej switches
        eioPar0_en_time,    // push_adm: names, types ENUM, filter ej switches
        eioPar0_mask,       // push_adm: names
        eioPar0_a,          // push_adm: names
        eioPar0_b,          // push_adm: names
        eioPar0_mask_osc,   // push_adm: names
        eioPar0_mask_rms,   // push_adm: names
        eioPar0_time_average,   // push_adm: names
        eioPar0_prio,            // push_adm: names, types ENUM

        eioPar0_en_max,
        eioPar0_max_time,
        eioPar0_en_min,
        eioPar0_min_time,

        /// <summary>
        /// Appending a parameter after eioPar0_min_time takes one of the two reserved slots unless
        /// eioPar0_size changes with it.
        /// </summary>
        eioPar0_size = eioPar0_min_time + 3
    }

    /// <summary>
    /// Named items are 0..7; eioSetsTS_size is 10 and includes unused slots.
    /// </summary>
    internal enum sets_item_ts
    {
        //push_ts: sets_item_ts, names
        eioSetsTS_time_comm = 0,     // push_ts: names, min 10, max 600000, default 20
        eioSetsTS_time_hold,         // push_ts: names, min 10, max 600000, default 20
        eioSetsTS_enable,            // push_ts: names, types ENUM, filter ej switches
        eioSetsTS_start_osc,         // push_ts: names, types MP203
        eioSetsTS_start_rms,
        eioSetsTS_mask,
        eioSetsTS_prio,              // push_ts: names, types ENUM
        eioSetsTS_negative,   
        eioSetsTS_size = 10
    }


    /// <summary>
    /// Named items are 0..6; eioSetsTSx2_size is 10.
    /// </summary>
    internal enum sets_item_tsx2
    {
        eioSetsTSx2_enable=0,
        eioSetsTSx2_mask,

        eioSetsTSx2_prio,              // push_ts: names, types ENUM
        eioSetsTSx2_off,   
        eioSetsTSx2_on,   
        eioSetsTSx2_start_osc,         // push_ts: names, types MP203
        eioSetsTSx2_start_rms,
        eioSetsTSx2_size = 10
    }

    /// <summary>
    /// Named items are 0..3; eioSetsTU_size is 5.
    /// </summary>
    internal enum sets_item_tu
    {
        //push_tu: sets_item_tu, names
        eioSetsTU_command_ms = 0,    // push_tu: names, min 20, max 600000, default 500
        eioSetsTU_enable,            // push_tu: names, types ENUM, filter ej switches
        eioSetsTU_mask,
        eioSetsTU_prio,              // push_tu: names, types ENUM
        eioSetsTU_size = 5
    }

}
