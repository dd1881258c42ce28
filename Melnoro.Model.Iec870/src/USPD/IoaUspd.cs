namespace Melnoro.Model.Iec870.USPD {
    /// <summary>
    /// Перечисление IOA, которые используются в записях протокола USPD для связи с ПК-Фотон и другими программами
    /// </summary>
    public enum IoaUspd {
        /// <summary>
        /// для записи времени
        /// </summary>
        TI_CounterExchange = 0x001, // TI_CounterExchange
        /// <summary>
        /// The value 007 is decimal 7, the same as UspdFullVerOfChannel. The two names are aliases,
        /// so lookup by value can return either one.
        /// </summary>
        VersionSoftware = 007,
        UspdFullVerOfChannel = 0x007, // UspdFullVerOfChannel
        UspdVerOfChannel = 8, // UspdVerOfChannel
        UspdRevOfChannel = 9, // UspdRevOfChannel
        /// <summary>
        /// для записи событий в журнал из ИВКЭ
        /// </summary>
        USPDEventsIVKE = 0x00a,  // Используется для записи событий в журнал из ИВКЭ .
        /// <summary>
        /// The order of the values does not match the order of the declarations, so the addresses
        /// 25 and 26 come after 31 in the source.
        /// </summary>
        UspdMacAddr = 31, //  UspdMacAddr // Формат U08A, номер символа (in USPD_MAX_STARTED_MDOULES, ptr_u08): Содержимое 
        CorrTime_Val = 25, // CorrTime_Val
        CorrTime_AfterCorrect = 26, // CorrTime_AfterCorrect
        CorrTime_UnixTime = 138,  // CorrTime_UnixTime
        /// <summary>
        /// : Возможности External Module относительно обработки RX_30 и TX_30 типов от Photon_Sys: XXyz …, где XXyz == MODULE_FUN_TYPE
        /// внутренние и внешние мнемосхемы
        /// </summary>
        FirmwareFunctions = 319, //FirmwareFunctions 
        /// <summary>
        /// The module blocks start on fixed bases, for example 1280, 1536 and 1792, which are 256
        /// apart. An entry inside a block is the base plus its index.
        /// </summary>
        ModuleTS_State = 1280,
        ModuleUSO_State = 1536,
        ModuleTU_State = 1792,
        ModuleTIT_State = 2048,
        ModuleTS_TS = 4096,
        ModuleUSO_TS = 4864,
        ModuleTU_TS = 5632,
        ModuleTS_StateTS = 6400,
        ModuleTS_TII = 12288,
        ModuleUSO_TII = 13056,
        ModuleTU_TII = 13824,
        ModuleTU_StateTU = 16384,
        ModuleUSO_StateTU = 17152,
        ModuleTU_TU = 18432,
        ModuleUSO_TU = 19200,
        ModuleTU_DTU = 19968,
        ModuleUSO_DTU = 20224,
        ModuleTIT_TIT = 20480,
        ModuleUSO_TIT = 21248,
        /// <summary>
        /// начало блока адресов, которые загораются в Photon_Sys после получения обновлений списков 
        /// </summary>
        Common_begin = 9983, // Формат u16, Содержимое: Положительные значения  – номер текущего открытого канала
        /// <summary>
        /// This equals Common_begin, so the block starts at the same address.
        /// </summary>
        AddressingIVK_CurrentChannel = 9983, // Формат u16, Содержимое: Положительные значения  – номер текущего открытого канала
        CommonDeviceType = 9984, // Формат u32,
		IndexIVK_Channel = 9985, // Формат u16, Имя телесигнала: «Ошибка получения IOA 9986» ... «Ошибка получения IOA 9993» или «Перерегистрация выполнена»
		/// <summary>
		/// Channels 1 to 8 map to 9986 through 9993, so channel n is at 9985+n.
		/// </summary>
		AddressingIVK_Channel1 = 9986,
		AddressingIVK_Channel2 = 9987,
		AddressingIVK_Channel3 = 9988,
		AddressingIVK_Channel4 = 9989,
		AddressingIVK_Channel5 = 9990,
		AddressingIVK_Channel6 = 9991,
		AddressingIVK_Channel7 = 9992,
		AddressingIVK_Channel8 = 9993,
        /// <summary>
        /// конец блока адресов, которые загораются в Photon_Sys после получения обновлений списков 
        /// </summary>
        Common_end = 10000,


        /// <summary>
        /// These values are not in ascending order. UchetCeeId281 and UchetCeeId8000 exceed 16
        /// bits, so the enum needs its int range.
        /// </summary>
        UchetCeeId97 = 22272,
        UchetCeeId1 = 28672,
        UchetTask = 36352,
        UchetCeeId177 = 36672,
        UchetCeeId281 = 16653952,
        UchetCeeId8000 = 16711552,
        ASUTP = 45056,
        ASUTP_Ied = 45088
    }
}
