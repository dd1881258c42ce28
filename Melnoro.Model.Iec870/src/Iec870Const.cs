using System.Xml.Serialization;

namespace Melnoro.Model.Iec870
{
    public static class Const
    {
        public const int IoaNone = 0;
    }

    public enum IoaCommon
    {
        #region AddressingIVK
        /// <summary>
        /// This equals 9983, the same value as AddressingIVK_CurrentChannel, so the two names are
        /// aliases.
        /// </summary>
        Common_begin = 10000 - 17,				// Начало Общих и IVK адресов
        AddressingIVK_CurrentChannel = 9983, // Текущий опрашиваемый канал (Не используется)
        CommonDeviceType = 9984,				// Тип устройства
        IndexIVK_Channel = 9985,                // Индекс канала (Входит в IVK адреса)
        AddressingIVK_Channel1 = 9986,		    // Автоматическая передача данных от Канала 1
        AddressingIVK_Channel2 = 9987,			// Автоматическая передача данных от Канала 2
        AddressingIVK_Channel3 = 9988,			// Автоматическая передача данных от Канала 3
        AddressingIVK_Channel4 = 9989,			// Автоматическая передача данных от Канала 4
        AddressingIVK_Channel5 = 9990,			// Автоматическая передача данных от Канала 5
        AddressingIVK_Channel6 = 9991,			// Автоматическая передача данных от Канала 6
        AddressingIVK_Channel7 = 9992,			// Автоматическая передача данных от Канала 7
        AddressingIVK_Channel8 = 9993,			// Автоматическая передача данных от Канала 8
        CommonRemoteControlKeySend = 9998,		// РУ переданный ключ для сравнения
        CommonRemoteControlLock = 9999,			// РУ Блокировкаж
        Common_end =10000,						// Конец Общих и IVK адресов
        #endregion AddressingIVK

        #region Uchet

        /// <summary>
        /// The enum values are not in address order. Range checks depend on the numeric values, not
        /// on declaration order.
        /// </summary>
        UchetCeeId97 = 22272,					//Идентификатор итоговой ячейки СЕ

        UchetCeeId1 = 28672,					//Идентификатор СЕ
        UchetTiiDos = 32272,					//Идентификатор ТП ДОС
        UchetTiiDosEnd = 32512,
        UchetCeeDos = 32768,					//Идентификатор СЕ ДОС

        UchetTask = 36352,						//Задача
        UchetCeeTii = 36368,					//Идентификатор в ТИИ СЕ
        UchetCeeFree = 36608,					//Идентификатор СЕ Свободно
        UchetCeeId177 = 36672,					//Идентификатор итоговой ячейки СЕ
        /// <summary>
        /// Ids 281–1000 live in this high block, stepping 80 per id downward from id 1000. That
        /// span ends exactly at UchetCeeId8000.
        /// </summary>
        UchetCeeId281 = 16653952,				//Идентификатор СЕ 281
        UchetCeeId8000 = 16711552,

        ASUTP = 45056,							//Адреса данных АСУТП
        ASUTP_IED = 45088,						//Адреса данных IED
        DTU_IU = 7168,							//Адреса данных ИУ и Каналов
        #endregion Uchet
    }
}
