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

		/// <summary>
		/// Members the code uses that the list lacked. Their codes start at 3046, clear of the codes
		/// above, and are the ids the shipped dictionary (dictionary/MelnoroDic.sql) gives them.
		/// </summary>
		ACCESS_MASK_LINES_TU = 3046,
		Active = 3047,
		ActiveBitMask = 3048,
		ActivityInterface = 3049,
		AddHiAdr = 3050,
		AdditionalModeReceiveSettTIT = 3051,
		Addr = 3052,
		Address = 3053,
		AddressDevValue = 3054,
		AddressIP = 3056,
		AddrIO1 = 3057,
		AddrIO8 = 3058,
		ADJUSTMENT_EXPREGUL_CONTROL_CENTR = 3059,
		ADUTag_availablebyAB = 3060,
		ADUTag_availablebyABC = 3061,
		ADUTag_availablebyAC = 3062,
		ADUTag_availablebyACBA = 3063,
		ADUTag_availablebyBA = 3064,
		ADUTag_availablebyBC = 3065,
		ADUTag_availablebyCA = 3066,
		ADUTag_availablebyCB = 3067,
		Ag = 3068,
		Ag2 = 3069,
		Ag3 = 3070,
		Ag4 = 3071,
		AlarmCase = 3072,
		ALL_ACK = 3073,
		all_tu_default_conv = 3074,
		AllowCurrentData = 3075,
		ANSWER_FREE_TIME = 3076,
		ArchivedPositionNumber = 3077,
		ASDU = 3078,
		AUTO_CONFIG_KP = 3079,
		AUTO_DATA_TRANS_MASK = 3080,
		AutomaticTcpSettings = 3081,
		BACKSCAN_FREQUENCY = 3082,
		BACKSCAN_ON = 3083,
		basicAddressIECA = 3084,
		basicAddressIECB = 3085,
		basicAddressIECC = 3086,
		BiasTimeUTS = 3087,
		Block = 3088,
		Block1 = 3089,
		BMRZ_Addresses = 3090,
		BUFFERSIZE4APDU = 3091,
		C_PropType_Configuration_Data = 3092,
		C_PropType_Object_Address = 3093,
		calc = 3094,
		CAN__PermissionMask = 3095,
		CAN__SynchronousRecordingOfWaveformsAndEnvelopes = 3096,
		CAN_BAUD_RATE = 3097,
		CE = 3098,
		CEEId = 3099,
		CEEMainSettings = 3100,
		CenterNumber = 3101,
		CH_PASS = 3102,
		CHANNEL_TIMEZONE_SHIFT = 3103,
		ChannelIU_Baudrate = 3104,
		ChannelIU_CheckBusyChannel = 3105,
		ChannelIU_ComId = 3106,
		ChannelIU_CommandRepeat = 3107,
		ChannelIU_DataBits = 3108,
		ChannelIU_Parity = 3109,
		ChannelIU_StopBits = 3110,
		ChannelIU_SwitchSpeed = 3111,
		ChannelIU_TimeOut = 3112,
		ChannelIU_TypeReserveIED = 3113,
		ChannelLCD_DemoMode = 3114,
		ChannelLCD_EscToSplash = 3115,
		ChannelLCD_KeyBeep = 3116,
		ChannelLCD_ScrollOneString = 3117,
		ChannelPU_BkScanCot = 3118,
		ChannelPU_ClearBufferData = 3119,
		ChannelPU_ConfirmCS = 3120,
		ChannelPU_ConfirmIC = 3121,
		ChannelPU_CP24 = 3122,
		ChannelPU_EDT = 3123,
		ChannelPU_FormEI = 3124,
		ChannelPU_IECPrioPolicy = 3125,
		ChannelPU_IECTitSVA = 3126,
		ChannelPU_MinCycCycle = 3127,
		ChannelPU_TerminateIC = 3128,
		ChannelPU_TimestampCurr = 3129,
		Channels = 3130,
		ClockiInfoAltitude = 3131,
		ClockiInfoGeobindingSource = 3132,
		CM_СurrentCommunicationInterface = 3133,
		CMD_COMMAND_NUMFIELDS = 3134,
		CMD_STR_CMDLINE = 3135,
		CMD_STR_STDOUT = 3136,
		coCee_EventPollInterval = 3137,
		coCee_IUMeasureGroupPollingPeriod = 3138,
		coCee_IUOscListInterval = 3139,
		coCee_TimeSyncPeriod = 3140,
		code_id = 3141,
		coFileName = 3142,
		coIndex = 3143,
		coIntegratedAddressList = 3144,
		coIPAddress = 3145,
		coIUMinimalCyclePolTimeMs = 3146,
		coIUSecondsValueFilter = 3147,
		coIUSequenceReadThreshold = 3148,
		coMeasureGroupName = 3149,
		coMelnoro_IU_Capabilities = 3150,
		coMelnoro_IUOscConfig = 3151,
		coMelnoroFullTemplateName = 3152,
		CommandLine = 3153,
		CommonDescription = 3154,
		communicationAddress = 3155,
		communicationSpeed = 3156,
		CompanyName = 3157,
		ComPorts = 3158,
		ConditionFormula = 3159,
		Controller_DefineKP_Modif = 3160,
		ControlPUTimeout = 3161,
		ControlSaveDB = 3162,
		coPollIntervalGroup = 3163,
		CorrectInterval = 3164,
		coTemplateCsv = 3165,
		coTimeSyncPeriod = 3166,
		CP56Time2a_control = 3167,
		Crc = 3168,
		cts_ts_period = 3169,
		CurrentRange = 3170,
		CurrentRange2 = 3171,
		CutPeriod = 3172,
		DataBlock = 3173,
		DateAndTimeToolManufacture = 3175,
		DayStorageDeep = 3176,
		DECC_IED_CAPABILITIES = 3177,
		DecimalPoint = 3178,
		DeclineQualityT = 3179,
		defaultFullIECAddress = 3180,
		DetectTimeout = 3181,
		DEV_MODELDEV = 3184,
		Device_IedId = 3185,
		DEVICE_TYPE = 3186,
		dhcp_name = 3187,
		dhcp_name2 = 3188,
		dhcp_name3 = 3189,
		DhcpProcessingNameNetwork = 3190,
		DicPinnum = 3191,
		DPROP_NAME = 3192,
		DTU_Input_TypeRange = 3193,
		ElectricityImpulseImpule = 3194,
		EnterpriseName = 3195,
		ETHERNET_CONNECTION_TYPE = 3196,
		EVENT_ONLY_IVKE_S_AND3 = 3197,
		EVENT_QUEUE_HP_ACT = 3198,
		EVENT_QUEUE_HP_SIZE = 3199,
		EVENT_QUEUE_LP_ACT = 3200,
		EVENT_QUEUE_LP_SIZE = 3201,
		F_KP_File_Path = 3202,
		F_KP_Parameter_Path = 3203,
		F_KP_TU_Selection_Execution = 3204,
		factory_id = 3205,
		File37_Info = 3206,
		File37_LongNameObject = 3207,
		File37_NameCsv = 3208,
		File37_NameObject = 3209,
		FrequenceAdress = 3210,
		GENERAL_TK_KPU_DKU_EVM = 3211,
		gost_cots = 3212,
		Gps = 3213,
		GROUP_FLAGS2 = 3214,
		GroupsDevice = 3215,
		GUID_KP = 3216,
		HASH__NOT_CALCULATED = 3217,
		HOST_MP2 = 3218,
		HostHotReserve = 3219,
		hot_reserve_2460 = 3220,
		HOT_RESERVE_ACTIVE = 3221,
		HotReserveMask = 3222,
		HotReservePortLAN = 3223,
		HourShift = 3224,
		idAutoKey = 3225,
		idCanalComIed = 3226,
		idComIDSet = 3227,
		idFlags = 3228,
		idGroup = 3229,
		idInfCenter = 3230,
		IdInfObjAddress = 3231,
		idIntervalQueryAscue = 3232,
		idIvIntervalQueryAscue = 3233,
		idOperatorAccess = 3234,
		idTemplateCSVId = 3235,
		idTemplateFormatVersion = 3236,
		idTemplateObjectName = 3237,
		idTemplateRoot = 3238,
		IEC_address = 3239,
		IEC_OPC_NAME = 3240,
		IecPU_IECAckFormat = 3241,
		IecPU_IECGOSTCOTs = 3242,
		IecPU_IECObjAddrSize = 3243,
		IecPUDevice_LogicalSubtype = 3244,
		IedCeeId = 3245,
		ImportName = 3246,
		IncomeIntEthernetLAN = 3247,
		INDEX_S = 3248,
		IndexADU = 3249,
		InfoKP_NewAction = 3250,
		InitialAssignmentMask = 3251,
		InitialDurationRecordingToFileMS = 3252,
		InitialMaskChannels = 3253,
		InitialMaximumWaveformSize = 3254,
		InitialRecordingWhenPowerOff = 3255,
		InitialRollbackToStartMS = 3256,
		InitialTimeReactionUnusedLink = 3257,
		InitialTransformationMask = 3258,
		InputNumber = 3259,
		Int = 3260,
		Interface = 3261,
		InterfaceType = 3262,
		Inverse_control = 3263,
		IOA_Object_Info = 3264,
		IOA_START = 3265,
		IP = 3266,
		IsActive = 3267,
		IsFilteredInKP = 3268,
		IU_Capabilities = 3269,
		IU_dataType = 3270,
		IU_igr_num = 3271,
		IU_tk_number = 3272,
		IUDeviceName = 3273,
		Koef_kor = 3274,
		kp_ipaddress = 3275,
		kp_serialno = 3276,
		KPAddress = 3277,
		KpFileTransferData = 3278,
		KPid_ArchiveDeep = 3279,
		KPid_ArchiveStep = 3280,
		KPid_ConstSaveStep = 3281,
		KPid_Description = 3282,
		KPid_Format = 3283,
		KPid_IUProp = 3284,
		KPid_Ki = 3285,
		KPid_Ku = 3286,
		KPid_ShortName = 3287,
		KPid_TelesignalType = 3288,
		KPid_Type = 3289,
		KPid_Unit = 3290,
		LAN__MAC = 3291,
		LengtSymb = 3292,
		LevelDebugQueue = 3293,
		LineIndex = 3294,
		LoadedTemplateCsv_1787 = 3295,
		LOCATION = 3296,
		LOG_MESSAGE = 3297,
		LogHotserverMsg = 3298,
		LogHotserverRecieve = 3299,
		LogicTypeChannel = 3300,
		LogicTypeChannelPU = 3301,
		LogRS = 3302,
		LogRSChans = 3303,
		LogRsync = 3304,
		LOGS_CHANNEL = 3305,
		LogState = 3306,
		loopUnitVisualizationNecessity = 3307,
		Manager = 3308,
		Mask = 3309,
		MASK_SUBNETS = 3310,
		MaskExp = 3311,
		MASKGROUP = 3312,
		MaxSelfTimeDiff = 3313,
		MaxSize = 3314,
		MelnoroAddr = 3315,
		MeterDenominator = 3316,
		MeterNumerator = 3317,
		milLimitMI = 3318,
		MinimalTimeTU = 3319,
		mode_client = 3320,
		MODE_CONNECT = 3321,
		MODE_SEND = 3322,
		ModeSelfSync = 3323,
		MODIBUS_TABLE_ID = 3324,
		MODIFICATION = 3325,
		MONITORCONNECTION_ON = 3326,
		MonthStorageDeep = 3327,
		NA_SS = 3328,
		NameFromTemplate = 3329,
		NameSubType = 3330,
		NC_USPD_CLASS = 3331,
		net_gateway = 3332,
		NI_LVS_ALT_RK = 3333,
		NodeType = 3334,
		NomerInputIU = 3335,
		Nomerstolbca = 3336,
		Nomerstrochki = 3337,
		Norm_dat = 3338,
		Note = 3339,
		NSM1 = 3340,
		NSU1 = 3341,
		NTPAccuracy = 3342,
		NTPActive = 3343,
		NTPTimezone = 3344,
		Number = 3345,
		NUMBER_OBJECT = 3346,
		NumberCommunicationChannel = 3347,
		NumberID = 3348,
		NumberRelation = 3349,
		OBmenov = 3350,
		ONLY_BUF_137 = 3351,
		OPC_IO_tag = 3352,
		OPC_TAG_ADDRESS = 3353,
		operand = 3354,
		operation = 3355,
		OPL_Interface = 3356,
		Output = 3357,
		OutputRangeOfSensorTIT20 = 3358,
		P_HARD_NORM_DATATYPE = 3359,
		P_INF_ADDRESS = 3360,
		P_SOURCE_ID = 3361,
		P_UNIQUE_ID = 3362,
		Param1 = 3363,
		PASSWORD = 3364,
		password_cp = 3365,
		Path = 3366,
		PDC_IU_NUMBER = 3367,
		pdMelnoro_PollIntervalAsutp01 = 3368,
		pdMelnoro_PollIntervalStart = 3369,
		pdMelnoro_PollOtm_ChannelNumEvenDelay = 3370,
		pdMelnoro_PollOtm_ChannelNumOddDelay = 3371,
		pdMelnoroDeviceConstants = 3372,
		pereschet_value = 3373,
		Period_dat = 3374,
		PeriodMeasureTI = 3375,
		PeriodSyncNTP = 3376,
		PERMIT_CLOCK_SYNC_FR_CONTROL_CENTR = 3377,
		PERMIT_CMD_TU_FR_CONTROL_CENTR = 3378,
		PERMIT_CONFIGURATION_FR_CONTROL_CENTR = 3379,
		PERMIT_QUERY_DATA_FR_CONTROL_CENTR = 3380,
		PERMIT_SYSTEM_FR_CONTROL_CENTR = 3381,
		phantom = 3382,
		PK_CENTER_CONV = 3383,
		PK_DESCRIPTION = 3384,
		PK_GROUP_CONV = 3385,
		PK_MEASUREMENT_SYMBOL = 3386,
		PK_TEXT_YES_NO = 3387,
		poleIndex = 3388,
		PollingPeriodSubTII = 3389,
		PollingPeriodSubTIT = 3390,
		PollingPeriodTU = 3391,
		Port = 3392,
		portActivityControlTimeout = 3393,
		portAddress = 3394,
		portNumber = 3395,
		PortVLS = 3396,
		PR_ASDU = 3397,
		PR_CO_ACT = 3398,
		PR_CO_DEV = 3399,
		PR_DEFINED_MASK_OF_GENERAL_PURPOSE = 3400,
		PR_DEFINED_NETWORK_ADDRESS = 3401,
		PR_FUNC_TYPE = 3402,
		PR_GROUP_NUM = 3403,
		PR_MAC_AND_DEVID = 3404,
		PR_MASK_MONITORING_CENTER_1 = 3405,
		PR_MASK_MONITORING_CENTER_2 = 3406,
		PR_MODIF_REG = 3407,
		Pr_NetworkTimeServer = 3408,
		PR_NUM_GROUP = 3409,
		PR_PARITY = 3410,
		PR_PO_FIRMVARE_REVESION = 3411,
		PR_RESERVE_GATE = 3412,
		PR_SENSORS_PORT = 3413,
		Pr_SNTP_Parameter = 3414,
		PR_SOFTWARE_VERSION = 3415,
		PR_STD_GMT = 3416,
		PR_SUBNET_MASK = 3417,
		ProcessDataFrequency = 3418,
		ProfileMonthEnergyLP = 3419,
		ProgramName = 3420,
		PROP_AbstractInitialZoneModifier = 3421,
		PROP_ADS_CONFIRM_ORDER = 3422,
		PROP_ADS_CONFIRM_SYNC_TIME = 3423,
		PROP_ADS_CP24 = 3424,
		PROP_ADS_TERMINATE_IC = 3425,
		PROP_ADS_TIMESTAMP_CURR = 3426,
		PROP_CLEAR_DATA_BUFFER = 3427,
		PROP_CompPortType = 3428,
		PROP_CON_BUS_NUM = 3429,
		PROP_DEADZONE = 3430,
		PROP_DEVICECSV = 3431,
		PROP_HOMINAL_VOLTAGE = 3432,
		PROP_IEC_BK_SCAN_COT = 3433,
		PROP_IEC_MastGetsTSCurr = 3434,
		PROP_IEC_MIN_CYC_CYCLE = 3435,
		Prop_Interface = 3436,
		PROP_IsSep = 3437,
		PROP_KeepActiveState = 3438,
		PROP_KeepActiveState1 = 3439,
		PROP_KeepActiveState2 = 3440,
		PROP_KeepActiveState3 = 3441,
		PROP_KON_S_SEP = 3442,
		PROP_KP2_BPS = 3443,
		PROP_KP_Interface = 3444,
		PROP_KV_ACTIVITY_DIG = 3445,
		PROP_KV_TRANS_RS_BIT = 3446,
		PROP_KV_TRANS_RS_PARITETNIST = 3447,
		PROP_KV_TRANS_RS_STOP = 3448,
		PROP_KV_TRANS_RS_V = 3449,
		PROP_LOGICAL_NUMBER = 3450,
		PROP_ModbusMaster_ParityType = 3451,
		PROP_Number = 3452,
		PROP_OBJ_NUMBER = 3453,
		PROP_OTS_AI_MAX_I_ZNACH = 3454,
		PROP_OTS_AI_MAX_I_ZNACH_TT = 3455,
		PROP_OTS_L_ZAPR_SUMM_SCHET_BOOL = 3456,
		PROP_OTS_V_FAZ_ZNACH = 3457,
		PROP_OTS_V_FAZ_ZNACH_VT = 3458,
		PROP_OTS_V_LINE_ZNACH = 3459,
		PROP_OTS_V_LINE_ZNACH_VT = 3460,
		Prop_Parameters = 3461,
		PROP_PASSWORD = 3462,
		PROP_Period = 3463,
		PROP_REGISTRATION_NUMBER = 3464,
		PROP_SA_TransportType = 3465,
		PROP_SA_UserType = 3466,
		PROP_SERIAL = 3467,
		PROP_SmartSyncProperty = 3468,
		PROP_STRING_OPC_TAG = 3469,
		PROP_TCPIP = 3470,
		PROP_TEMPLATE_DEVICE_XML = 3471,
		PROP_TEMPLATE_NAME = 3472,
		Prop_Text = 3473,
		PROP_TimeCorrector = 3474,
		PROP_TIMEOUT_ANSWER = 3475,
		PROP_TimeoutT0BMWaitingForEstabl = 3476,
		PROP_TimeoutT1SendOrTestAPDUs = 3477,
		PROP_TimeoutT2ForACK = 3478,
		PROP_TimeoutT3TestFrameAlive = 3479,
		PROP_TimeSyncCycles = 3480,
		PROP_TS3SP = 3481,
		PROP_TS_AUX_DATA = 3482,
		PROP_TS_BUILT_IN_TS = 3483,
		PROP_TS_IU_PARAMS = 3484,
		PROP_UIDChannel = 3485,
		PROP_UNIT_LEVEL_1 = 3486,
		PROP_UNIT_LEVEL_2 = 3487,
		PropAccountingConfigAccountingMode = 3488,
		PropAccountingConfigAuxDataPriority = 3489,
		PropAccountingConfigCommonDataPriority = 3490,
		PropAccountingConfigCommProfilePriority = 3491,
		PropAccountingConfigCompatibilityMode = 3492,
		PropAccountingConfigConsiderTimeTransitionRules = 3493,
		PropAccountingConfigDataFormat = 3494,
		PropAccountingConfigDaylightTransitionRules = 3495,
		PropAccountingConfigEventLogQueryPeriod = 3496,
		PropAccountingConfigEventsPriority = 3497,
		PropAccountingConfigIndicationPriority = 3498,
		PropAccountingConfigIntegrationCommercialAccountingPeriod = 3499,
		PropAccountingConfigIntegrationTechnicalAccountingPeriod = 3500,
		PropAccountingConfigMaxIdCounterUchet = 3501,
		PropAccountingConfigPollingDepthAtInitiallization = 3502,
		PropAccountingConfigSaveTechProfileAsComm = 3503,
		PropAccountingConfigTechProfilePriority = 3504,
		PropAccountingConfigUseDeviceCoef = 3505,
		PropAccountingConfigUseModules = 3506,
		PropAccountingConfigUseScheduling = 3507,
		PropChannelMode = 3508,
		PROPERTY_ACTIVITY = 3509,
		PROPERTY_ADRHIADR = 3510,
		PROPERTY_APERTVAL = 3511,
		PROPERTY_ARK2FOREVER = 3512,
		PROPERTY_AVERAGINGTIME = 3513,
		PROPERTY_COEFFICIENT = 3514,
		PROPERTY_COEFFICIENTSTRING = 3515,
		PROPERTY_CONTROLBREAKLOOP = 3516,
		PROPERTY_COUNTATTEMPTSINCLUDE = 3517,
		PROPERTY_DENOMINATOR = 3518,
		PROPERTY_DEVIATION = 3519,
		PROPERTY_ENERGY = 3520,
		PROPERTY_ENVELOPERECORDING = 3521,
		PROPERTY_FILTERTIME = 3522,
		PROPERTY_FIX_MAXIMUM = 3523,
		PROPERTY_FIX_MAXIMUM_PERIOD = 3524,
		PROPERTY_FIX_MINIMUM = 3525,
		PROPERTY_FIX_MINIMUM_PERIOD = 3526,
		PROPERTY_FIXEDIMPLIED = 3527,
		PROPERTY_HASH_TITMODE = 3528,
		PROPERTY_HOLDTIME = 3529,
		PROPERTY_HYSTERESIS = 3530,
		PROPERTY_IDENTIFIER = 3531,
		PROPERTY_INACCURACY = 3532,
		PROPERTY_INVERSION = 3533,
		PROPERTY_INVERSIONOPC = 3534,
		PROPERTY_KOEFCURRENT = 3535,
		PROPERTY_KOEFVOLTAGE = 3536,
		PROPERTY_KP_OPC_SERVER_TAG = 3537,
		PROPERTY_MASK_CENTERS = 3538,
		PROPERTY_MASK_ENVELOPE = 3539,
		PROPERTY_MASK_GROUPS = 3540,
		PROPERTY_MASK_OSC = 3541,
		PROPERTY_MAXIMUMINPUT = 3542,
		PROPERTY_MEASURE_UNIT = 3543,
		PROPERTY_MEASUREMENTID = 3544,
		PROPERTY_MECHOUT = 3545,
		PROPERTY_MINIMUMINPUT = 3546,
		PROPERTY_NUMBERINPUT_OFF = 3547,
		PROPERTY_NUMBERINPUT_ON = 3548,
		PROPERTY_OSCILLOGRAMMRECORDING = 3549,
		PROPERTY_OUTPUTRANGEOFSENSOR = 3550,
		PROPERTY_PARAMETERPRIORITY = 3551,
		PROPERTY_PASSWORD = 3552,
		PROPERTY_PAUSEBETWEENATTEMPTS = 3553,
		PROPERTY_PERIOD_MEASURE = 3554,
		PROPERTY_PERIOD_POLLING = 3555,
		PROPERTY_PRIORITYQUEUE = 3556,
		PROPERTY_RESETDATA = 3557,
		PROPERTY_THRESHOLD1 = 3558,
		PROPERTY_THRESHOLD2 = 3559,
		PROPERTY_THRESHOLD3 = 3560,
		PROPERTY_THRESHOLD4 = 3561,
		PROPERTY_THRESHOLD5 = 3562,
		PROPERTY_THRESHOLD6 = 3563,
		PROPERTY_TIMEOUT1 = 3564,
		PROPERTY_TIMEOUT1_THRESHOLD = 3565,
		PROPERTY_TIMEOUT2 = 3566,
		PROPERTY_TIMEOUT2_THRESHOLD = 3567,
		PROPERTY_TIMEOUT3 = 3568,
		PROPERTY_TIMEOUT3_THRESHOLD = 3569,
		PROPERTY_TIMEOUT4 = 3570,
		PROPERTY_TIMEOUT4_THRESHOLD = 3571,
		PROPERTY_TIMERETENTION = 3572,
		PROPERTY_TIMESTAMP = 3573,
		PROPERTY_TIMESUPPRESSIONOFREJECTION = 3574,
		PROPERTY_TIMESUPPRESSIONTHRESHOLD = 3575,
		PROPERTY_TIMESWITCHING = 3576,
		PROPERTY_TMPRDATA = 3577,
		PROPERTY_TRANSFORMATIONEU = 3578,
		PROPERTY_TYPEEVENT = 3579,
		PROPERTY_TYPEPARAMETER = 3580,
		PROPERTY_TYPETII = 3581,
		PROPERTY_UIDOBJECT = 3582,
		PROPERTY_USE_PERIOD_MEASURE = 3583,
		PROPERTY_USE_RELATIVE_DEVIATION = 3584,
		PROPERTY_USED_NUMBERS = 3585,
		PROPERTY_USETHRESHOLD = 3586,
		PropertyCommandsTextResult = 3587,
		PropIsActive = 3588,
		PropModInputTITOutputRangeOfSensor = 3589,
		PropModulTITPollingPeriodTIT = 3590,
		PropModulTSPollingPeriodTS = 3591,
		PropModulTUControlWorkTU = 3592,
		PropModulTUPollingPeriodTU = 3593,
		PropModulUSOModification = 3594,
		PropNumberSI = 3595,
		PropOpcID = 3596,
		PROTOCOL = 3597,
		ProtocolChannel = 3598,
		ProtocolChannelNumber = 3599,
		prpAknpazlim = 3600,
		prpAL_priznak = 3601,
		prpAlarm = 3602,
		prpAlarmCenter23 = 3603,
		prpAlarmDuplicatingToleranceSETTINGS = 3604,
		prpAlarmLevel = 3605,
		prpAlarmsMaskus = 3606,
		prpAvarvverh = 3607,
		prpCommandLineTDU = 3608,
		prpDesc_GroupItemRelay = 3609,
		prpDescribed = 3610,
		prpDestinationMask = 3611,
		prpDoverit = 3612,
		prpFTO = 3613,
		prpGroupMask = 3614,
		prpIMP_Alarm1Mask = 3615,
		prpLogicDigiSignalTDU = 3616,
		prpNonZero = 3617,
		prpNumberPeriod = 3618,
		prpObject_name = 3619,
		prpOWEN_SENSOR_CODE = 3620,
		prpParam_GroupItemRelay = 3621,
		prpPlot = 3622,
		prpPosition = 3623,
		prpQueryState = 3624,
		prpScaleHigh = 3625,
		prpScaleLow = 3626,
		prpSensValue = 3627,
		prpSmvOutord = 3628,
		prpString16to10 = 3629,
		prpTimePulse = 3630,
		prpUskor = 3631,
		prpValOutTDU = 3632,
		prpValueOpen = 3633,
		prpValueOutMaximum = 3634,
		prpValueOutZero = 3635,
		prpVardlazn = 3636,
		prpVverhdlazn = 3637,
		PrtType = 3638,
		pSelectInterface = 3639,
		PT_COMMAND_RESULT = 3640,
		PT_DATA = 3641,
		PT_OPC_TAG_SERVER = 3642,
		PT_PSWD = 3643,
		PU_LOGS = 3644,
		RadioClock = 3645,
		RecAmount = 3646,
		receiveGroupByIEC104 = 3647,
		RecordCount = 3648,
		Register242 = 3649,
		Register243 = 3650,
		Register244 = 3651,
		RegThreshold = 3652,
		RemoteAddress = 3653,
		reserve_power_tc = 3654,
		ReserveKitNumber = 3655,
		ReserveMode = 3656,
		Result = 3657,
		Retranslation = 3658,
		RezervIED = 3659,
		RJOURNAL_ON = 3660,
		RTU_TIME = 3661,
		RTU_Volume_Accounted = 3662,
		RTU_Volume_Counted = 3663,
		RWS_FILE = 3664,
		SavingInterval = 3665,
		SeasonCEE = 3666,
		SELECT_PORT = 3667,
		SelectAcceptCommandTU = 3668,
		SendingAmount = 3669,
		Server = 3670,
		SetTimeAllowed = 3671,
		ShortName = 3672,
		SN = 3673,
		SoftwareVersion = 3674,
		SourceData = 3675,
		sp_ipport = 3676,
		StandardAddressTU = 3677,
		STATISTICS_PERIOD_ISSUE = 3678,
		Status = 3679,
		std = 3680,
		StringResultData = 3681,
		Subblocks = 3682,
		SubType = 3683,
		sumprog = 3684,
		SwitcherName = 3685,
		SyncBeginTime = 3686,
		SyncFinalTime = 3687,
		SynchronizeInterval = 3688,
		SynchTimePermission = 3689,
		TA_KPR15M_IOA_1 = 3690,
		TA_KPR15M_IOA_2 = 3691,
		TA_KPR15M_IOA_3 = 3692,
		TA_KPR15M_IOA_4 = 3693,
		TA_KPR15M_IOA_5 = 3694,
		TA_KPR15M_IOA_6 = 3695,
		TA_KPR15M_IOA_7 = 3696,
		TA_KPR15M_IOA_8 = 3697,
		TA_KPR15M_LINK_STATE = 3698,
		task_send_timeout = 3699,
		TcFixedMin = 3700,
		TCP_HOST = 3701,
		TCP_HOST_2 = 3702,
		TCP_HOST_3 = 3703,
		TCP_HOST_4 = 3704,
		TCP_HOST_RESERVE = 3705,
		TCPPort = 3706,
		TD_ADR82 = 3707,
		TD_CHANNEL_NUMBER = 3708,
		TD_INTERFACE_TYPE = 3709,
		TD_IP_ADDR_ITEM = 3710,
		TD_IU_CLOCK_DEVICE = 3711,
		TD_KDU_NOM = 3712,
		TD_KP_UDP_ADR = 3713,
		TD_MODULE_STATE = 3714,
		TD_PRIZNAK_MODIF = 3715,
		TD_PULSE_PER_SECS = 3716,
		TD_RECLOCKING = 3717,
		TD_RESERVE_INPUT_BOOL = 3718,
		TD_SVOIMI_SIL_VKL = 3719,
		TD_USE_SHIFR = 3720,
		TD_WORK = 3721,
		TELECTRL = 3722,
		Telemechanics = 3723,
		TemplateXml_246 = 3724,
		ThreadRa = 3725,
		TI_NPO_KP = 3726,
		TI_OASDU_GORQ = 3727,
		TI_SBOP_SOE = 3728,
		TI_SERVER_USING = 3729,
		TIME_NOTIC = 3730,
		TimeCEE = 3731,
		Timemon = 3732,
		TimeOfDay = 3733,
		TimeoutIdleRestart = 3734,
		TimeSeason = 3735,
		TimeSyncEventLogCount = 3736,
		TimeSynchMaxPeriod = 3737,
		TimeSynchMinPeriod = 3738,
		TIP_SIGN = 3739,
		TIT_Modification = 3740,
		TmReserveInput = 3741,
		TmReserveInputInvert = 3742,
		TPARAM_NOM_HVCODE = 3743,
		TPARAM_NOM_KODOAS_DU = 3744,
		TPARAM_NOM_RRASCOD = 3745,
		TPARAM_NOM_RRASCOD_MELNORO = 3746,
		TPARAM_NOM_SIZE_ADRESS = 3747,
		TransitionBehavior = 3748,
		TransmittingBits = 3749,
		TransparentInterface1 = 3750,
		TransparentInterface2 = 3751,
		ts_comm_profile = 3752,
		ts_day_data = 3753,
		ts_event_log = 3754,
		TS_KP_UDP_INTERFACE_3 = 3755,
		TS_MIU_CLASS = 3756,
		ts_month_data = 3757,
		TS_OUTPUT_ID = 3758,
		ts_tech_profile = 3759,
		tsLength = 3760,
		tsMultipointControllers = 3761,
		TSTIIEnabled = 3762,
		TSTIIMeasurementAddress = 3763,
		TSTIIModuleType = 3764,
		TSTIINumber = 3765,
		TSTIIToModule = 3766,
		TSTIIValue_sbUNV = 3767,
		TSTIIValue_sPKI = 3768,
		TSTIIValueIPU = 3769,
		TSTIIValueKT = 3770,
		TSTIIValueSNSK = 3771,
		TSTIIValueST = 3772,
		TSTIIValueTU = 3773,
		TSTIIValueUT = 3774,
		TYPE_PROTOCOL_KP_EXCH = 3775,
		TYPE_PU = 3776,
		TypeCEE = 3777,
		TypeDevices = 3778,
		TypeIU = 3779,
		TypesAddressingPU = 3780,
		TypeValue = 3781,
		UID = 3782,
		URL = 3783,
		USE_FILE_CRC = 3784,
		USE_FILE_ZIP = 3785,
		usedInput = 3786,
		userinit_file = 3787,
		UserPassword = 3788,
		USPD_INTERFACE = 3789,
		USPD_MODIF = 3790,
		uThresholdH = 3791,
		uThresholdHH = 3792,
		uThresholdL = 3793,
		uThresholdLL = 3794,
		VariantConnectPU104 = 3795,
		VersionTIT = 3796,
		VoltageRange = 3797,
		VoltageRange2 = 3798,
		VT_Byte = 3799,
		write_offline_in_file = 3800,
		YearStorageDeep = 3801,
		ИмяТипаКонтроллера = 3802,
		/// <summary>
		/// Codes 3900 and up: meter (IED/CEE) properties the model reads through Melnoro.IKPBasis.ObjId.PropId.
		/// </summary>
		ID_CEE = 3900,												///<summary>3900 ID_CEE Сохранение</summary>
		ModePassword = 3901,										///<summary>3901 РЕЖИМ_ПАРОЛЯ (CEE_Access) Сохранение</summary>
		LogLevelAccounting = 3902,									///<summary>3902 ДЕТАЛЬНЫЙ_УРОВЕНЬ_ЖУРНАЛА_УЧЕТА Сохранение</summary>
		LogQuery = 3903,											///<summary>3903 УРОВЕНЬ_ЖУРНАЛА_ОБМЕНА Сохранение</summary>
		PeriodProfileTU = 3904,										///<summary>3904 ПЕРИОД_ПРОФИЛЯ_ТУ Сохранение</summary>
		ModeKoeff = 3905,											///<summary>3905 РЕЖИМ_КОЭФФИЦИЕНТОВ (CEE_Coef) Сохранение</summary>
		EnumIO = 3906,												///<summary>3906 ТИП_ВХОДА_ВЫХОДА (EOType) Сохранение</summary>
		NumIO = 3907,												///<summary>3907 НОМЕР_ВХОДА_ВЫХОДА Сохранение</summary>
		TypeRack = 3908,											///<summary>3908 ТИП_КАРКАСА (интерфейс И41) Сохранение</summary>
		/// <summary>
		/// Codes 3960 and up: agent/channel properties the model reads (Melnoro.Model.KP.AgentDevice).
		/// </summary>
		PTAgentActivity = 3960,										///<summary>3960 АКТИВНОСТЬ_АГЕНТА Сохранение</summary>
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
		/// <summary>
		/// Categories the editors and view models use that the list lacked, from 200 on. They
		/// stand beside the categories above (the editors switch on both), so they get codes of
		/// their own.
		/// </summary>
		Bool = 200,
		ByteArray = 201,
		CheckBoxList = 202,
		CheckBoxListInt = 203,
		DateTimeMs = 204,
		Double = 205,
		Enum = 206,
		HexShort = 207,
		ID = 208,
		Int = 209,
		Int32 = 210,
		ObjectRefTypeObj = 211,
		ObjectRefTypeProp = 212,
		ObjectRefTypeThis = 213,
		PropRef = 214,
		SState = 215,
		Text = 216,
		TimeSpan = 217,
		Timestamp = 218,
		TypeRef = 219,
		UInt = 220,
		UInt8 = 221,
		Unknown = 222,
		WinFile = 223,
		WinFolder = 224,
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
        ErrorCode = 0xFC,
        /// <summary>
        /// Initial is the quality of a value nobody has set yet: 0x48, a substatus OPC leaves
        /// unused under Uncertain, so it masks to Uncertain.
        /// </summary>
        Initial = 0x48,
        /// <summary>
        /// 0x20 is a Bad substatus that OPC leaves unused; stored values with it are read back as
        /// OutOfService.
        /// </summary>
        Bad_SensorNotActive = 0x20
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

        /// <summary>
        /// Link kinds the code uses that the list lacked, in the free codes of the 0 to 0xFF
        /// range. Joint joins the objects that a definition requires (RequiredCount), Attach links
        /// an agent to its physical device (the dictionary gives agent definitions an Attach
        /// relation to the device definition), OpcRelation points a definition at the template
        /// whose properties it takes, and DefensiveLink is never stored.
        /// </summary>
        Joint                = 0x1,
        Child                = 0x2,
        Attach               = 0x3,
        Reference            = 0x5,
        Aggregation          = 0x7,
        Composition          = 0x8,
        DefensiveLink        = 0x9,
        OpcRelation          = 0xD,
        Include              = 0xE,
        Log                  = 0x12,
        IECTS                = 0x13,     ///<summary>Исключительная СТС</summary>
        Everytime1N          = 0x14,
        IsOwner              = 0x15,
        main                 = 0x16,
        TREE                 = 0x17,
        /// <summary>
        /// None is -2: no relation, distinct from Any.
        /// </summary>
        None                 = -2,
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

		/// <summary>
		/// Members the code uses that the list lacked. Their codes start at 5000, clear of the codes above,
		/// and are the ids the shipped dictionary (dictionary/MelnoroDic.sql) gives them.
		/// </summary>
		AddvalAddr = 5000,
		CEE = 5002,
		Channel = 5003,
		CONFIG = 5005,
		Connection = 5006,
		Delta = 5007,
		Detail = 5008,
		DeviceGroup = 5010,
		DeviceIO = 5011,
		DS = 5012,
		DSObject = 5013,
		ExemplarTypeRule = 5014,
		GroupOfDevices = 5016,
		InformationCenter = 5017,
		INOUT = 5018,
		Input = 5019,
		IOGROUP = 5020,
		KP_Interface = 5022,
		Log = 5023,
		Measure = 5025,
		MELNORO_SERVER = 5026,
		Module = 5027,
		NPZ = 5028,
		OperatorPanel = 5029,
		ServerSite = 5030,
		SETTING = 5031,
		Settings = 5032,
		/// <summary>
		/// AddressingTablesConfig compares an object definition's ID with this member (cast to ObjectConsts), as the
		/// controller's addressing-table page compares it with 200507: the addressing table's definition,
		/// ObjectConsts.MelnoroAddressingTable.
		/// </summary>
		SettingsAddressingTable = (int)ObjectConsts.MelnoroAddressingTable,
		SmallCoefCount = 5034,
		task = 5036,
		Transmitter = 5037,
		TransportLevel = 5038,
		UGO = 5039,
		Unit = 5040,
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
		Import,
		/// <summary>
		/// Native: created by the program now; Dependencies: loaded from the storage (such objects
		/// load their properties and incoming links on first use) or created because a definition
		/// requires them; Internal and Server: defaults of the property classes.
		/// </summary>
		Native = 3,
		Dependencies = 4,
		Internal = 5,
		Server = 6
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
