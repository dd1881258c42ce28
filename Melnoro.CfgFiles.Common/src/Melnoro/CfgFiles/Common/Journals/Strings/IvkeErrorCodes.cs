/*
 * Turns journal event codes into Russian display texts and sorts each code into a source group
 * that has its own display label. Two static dictionaries keyed by IvkeEventCodes do the work: one
 * gives the message text and the other gives the group. A string array then turns a group into its
 * label by position. Callers that hold a raw integer use the int overloads, which cast to the enum
 * and run the same lookups. An unknown code is not an error: text lookups return an empty string
 * and group lookups return eNone, which EventSource shows as a fallback label. All state is static
 * and built by field initialisers, so callers need no setup calls and no call order.
 */
using System.Collections.Generic;
using Grid;
using Melnoro.CfgFiles.Common.Journals.Enums;


namespace Melnoro.CfgFiles.Common.Journals.Strings
{
    /// <summary>
    /// Every member is static and the class holds no instance state, so callers use it only through
    /// the type name.
    /// </summary>
    public class IvkeErrorCodes
    {
        #region Тексты сообщений

        /// <summary>
        /// EventSource returns this label when a code has no group, which means EventSourceType
        /// gave eNone. It also returns it for any group value outside 0..eSize-1. Callers therefore
        /// always get a printable group label, unlike ToString, which can return an empty string.
        /// </summary>
        private const string ErroCodeParentUnknown = "ОТСУТСТВУЕТ ОПИСАНИЕ";

        /// <summary>Пытается получить строку </summary>
        public static bool TryGetName(int code, out string codeName) => TryGetName((IvkeEventCodes)code, out codeName);
        /// <summary> Пытается получить строку </summary>
        public static bool TryGetName(IvkeEventCodes code, out string codeName)
        {
            // ToString returns string.Empty for a code without text, so codeName is always set to
            // a non-null string, even when this method returns false.
            codeName = ToString(code);
            // For a code missing from Str, this returns false and codeName is string.Empty. A
            // blank text stored in the table would also count as a failure here.
            return !string.IsNullOrWhiteSpace(codeName);
        }

        /// <summary>
        /// The cast accepts any int, including values that IvkeEventCodes does not define. Such a
        /// value just misses the dictionary and gives string.Empty instead of an exception.
        /// </summary>
        public static string ToString(int code) => IvkeErrorCodes.ToString((IvkeEventCodes)code);
        /// <summary>
        /// Texts repeat across codes: EvKPPowerOff and EvCountPowerOff share one power-off text,
        /// and EvKPOldWrongPass, EvKPErrorPass and EvCountUnAccess share another. The returned text
        /// alone therefore cannot identify the code or its source, and EventSource is needed to
        /// tell such entries apart.
        /// </summary>
        public static string ToString(IvkeEventCodes code)
        {
            // This is the out target for TryGetValue and is read only when the lookup succeeds.
            string r;
            // The emptiness check comes first and short-circuits, so TryGetValue runs only after
            // that guard passes.
            if ((!Str.IsNullOrEmpty()) && (Str.TryGetValue(code, out r)))
                return r;
            // A missing code yields an empty string, not null and not ErroCodeParentUnknown.
            // TryGetName relies on this empty result to report failure.
            return string.Empty;
        }

        /// <summary>
        /// Получить группу сообщения
        /// </summary>
        public static EventsErrCodeParent EventSourceType(IvkeEventCodes code)
        {
            // This is the out target for the group lookup and is used only when TryGetValue finds
            // the code.
            EventsErrCodeParent r;
            // This uses the same guarded lookup as ToString, but against the group table. It does
            // not consult Str, so a code can have a group even if it has no text, and the reverse.
            if ((!ErrorCodeByEventCode.IsNullOrEmpty()) && (ErrorCodeByEventCode.TryGetValue(code, out r)))
                return r;
            // eNone (-1) means "no group". Because it is below zero, EventSource's range check
            // sends it to the fallback label and never uses it as an array index.
            return EventsErrCodeParent.eNone;
        }

