namespace Melnoro.CfgFiles.Common.Journals.Enums
{
    // Журнал событий прикладных задач
    public enum SourceCodes
    {
        /// <summary>
        /// Channels 1 to 8 take values 0 to 7 and src_ch_end = 8. The unnumbered sources after it
        /// continue from 9 (src_ch_M104) to 13 (src_ForTU), below src_th = 16.
        /// </summary>
        src_ch_begin = 0,//! < исходный код данных снятых из каналов - начало диапазона
        /** < канал 1*/
        src_ch_1 = src_ch_begin,
        /** < канал 2*/
        src_ch_2,
        /** < канал 3*/
        src_ch_3,
        /** < канал 4*/
        src_ch_4,
        /** < канал 5*/
        src_ch_5,
        /** < канал 6*/
        src_ch_6,
        /** < канал 7*/
        src_ch_7,
        /** < канал 8*/
        src_ch_8,
        src_ch_end,//! < конец диапазона
        src_ch_M104,
        src_web_tu,
        src_ModbusTCP,
        src_ASU,
        src_ForTU,
        src_th = 16, //! < исходный код - нить
        src_th_evn = src_th + 1, //! < исходный код - нить - событие
        src_th_jrn = src_th + 2, //! < исходный код - нить - журнал
        src_th_data = src_th + 3, //! < исходный код - нить - данные
        src_th_channels = src_th + 4, //! < исходный код - нить - каналообразование
        src_th_oscill = src_th + 5, //! < исходный код - нить - осциллограф
        src_th_arch = src_th + 6, //! < исходный код - нить - архив
        src_th_tstu = src_th + 7, //! < исходный код - нить - модуль ТСТУ
        src_th_can = src_th + 8, //! < исходный код - нить - КАН
        src_th_end = src_th + 9,
        /// <summary>
        /// Interface sources start at 32: i2c 32, ssp 33, can1 34, can2 35, 485 36, web 37, and so
        /// on up to hot_standby = 44.
        /// </summary>
        src_interface = 32, //! < исходный код - интерфейс
        /** < интерфейс i2c*/
        src_i2c_ade7878 = src_interface,
        /** < интерфейс ssp*/
        src_ssp_ade7878,
        /** < интерфейс can1*/
        src_can1,
        /** < интерфейс can2*/
        src_can2,
        /** < интерфейс 485*/
        src_int_485,
        src_web,        /** < интерфейс web*/
        src_poverka,
        src_ring,
        src_ntp_client,
        src_configurator,
        src_radio_clock,
        src_ptp_client,
        src_hot_standby,
        /// <summary>
        /// 255 lies outside all ranges and marks an unknown source.
        /// </summary>
        src_undefined = 255
    }
}
