using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Grid
{
	/// <summary>
	/// Перечисление доступных типов свойств объектов
	/// </summary>
	public enum PropertyType
	{
		#region Системные типы данных

		/// <summary>
		/// The numeric values of this enum are property codes that are stored and exchanged, so
		/// renumbering or reordering members changes their meaning. Only AnyProperty is negative,
		/// so it cannot collide with a real code.
		/// </summary>
		AnyProperty = -1,   // Любое свойтсво (системное)
		/// <summary>
		/// With no explicit value this member is 0, and ARK2Forever follows as 1. Inserting a
		/// member before them shifts both codes.
		/// </summary>
		NoProperty	,   // Нет свойства

		/// <summary>
		/// The members below mix explicit and implicit values. An implicit member takes the
		/// previous member's value plus one, so its code depends on the line above it, not on its
		/// position in the list.
		/// </summary>
		ARK2Forever,												///<summary>1 ПО_АРК2 Сохранение</summary>
		RangeMechOutTable = 3,										///<summary>3 ТАБЛИЦА_ДВУХПОЗИЦИОННОГО_НМ Триггер</summary>
		SyncMax = 9,												///<summary>9 Интервал_СВ_Положительное_Максимальный Сохранение</summary>
		SyncMin = 11,												///<summary>11 Интервал_СВ_Отрицательное_Максимальный Сохранение</summary>
		PeriodCorr = 13,											///<summary>13 Период_перехода_на_сверхточную_шкалу_времени Сохранение</summary>
		BaseAddressObjInf = 16,										///<summary>16 БАЗОВЫЙ_АДРЕС_ОБЪИНФ Сохранение</summary>
		DirectConnection = 17,
		MaxIdCounterUchet = 18,
		AddressObjInf = 21,											///<summary>21 АДРЕС_ОБЪИНФ Сохранение</summary>
		/// <summary>
		/// AddressObjInf1 to AddressObjInf8 take 22 to 29 by counting on from AddressObjInf = 21.
		/// </summary>
		AddressObjInf1,												///<summary>22 АДРЕС_ОБЪИНФ_1 Триггер</summary>
		AddressObjInf2,												///<summary>23 АДРЕС_ОБЪИНФ_2 Триггер</summary>
		AddressObjInf3,												///<summary>24 АДРЕС_ОБЪИНФ_3 Триггер</summary>
		AddressObjInf4,												///<summary>25 АДРЕС_ОБЪИНФ_4 Триггер</summary>
		AddressObjInf5,												///<summary>26 АДРЕС_ОБЪИНФ_5 Триггер</summary>
		AddressObjInf6,												///<summary>27 АДРЕС_ОБЪИНФ_6 Триггер</summary>
		AddressObjInf7,												///<summary>28 АДРЕС_ОБЪИНФ_7 Триггер</summary>
		AddressObjInf8,												///<summary>29 АДРЕС_ОБЪИНФ_8 Триггер</summary>
		TCPIPPort = 32,												///<summary>32 ТСР_ИП_ПОРТ Сохранение</summary>
		/// <summary>
		/// The extra TCP ports use codes far from TCPIPPort, so they cannot be reached from it by
		/// adding an offset.
		/// </summary>
		TCPIPPort2 = 2173, 
		TCPIPPort3 = 2174,
		TCPIPPort4 = 2175,
		AddressFail = 34,											///<summary>34 АДРЕС_ОБЪИНФ_АВ Сохранение</summary>
		DeviceAddress = 40,											///<summary>40 АДРЕС_УСТРОЙСТВА Сохранение</summary>
		Activity = 44,												///<summary>44 АКТИВНОСТЬ_ОБЪИНФ Сохранение</summary>
		BaseNumberChannel = 48,										///<summary>48 БАЗОВЫЙ_НОМЕР_КАНАЛА Сохранение</summary>
		TimeSyncEventDelta = 53,									///<summary>53 СИНХРОНИЗАЦИЯ_ВРЕМЕНИ_СОБЫТИЙ_ДЕЛЬТА_ПУЛЬСЯ Сохранение</summary>
		SelfSyncBiasOn,												///<summary>54 СИНХРОНИЗАЦИЯ_ВРЕМЕНИ_СОБЫТИЙ_ДЕЛЬТА_ВКЛЮЧ Сохранение</summary>
		SelfSyncBiasOff,											///<summary>55 СИНХРОНИЗАЦИЯ_ВРЕМЕНИ_СОБЫТИЙ_ДЕЛЬТА_ОТКЛ Сохранение</summary>
		VersionPO,													///<summary>56 ВЕРСИЯ_ПО Сохранение</summary>
		SuicideTimeoutAfter = 67,									///<summary>67 ТАЙМАУТ_САМОУБИЙСТВА_ПОСЛЕ Сохранение</summary>
		InternalTimeoutTM,											///<summary>68 ВНУТРЕННИЙ_ТАЙМАУТ_ТМ Сохранение</summary>
		SuicideTimeoutBefore,										///<summary>69 ТАЙМАУТ_САМОУБИЙСТВА_ДО Сохранение</summary>
		Time = 72,													///<summary>72 ВРЕМЯ Действие</summary>
		TimeStampData = 75,											///<summary>75 МЕТКА_ВРЕМЕНИ_ДАННЫХ Сохранение</summary>
		TimeRetention = 101,										///<summary>101 ВРЕМЯ_ХРАНЕНИЯ Сохранение</summary>
		ModuleReservePower = 105,									///<summary>105 РЕЗЕРВ_ПИТАНИЯ_МОДУЛЯ Сохранение</summary>
		Station = 120,												///<summary>120 СТАНЦИЯ Корректировка</summary>
		Group1PollInterval,											///<summary>121 Интервал_опроса_группы_1  Сохранение</summary>
		Group2PollInterval,											///<summary>122 Интервал_опроса_группы_2  Сохранение</summary>
		Group3PollInterval,											///<summary>123 Интервал_опроса_группы_3  Сохранение</summary>
		Group4PollInterval,											///<summary>124 Интервал_опроса_группы_4  Сохранение</summary>
		Group5PollInterval,											///<summary>125 Интервал_опроса_группы_5  Сохранение</summary>
		Group6PollInterval,											///<summary>126 Интервал_опроса_группы_6  Сохранение</summary>
		Group7PollInterval,											///<summary>127 Интервал_опроса_группы_7  Сохранение</summary>
		Group8PollInterval,											///<summary>128 Интервал_опроса_группы_8  Сохранение</summary>
        Group9PollInterval,											///<summary>129 Интервал_опроса_группы_9  Сохранение</summary>
        Group10PollInterval,										///<summary>130 Интервал_опроса_группы_10  Сохранение</summary>
        Group11PollInterval,										///<summary>131 Интервал_опроса_группы_11  Сохранение</summary>
        Group12PollInterval,										///<summary>132 Интервал_опроса_группы_12  Сохранение</summary>
        Group13PollInterval,										///<summary>133 Интервал_опроса_группы_13  Сохранение</summary>
        Group14PollInterval,										///<summary>134 Интервал_опроса_группы_14  Сохранение</summary>
        Group15PollInterval,										///<summary>135 Интервал_опроса_группы_15  Сохранение</summary>
        Group16PollInterval,										///<summary>136 Интервал_опроса_группы_16  Сохранение</summary>
        SerialPortNumber = 643,										///<summary>643 НОМЕР_КОМ_ПОРТА Сохранение</summary>
		AllowedCommunicationInterfaces = 157,						///<summary>157 Допустимые_Интерфейсы_Связи Сохранение</summary>
		SelectedCommunicationInterface,								///<summary>158 Выбранный_Интерфейс_Связи Сохранение</summary>
		TerminateIC = 160,											///<summary>160 ЗАВЕРШИТЬ_ОПРОС_НЧ_ТИТ Триггер</summary>
		FormEI,														///<summary>161 ФОРМИРОВАНИЕ_ЭЛ Триггер</summary>
		ConfirmIC,													///<summary>162 ПОДТВЕРЖДЕНИЕ_ОПРОС_НЧ_ТИТ Триггер</summary>
		ConfirmCS,													///<summary>163 ПОДТВЕРЖДЕНИЕ_ОПРОС_ВЧ_ТИТ Триггер</summary>
		GiveState,													///<summary>164 ВЫДАТЬ_ФИЗ_СОСТОЯНИЕ_ИУ Триггер</summary>
		TimestampCurr,												///<summary>165 МЕТКА_ВРЕМ_ТИТ Триггер</summary>
		ReportTU = 171,												///<summary>171 СООБЩЕНИЕ_О_ТУ Триггер</summary>
		ExitOnFirstAnswer = 176,									///<summary>176 ВЫХОД_ДО_ПЕРВОГО_ОТВЕТА Сохранение</summary>
		DelayTxRx = 217,											///<summary>217 ЗАДЕРЖКА_ПЕРЕДАЧА_ПРИЕМ Сохранение</summary>
		TimeoutBetweenBytes,										///<summary>218 ТАЙМАУТ_МЕЖДУ_БАЙТАМИ Сохранение</summary>
        FlexibleTimeoutAnswer = 2360,								///<summary>2360 ГИБКИЙ_ТАЙМАУТ_ОТВЕТА Сохранение</summary> 
		WriteOffFileInterval = 252,									///<summary>252 ИНТЕРВАЛ_ВЫГРУЗКИ_В_ФАЙЛ Сохранение</summary>
		KfUseMode = 259,											///<summary>259 РЕЖИМ_ИСПОЛЬЗОВАНИЯ_КОЭФФИЦИЕНТОВ Сохранение</summary>
		UseModules = 261,											///<summary>261 ИСПОЛЬЗОВАНИЕ_МОДУЛЕЙ Корректировка</summary>
		UseScheduling = 264,										///<summary>264 ИСПОЛЬЗОВАНИЕ_РАСПИСАНИЙ Сохранение</summary>
		IECGOSTCOTs = 268,											///<summary>268 IECGOST_COTs Сохранение</summary>
		TimeSyncEventLogRecordsCount = 279,							///<summary>279 КОЛИЧЕСТВО_ЗАПИСЕЙ_ЖС_СИНХРОНИЗАЦИИ_ВРЕМЕНИ Сохранение</summary>
		EventLogRecordsCount,										///<summary>280 КОЛИЧЕСТВО_ЗАПИСЕЙ_ЖС Сохранение</summary>
		KU = 310,													///<summary>310 КОЭФФИЦИЕНТ_УСТРОЙСТВА_ТРАНС_НАПР Сохранение</summary>
		KI,															///<summary>311 КОЭФФИЦИЕНТ_УСТРОЙСТВА_ТРАНС_ТОК Сохранение</summary>
		MaxLogSize = 332,											///<summary>332 МАКС_РАЗМЕР_ЖУРНАЛА Сохранение</summary>
		MaximumTransmitedK = 334,									///<summary>334 МАКСИМАЛЬНОЕ_КОЛИЧЕСТВО_ПЕРЕДАВАЕМЫХ_I Сохранение</summary>
		MaximumAcceptedW,											///<summary>335 МАКСИМАЛЬНОЕ_КОЛИЧЕСТВО_ПРИНИМАЕМЫХ_К Сохранение</summary>
		ThreeWiredModem = 347,										///<summary>347 ТРЕХПРОВОДНЫЙ_МОДЕМ Сохранение</summary>
		MonitoringLossTime = 350,									///<summary>350 ВРЕМЯ_КОНТРОЛЯ_ПОТЕРИ Сохранение</summary>
		MonState,													///<summary>351 РЕЖИМ_КОНТРОЛЯ Сохранение</summary>
		StartAddressCommandTU = 359,								///<summary>359 НАЧАЛЬНЫЙ_АДРЕС_КМД_ТУ Сохранение</summary>
		StartAddressTIT = 362,										///<summary>362 НАЧАЛЬНЫЙ_АДРЕС_ТИТ Сохранение</summary>
		StartAddressTS,												///<summary>363 НАЧАЛЬНЫЙ_АДРЕС_ТС Сохранение</summary>
		StartAddressTU,												///<summary>364 НАЧАЛЬНЫЙ_АДРЕС_ТУ Сохранение</summary>
		NotResetFargo,												///<summary>365 НЕ_СБРАСЫВАТЬ_ДАТЧИКИ_ФАРГО Сохранение</summary>
		DeclineUnixTime,											///<summary>366 ОТКЛОНЕНИЕ_UNIX_TIME Сохранение</summary>
		NotifyDataQueue,											///<summary>367 УВЕДОМЛЕНИЕ_ОБ_ОЧЕРЕДИ_ДАННЫХ Сохранение</summary>
		NotifyAbsentTime,											///<summary>368 УВЕДОМЛЕНИЕ_ОБ_ОТСУТСТВИИ_ДАННЫХ Сохранение</summary>
		TelephoneNumber = 393,										///<summary>393 ТЕЛЕФОННЫЙ_НОМЕР Сохранение</summary>
		/// <summary>
		/// This member takes 394 from TelephoneNumber = 393 on the line above.
		/// </summary>
		NumberInput,
		/// <summary>
		/// NumberInputKP and NumberInputSpec follow as 2598 and 2599. NumberInputIU restarts at
		/// 2601, so 2600 is free here; Capacity uses it further down.
		/// </summary>
		NumberInputKPR = 2597,
		NumberInputKP,
		NumberInputSpec,
		NumberInputIU = 2601,
		/// <summary>
		/// This member takes 2602 from NumberInputIU.
		/// </summary>
		NumberInputAccounting,
		ModemResetActivity = 398,									///<summary>398 АКТИВНОСТЬ_СБРОСА_МОДЕМА Сохранение</summary>
		Allow2BytedAnswer = 402,									///<summary>402 ДОПУСКАТЬ_2_Х_БАЙТОВЫЙ_ОТВЕТ Сохранение</summary>
		LogLength = 404,											///<summary>404 ДЛИНА_ЖУРНАЛА Сохранение</summary>
		CommonDataPriority = 406,									///<summary>406 ТЕКУЩИЕ_ДАННЫЕ_ПРИОРИТЕТ Сохранение</summary>
		InquireVectorDiag = 413,									///<summary>413 ЗАПРАШИВАТЬ_ВЕКТОР_ДИАГНОСТИКИ Сохранение</summary>
		InquireTariff1 = 421,										///<summary>421 ЗАПРАШИВАТЬ_ТАРИФ_1 Сохранение</summary>
		InquireTariff2,												///<summary>422 ЗАПРАШИВАТЬ_ТАРИФ_2 Сохранение</summary>
		InquireTariff3,												///<summary>423 ЗАПРАШИВАТЬ_ТАРИФ_3 Сохранение</summary>
		Debug = 431,												///<summary>431 ОТЛАДКА Сохранение</summary>
		DebugModem = 437,											///<summary>437 ОТЛАДКА_МОДЕМ Сохранение</summary>
		DebugChannel,												///<summary>438 ОТЛАДКА_КАНАЛ Сохранение</summary>
		LogDefAddr = 441,											///<summary>441 ЖУР_ФАЙЛ_IP Сохранение</summary>
		ClearBufferData = 443,										///<summary>443 ОЧИСТКА_БУФЕРА_ДАННЫХ Сохранение</summary>
		MemoryTotal = 450,											///<summary>450 ВСЕГО_ПАМЯТИ Триггер</summary>
		MemoryFree,													///<summary>451 СВОБОДНО_ПАМЯТИ Триггер</summary>
		IsPasswordInHex,											///<summary>452 ПАРОЛЬ_В_ШЕСТН_ФОРМАТЕ Сохранение</summary>
		IUParams = 459,												///<summary>459 Параметры_ИУ Сохранение</summary>
		BuiltInTS = 462,											///<summary>462 ВСТРАИВАННЫЙ_ТС Сохранение</summary>
		OscListInterval = 466,										///<summary>466 ИНТЕРВАЛ_СПИСКА_ОСЦИЛЛОГРАММ Сохранение</summary>
		InitialZoneLong = 468,										///<summary>468 УДЛИНЕНИЕ_ЗОНЫ Сохранение</summary>
        InitialZoneShort = 2274,									///<summary>2274 УКОРОЧЕНИЕ_ЗОНЫ Сохранение</summary>
		ShrinkLogPeriod = 469,										///<summary>469 ПЕРИОД_СЖАТИЯ_ЖУРНАЛОВ Сохранение</summary>
		TOAnswBegEnd,												///<summary>470 ТО_ОТВЕТ_НАЧ-КОН Сохранение</summary>
		MinCycCycle,												///<summary>471 МИН_ЦИКЛ_ЦИКЛ Сохранение</summary>
		TOWaitCarrier = 474,										///<summary>474 ТО_ОЖИДАНИЕ_НЕСУЩЕЙ Сохранение</summary>
		PollingPeriod,												///<summary>475 ПЕРИОД_ОПРОСА Сохранение</summary>
		PeriodInquireTechProf = 481,								///<summary>481 ПЕРИОД_ЗАПРОСА_ТЕХ_ПР Сохранение</summary>
		TimeSyncPeriod = 487,										///<summary>487 ПЕРИОД_СИНХР_ВРЕМЕНИ Сохранение</summary>
		/// <summary>
		/// These two codes sit below TimeSyncPeriod = 487, so they are listed out of numeric order.
		/// TOOffHookCycATA takes 486 from TOPauseCycATA.
		/// </summary>
		TOPauseCycATA = 485,										///<summary>485 ТО_ПАУЗА_ЦИКЛ_АТА Сохранение</summary>
		TOOffHookCycATA,											///<summary>486 ТО_ТРУБКА_ПОВЕСИЛИ_ЦИКЛ_АТА Сохранение</summary>
		/// <summary>
		/// PeriodEventLogPolling and JournalPollInterval are two names for 489. With duplicate
		/// values, Enum.ToString and Enum.GetName return only one of the names, and a switch cannot
		/// have a case for both.
		/// </summary>
		PeriodEventLogPolling = 489,								///<summary>489 ПЕРИОД_ОПРОСА_ЖС Сохранение</summary>
        JournalPollInterval = 489,                                  ///<summary>489 Период_опроса_журналов Сохранение</summary>
		PeriodMeasureTII = 491,										///<summary>491 ПЕРИОД_ИЗМЕРЕНИЯ_TII Сохранение</summary>
		PeriodMeasureTIT,											///<summary>492 ПЕРИОД_ИЗМЕРЕНИЯ_TIT Сохранение</summary>
		PeriodMeasureTS,											///<summary>493 ПЕРИОД_ИЗМЕРЕНИЯ_TS Сохранение</summary>
		EventPollInterval = 500,									///<summary>500 ПЕРИОД_ОПРОСА_СОБЫТИЙ Сохранение</summary>
		MechOut = 502,												///<summary>502 ПОЧЕСНЫЙ_ВЫХОД Сохранение</summary>
		ExchangeProf1and2,											///<summary>503 ОБМЕН_ПРОФИЛЕЙ_1_И_2 Сохранение</summary>
		CommProfilePriority = 538,									///<summary>538 ПРИОРИТЕТ_ПРОФИЛЕЙ_СВЯЗИ Сохранение</summary>
		IndicationPriority = 541,									///<summary>541 ПРИОРИТЕТ_ИНДИКАЦИЙ Сохранение</summary>
		EventsPriority,												///<summary>542 ПРИОРИТЕТ_СОБЫТИЙ Сохранение</summary>
		TechProfilePriority,										///<summary>543 ПРИОРИТЕТ_ТЕХ_ПРОФИЛЯ Сохранение</summary>
		BkScanCOT = 547,											///<summary>547 BkScanCOT Сохранение</summary>
		CheckBusyChannel = 549,										///<summary>549 ПРОВЕРЯТЬ_ЗАНЯТОСТЬ_КАНАЛА Сохранение</summary>
		WaitSyncTime = 554,											///<summary>554 ОЖИДАТЬ_ВРЕМЯ_СИНХРОНИЗАЦИИ Сохранение</summary>
		QueryLogSize,												///<summary>555 РАЗМЕР_ОЧЕРЕДИ_А Сохранение</summary>
		Numero137Buffs,												///<summary>556 БУФЕРЫ_В_ОЧЕРЕДИ_137 Сохранение</summary>
		IECObjAddrSize,												///<summary>557 РАЗМЕР_АДРЕСА_ОБЪЕКТА_В_IEC Сохранение</summary>
		WinSize,													///<summary>558 РАЗМЕР_ОКНА Сохранение</summary>
		LCDLogSize = 560,											///<summary>560 ДЛИНА_ЖЦ Сохранение</summary>
		AccSrvLogSize,												///<summary>561 ДЛИНА_ЖАС Сохранение</summary>
		SpvisLogSize,												///<summary>562 ДЛИНА_ЖСП Сохранение</summary>
		SborLogSize,												///<summary>563 ДЛИНА_ЖСОА Сохранение</summary>
		TimeSyncLogSize,											///<summary>564 ДЛИНА_ЖС_СИНХРОНИЗАЦИИ_ВРЕМЕНИ Сохранение</summary>
		SaveToDBLogSize,											///<summary>565 ДЛИНА_ЖС_ЗАПИСИ_В_БД Сохранение</summary>
		TSTIILogSize,												///<summary>566 ДЛИНА_ЖС_ТС_И_ТИИ Сохранение</summary>
		PermitSystem = 578,											///<summary>578 Разрешение_Системных_параметров Триггер</summary>
		PermitBuffM,												///<summary>579 Разрешение_Буферной_Области Триггер</summary>
		PermitFileT = 583,											///<summary>583 Разрешение_Файла_Обмена Триггер</summary>
		PermitCmdTU = 588,											///<summary>588 Разрешение_КМД_ТУ Триггер</summary>
		PermitSetting = 2265,										///<summary>2265 Разрешение_Уставки Триггер</summary>
		CP24 = 593,													///<summary>593 ФОРМАТ_СР24 Сохранение</summary>
		LogicalSubtype = 595,										///<summary>595 ЛОГИЧЕСКИЙ_ПОДТИП Сохранение</summary>
		IECTitSVA = 597,											///<summary>597 IECЗАПРАШИВАТЬ_ТИТ_И_СВА Сохранение</summary>
		/// <summary>
		/// HashTITMode is 598, the same value as ModeReceiveSettTIT further down, so the two names
		/// stand for one code.
		/// </summary>
		HashTITMode,												///<summary>598 ХЕШИРОВАТЬ_РЕЖИМ_ПРИЕМА_УСТАВОК_ТИТ Сохранение</summary>
		IECPrioPolicy,												///<summary>599 IEC_ПОЛИТИКА_ПРИОРИТЕТОВ Сохранение</summary>
		SmartSyncRCH,												///<summary>600 УМНАЯ_СИНХРОНИЗАЦИЯ_РЕСУРС_ЧАСОВ Сохранение</summary>
		ReservePower = 605,											///<summary>605 РЕЗЕРВ_ПИТАНИЯ Сохранение</summary>
		SwitchSpeed = 609,											///<summary>609 СКОРОСТЬ_ПЕРЕКЛЮЧЕНИЯ Триггер</summary>
		Reset = 611,												///<summary>611 СБРОС Сохранение</summary>
		PermitClockSync = 622,										///<summary>622 РАЗРЕШИТЬ_СИНХРОНИЗАЦИЮ_ЧАСОВ Сохранение</summary>
		SyncDifference = 626,										///<summary>626 РАЗНИЦА_ПРИ_СИНХР Сохранение</summary>
        SyncPeriod = 2268,											///<summary>2268 ПЕРИОД_СИНХРОНИЗАЦИИ_ВРЕМЕНИ Сохранение</summary>
		TcOffset = 638,												///<summary>638 СМЕЩЕНИЕ_TC Сохранение</summary>
		JournalsAutoCorr = 648, 									///<summary>648 АВТОКОРРЕКЦИЯ_ЖУРНАЛОВ Сохранение</summary>
		CommandsStrings = 651,										///<summary>651 КОМАНДНЫЕ_СТРОКИ Триггер</summary>
        CompatibilityMode = 1512,                                   ///<summary>1512 РЕЖИМ_СОВМЕСТИМОСТИ Сохранение</summary>
		IntAddrInOut = 650,											///<summary>650 ВНУТРЕННИЙ_АДРЕС_ВХ_ВЫХ Сохранение</summary>
		TimeOut = 662,												///<summary>662 ТАЙМАУТ Сохранение</summary>
		ModemResetTimeout = 671,									///<summary>671 ТАЙМАУТ_СБРОСА_МОДЕМА Сохранение</summary>
		TimeoutT0 = 673,											///<summary>673 ТАЙМАУТ_Т0 Сохранение</summary>
		/// <summary>
		/// TimeoutT1 is 674, the same value as ConnectionTimeOutT1. TimeoutT4 jumps to 1764 instead
		/// of continuing at 677.
		/// </summary>
		TimeoutT1,													///<summary>674 ТАЙМАУТ_Т1 Сохранение</summary>
		TimeoutT2,													///<summary>675 ТАЙМАУТ_Т2 Сохранение</summary>
		TimeoutT3,													///<summary>676 ТАЙМАУТ_Т3 Сохранение</summary>
		TimeoutT4 = 1764,											///<summary>1764 ТАЙМАУТ_Т4 Сохранение</summary>
		Timeout1Threshold = 679,									///<summary>679 ПОРОГ_ТАЙМАУТ_1 Сохранение</summary>
		Timeout2Threshold = 683,									///<summary>683 ПОРОГ_ТАЙМАУТ_2 Сохранение</summary>
		CurrentChannel = 690,										///<summary>690 ТЕКУЩИЙ_КАНАЛ Сохранение</summary>
		TypeReserve = 695,											///<summary>695 ТИП_ВЕРХНЕГО_РЕЗЕРВА Сохранение</summary>
		DoCorrectTime = 700,										///<summary>700 КОРРЕКТИРОВАТЬ_ВРЕМЯ Сохранение</summary>
		TypeEvent = 708,											///<summary>708 ТИП_СОБЫТИЯ Триггер</summary>
		TypeStation = 704,											///<summary>704 ТИП_СТАНЦИИ Триггер</summary>
		AllwaysAckSync = 711,										///<summary>711 ВСЕГДА_ПОДТВЕРЖДАТЬ_СИНХРОНИЗАЦИЮ_ВРЕМЕНИ Сохранение</summary>
		EDT = 716,													///<summary>716 EDT Сохранение</summary>
		CurrStat = 727,												///<summary>727 ТЕКУЩИЙ_СТАТУС Сохранение</summary>
		LevelDebug,													///<summary>728 УРОВЕНЬ_ОТЛАДКИ Сохранение</summary>
		AccessLevel,												///<summary>729 УРОВЕНЬ_ДОСТУПА Сохранение</summary>
		Settings,													///<summary>730 УСТАНОВКИ Сохранение</summary>
		ModemCommandFile = 745,										///<summary>745 ФАЙЛ_КОМАНД_МОДЕМА Сохранение</summary>
		UseTelemechanics,											///<summary>746 ИСПОЛЬЗОВАТЬ_ТЕЛЕМЕХАНИКУ Сохранение</summary>
		DataFormat = 753,											///<summary>753 Формат_Данных Сохранение</summary>
		IECAckFormat,												///<summary>754 ФОРМАТ_IECАСК Сохранение</summary>
		QM0 = 759,													///<summary>759 QM0 Сохранение</summary>
		QM1,														///<summary>760 QM1 Сохранение</summary>
		QE1,														///<summary>761 QE1 Сохранение</summary>
		QE0,														///<summary>762 QE0 Сохранение</summary>
		/// <summary>
		/// The codes 649, 958, 797 and the memory sizes below are not in ascending order. The
		/// comment after each member gives its actual number.
		/// </summary>
		SaveTechProfileAsComm = 649,								///<summary>649 ТЕХ_ПРОФИЛЬ_КАК_СВЯЗЬ Сохранение</summary>
		ConsiderTimeTransitionRules = 958,							///<summary>958 ВНИМАНИЕ_ПРАВИЛ_ПЕРЕХОДА_ВРЕМЕНИ Сохранение</summary>
		TypeParameter = 797,										///<summary>797 ТИП_ПАРАМЕТРА Сохранение</summary>

		/// <summary>
		/// DebugTimes and DebugTimers further down both hold 932.
		/// </summary>
		DebugTimes = 932,											///<summary>932 DebugTimes Сохранение</summary>
		MaskDozedCurr = 938,										///<summary>938 МАСКА_УСПЯЩЕННЫХ_ДАТЧИКОВ Сохранение</summary>
		InquireTariff4 = 940,										///<summary>940 ЗАПРАШИВАТЬ_ТАРИФ_4 Сохранение</summary>

		PathEvent = 947,											///<summary>947 ПУТЬ_К_СОБЫТИЯМ Сохранение</summary>

		MaxMemAlloc = 949,											///<summary>949 МАКС_РАЗМЕР_ВЫДЕЛЕННОЙ_ПАМЯТИ Сохранение</summary>
        MaxArchiveRecordCount = 956,								///<summary>956 КОЛ_ЗАПИСЕЙ_АРХИВОВ Сохранение</summary>
		ErrorLogSize = 959,											///<summary>959 ДЛИНА_ОШИБОЧНОГО_ТМИ Сохранение</summary>
		ArchiveStorageSize,											///<summary>960 РАЗМЕР_ХРАНИМЫХ_АРХИВОВ Сохранение</summary>
		DataQueueStorageSize,										///<summary>961 РАЗМЕР_ХРАНИМЫХ_ОЧЕРЕДЕЙ Сохранение</summary>
		EventLogStorageSize,										///<summary>962 РАЗМЕР_ХРАНИМЫХ_ЖУРНАЛОВ Сохранение</summary>
		SizeData,													///<summary>963 РАЗМЕР_ДАННЫХ Сохранение</summary>
		IndicationStorageSize,										///<summary>964 РАЗМЕР_ХРАНИМЫХ_ИНДИКАЦИЙ Сохранение</summary>
		LogStorageSize,												///<summary>965 РАЗМЕР_ХРАНИМЫХ_ЛОГОВ Сохранение</summary>
		/// <summary>
		/// The storage depths run in reverse order: year 968, month 967, day 966.
		/// </summary>
		YearDataStorageDeep = 968,									///<summary>968 ГЛУБИНА_ХРАНИМЫХ_ГОДОВЫХ_ДАННЫХ Сохранение</summary>
		MonthDataStorageDeep = 967,									///<summary>967 ГЛУБИНА_ХРАНИМЫХ_МЕСЯЧНЫХ_ДАННЫХ Сохранение</summary>
		DayDataStorageDeep = 966,									///<summary>966 ГЛУБИНА_ХРАНИМЫХ_СУТОЧНЫХ_ДАННЫХ Сохранение</summary>
		SizeApplicationPO = 969,									///<summary>969 РАЗМЕР_ПО_ПРИЛОЖЕНИЙ Сохранение</summary>
		DebugControllerServer,										///<summary>970 ОТЛАДКА_УПРАВЛЯЮЩЕГО_СЕРВЕРА Сохранение</summary>
		DebugTelemechanics,											///<summary>971 ОТЛАДКА_ТЕЛЕМЕХАНИКИ Сохранение</summary>
		DebugSubblocks,												///<summary>972 ОТЛАДКА_ПОДБЛОКОВ Сохранение</summary>
		DebugRetranslation,											///<summary>973 ОТЛАДКА_РЕТРАНСЛЯЦИИ Сохранение</summary>
		DebugMsgService,											///<summary>974 ОТЛАДКА_СЛУЖБЫ_СООБЩЕНИЙ Сохранение</summary>
		SizeSystemPO = 976,											///<summary>976 РАЗМЕР_СИСТЕМНЫХ_ПО Сохранение</summary>
		PeriodTemp = 984,											///<summary>984 ПЕРИОД_ОПРОСА_ДАТЧИКА_ТЕМПЕРАТУРЫ Сохранение</summary>
		SerialNumber = 987,											///<summary>987 СЕРИЙНЫЙ_НОМЕР Сохранение</summary>
		/// <summary>
		/// BaseSizeQE1 is 953 and BaseSizeQM1 is 951, each one more than the member above it.
		/// </summary>
		BaseSizeQE0 = 952,											///<summary>952 БАЗОВЫЙ_ОБЪЕМ_ПАМЯТИ_QE0 Сохранение</summary>
		BaseSizeQE1,												///<summary>953 БАЗОВЫЙ_ОБЪЕМ_ПАМЯТИ_QE1 Сохранение</summary>
		BaseSizeQM0 = 950,											///<summary>950 БАЗОВЫЙ_ОБЪЕМ_ПАМЯТИ_QM0 Сохранение</summary>
		BaseSizeQM1,												///<summary>951 БАЗОВЫЙ_ОБЪЕМ_ПАМЯТИ_QM1 Сохранение</summary>
		BaseSize = 948,												///<summary>948 БАЗОВЫЙ_ОБЪЕМ_ПАМЯТИ Сохранение</summary>
		MonitorData1 = 1010,										///<summary>1010 ПАРАМЕТРЫ_КОНТРОЛЯ_ДАННЫХ_1 Сохранение</summary>
		MonitorData2,												///<summary>1011 ПАРАМЕТРЫ_КОНТРОЛЯ_ДАННЫХ_2 Сохранение</summary>
		MonitorData3,												///<summary>1012 ПАРАМЕТРЫ_КОНТРОЛЯ_ДАННЫХ_3 Сохранение</summary>
		MonitorData4,												///<summary>1013 ПАРАМЕТРЫ_КОНТРОЛЯ_ДАННЫХ_4 Сохранение</summary>
		MonitorData5,												///<summary>1014 ПАРАМЕТРЫ_КОНТРОЛЯ_ДАННЫХ_5 Сохранение</summary>
		MonitorData6,												///<summary>1015 ПАРАМЕТРЫ_КОНТРОЛЯ_ДАННЫХ_6 Сохранение</summary>
		MonitorData7,												///<summary>1016 ПАРАМЕТРЫ_КОНТРОЛЯ_ДАННЫХ_7 Сохранение</summary>
		MonitorData8,												///<summary>1017 ПАРАМЕТРЫ_КОНТРОЛЯ_ДАННЫХ_8 Сохранение</summary>
		MonitorData9,												///<summary>1018 ПАРАМЕТРЫ_КОНТРОЛЯ_ДАННЫХ_9 Сохранение</summary>
		MonitorData10,												///<summary>1019 ПАРАМЕТРЫ_КОНТРОЛЯ_ДАННЫХ_10 Сохранение</summary>
		NameType = 1058,											///<summary>1058 ТИП_ИМЕНИ Сохранение</summary>
		ManualData = 1062,											///<summary>1062 Ручной_Ввод_Данных Сохранение</summary>
		UseAccounting = 1172,										///<summary>1172 ИСПОЛЬЗОВАТЬ_УЧЕТ Сохранение</summary>
		PorogRegTemp = 1214,										///<summary>1214 ПОРОГ_РЕГИОНАЛЬНОЙ_ТЕМП Сохранение</summary>
		EnableAckQueue = 1219,										///<summary>1219 Разрешено_Подтверждение_Очередей Сохранение</summary>
		InquireMonthProf = 1343,									///<summary>1343 ЗАПРАШИВАТЬ_МЕСЯЧНЫЙ_ПРОФИЛЬ Сохранение</summary>
		InquireDayProf,												///<summary>1344 ЗАПРАШИВАТЬ_СУТОЧНЫЙ_ПРОФИЛЬ Сохранение</summary>
        InquireYearProf = 2237,										///<summary>2237 ЗАПРАШИВАТЬ_ГОДОВОЙ_ПРОФИЛЬ_ЭЛ Сохранение</summary>
        InquireProf1 = 1345,										///<summary>1345 ЗАПРАШИВАТЬ_ПРОФИЛЬ_1 Сохранение</summary>
		InquireProf2 = 1376,										///<summary>1376 ЗАПРАШИВАТЬ_ПРОФИЛЬ_2 Сохранение</summary>
		KU_Numerator = 1355,										///<summary>1355 КОЭФФИЦИЕНТ_УСТРОЙСТВА_ТРАНС_НАПР_ЧИСЛИТЕЛЬ Сохранение</summary>
		KI_Numerator = 1357,										///<summary>1357 КОЭФФИЦИЕНТ_УСТРОЙСТВА_ТРАНС_ТОК_ЧИСЛИТЕЛЬ Сохранение</summary>
		KU_Denominator = 1356,										///<summary>1356 КОЭФФИЦИЕНТ_УСТРОЙСТВА_ТРАНС_НАПР_ЗНАМЕНАТЕЛЬ Сохранение</summary>
		KI_Denominator = 1358,										///<summary>1358 КОЭФФИЦИЕНТ_УСТРОЙСТВА_ТРАНС_ТОК_ЗНАМЕНАТЕЛЬ Сохранение</summary>
		MaxDiffTime = 1407,											///<summary>1407 МАКСИМАЛЬНАЯ_ДЕЛЬТА_ПРИ_СИНХРОНИЗАЦИИ_ВРЕМЕНИ Сохранение</summary>
		PeriodQueryTU = 1420,										///<summary>1420 ПЕРИОД_СЧИТЫВАНИЯ_ТУ Сохранение</summary>
		PeriodQueryTS = 1423,										///<summary>1423 ПЕРИОД_СЧИТЫВАНИЯ_ТС Сохранение</summary>
		KU_Delim = 1428,											///<summary>1428 КОЭФФИЦИЕНТ_УСТРОЙСТВА_ТРАНС_НАПР_ДЕЛИТЕЛЬ Сохранение</summary>
		KI_Delim,													///<summary>1429 КОЭФФИЦИЕНТ_УСТРОЙСТВА_ТРАНС_ТОК_ДЕЛИТЕЛЬ Сохранение</summary>
		TypeInterface = 1446,										///<summary>1446 Тип_интерфейса Сохранение</summary>
		/// <summary>
		/// IPAddress is 20, below AddressObjInf = 21, although it is listed here.
		/// </summary>
		IPAddress = 20, 											///<summary>20 IP_АДРЕС Сохранение</summary>
		IPAddress2 = 2194,											///<summary>2194 IP_АДРЕС_2 Сохранение</summary>
		IPAddress3 = 2230,											///<summary>2230 IP_АДРЕС_3 Сохранение</summary>
		IPAddress4 = 2231,											///<summary>2231 IP_АДРЕС_4 Сохранение</summary>
		IPAddress5 = 2232,											///<summary>2232 IP_АДРЕС_5 Сохранение</summary>
		IPAddress6 = 2233,											///<summary>2233 IP_АДРЕС_6 Сохранение</summary>
		IPAddress7 = 2234,											///<summary>2234 IP_АДРЕС_7 Сохранение</summary>
		IPAddress8 = 2235,											///<summary>2235 IP_АДРЕС_8 Сохранение</summary>
		/// <summary>
		/// IPAddressClient and AllowedIP share 1448.
		/// </summary>
		IPAddressClient = 1448,										///<summary>1448 IP-адрес клиента Сохранение</summary>
		DebugIU = 1449,												///<summary>ОТЛАДКА_ИУ Сохранение</summary>
        СollectionOfTM_IU = 2249,                                   ///<summary>СБОРКА_ТМИ_ИУ Сохранение</summary>
        FixAddresses = 2338,                                        ///<summary>Фиксировать_адреса Сохранение</summary>
        ConfigurationSource = 2336,                                 ///<summary>Источник_конфигурации Сохранение</summary>
        ConfigurationSourceOptions = 2337,                          ///<summary>Параметры_источника_конфигурации Сохранение</summary>
        MaskChannels = 1460,										///<summary>МАСКА_КАНАЛОВ Сохранение</summary>
		QueryDebug = 1490,											///<summary>ОТЛАДКА_ЗАПРОСОВ Сохранение</summary>
		SignalLevel = 1494,											///<summary>УРОВЕНЬ_СИГНАЛА_ЭФИРА Сохранение</summary>
		ServerInterface = 1500,										///<summary>ИНТЕРФЕЙС_СЕРВЕРА Сохранение</summary>
		DeviceInterface = 1501,										///<summary>ИНТЕРФЕЙС_УСТРОЙСТВА Сохранение</summary>
		InquireProfPhaseA = 1504,									///<summary>ЗАПРАШИВАТЬ_ПРОФИЛЬ_ФАЗЫ_А Сохранение</summary>
		InquireProfPhaseB = 1505,									///<summary>ЗАПРАШИВАТЬ_ПРОФИЛЬ_ФАЗЫ_В Сохранение</summary>
		InquireProfPhaseC = 1506,									///<summary>ЗАПРАШИВАТЬ_ПРОФИЛЬ_ФАЗЫ_С Сохранение</summary>
		TypeMeter = 1716,											///<summary>1716 ТИП_СЧЕТЧИКА Сохранение</summary>
		ID_IED = 1718,												///<summary>1718 ID_IED Сохранение</summary>
		InquireEventLog = 1744,										///<summary>1744 ЗАПРАШИВАТЬ_ЖУРНАЛ_СОБЫТИЙ Сохранение</summary>
		ErrorCount,													///<summary>1745 КОЛИЧЕСТВО_ОШИБОК Сохранение</summary>
        PeriodMeasure = 1750,										///<summary>1750 ПЕРИОД_ИЗМЕРЕНИЯ Сохранение</summary>
        UsePeriodMeasure = 2333,									///<summary>2333 ИСПОЛЬЗОВАТЬ_ПЕРИОД_ИЗМЕРЕНИЯ Сохранение</summary>
        MaxMessageSize = 1754,										///<summary>1754 МАКСИМАЛЬНЫЙ_РАЗМЕР_СООБЩЕНИЯ Сохранение</summary>
		HotReserve,													///<summary>1755 ГОРЯЧИЙ_РЕЗЕРВ Сохранение</summary>
		TypeObject = 1757,											///<summary>1757 ТИП_ОБЪЕКТА Триггер</summary>
		AbsoluteAperture = 1759,									///<summary>1759 АБСОЛЮТНОЕ_ЗНАЧЕНИЕ_АПЕРТУРЫ Сохранение</summary>
		Denominator,												///<summary>1760 ЗНАМЕНАТЕЛЬ_ПРЕВЫШЕНИЕ_ПОРОГА_t1 Сохранение</summary>
		PorogTimeoutT1,												///<summary>1761 ПОРОГ_ТАЙМАУТ_Т1 Сохранение</summary>
		PorogTimeoutT2,												///<summary>1762 ПОРОГ_ТАЙМАУТ_Т2 Сохранение</summary>
		PorogTimeoutT3 = 1765,										///<summary>1765 ПОРОГ_ТАЙМАУТ_Т3 Сохранение</summary>
		PorogTimeoutT4,												///<summary>1766 ПОРОГ_ТАЙМАУТ_Т4 Сохранение</summary>
		MaskEnergy = 2238,											///<summary>2238 МАСКА_НАКОПЛЕННОЙ_ЭНЕРГИИ Сохранение</summary>
		Energy1 = 1767,												///<summary>1767 НАКОПЛЕННАЯ_ЭНЕРГИЯ_1 Сохранение</summary>
		Energy2,													///<summary>1768 НАКОПЛЕННАЯ_ЭНЕРГИЯ_2 Сохранение</summary>
		Energy3,													///<summary>1769 НАКОПЛЕННАЯ_ЭНЕРГИЯ_3 Сохранение</summary>
		Energy4,													///<summary>1770 НАКОПЛЕННАЯ_ЭНЕРГИЯ_4 Сохранение</summary>
		MaxIdCounterIU,												///<summary>1771 МАКС_ИД_СЧЕТЧИКА_ИУ Сохранение</summary>
		Host2 = 1773,												///<summary>1773 HOST_2 Сохранение</summary>
        Host3 = 2215,												///<summary>2215 HOST_3 Сохранение</summary>
        Host4 = 2216,												///<summary>2216 HOST_4 Сохранение</summary>
        Host5 = 2605,                                               ///<summary>2605 HOST_5 Сохранение</summary>
        DiagChannels = 2236,                                        ///<summary>2236 ДИАГНОСТИЧЕСКИЕ_КАНАЛЫ Сохранение</summary>
        APN = 1382,													///<summary>1382 ACCESS_POINT_NAME Сохранение</summary>
		UserName = 1383,											///<summary>1383 ИМЯ_ПОЛЬЗОВАТЕЛЯ Сохранение</summary>
		TimeoutInitialization = 2218,								///<summary>2218 ТАЙМАУТ_ИНИЦИАЛИЗАЦИИ Сохранение</summary>
		DebugRadioClock = 1772,										///<summary>1772 ОТЛАДКА_РАДИОЧАСОВ Сохранение</summary>
		DebugService = 1775,										///<summary>1775 ОТЛАДКА_СЛУЖБЫ_ТАЙМЕРОВ Сохранение</summary>
		TempLogRecordsCount,										///<summary>1776 КОЛИЧЕСТВО_ЗАПИСЕЙ_ЖС_ИЗМЕРЕНИЙ_ТЕМПЕРАТУРЫ Сохранение</summary>
		TypeServer = 1778,											///<summary>1778 ТИП_СЕРВЕРА Сохранение</summary>
		NumberInput2 = 1780,										///<summary>1780 ВХОДНОЙ_НОМЕР_2 Сохранение</summary>
		DiagEventLogStorageSize,									///<summary>1781 РАЗМЕР_ХРАНИМЫХ_ДИАГНОСТИЧЕСКИХ_ЖУРНАЛОВ Сохранение</summary>
		DigitIdent,													///<summary>1782 ЦИФРОВОЙ_ИДЕНТ Сохранение</summary>
		DebugWatchdog,												///<summary>1783 ОТЛАДКА_WATCHDOG Сохранение</summary>
		DebugIEC104 = 2269,											///<summary>2269 ОТЛАДКА_ИЕС_104 Сохранение</summary>
		DebugTunnel = 2272,											///<summary>2272 ОТЛАДКА_ТУННЕЛЯ Сохранение</summary>
		IuOpcUserId = 1784,											///<summary>1784 ИДЕНТИФИКАТОР_ИУ_ОПС Сохранение</summary>
		IuOpcPrintName,												///<summary>1785 ПЕЧАТНОЕ_ИМЯ_ИУ_ОПС Сохранение</summary>
        TemplateCsv = 1787,											///<summary>1787 ШАБЛОН_CSV Сохранение</summary>
        LoadedTemplateCsv = 2258,                                   ///<summary>2258 ЗАГРУЖЕННЫЙ_ШАБЛОН_CSV Сохранение</summary>
		Options = 1800,												///<summary>1800 ОПЦИИ_файл Сохранение</summary>
		Frequency = 1805,											///<summary>1805 ЧАСТОТА Разовый замер</summary>
		NTPTCPPort = 2595,											///<summary>2595 НТП_ТСР_ПОРТ Сохранение</summary>
		NTP = 1820,													///<summary>1820 НТП Сохранение</summary>
		NTPServer,													///<summary>1821 НТП_СЕРВЕР Сохранение</summary>
		NTPServer2 = 2594,											///<summary>2594 НТП_СЕРВЕР_2 Сохранение</summary>
		Task = 1832,												///<summary>1832 ТАСК Сохранение</summary>
		TypeBMRZ = 1834,											///<summary>1834 ПЕРЕДАВАТЬ_ТИП_БМРЗ Сохранение</summary>
		Teploenergetic,												///<summary>1835 Теплоэнергетический Сохранение</summary>
		Load = 1836,
		Constant = 1842,
		Capabilities = 1843,
		NTPLogSize = 1844,
		ChangeValue = 1845,
		ModeUSPDinMK01 = 1849,
		Profile2WriteArhiv = 1855,
		TM_prdata = 1856,
		SequenceWords = 1857,
		SequenceBytes = 1858,
		EventsTransfer = 2590,
		Identifier = 1903,
		TypeInputTII = 107,
		Data = 184,
		MeasureUnit = 211,
		DelaySaveInDb = 216,
		SuppressQueries = 222,
		IdentChannel = 240,
		ServerName = 245,
		FileName = 246,
		ResetOnInterval = 253,
		EventCode = 278,
		SameSequence = 286,
		MACAddress = 340,
		MaskCenters = 343,
		UsingModem = 346,
		SubversionPO = 497,
		SqueezeLength = 508,
		FixedImplied = 515,
		EnableSettingsReserveChannel = 524,
		EnableSqueeze = 528,
		EventDescription = 640,
		TypeProtocol = 702,
		GUID = 774,
		NameChannelServer = 1443,
		UIDObject = 818,
		/// <summary>
		/// The members from here to the virtual block carry explicit codes and no per-code comment.
		/// Their value is the only key, so a new member must use a code not already taken unless it
		/// is meant to be an alias.
		/// </summary>
		IDSource = 2310,
		DataSourceName = 2347,
		TimeZone = 855,
		DebugPluginManager = 928,
		DebugExchangeServer = 929,
		EnableDaylight = 1390,
		DaylightTransitionRules = 1003,
		NumberReserveChannel = 988,
		NumberReserveChannelOPC = 1433,
		NumberSectionLinkIni = 989,
		StateImport = 1249,
		LevelAssociateSection = 1466,
		EnableSeparateConfig = 1502,
		SeparateConfigData = 1503,
		CommentObject = 1706,
		SelectExecution = 1917,
		Tx485Activity = 175,
		LogicalType = 326,
		RTSPause = 484,
		Host = 247,
		UseTimeZone = 269,
		ModificationDevice = 348,
		Use_ratio_all_Tit = 257,
		ModeReceiveSettTIT = 598,
		MaskGroups = 341,
		TimeSuppressionOfRejection = 97,
		TimeSuppressionThreshold = 98,
		AveragingTime = 102,
		OutputRangeOfSensor = 177,
		Inversion = 248,
		Coefficient = 309,
		MaximumInput = 328,
		MinimumInput = 344,
		Description = 1491,
		Deviation = 428,
		Inaccuracy = 1341,
		Threshold1 = 504,
		Threshold2 = 505,
		Threshold3 = 506,
		Threshold4 = 507,
		Threshold5 = 510,
		Threshold6 = 512,
		FilterTime = 516,
		Transformation = 518,
		ParameterPriority = 2326,
		Priority = 530,
		AuxDataPriority = 531,
		ControlBreakLoop = 307,
		TimeSwitching = 95,
		ControlWorkTU = 306,
		StandardAddressesWithTU = 267,
		HoldTime = 93,
		PauseBetweenAttempts = 455,
		CountAttemptsInclude = 770,
		AuxQueryPeriod = 477,
		DeviceAddressStructure = 1256,
		ClientAddress = 1254,
		LogicalDeviceAddress = 1253,
		CancelCommand = 1378,
		LogicName = 1388,
		Command = 1350,
		CommandState = 1353,
		CommandProgress = 1351,
		CommandsProgress = 1352,
		CommandResult = 608,
		TypeStructPO = 1375,
		Name = 411,
		Type = 2170,
		Memo = 1024,
		PasswordFirstLevel = 453,
		PasswordSecondLevel = 454,
		PasswordThridLevel = 1477,
		StartProtocol = 1257,
		/// <summary>
		/// PhoneNumber repeats TelephoneNumber's 393, and NumberInput counts on from
		/// TelephoneNumber, not from this line.
		/// </summary>
		PhoneNumber = 393,
		ObjectNumber = 775,
		MeasurementPointCode = 939,
		RS485Mode = 31,
		DataBits = 282,
		CountLogicChannels = 283,
		CommandRepeatCount = 284,
		StopBits = 287,
		ControlDb = 301,
		Parity = 302,
		MaxErrorsCount = 333,
		TimeoutCalculationMode = 590,
		DTRControl = 602,
		BaudRate = 632,
		TypeChannel = 697,
		ModemType = 701,
		/// <summary>
		/// AllowedIP has the same value as IPAddressClient, 1448.
		/// </summary>
		AllowedIP = 1448,
		State = 646,
		ObjectState = 1391,
		DebugLevel1 = 434,
		DebugLevel2 = 435,
		DebugLevel3 = 436,
		DebugLevel6 = 439,
		LogManager = 440,
		ActivityPeriod = 465,
		ActivityInterval = 251,
		ActivityControl = 724,
		ActivityBegin = 357,
		HaveConnection = 384,
		PollDevice = 1738,
		CareAboutConnectionTime = 744,
		ActivityBeginTime1 = 77,
		ActivityBeginTime2 = 78,
		ActivityBeginTime3 = 79,
		ActivityBeginTime4 = 80,
		ActivityEndTime1 = 81,
		ActivityEndTime2 = 82,
		ActivityEndTime3 = 83,
		ActivityEndTime4 = 84,
		FrameSize = 200,
		DataFieldSize = 1374,
		ConnectionTimeLimit = 408,
		ConnectionTimeOutNoLink = 667,
		ConnectionTimeOut = 672,
		/// <summary>
		/// ConnectionTimeOutT1 shares 674 with TimeoutT1.
		/// </summary>
		ConnectionTimeOutT1 = 674,
		QualityControl = 725,
		AnswerTimeOut = 668,
		OpeningTimeOut = 670,
		RemoteChangingParameters = 721,
		AnswerEndTimeOut = 669,
		DataReceiving = 520,
		LogFilesPath = 552,
		FolderFiles = 1248,
		DisconnectOnIdleTimeOut = 430,
		AsyncMode = 47,
		DisconnectAfterManyErrors = 429,
		Value = 232,
		RoleMainReserve = 1710,
		ServiceMode = 1713,
		TCPIPMode = 934,
		MaskSubnet = 1458,
		NetGate = 1459,
		DhcpActive = 2222,
		OfflineMode = 1346,
		ProfileER = 1369,
		ProfileOm2000 = 1370,
		ProfileSCADAValnevia = 1371,
		MaxDevices = 1507,
		MaxControllers = 1508,
		Mode = 591,
		ModeOfClock = 1402,
		NetSize = 1259,
		NetKey = 1260,
		ModemControl = 726,
		IdleRestartTimeout = 1381,
		ConnectionDelay = 1403,
		ConnectionMode = 1386,
		PhoneNumber2 = 1384,
		PhoneNumber3 = 1385,
		TypeDeviceUchet = 1427,
		ValueType = 1432,
		SubtypeDeviceUchet = 1485,
		TypesForReplace = 1486,
		PluginData = 1405,
		PluginWorkMode = 1380,
		Thresholds = 1392,
		MonitoredValue = 1393,
		MonitoredRelativeDeviation = 2332,
		Hysteresis = 2327,
		MaskOsc = 2334,
		MaskEnvelope = 2335,
		Actions = 1394,
		MainChannel = 1831,
		/// <summary>
		/// Codes from VirtMinimum = 1000000000 upward form a separate virtual range. VirtMinimum
		/// and VirtDatetimeReplaceCEE share its first value, so a check of the form code &gt;=
		/// VirtMinimum includes VirtDatetimeReplaceCEE. All these values stay below int.MaxValue,
		/// which is 2147483647.
		/// </summary>
		VirtMinimum = 1000000000,
		VirtDatetimeReplaceCEE = 1000000000,
		VirtTimeZoneNewCEE = 1000000001,
		VirtDaylightNewCEE = 1000000002,
		VirtMainChannel = 1000000010,
		VirtNewIPAdress = 1000000011,
		VirtNewNetMask = 1000000012,
		VirtIsChecked = 1000001000,
		VirtLastGoodSchedule = 1000002000,
		VirtLastGoodTariffSchedule = 1000002001,
		VirtLastGoodDeviceTemplate = 1000002002,
		BeginTimeCorrectionPeriod = 1411,
		EndTimeCorrectionPeriod = 1412,
		Formula = 1018,
		ClassA = 1362,
		ClassR = 1363,
		ObjectCosem = 1470,
		Xaml = 1401,
		DataAccessSecurityLevel = 1480,
		Phase = 1495,
		Ground = 1496,
		PhaseA = 1497,
		PhaseB = 1498,
		PhaseC = 1499,
		PhaseAInterpretation = 1703,
		PhaseBInterpretation = 1704,
		PhaseCInterpretation = 1705,
		SortMethod = 1467,
		ProfileEntries = 1468,
		EntriesInUse = 1469,
		CapturePeriod = 1404,
		ContractTimeBegin = 1700,
		ContractTimeEnd = 1701,
		ContractTimeEndFact = 1702,
		AverInterval = 1410,
		AccountingChannel = 1395,
		LEDEnergy = 1398,
		TariffActivationTime = 1431,
		EventsTimestamp = 1739,
		ProfileTimestamp = 1740,
		ProfileDailyTimestamp = 1741,
		ProfileMonthlyTimestamp = 1742,
		LastCorrectionTime = 1743,
		Begin = 356,
		End = 300,
		QueryDelayPeriod = 1085,
		NoAnswerCount = 657,
		TimeShift = 945,
		Demo = 975,
		KeyBeep = 979,
		EscToSplash = 980,
		ScrollOneString = 981,
		Timestamp = 1748,
		Season = 620,
		Comment = 1749,
		/// <summary>
		/// DebugTimers is an alias of DebugTimes, 932.
		/// </summary>
		DebugTimers = 932,
		DebugPluginTimers = 933,
		/// <summary>
		/// 8001 lies between the ordinary codes and the virtual range.
		/// </summary>
		XmlSTypeObject = 8001,
		LengthTotalAddresses = 203,
		LengthAddressField = 199,
		OpcTag = 1797,
		Compression = 1798,
		Level3TemplateSelect = 1799,
		Initiator = 1822,
		ControlCRC = 1830,
		TarifCount = 1833,
		BalanceTreshhold = 1484,
		UseBalanceProfile = 1839,
		SessionDuration = 208,
		SwitchTimeout = 1050,
		TimeSyncParams = 1865,
		QueryParams = 1866,
		ReserveChannel = 1868,
		NameGroup = 1994,
		AddDevicesAutomaticaly = 1869,
		SupplyItem_06 = 1886,
		FIO = 1900,
		ContractNumber = 1898,
		SealNumber = 1899,
		CategoryPerson = 1895,
		InitializationString = 1946,
		InitializationString2 = 1947,
		InitializationString3 = 1948,
		MeasurementID = 2000,
		PhthaseManagement = 2017,
		MonitorConnection = 2019,
		CodePO = 2058,
		InterfaceCOM = 2059,
		InterfaceEthernet = 2060,
		BackgroundScanFlag = 2061,
		BackgroundScanFrequency = 2062,
		MaskAccessChannel = 2063,
		MaskAutomaticIssuance = 2064,
		ShiftTimeZoneFromLocal = 2120,
		EventsIVKE = 2134,
		IMEI = 2135,
		PeriodIntegrationCommercialAccounting = 2148,
		PeriodIntegrationTechnicalAccounting = 2149,
		NumberInput3 = 2213,
		NetworkMetric = 2220,
		ModeReserve = 2221,
		NumberSIM = 2225,
		AddressingType = 2239,
		PeriodIdleRestart = 2246,
		RemoteControlKey = 2260,
		RemoteControlPUType = 2261,
		NeedWDT = 2270,
		AllowTimeSetting = 2273,
		ClockRadioPriority = 2275,
		PTPPriority = 2276,
		NTPPriority = 2277,
		ControllersHotReservePriority = 2278,
		ConfiguratorPriority = 2279,
		CANPriority = 2280,
		WEBPriority = 2281,
		Channel1Priority = 2282,
		Channel2Priority = 2283,
		Channel3Priority = 2284,
		Channel4Priority = 2285,
		Channel5Priority = 2286,
		Channel6Priority = 2287,
		Channel7Priority = 2288,
		Channel8Priority = 2289,
		TimeInterval = 2292,
		DiskFull = 2299,
		DiskFree = 2300,
		NominalVoltage = 833, 										///<summary>833 номинальный первичный напряжение, кВ Сохранение</summary>
		NominalCurrent = 834,										///<summary>834 номинальный первичный ток, А Сохранение</summary>
		PrimaryCurrent = 2180,										///<summary>2180 ПЕРВИЧНЫЙ_ТОК_ТТ Сохранение</summary>
		SecondaryCurrent = 2181,									///<summary>2181 ВТОРИЧНЫЙ_ТОК_ТТ Сохранение</summary>
		LinearPrimaryVoltage = 2303,								///<summary>2303 НОМИНАЛЬНОЕ_ПЕРВИЧНОЕ_ЛИНЕЙНОЕ_НАПРЯЖЕНИЕ Сохранение</summary>
		LinearSecondaryVoltage = 2304,								///<summary>2304 НОМИНАЛЬНОЕ_ВТОРИЧНОЕ_ЛИНЕЙНОЕ_НАПРЯЖЕНИЕ Сохранение</summary>
		PhasePrimaryVoltage = 2305,									///<summary>2305 НОМИНАЛЬНОЕ_ПЕРВИЧНОЕ_ФАЗНОЕ_НАПРЯЖЕНИЕ Сохранение</summary>
		PhaseSecondaryVoltage = 2306,								///<summary>2306 НОМИНАЛЬНОЕ_ВТОРИЧНОЕ_ФАЗНОЕ_НАПРЯЖЕНИЕ Сохранение</summary>
		ConnectingScheme = 832,										///<summary>832 Способ_подключения Сохранение</summary>
		MeterProhibition = 2307,									///<summary>2307 Запрет_счетчику Сохранение</summary>
		MaskPermission = 2308,										///<summary>2308 Маска_разрешения Сохранение</summary>
		DataType = 2309,											///<summary>2309 Тип_Данных Сохранение</summary>
		MeasurementStorageType = 2317,								///<summary>2317 Тип_хранения_измерений Сохранение</summary>
		OscillogrammRecording = 2320,								///<summary>2320 Осциллограммы_запись Сохранение</summary>
		EnvelopeRecording = 2321,									///<summary>2321 Огибающие_запись Сохранение</summary>
		FixMaximum = 2328,											///<summary>2328 Фиксировать_максимум Сохранение</summary>
		FixMinimum = 2329,											///<summary>2329 Фиксировать_минимум Сохранение</summary>
		FixMaximumPeriod = 2330,									///<summary>2330 Период_фиксации_максимума Сохранение</summary>
		FixMinimumPeriod = 2331,									///<summary>2331 Период_фиксации_минимума Сохранение</summary>
        AccountingMode = 2339,                                      ///<summary>2339 РЕЖИМ_УЧЕТА Сохранение</summary>
        PollingDepthAtInitiallization = 2240,                       ///<summary>Глубина опроса при инициализации Сохранение</summary>
		RoutingPolicy = 2363,										///<summary>2363 Политика_РОУТИНГА Сохранение</summary>
		ListMeteringDevicesInRoute = 2364,							///<summary>2364 Список_приборов_учета_в_маршруте Сохранение</summary>
		MaskSynchronousRecordingWaveformsAndEnvelopes = 2365,		///<summary>2365 Маска_синхронной_записи_осциллотонгарм_и_огибающих Сохранение</summary>
		FrameTypeTS3 = 2366,										///<summary>2366 Тип_кадра_ТС_3 Сохранение</summary>
		MaximumWaveformSize = 2367,									///<summary>2367 Максимальный_размер_осциллограммы Сохранение</summary>
		DurationRecordingToFile = 2368,								///<summary>2368 Длительность_записи_в_файл Сохранение</summary>
		RollbackToStart = 2369,										///<summary>2369 Циклический_возврат_к_началу Сохранение</summary>
		AssignmentMask = 2370,										///<summary>2370 Маска_привязков Сохранение</summary>
		TransformationMask = 2371,									///<summary>2371 Маска_преобразования Сохранение</summary>
		RecordingWhenPowerOff = 2372,								///<summary>2372 Запись_при_отключенном_питании Сохранение</summary>
		GroupMaskForSendingCommand = 2373,							///<summary>2373 Групповая_маска_для_выдачи_команды Сохранение</summary>
		GroupMaskForReceptionCommand = 2374,						///<summary>2374 Групповая_маска_для_приема_команды Сохранение</summary>
        MaskParameters = 2445,                                      ///<summary>2445 МАСКА_ПАРАМЕТРОВ Сохранение</summary>
        MaskParameters2 = 2446,                                     ///<summary>2446 МАСКА_ПАРАМЕТРОВ_2 Сохранение</summary>
        UseBypassSwitch = 2448,                                     ///<summary>2448 ИСПОЛЬЗОВАТЬ_ОБХОДНОЙ_ВЫКЛЮЧАТЕЛЬ Сохранение</summary>
        NetworkInterfaceOperatingMode = 2483,                       ///<summary>2483 РЕЖИМ_РАБОТЫ_СЕТЕВОГО_ИНТЕРФЕЙСА Сохранение</summary>
        RingId = 2490,                                              ///<summary>2490 Ид_кольца Сохранение</summary>
        MulticastPeriod = 2491,                                     ///<summary>2491 Период_мультикаста Сохранение</summary>
		PortReadMode = 2492,										///<summary>2492 Режим_чтения_порта Сохранение</summary>
		PeriodForIssuingStatistics = 2591,							///<summary>2591 Период_выдачи_статистики_порта Сохранение</summary>
		ChannelNumber = 2344,										///<summary>2344 Номер_канала Сохранение</summary>
        TCPPort2 = 2195,                                            ///<summary>2195 ТСР_ПОРТ_2 Сохранение</summary>
        ConnectionType = 2592,                                      ///<summary>2592 ТИП_ПОДКЛЮЧЕНИЯ Сохранение</summary>
		AdvancedMode = 2593,										///<summary>2593 Расширенный_режим Сохранение</summary>
		StateMask = 2596,											///<summary>2596 Маска_состояния Сохранение</summary>
		Capacity = 2600,											///<summary>2600 Ёмкость Сохранение</summary>
		UseRAMQueue = 2603,											///<summary>2603 Использовать_очередь_в_ОЗУ Сохранение</summary>
		UsedNumbers,												///<summary>2604 Занятые_номера Сохранение</summary>
        DelayExchangeTX = 2606,                                     ///<summary>2606	DelayExchangeTX Сохранение</summary>
        DelayExchangeRX = 2607,                                     ///<summary>2607 DelayExchangeRX Сохранение</summary>
        VersionOSValnevia = 2608,                                        ///<summary>2608 VersionOSValnevia Корректировка</summary>

		#endregion
	};
	/// <summary>
	/// Перечисление фильтров свойств объекта
	/// </summary>
    public enum PropertyFilter
    {
        /// <summary>
        /// Each value is a single bit: 1, 8, 128 and 2048. Filters can therefore be OR-ed into one
        /// mask and tested with AND without overlapping. For example, Dispetcher | Administrator is
        /// 129.
        /// </summary>
        Dispetcher = 1,
        Tester = 8,
        Administrator = 128,
        Developer = 2048,
    };
	/// <summary>
	/// Перечисление возможных категорий типов значения свойств объектов
	/// </summary>
	public enum PropertyValueCategory
	{
		#region Системные категории типов данных
		/// <summary>
		/// These category codes are not contiguous: 30 and 31 are listed in reverse order, and 50,
		/// 51 and 100 stand apart. Code must compare them by name, not by range.
		/// </summary>
		SignedInteger		= 3,   // Целые со знаком
		Float			= 5,   // С плавающей точкой
		DateTime		= 7,   // Дата-время
		String			= 8,   // Строковые
		Array			= 9,   // Массивы (массивы битов, набор значений)
		Flag			= 11,  // Флаги
		Date			= 12,
		Time			= 13,
		UnsignedInteger	= 19, // Целые без знака
		WinFolderPath		= 21,  // Путь к папке (Windows)
		WinFilePath		= 22,  // Путь к файлу (Windows)
		QnxFolderPath		= 23,  // Путь к папке (Обычные символы)
		QnxFilePath		= 24,  // Путь к файлу (Обычные символы)
		GridBitMask		= 31,  // Битовое поле набора значений
		GridStrBitMask	= 30,  // Битовое поле набора строк
		Password = 50,	// Пароль
        DateTimeUtc = 51, //Дата-время UTC
        FormulaCalculate = 100, // Вычисление по формуле
		#endregion
	};
	/// <summary>
	/// Перечисление типов значений свойств всех объектов
	/// </summary>
	public enum PropertyValueType
	{
		#region Системные типы свойств

		/// <summary>
		/// These codes match the COM VARIANT type codes of the same names, for example VT_I4 = 3
		/// and VT_BSTR = 8. That keeps them directly interchangeable with OPC and COM values.
		/// </summary>
		I2 = 2,					// Целое со знаком 16-битовое
		I4 = 3,					// Целое со знаком 32-битовое
		R4 = 4,					// С плавающей точкой 32-битовое
		R8 = 5,					// С плавающей точкой 64-битовое
		Currency = 6,			// Числовое в денежном формате 64-битовое
		Date = 7,				// Дата
		String = 8,				// Строка
        /// <summary>
        /// As with VARIANT_BOOL, true is stored as -1, which has all 16 bits set, not 1.
        /// </summary>
        Bool = 11,               // Булевское 16-битовое 0 для FALSE и -1 для TRUE
        I1 = 16,                  // Целое со знаком 8-битовое
        UI1 = 17,                 // Целое без знака 8-битовое
        UI2 = 18,                 // Целое без знака 16-битовое
        UI4 = 19,                 // Целое без знака 32-битовое

        /// <summary>
        /// 0x2000 is the VARIANT array flag and 0x11 is the unsigned byte type, so this is a byte
        /// array with the value 0x2011, or 8209.
        /// </summary>
        Array = 0x2000 + 0x11,     // Битовое поле (синий цвет)

		#endregion
	};

    /// <summary>
    /// The layout follows OPC quality. The top two bits, masked by 0xC0, give good, uncertain or
    /// bad. The bits below them give the substatus, and the lowest two bits give the limit. The
    /// underlying type is short, so the values fit 16 bits.
    /// </summary>
    [Serializable]
    public enum Quality: short
    {
        //Качество 0 бит
        Good = 0xC0,
        /// <summary>
        /// Bad is zero, so a quality with nothing set reads as Bad once it is masked.
        /// </summary>
        Bad = 0x00,
        Uncertain = 0x40,

        //Маска 2 бита (0,1)
        Mask = 0xC0,

        //Дополнительная информация 7 бит (2-8)
        ConfigError = 0x04,
        /// <summary>
        /// Failure substatuses combine with the Bad bits, which are 00. For example, CommFailure
        /// 0x18 &amp; Mask gives 0x00, which is Bad.
        /// </summary>
        NotConnected = 0x08,
        DeviceFailure = 0x0C,
        SensorFailure = 0x10,
        /// <summary>
        /// The low two bits are the limit. Here 0x11 is SensorFailure 0x10 with bit 0, and 0x12 is
        /// the same with bit 1.
        /// </summary>
        SensorFailureLow = 0x11,
        SensorFailureHigh = 0x12,
        LastKnown = 0x14,
        CommFailure = 0x18,
        OutOfService = 0x1C,
        /// <summary>
        /// 0x44 &amp; 0xC0 gives 0x40, so LastUsable and the sensor and EGU values below it count
        /// as Uncertain.
        /// </summary>
        LastUsable = 0x44,
        SensorNotAccurate = 0x50,
        SensorNotAccurateLow = 0x51,
        SensorNotAccurateHigh = 0x52,
        EGUExeeded = 0x54,
        EGUExeededLow = 0x55,
        EGUExeededHigh = 0x56,
        SubNormal = 0x58,

        //Подстатус 4 бит (9-12)
        LocalOverride = 0xD8,

        //Расширенный статус 4 бит (13-16)
        Calculated = 0xC1,
        /// <summary>
        /// The values from 0xC1 to 0xF8 all keep the Good bits. For example, QueueDataPrior2 0xE8
        /// &amp; 0xC0 gives 0xC0. Code that tests only the mask therefore treats queued and
        /// calculated data as Good.
        /// </summary>
        CurrentData = 0xDC,
        QueueData = 0xE0,
        QueueDataPrior1 = 0xE4,
        QueueDataPrior2 = 0xE8,
        /// <summary>
        /// 0xCE is not in the 0xE0 to 0xE8 step pattern of the two members above it. It still masks
        /// to Good.
        /// </summary>
        QueueDataPrior3 = 0xCE,
        QueueDataStartPrior1 = 0xF0,
        QueueDataStartPrior2 = 0xF4,
        QueueDataStartPrior3 = 0xF8,

        //Информация расширенного статуса 1 бит (17)
        AggregatePropertyModa = 0x41,

        // extension
        ErrorCode = 0xFC
    }

    [Serializable]
    public enum Relation
    {
        /// <summary>
        /// Values 0 to 0xFF are link kinds stored on object relations. TemporaryLink is 0xFF, the
        /// top of that byte.
        /// </summary>
        Contains            = 0x0,     ///<summary>Структурная связь</summary>	
        LinkObject           = 0x4,     ///<summary>Связь - указатель</summary>	
        ChannelReserve       = 0x6,     ///<summary>Связь - указатель для резервного канала</summary>	
        LinkObjectOPC        = 0xA,     ///<summary>Связь - указатель для интерфейса OPC</summary>
        DataSource           = 0xB,     ///<summary>Последнее использование источника</summary>
        Template             = 0xC,     ///<summary>Ссылается на шаблонный объект</summary>
        TemporaryLink        = 0xFF,    ///<summary>Временная связь</summary>	
        /// <summary>
        /// 20000 to 20999 is a range of informational flags, not real link kinds. NoCreate has the
        /// same value as the range start, so range checks must include the bounds.
        /// </summary>
        DictionaryInformationBegin  = 20000,
        NoCreate             = 20000,   ///<summary>Нельзя создать раздел данного типа. Информационный флаг.</summary>
        Inherite             = 20001,	///<summary>Унаследованная структурная связь. Информационный флаг.</summary>
        NeededParentObject   = 20005,   ///<summary>Необходимость создания объекта вышестоящего типа. Информационный флаг.</summary>
        SelectObject         = 20007,   ///<summary>Разрешается выделение в дереве системы. Информационный флаг.</summary>
        DicLinkObject        = 20008,   ///<summary>Связь - указатель справочника.</summary>
        DictionaryInformationEnd    = 20999,
        /// <summary>
        /// Values from 30000 upward fall outside both ranges above.
        /// </summary>
        SkipedDictionaryBegin       = 30000,

        /// <summary>
        /// Any is -1 so it cannot collide with a real relation value.
        /// </summary>
        Any                             = -1,
    };

	/// <summary>
	/// Arguments for assigning a number. MinNumber and MaxNumber bound the range, UsedNumbers lists
	/// numbers already taken, and RemainNumbers is a count.
	/// </summary>
	public struct RepoCreateArgs
	{
		public int MinNumber;
		public int RemainNumbers;
		/// <summary>
		/// Being a struct field, this defaults to null, so code that reads it must handle null as
		/// well as an empty sequence.
		/// </summary>
		public IEnumerable<int> UsedNumbers;
		public int MaxNumber;
	}

    /// <summary>
    /// Результат выполнения функции SetValue
    /// </summary>
    public enum SetValueResult
    {
        /// <summary>
        /// Success is 0, so the default value of this enum means success.
        /// </summary>
        Success = 0,
        NotExists = 1, 
        WrongValueType = 2,
        DenySetPropertyValue = 3,
    }

    /// <summary>
    /// Режим поиска
    /// </summary>
    public enum SearchMode
    {
        OneLevel = 0,
        Recursive = 1
    }

	/// <summary>
	/// Режимы типов объектов
	/// </summary>
	public enum ObjectType
	{
#region Системные типы объектов
/// <summary>
/// The Description attribute holds display text. Several members share the same text, for example
/// Root, Server and AgentServer, so the text cannot be mapped back to a single member.
/// </summary>
[Description("ПК Типы")]
AnyERType				= -2,	///<summary>ПК Типы</summary>
[Description("ИВК")]
Root					= -1,	///<summary>ИВК</summary>
        [Description("Логический канал")]
        LogicChannel        = 0,    ///<summary>Логический канал</summary>
[Description("Устройство")]
Device					= 1,	///<summary>Устройство</summary>
		[Description("Контроллер")]
		Controller      = 2,	///<summary>Контроллер</summary>
[Description("Контроллер")]
AgentController			= 3,	///<summary>Контроллер</summary>
		[Description("Параметр")]
		Parameter       = 4,	///<summary>Параметр</summary>
		[Description("Группа параметров")]
		ParameterGroup  = 5,	///<summary>Группа параметров</summary>
		[Description("Интерфейс связи")]
		CommunicationLink=6,	///<summary>Интерфейс связи</summary>
[Description("Группа")]
Group					= 8,	///<summary>Группа</summary>
[Description("ИВК")]
Server					= 10,	///<summary>ИВК</summary>
[Description("Логический канал")]
ControllerLogicChannel	= 11,	///<summary>Логический канал</summary>
[Description("ИВК")]
AgentServer				= 12,	///<summary>ИВК</summary>
[Description("Устройство")]
AgentDevice				= 13,	///<summary>Устройство</summary>
		[Description("Канал измерения")]
		Measurement     = 14,   ///<summary>Канал измерения</summary>
[Description("Команды")]
MoreCommands			= 15,	///<summary>Команды</summary>
[Description("Команда")]
Command					= 16,	///<summary>Команда</summary>
[Description("Результат команды")]
CommandResult			= 17,	///<summary>Результат команды</summary>
			[Description("Представитель устройства")]
			ExhibitorDevice = 18,   ///<summary>Представитель устройства</summary>
[Description("Код события")]
CodeError				= 22,	///<summary>Код события</summary>
[Description("Конфигурация")]
Configuration			= 23,	///<summary>Конфигурация</summary>
[Description("Раздельные уставки")]
UniqueSets				= 40,	///<summary>Раздельные уставки</summary>
[Description("Шаблонный объект")]
TemplateObject			= 60,	///<summary>Шаблонный объект</summary>

	/// <summary>
	/// Begin and End members act as bounds for ranges. Project objects lie strictly between 799 and
	/// 998, and logical objects between 999 and 3998.
	/// </summary>
	[Description("Проектные объекты")]
	BeginProjectObjects	= 799,
[Description("Схема")]
Scheme					= 800,	///<summary>Схема</summary>
[Description("Проект")]
Project					= 801,
	EndProjectObjects	= 998,

	[Description("Логические объекты")]
	BeginLogicalObjects	= 999,
[Description("Объект")]
LogicObjects			= 1006,	///<summary>Объект</summary>
	EndLogicalObjects	= 3998,

	/// <summary>
	/// Energy-system kinds run from 4000 to 4009 inside the bounds 3999 and 4999. A new kind of
	/// this family must stay below 4999 to pass range checks.
	/// </summary>
	BeginEnergoSystem	= 3999,
[Description("Энергосистема")]
EnergoSystem	= 4000,	///<summary>Энергосистема</summary>
	[Description("Регион")]
	ES_Region	= 4001,	///<summary>Регион</summary>
	[Description("Разное")]
	ES_Other	= 4002,	///<summary>Разное</summary>
	[Description("Группа")]
	ES_Substation		= 4003,	///<summary>Группа</summary>
	[Description("Ячейка")]
	ES_Cell				= 4004,	///<summary>Ячейка</summary>
	[Description("Трансформатор")]
	ES_Transformer		= 4005,	///<summary>Трансформатор</summary>
	[Description("Аварии")]
	ES_Protection		= 4006,	///<summary>Аварии</summary>
	[Description("Измерения")]
	ES_Measure			= 4007,	///<summary>Измерения</summary>
	[Description("Телесигнализация")]
	ES_TS				= 4008,	///<summary>Телесигнализация</summary>
	[Description("Параметр")]
	ES_Parameter		= 4009,	///<summary>Параметр</summary>
	EndEnergoSystem		= 4999,

/// <summary>
/// 1200001 lies outside every bounded range above.
/// </summary>
[Description("Активная прямая")]
PEEnergy				= 1200001,	///<summary>Активная прямая</summary>
#endregion
	};
    public enum PluginWorkMode
    {
        /// <summary>
        /// The explicit values 0, 1 and 2 are stored or compared as numbers, so they must not be
        /// reordered.
        /// </summary>
        OPC = 0,
        Configurator = 1,
        Sunrise = 2
    }
	/// <summary>
	/// Перечисления Входной Источник
	/// </summary>
	public enum Source
	{
		/// <summary>
		/// The implicit values are 0, 1 and 2. Base is the default value.
		/// </summary>
		Base,
		User,
		Import
	}

    /// <summary>
    /// делим лист на группы по f(x)
    /// </summary>
    public enum TLGroupType
    {
        /// <summary>
        /// The implicit values run from 0 to 6 in declaration order, so inserting a member shifts
        /// every later value.
        /// </summary>
        GroupByTypes = 0,
        GroupByFactorys,
        GroupByNames,
        GroupByGroups,
        GroupByFunctions,
        GroupByPhases,
        GroupByObjects
    };
	/// <summary>
	/// Передача номера
	/// </summary>
	public enum TLOutNumber : int
	{
		/// <summary>
		/// All results are negative, so any value of zero or more can be treated as an assigned
		/// number.
		/// </summary>
		AutoNumberOpc = -1,		///<summary>Ошибка присвоения номера</summary>
		BusyNumbers = -2,		///<summary>Нет свободных номеров</summary>
		LimitZero = -3,			///<summary>Номер не может быть присвоен. Нет связи и его код так и остался 0</summary>
		ErrorRelation = -4,		///<summary>Запрет поиска по типу ласт, группе, конфигурации</summary>
		CanNotCreate = -5		///<summary>Указанному объекту указанного родителя не может быть создан</summary>
	};
	/// <summary>
	/// Создание
	/// </summary>
	public enum TLTypeInsert
	{
		/// <summary>
		/// Only PushBackNoLimit skips the PushLimit check. Import also skips numbering, the reverse
		/// link and events.
		/// </summary>
		PushBack = 0,			///<summary>Создание в результирующем списке</summary>
		Internal = 1,			///<summary>Создание во внутреннем списке</summary>
		Import = 2,				///<summary>Создание во внутреннем списке без нумерации, без создания обратной связи, без генерации событий</summary>
        PushBackNoLimit = 3     ///<summary>Создание в результирующем списке без проверки PushLimit</summary>
	};
}