        /// <summary>
        /// Получить группу сообщения
        /// </summary>
        public static string EventSource(IvkeEventCodes code)
        {
            // The result may be eNone, or any value stored in the public group table. The range
            // check on the next line covers both cases before the value is used as an index.
            EventsErrCodeParent i = EventSourceType(code);
            // Example: EvKP_NTP_SyncTime maps to eNTPClient = 4. Since 0 <= 4 < eSize (8), the
            // result is ErroCodeParentStrS[4], the NTP client label. A code missing from
            // ErrorCodeByEventCode gets eNone = -1, fails i >= 0, and returns
            // ErroCodeParentUnknown. The upper bound is only correct while the label array has
            // exactly eSize entries in enum order.
            return (i >= 0 && i < (EventsErrCodeParent.eSize)) ? ErroCodeParentStrS[(int)i] : ErroCodeParentUnknown;
        }

        #endregion

        #region Перечисления начал сообщения

        /// <summary>
        /// These are the group identifiers. Values from eController = 0 upward also serve as
        /// indexes into ErroCodeParentStrS. eSize is not a group; it is the group count used as the
        /// exclusive upper bound in EventSource. To add a group, insert it before eSize and put its
        /// label at the same position in the array, or every later label shifts by one.
        /// </summary>
        public enum EventsErrCodeParent
        {
            /// <summary>
            /// EventSourceType returns this sentinel for codes without a group. It is negative so
            /// that it can never index the label array.
            /// </summary>
            eNone = -1,
            /// <summary>
            /// The explicit zero anchors the sequence. The following members take 1 through 7 in
            /// declaration order, which matches their positions in ErroCodeParentStrS.
            /// </summary>
            eController = 0x0,
            eOperatorPanel,
            eDiagnostics,
            eHotSpare,
            eNTPClient,
            eJRNLCEE,
            eDataCollection,
            eClockRadio,
            /// <summary>
            /// This must stay the last member. Its value, 8, equals the number of groups declared
            /// before it and the required length of ErroCodeParentStrS.
            /// </summary>
            eSize
        }

        #endregion

