using System.Collections.Generic;

namespace Melnoro.CfgFiles.Common.Journals.Strings
{
    #region Таблица переводов

    /// <summary>
    /// Наименования журналов
    /// </summary>
    public class Names
    {
        #region Fields

        /// <summary>
        /// Перевод названия журнала
        /// </summary>
        public static string[] Str = new string[] { "Журнал", "Очередь событий", "Архив", "Показания", "Конфигурация", "Коэф. калибровки", "Внутреннее сообщение" };


        #endregion // Fields
    }

    /// <summary>
    /// имена шин
    /// </summary>
    public class PeripheralCodes
    {
        #region Fields

        /// Перевод названия шины
        public static string[] Str = new string[] {
            "Ошибка обмена по I2C с ADE7878",
            "Восстановление обмена по I2C с ADE7878",
            "Нет данных по интерфейсу SSP (через DMA)",
            "Восстановление обмена по интерфейсу SSP (через DMA)",
            "Ошибка обмена по CAN1",
            "Восстановление обмена по CAN1",
            "Ошибка обмена по CAN2",
            "Восстановление обмена по CAN2",
            "Ошибка модуля ТСТУ",
            "Восстановление обмена по внутр. 232 (связь с модулем ТС/ТУ)",
            "Переинициализация модуля ТС/ТУ (непредвиденный сброс модуля)",
            "Переинициализация вычислителя ade7878, ошибка при копировании через DMA",
            "Сбой семафора на NVRAM","Сбой семафора на i2c","Сбой семафора на список ad78"
        };

        #endregion // Fields
    }

    /// <summary>
    /// внутренние имена потоков
    /// </summary>
    public class ThreadCodes
    {
        #region Fields

        /// Перевод названия потока
        public static string[] Str = new string[] {
                        "сбор данных",
            "события",
            "журнал",
            "архивы",
            "осциллограммы",
            "каналы связи",
            "уставки",
            "модуль ТС/ТУ",
            "модуль CAN",
            "тестовый режим",
            "сетевое кольцо",
        };

        #endregion // Fields
    }

    /// <summary>
    /// Перевод кодов источников
    /// </summary>
    public class SourceCodesStrings
    {
        #region Fields

        /// <summary>
        /// Перевод кодов источников
        /// </summary>
        public static Dictionary<Enums.SourceCodes, string> Str = new Dictionary<Enums.SourceCodes, string>
                    {
                        {Enums.SourceCodes.src_ch_begin, "Канал связи ПУ1"},
                        {Enums.SourceCodes.src_ch_2, "Канал связи ПУ2"},
                        {Enums.SourceCodes.src_ch_3, "Канал связи ПУ3"},
                        {Enums.SourceCodes.src_ch_4, "Канал связи ПУ4"},
                        {Enums.SourceCodes.src_ch_5, "Канал связи ПУ5"},
                        {Enums.SourceCodes.src_ch_6, "Канал связи ПУ6"},
                        {Enums.SourceCodes.src_ch_7, "Канал связи ПУ7"},
                        {Enums.SourceCodes.src_ch_8, "Канал связи ПУ8"},
                        {Enums.SourceCodes.src_ch_M104, "МЭК-104"},
                        {Enums.SourceCodes.src_web_tu, "ТУ через Web"},
                        {Enums.SourceCodes.src_ModbusTCP, "Modbus-TCP"},  
                        {Enums.SourceCodes.src_ASU, "АСУ"},
                        {Enums.SourceCodes.src_ForTU, "ТУ"},
                        {Enums.SourceCodes.src_th, "Процесс"},
                        {Enums.SourceCodes.src_th_evn, "Очереди"},
                        {Enums.SourceCodes.src_th_jrn, "Журналы"},                         
                        {Enums.SourceCodes.src_th_data, "Обработчик"},                                            
                        {Enums.SourceCodes.src_th_channels, "Каналы"},
                        {Enums.SourceCodes.src_th_oscill, "Осциллограммы"},
                        {Enums.SourceCodes.src_th_arch, "Архивы"},
                        {Enums.SourceCodes.src_th_tstu, "Модуль ТСТУ"},
                        {Enums.SourceCodes.src_th_can, "CAN"},
                        {Enums.SourceCodes.src_interface, "I2C"},
                        {Enums.SourceCodes.src_ssp_ade7878, "SSP"},
                        {Enums.SourceCodes.src_can1, "CAN1"},
                        {Enums.SourceCodes.src_can2, "CAN2"},                        
                        {Enums.SourceCodes.src_int_485, "Внутр. RS-485"},
                        {Enums.SourceCodes.src_web, "Web"},
                        {Enums.SourceCodes.src_poverka, "Поверка"},
                        {Enums.SourceCodes.src_ring, "Кольцо"},    
                        {Enums.SourceCodes.src_ntp_client, "NTP"},
                        {Enums.SourceCodes.src_ptp_client, "PTP"},    
                        {Enums.SourceCodes.src_radio_clock, "Радиочасы"},   
                        {Enums.SourceCodes.src_hot_standby, "Горячий резерв"}, 
                        {Enums.SourceCodes.src_configurator, "Конфигуратор"},
                    };

        #endregion // Fields
    }

    #endregion // Таблица переводов
}
