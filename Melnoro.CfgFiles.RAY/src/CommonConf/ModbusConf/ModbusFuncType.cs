namespace Melnoro.CfgFiles.RAY.CommonConf.ModbusConf
{
    /// <summary>
    /// Типы функций в конфигурации утройства
    /// Перечисления соответствуют типу таблицы в проекте конфигуратора митсрлевых устроств
    /// </summary>
    public enum ModbusFuncType
    {
        /// <summary>
        /// Marks the absence of a function; the real types start from 0.
        /// </summary>
        None = -1,

        mf_read_tu_01,
        mf_write_tu_05,
        mf_read_ts_02,
        mf_read_int_04,
        mf_read_short_04,
        mf_read_float_04,
        mf_write_short_06,

        /// <summary>
        /// Индикатор конца перечислений
        /// </summary>
        mft_end
    }
}