        /// <summary>
        /// This public table maps each event code to its group, and EventSourceType reads only this
        /// table. Codes that share a text can sit in different groups: EvKPOldWrongPass is in
        /// eOperatorPanel, EvKPErrorPass is in eController and EvCountUnAccess is in eJRNLCEE. A
        /// code missing here gets eNone. Keys must be unique, because a duplicate key in this
        /// collection initializer makes Dictionary.Add throw during type initialisation, and the
        /// class then fails on first use. Because the field is public and the dictionary can be
        /// changed, any entry added or changed at run time affects EventSourceType and EventSource
        /// for every caller.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<IvkeEventCodes, EventsErrCodeParent> ErrorCodeByEventCode = new System.Collections.Generic.Dictionary<IvkeEventCodes, EventsErrCodeParent>
        {
            {IvkeEventCodes.EvKPPowerOff,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKPPowerOn,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKPOldWrongPass,EventsErrCodeParent.eOperatorPanel},
            {IvkeEventCodes.EvKPWatchDog,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKPExecShutDown,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKPShutDown,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKPReservePowerOff,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKPReservePowerOn,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKPChangePO,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKPChangeUst,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKPErrorPass,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKPErrPLIS,EventsErrCodeParent.eDiagnostics},
            {IvkeEventCodes.EvErrCfgHardType,EventsErrCodeParent.eDiagnostics},
            {IvkeEventCodes.EvChangeCfgHardType,EventsErrCodeParent.eDiagnostics},
            {IvkeEventCodes.EvKPNotSpaceROM,EventsErrCodeParent.eDiagnostics},
            {IvkeEventCodes.EvKP_NotSpaceRAM,EventsErrCodeParent.eDiagnostics},
            {IvkeEventCodes.EvKP_NotEnoughRAM,EventsErrCodeParent.eDiagnostics},
            {IvkeEventCodes.EvKP_OkSpaceROM,EventsErrCodeParent.eDiagnostics},
            {IvkeEventCodes.EvKP_OkSpaceRAM,EventsErrCodeParent.eDiagnostics},
            {IvkeEventCodes.EvKP_AllowedRAM,EventsErrCodeParent.eDiagnostics},
            {IvkeEventCodes.EvKPDeleteTmpFiles,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKPChangeSettings,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKP_PowerTS,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKP_AbsentPowerTS,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKP_PassGood,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKP_OpenLid,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKP_CloseLid,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKP_OpenMainCover,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKP_CloseMainCover,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKP_RunningArhiv,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKP_RunningQueue,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKP_SyncDelta,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKP_InputOutputError,EventsErrCodeParent.eDiagnostics},
            {IvkeEventCodes.EvKP_HS_SwitchToMainRole,EventsErrCodeParent.eHotSpare},
            {IvkeEventCodes.EvKP_HS_SwitchToReserveRole,EventsErrCodeParent.eHotSpare},
            {IvkeEventCodes.EvKP_HS_ConnectedLAN,EventsErrCodeParent.eHotSpare},
            {IvkeEventCodes.EvKP_HS_LostLAN,EventsErrCodeParent.eHotSpare},
            {IvkeEventCodes.EvKP_HS_ConnectedRS232,EventsErrCodeParent.eHotSpare},
            {IvkeEventCodes.EvKP_HS_LostRS232,EventsErrCodeParent.eHotSpare},
            {IvkeEventCodes.EvKP_HS_SyncedSoftware,EventsErrCodeParent.eHotSpare},
            {IvkeEventCodes.EvKP_HS_DifferenceSoftware,EventsErrCodeParent.eHotSpare},
            {IvkeEventCodes.EvKP_HS_DetectedNewMP,EventsErrCodeParent.eHotSpare},
            {IvkeEventCodes.EvKP_HS_ActivatedNewMP,EventsErrCodeParent.eHotSpare},
            {IvkeEventCodes.EvKP_HS_Work,EventsErrCodeParent.eHotSpare},
            {IvkeEventCodes.EvKP_HS_Failure,EventsErrCodeParent.eHotSpare},
            {IvkeEventCodes.EvKP_HS_Service,EventsErrCodeParent.eHotSpare},
            {IvkeEventCodes.EvKP_NTP_StartService,EventsErrCodeParent.eNTPClient},
            {IvkeEventCodes.EvKP_NTP_StopService,EventsErrCodeParent.eNTPClient},
            {IvkeEventCodes.EvKP_NTP_NotConnected,EventsErrCodeParent.eNTPClient},
            {IvkeEventCodes.EvKP_NTP_FailSyncTime,EventsErrCodeParent.eNTPClient},
            {IvkeEventCodes.EvKP_NTP_SyncTime,EventsErrCodeParent.eNTPClient},
            {IvkeEventCodes.EvKP_NTP_SyncOverflowLimit,EventsErrCodeParent.eNTPClient},
            {IvkeEventCodes.EvKP_GoodAutoDiagnostic,EventsErrCodeParent.eDiagnostics},
            {IvkeEventCodes.EvKP_FailAutoDiagnostic,EventsErrCodeParent.eDiagnostics},
            {IvkeEventCodes.EvKP_FailDevicesCEE,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKP_GoodDevicesCEE,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKP_BeginFailMainPower,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKP_EndFailMainPower,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKP_FailTimeOnStart,EventsErrCodeParent.eController},
            {IvkeEventCodes.EvKP_RCH_StartService,EventsErrCodeParent.eClockRadio},
            {IvkeEventCodes.EvKP_RCH_StopService,EventsErrCodeParent.eClockRadio},
            {IvkeEventCodes.EvKP_RCH_Connected,EventsErrCodeParent.eClockRadio},
            {IvkeEventCodes.EvKP_RCH_NotConnected,EventsErrCodeParent.eClockRadio},
            {IvkeEventCodes.EvCountPowerOff,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountPowerOn,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountConnectOff,EventsErrCodeParent.eDataCollection},
            {IvkeEventCodes.EvCountConnectOn,EventsErrCodeParent.eDataCollection},
            {IvkeEventCodes.EvCountChangeParam,EventsErrCodeParent.eDataCollection},
            {IvkeEventCodes.EvCountOpenLid,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountCloseLid,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountUnAccess,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountUPhaseANot,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountUPhaseAYes,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountUPhaseBNot,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountUPhaseBYes,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountUPhaseCNot,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountUPhaseCYes,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountResPowerOn,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountResPowerOff,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountSysTestTrue,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountSysTestFalse,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountUpdDate,EventsErrCodeParent.eDataCollection},
            {IvkeEventCodes.EvCountChangePasswd,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountModifProgram,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountVerProgram,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountDiff5sec,EventsErrCodeParent.eDataCollection},
            {IvkeEventCodes.EvCountParamCounter,EventsErrCodeParent.eDataCollection},
            {IvkeEventCodes.EvCountErrCounterProf,EventsErrCodeParent.eDataCollection},
            {IvkeEventCodes.EvCountResetProfiles,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountChangeDTime,EventsErrCodeParent.eDataCollection},
            {IvkeEventCodes.EvCountChange_Period,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountReverse,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountOverCurr,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountChangeTime,EventsErrCodeParent.eDataCollection},
            {IvkeEventCodes.EvCountRestarting,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountMainCover,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountMainCoverClose,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountChangeIED,EventsErrCodeParent.eDataCollection},
            {IvkeEventCodes.EvCountChangeKoef,EventsErrCodeParent.eJRNLCEE},
            {IvkeEventCodes.EvCountChangeKoefCfg,EventsErrCodeParent.eDataCollection},
            {IvkeEventCodes.EvCountChangeKoefState,EventsErrCodeParent.eDataCollection}
        };

