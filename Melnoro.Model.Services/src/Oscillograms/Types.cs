namespace Melnoro.Model.Services.Oscillograms
{
    /// <summary>
    /// Номер читаемого осцила, диапазоны и специальные значения
    /// </summary>
    public enum OscIDType
    {
        /// <summary>
        /// Служебный номер для запроса списка всех файлов ИУ
        /// </summary>
        AllFilesFromIU = -1,
        /// <summary>
        /// begin and OscillList share 0, so converting 0 back to a name may give either.
        /// </summary>
        begin = 0,

        /// <summary>
        /// для всех видов оцсиллограмм в ИУ кроме списка
        /// </summary>
        OscillList = 0,
        /// <summary>
        /// Several device start values share 1000, so their numbers overlap and the device type
        /// must be known to tell them apart.
        /// </summary>
        Micom_begin = 1000,
        Iec101_begin = 10000,
        Iec103_begin = 1000,
        Sepam_begin = 1000,
        Sirius_begin = 1000,
        Spabus_begin = 1000,
        KprSMP_begin = 1000,
        RMS_begin = 100000,
        /// <summary>
        /// int.MaxValue; max stays one below it so end can act as an exclusive bound.
        /// </summary>
        end = 2147483647,
        /// <summary>
        /// max = 2147483646.
        /// </summary>
        max = end - 1
    }

    public enum OscType
    {
        otUnknown,
        otSMP,
        otRMS
    }

    /// <summary>
    /// Кодировка файла комтрейд
    /// </summary>
    public enum comtrade_encoding
    {
        encWin,
        encDOS,
        encUTF8
    }

    /// <summary>
    /// Нумерация в файле комтрейд
    /// </summary>
    public enum comtrade_numbering
    {
        MinSampleNum = 1,
        MinChannelNum = 1
    }

    /// <summary>
    /// Версия комтрейда
    /// </summary>
    public enum comtrade_rev_year
    {
        v1991 = 1991,
        v1999 = 1999,
        v2013 = 2013
    }

    /// <summary>
    /// Durations in the same units as their names; end is one past the last allowed value, 60001.
    /// </summary>
    public enum durations_rms
    {
        e1000 = 1000,
        e1500 = 1500,
        e2000 = 2000,
        e3000 = 3000,
        e4000 = 4000,
        e5000 = 5000,
        e6000 = 6000,
        e7000 = 7000,
        e8000 = 8000,
        e9000 = 9000,
        e10000 = 10000,
        e15000 = 15000,
        e20000 = 20000,
        e30000 = 30000,
        e40000 = 40000,
        e50000 = 50000,
        e60000 = 60000,
        last = e60000,
        end = last + 1
    }

    /// <summary>
    /// Same scheme as the RMS list, but starting at 500 and with a different step set.
    /// </summary>
    public enum durations_smp
    {
        e500 = 500,
        e750 = 750,
        e1000 = 1000,
        e1500 = 1500,
        e2000 = 2000,
        e3000 = 3000,
        e4000 = 4000,
        e5000 = 5000,
        e6000 = 6000,
        e7000 = 7000,
        e8000 = 8000,
        e9000 = 9000,
        e10000 = 10000,
        e20000 = 20000,
        e30000 = 30000,
        e60000 = 60000,
        last = e60000,
        end = last + 1
    }

    public enum is_binary
    {
        No,
        Yes
    }

    public enum kpr_oscillogram_limits
    {
        AnalogChannelsMax = 15,
        DiscreteChannelsMax = 32,
        /// <summary>
        /// 1126400 is 1100 * 1024.
        /// </summary>
        ComtradeOscFileLimit = 1126400
    }

    /// <summary>
    /// Константы для осциллография КПР
    /// </summary>
    public enum kprosc_eOsc
    {
        /// <summary>
        /// Максимально возможное число аналоговых каналов в osc_data
        /// </summary>
        MaxOscAnalogChCount = 15,

        /// <summary>
        /// Максимально допустимый размер файла осциллограммы
        /// </summary>
        MaxOscFileSize = 29360128
    }

    /// <summary>
    /// Константы для осциллография КПР
    /// </summary>
    public enum kprosc_limits
    {
        /// <summary>
        /// Максимально возможное число отсчетов SMP
        /// </summary>
        MaxSamplesCountSMP = 480000,

        /// <summary>
        /// Максимально возможное число отсчетов RMS
        /// </summary>
        MaxSamplesCountRMS = 3000
    }

    /// <summary>
    /// Типы значений (разрядности) в осциллографе
    /// </summary>
    public enum kprosc_sample_types
    {
        /// <summary>
        /// short
        /// </summary>
        etvShort,

        /// <summary>
        /// float
        /// </summary>
        etvFloat,

        /// <summary>
        /// uint16_t
        /// </summary>
        etv12bit,

        /// <summary>
        /// char
        /// </summary>
        etvChar
    }

    /// <summary>
    /// Виды осциллограмм 
    /// </summary>
    public enum osc_types
    {
        SMP = 0,
        RMS,
        end,
        /// <summary>
        /// size equals end (2), the count of oscillogram kinds, usable as an array length.
        /// </summary>
        size = end
    }

    /// <summary>
    /// Версии осциллограмм
    /// </summary>
    public enum osc_version_kpr
    {
        v2 = 2,
        v3 = 3,
        v4 = 4,
        /// <summary>
        /// end follows v4 implicitly, so it is 5; last is v4.
        /// </summary>
        end,
        last = v4
    }

    public enum prim_sec
    {
        psUndefined = 0,
        /// <summary>
        /// Values are the character codes of 'P' and 'S', so a cast from the stored char maps
        /// directly.
        /// </summary>
        psPrim = 'P',
        psSec = 'S'
    }

    public enum sample_rates_rms
    {
        e50 = 50,
        last = e50,
        /// <summary>
        /// end follows last implicitly, so it is 51.
        /// </summary>
        end
    }

    public enum sample_rates_smp
    {
        e500 = 500,
        e1000 = 1000,
        e2000 = 2000,
        e4000 = 4000,
        e8000 = 8000,
        last = e8000,
        /// <summary>
        /// end = 8001, one past the highest rate.
        /// </summary>
        end = last + 1
    }

    /// <summary>
    /// Причина запуска
    /// </summary>
    public enum start_causes
    {
        cot_none = 0x00,
        cot_thr_Ia = 0x10,
        cot_thr_Ua = 0x11,
        cot_thr_Ib = 0x12,
        cot_thr_Ub = 0x13,
        cot_thr_Ic = 0x14,
        cot_thr_Uc = 0x15,
        cot_thr_other = 0x16,
        cot_delta_Ia = 0x20,
        cot_delta_Ua = 0x21,
        cot_delta_Ib = 0x22,
        cot_delta_Ub = 0x23,
        cot_delta_Ic = 0x24,
        cot_delta_Uc = 0x25,
        cot_delta_other = 0x26,
        cot_TS = 0x30,
        /// <summary>
        /// Codes from cot_TS up to cot_TsEnd form one range and cot_TSx2 up to cot_TSx2End another;
        /// cot_End closes the list.
        /// </summary>
        cot_TsEnd = 0x38,
        cot_TSx2 = 0x39,
        cot_TSx2End = 0x3d,
        cot_End = 0x3E
    }

    /// <summary>
    /// Источник запуска
    /// </summary>
    public enum start_sources
    {
        src_ADE = 0,
        src_TS = 1,
        src_CAN = 2,
        src_Button = 3,
        src_IEC = 4,
        src_web = 5,
        src_Power = 6,
        src_Ethernet = 7,
        src_61850 = 8
    }

    /// <summary>
    /// Источник запуска измерения
    /// </summary>
    public enum start_sources_meas
    {
        /// <summary>
        /// Continues the numbering of start_sources after src_61850 = 8, so both enums can share
        /// one value space.
        /// </summary>
        src_Delta = 9,
        src_Threshold1 = 10,
        src_Threshold2 = 11,
        src_Threshold3 = 12,
        src_Threshold4 = 13,
        src_End = 14
    }

    /// <summary>
    /// Максимальные и минимальные значения
    /// </summary>
    public enum value_a
    {
        /// <summary>
        /// Missing value markers lie outside the valid ranges: 99999 exceeds max ascii 99998, and
        /// -32768 is below min bin -32767.
        /// </summary>
        value_a_missing_ascii = 99999,
        value_a_missing_bin = -32768,
        value_a_min_ascii = -99999,
        value_a_max_ascii = 99998,
        value_a_min_bin = -32767,
        value_a_max_bin = 32767,
        /// <summary>
        /// The general limits alias the ASCII ones, not the binary ones.
        /// </summary>
        value_a_min = value_a_min_ascii,
        value_a_max = value_a_max_ascii
    }
}