        /// <summary>
        /// Only ToString reads this private text table, and TryGetName reaches it through ToString.
        /// Its keys are kept separately from ErrorCodeByEventCode, so each lookup falls back on its
        /// own when a code is missing from one table but present in the other. Some texts, such as
        /// the NTP and RCH start, stop and connection entries, do not name their service. Only the
        /// group label from EventSource supplies that context. The same rule applies as for the
        /// group table: a duplicate key throws while the type is initialised.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<IvkeEventCodes, string> Str = new System.Collections.Generic.Dictionary<IvkeEventCodes, string>()
        {
            {IvkeEventCodes.EvKPPowerOff, "Выключение питания"},
            {IvkeEventCodes.EvKPPowerOn, "Включение питания"},
            {IvkeEventCodes.EvKPOldWrongPass, "Несанкционированный программный доступ"},
            {IvkeEventCodes.EvKPWatchDog, "Аппаратный перезапуск"},
            {IvkeEventCodes.EvKPExecShutDown, "Вызов программного перезапуска"},
            {IvkeEventCodes.EvKPShutDown, "Программный перезапуск"},
            {IvkeEventCodes.EvKPReservePowerOff, "Переход на основное питание"},
            {IvkeEventCodes.EvKPReservePowerOn, "Переход на резервное питание"},
            {IvkeEventCodes.EvKPChangePO, "Изменение файла программы"},
            {IvkeEventCodes.EvKPChangeUst, "Изменение файла конфигурации"},
            {IvkeEventCodes.EvKPErrorPass, "Несанкционированный программный доступ"},
            {IvkeEventCodes.EvKPErrPLIS, "Ошибка работы ПЛИС"},
            {IvkeEventCodes.EvErrCfgHardType, "Неверная настройка типа контроллера"},
            {IvkeEventCodes.EvChangeCfgHardType, "Скорректирована настройка типа контроллера"},
            {IvkeEventCodes.EvKPNotSpaceROM, "Нехватка места на диске"},
            {IvkeEventCodes.EvKP_NotSpaceRAM, "Нехватка места на RAM диске"},
            {IvkeEventCodes.EvKP_NotEnoughRAM, "Нехватка памяти RAM"},
            {IvkeEventCodes.EvKP_OkSpaceROM, "Места достаточно на диске"},
            {IvkeEventCodes.EvKP_OkSpaceRAM,"Места достаточно на RAM диске"},
            {IvkeEventCodes.EvKP_AllowedRAM,"Памяти RAM достаточно"},
            {IvkeEventCodes.EvKPDeleteTmpFiles, "Автоматическое удаление временных файлов"},
            {IvkeEventCodes.EvKPChangeSettings, "Изменение конфигурации БД"},
            {IvkeEventCodes.EvKP_PowerTS, "Восстановление питания встроенных ТС на МП-04"},
            {IvkeEventCodes.EvKP_AbsentPowerTS, "Пропадание питания встроенных ТС на МП-04"},
            {IvkeEventCodes.EvKP_PassGood, "Авторизация по паролю выполнена"},
            {IvkeEventCodes.EvKP_OpenLid, "Открытие клеммной крышки"},
            {IvkeEventCodes.EvKP_CloseLid, "Закрытие клеммной крышки"},
            {IvkeEventCodes.EvKP_OpenMainCover, "Открытие двери шкафа"},
            {IvkeEventCodes.EvKP_CloseMainCover, "Закрытие двери шкафа"},
            {IvkeEventCodes.EvKP_RunningArhiv, "Выполнен запуск задачи БД"},
            {IvkeEventCodes.EvKP_RunningQueue, "Выполнен запуск задачи очередей"},
            {IvkeEventCodes.EvKP_SyncDelta, "Выход корректировки времени за пороговое значение"},
            {IvkeEventCodes.EvKP_InputOutputError, "Ошибка ввода/вывода при работе с файлами"},
            {IvkeEventCodes.EvKP_HS_SwitchToMainRole, "Переключение к Основной роли"},
            {IvkeEventCodes.EvKP_HS_SwitchToReserveRole, "Переключение к Резервной роли"},
            {IvkeEventCodes.EvKP_HS_ConnectedLAN, "Восстановление связи между МП по LAN"},
            {IvkeEventCodes.EvKP_HS_LostLAN, "Потеря связи между МП по LAN"},
            {IvkeEventCodes.EvKP_HS_ConnectedRS232, "Восстановление связи между МП по RS232"},
            {IvkeEventCodes.EvKP_HS_LostRS232, "Потеря связи между МП по RS232"},
            {IvkeEventCodes.EvKP_HS_SyncedSoftware, "ПО синхронизировано между МП"},
            {IvkeEventCodes.EvKP_HS_DifferenceSoftware, "ПО не синхронизировано между МП"},
            {IvkeEventCodes.EvKP_HS_DetectedNewMP, "Обнаружен новый МП"},
            {IvkeEventCodes.EvKP_HS_ActivatedNewMP, "Новый МП введен в работу"},
            {IvkeEventCodes.EvKP_HS_Work, "МП перешел в состояние работы"},
            {IvkeEventCodes.EvKP_HS_Failure, "МП перешел в состояние неисправности"},
            {IvkeEventCodes.EvKP_HS_Service, "МП перешел в состояние сервис"},
            {IvkeEventCodes.EvKP_NTP_StartService, "Выполнен запуск"},
            {IvkeEventCodes.EvKP_NTP_StopService, "Выполнена остановка"},
            {IvkeEventCodes.EvKP_NTP_NotConnected, "Отсутствует соединение с NTP сервером"},
            {IvkeEventCodes.EvKP_NTP_FailSyncTime, "Сбой установки времени"},
            {IvkeEventCodes.EvKP_NTP_SyncTime, "В работе"},
            {IvkeEventCodes.EvKP_NTP_SyncOverflowLimit, "Выход корректировки времени за пороговое значение"},
            {IvkeEventCodes.EvKP_GoodAutoDiagnostic, "Самодиагностика прошла успешно"},
            {IvkeEventCodes.EvKP_FailAutoDiagnostic, "Самодиагностика прошла неудачно"},
            {IvkeEventCodes.EvKP_FailDevicesCEE, "Появление общей неисправности приборов учета"},
            {IvkeEventCodes.EvKP_GoodDevicesCEE, "Пропадание общей неисправности приборов учета"},
            {IvkeEventCodes.EvKP_BeginFailMainPower, "Начало периода перерыва основного питания"},
            {IvkeEventCodes.EvKP_EndFailMainPower, "Окончание периода перерыва основного питания"},
            {IvkeEventCodes.EvKP_FailTimeOnStart,"Неверное время при старте ОС"},
            {IvkeEventCodes.EvKP_RCH_StartService,"Процесс запущен"},
            {IvkeEventCodes.EvKP_RCH_StopService,"Процесс остановлен"},
            {IvkeEventCodes.EvKP_RCH_Connected,"Связь установлена"},
            {IvkeEventCodes.EvKP_RCH_NotConnected,"Связь потеряна"},
            {IvkeEventCodes.EvCountPowerOff, "Выключение питания"},
            {IvkeEventCodes.EvCountPowerOn, "Включение питания"},
            {IvkeEventCodes.EvCountConnectOff, "Нет обмена со счетчиком"},
            {IvkeEventCodes.EvCountConnectOn, "Восстановление работы со счетчиком"},
            {IvkeEventCodes.EvCountChangeParam, "Изменение конфигурации сбора со счетчика"},
            {IvkeEventCodes.EvCountOpenLid, "Открытие клеммной крышки"},
            {IvkeEventCodes.EvCountCloseLid, "Закрытие клеммной крышки"},
            {IvkeEventCodes.EvCountUnAccess, "Несанкционированный программный доступ"},
            {IvkeEventCodes.EvCountUPhaseANot, "Пропадание напряжения по фазе А"},
            {IvkeEventCodes.EvCountUPhaseAYes, "Появление напряжения по фазе А"},
            {IvkeEventCodes.EvCountUPhaseBNot, "Пропадание напряжения по фазе В"},
            {IvkeEventCodes.EvCountUPhaseBYes, "Появление напряжения по фазе В"},
            {IvkeEventCodes.EvCountUPhaseCNot, "Пропадание напряжения по фазе С"},
            {IvkeEventCodes.EvCountUPhaseCYes, "Появление напряжения по фазе С"},
            {IvkeEventCodes.EvCountResPowerOn, "Переход на резервное питание"},
            {IvkeEventCodes.EvCountResPowerOff, "Переход на основное питание"},
            {IvkeEventCodes.EvCountSysTestTrue, "Самодиагностика прошла успешно"},
            {IvkeEventCodes.EvCountSysTestFalse, "Самодиагностика прошла неудачно"},
            {IvkeEventCodes.EvCountUpdDate, "Изменение даты в счетчике"},
            {IvkeEventCodes.EvCountChangePasswd, "Изменение пароля в счетчике"},
            {IvkeEventCodes.EvCountModifProgram, "Модификация программы в счетчике"},
            {IvkeEventCodes.EvCountVerProgram, "Замена версии ПО в счетчике"},
            {IvkeEventCodes.EvCountDiff5sec, "Выход корректировки времени за пороговое значение"},
            {IvkeEventCodes.EvCountParamCounter, "Ошибка в конфигурации сбора счетчика"},
            {IvkeEventCodes.EvCountErrCounterProf, "Ошибка в профиле счетчика"},
            {IvkeEventCodes.EvCountResetProfiles, "Выполнен сброс профиля"},
            {IvkeEventCodes.EvCountChangeDTime, "Изменение даты и времени в счетчике"},
            {IvkeEventCodes.EvCountChange_Period, "Изменение периода интегрирования"},
            {IvkeEventCodes.EvCountReverse, "Реверс энергии"},
            {IvkeEventCodes.EvCountOverCurr, "Перегрузка по току"},
            {IvkeEventCodes.EvCountChangeTime, "Изменение времени в счетчике"},
            {IvkeEventCodes.EvCountRestarting, "Перезагрузка"},
            {IvkeEventCodes.EvCountMainCover, "Вскрытие корпуса счетчика"},
            {IvkeEventCodes.EvCountMainCoverClose, "Закрытие корпуса счетчика"},
            {IvkeEventCodes.EvCountChangeIED, "Обнаружена замена счетчика"},
            {IvkeEventCodes.EvCountChangeKoef, "Изменение коэффициентов трансформации в счетчике"},
            {IvkeEventCodes.EvCountChangeKoefCfg, "Изменение ручных коэффициентов трансформации сбора"},
            {IvkeEventCodes.EvCountChangeKoefState, "Изменение текущих коэффициентов трансформации в счетчике"}
        };

        /// <summary>
        /// These are the group labels, indexed by (int)EventsErrCodeParent. Position n must hold
        /// the label for the enum member with value n, and the length must equal eSize, because
        /// EventSource indexes with any value from 0 to eSize-1. The trailing comments record which
        /// enum member each position serves. Reordering entries would silently attach the wrong
        /// label to every affected group without any error.
        /// </summary>
        private static readonly string[] ErroCodeParentStrS = new[]
        {
            "Контроллер", //eController = 0x0,
            "Панель оператора", //eOperatorPanel
            "Диагностика", //eDiagnostics,
            "Горячее резервирование", //eHotSpare,
            "NTP клиент", //eNTPClient,
            "Журнал СЭЭ", //eJRNLCEE,
            "Сбор данных", //eDataCollection,
            "Радиочасы", //eClockRadio,
        };
    }
}
