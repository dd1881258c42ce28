/*
 * Turns integer event codes reported by a CEE into display text taken from the Resources string
 * table. GetCEEStatusTextByEvent matches the whole code against a set of status and error members
 * and returns the Ok description for anything else. GetCEEEventTextByEvent first passes the code
 * through GetEventType, which reduces a fixed list of parameterised events to their low byte. It
 * then picks a resource string and, for those parameterised events, formats values unpacked from
 * the upper bits of the original code. All three methods are static and keep no state, so the
 * result depends only on the code passed in and the resource strings.
 */
using System;

using Melnoro.Strings.Properties;

namespace Melnoro.Function.KP
{
    /// <summary>
    /// Расширения с взаимодействием на события КЭЭ
    /// </summary>
    public static class ExtensionsEventsCEE
    {
        /// <summary>
        /// Получить описание состояния КЭЭ по событию
        /// </summary> 
        /// <param name="eventCode">Событие</param>       
        /// <returns>Описание состояния КЭЭ</returns>
        public static string GetCEEStatusTextByEvent(this int eventCode)
        {
            // The code is cast whole, without masking, so a case matches only when the entire
            // integer equals that member's value. A code that carries parameter bits above the low
            // byte falls through to the default.
            switch ((EventsCEE)eventCode)
            {
                // None of these status members is formatted. Each case returns its resource string
                // as it stands, so the text never shows anything from the upper bits of the code.
                case EventsCEE.ceErrProtIED: return Resources.EventsCEEErrProtIED;
                case EventsCEE.ceErrProtIED_LenAns: return Resources.EventsCEEErrProtIED_LenAns;
                case EventsCEE.ceErrProtIED_LenData: return Resources.EventsCEEErrProtIED_LenData;
                case EventsCEE.ceErrProtIED_ParUnknw: return Resources.EventsCEEErrProtIED_ParUnknw;
                case EventsCEE.ceErrProtIED_NoOpenSes: return Resources.EventsCEEErrProtIED_NoOpenSes;
                case EventsCEE.ceErrCounter: return Resources.EventsCEEErrCounter;
                case EventsCEE.ceErrCounter_ParUnknw: return Resources.EventsCEEErrCounter_ParUnknw;
                case EventsCEE.ceErrNotLevelAccess: return Resources.EventsCEEErrNotLevelAccess;
                case EventsCEE.ceErrRecFile: return Resources.EventsCEEErrRecFile;
                case EventsCEE.ceErrNoAnswer: return Resources.EventsCEEErrNoAnswer;
                case EventsCEE.ceNotExecute: return Resources.EventsCEENotExecute;
                case EventsCEE.ceErrMem: return Resources.EventsCEEErrMem;
                case EventsCEE.ceErrInclusion: return Resources.EventsCEEErrInclusion;
                case EventsCEE.ceChannelBusy: return Resources.EventsCEEChannelBusy;
                // ceNewUst and ceDelUst sit among the error cases but follow the same rule: the
                // full code must equal the member, and the fixed string is returned.
                case EventsCEE.ceNewUst: return Resources.EventsCEENewUst;
                case EventsCEE.ceDelUst: return Resources.EventsCEEDelUst;
                case EventsCEE.ceErrComPort: return Resources.EventsCEEErrComPort;
                case EventsCEE.ceErrProtIED_NoRun: return Resources.EventsCEEErrProtIED_NoRun;
                case EventsCEE.ceErrProtIED_FmtAns: return Resources.EventsCEEErrProtIED_FmtAns;
                case EventsCEE.ceErrProtIED_SetPacket: return Resources.EventsCEEErrProtIED_SetPacket;
                case EventsCEE.ceErrCounter_NoSupportCmd: return Resources.EventsCEEErrCounter_NoSupportCmd;
                case EventsCEE.ceErrCounter_NoRun: return Resources.EventsCEEErrCounter_NoRun;
                case EventsCEE.ceErrCounter_FmtCmd: return Resources.EventsCEEErrCounter_FmtCmd;
                // The default covers zero, negative values and every code not listed above,
                // including ordinary journal events. All of them get the Ok description, so a
                // caller cannot tell an unknown code from a real Ok state by this text alone.
                default: return Resources.EventsCEEOk;
            }
        }

        /// <summary>
        /// Событие, не зависящее от параметра
        /// </summary>
        /// <param name="eventCode">Событие</param>
        /// <returns>Только тип события</returns>
        private static EventsCEE GetEventType(int eventCode)
        {
            // For event types not in the list below, the full code is kept as the result. An
            // unlisted type whose code has upper bits set therefore becomes an enum value that
            // matches no case, and the caller returns an empty string.
            var result = (EventsCEE)eventCode;
            // Masking with 0xFF keeps only the low byte as the event type. For example, 0x1234
            // gives a type of 0x34, and its parameter 0x12 stays in bits 8 and up of the original
            // code.
            var resultWoParam = (EventsCEE)(eventCode & 0xFF);
            // Only these 17 members are treated as "type in low byte, parameter above". Each of
            // them has a matching case in GetCEEEventTextByEvent that reads the parameter from the
            // original eventCode. A new parameterised event must be added both here and there. A
            // match here can only succeed for members whose value fits in the low byte.
            switch (resultWoParam)
            {
                //проверенные события
                case EventsCEE.ceJrnCorrTime_SEC:
                case EventsCEE.ceChangeID_CEE:
                case EventsCEE.cePO_DiffTimeCEE:
                case EventsCEE.ceTypeAdr:
                case EventsCEE.ceNowTimeCEE:
                case EventsCEE.ceCurProfCEE:
                case EventsCEE.ceJrnCorrTime_MS:
                case EventsCEE.cePO_WaitCorrTime_MS:
                case EventsCEE.cePO_UtilSetTime_MIN:
                case EventsCEE.ceJrnStepCorrRTC_MS:
                case EventsCEE.ceJrnWaitCorrTime_MS:
                case EventsCEE.ceJrnSoftCorrTime_MS:
                case EventsCEE.ceJrnGlobalCorrTime_SEC:
                case EventsCEE.cePO_SoftCorrTime_MS:
                case EventsCEE.cePO_CorrTime_MS:
                case EventsCEE.cePO_GlobalCorrTime_SEC:
                case EventsCEE.ceSpecialEvent:
                    // Returning the stripped value lets the caller's switch hit the parameterised
                    // case. The caller still shifts its own eventCode to get the parameter, not
                    // this result.
                    result = resultWoParam;
                    break;
            }
            // This is either the untouched full code or the low-byte type, never a mix of the two.
            return result;
        }

        /// <summary>
        /// Получить текст события
        /// <param name="eventCode">Событие</param>
        /// </summary>
        /// <returns>Текст события</returns>
        public static string GetCEEEventTextByEvent(this int eventCode)
        {
            string text;
            // Normalising before the switch is required. Without it, a parameterised code such as
            // a time correction with a nonzero value would miss its case and produce an empty
            // string.
            EventsCEE eventType = GetEventType(eventCode);
            switch (eventType)
            {
                // Most cases below assign a fixed resource string. Only the members listed in
                // GetEventType use string.Format, because they alone are reached with parameter
                // bits still present in eventCode.
                case EventsCEE.ceErrRecBase: text = Resources.EventsCEEErrRecBase; break;
                case EventsCEE.ceGRPErrDB_BadLenMsg: text = Resources.EventsCEEGRPErrDB_BadLenMsg; break;
                case EventsCEE.ceGRPErrDB_FailAllocBuf: text = Resources.EventsCEEGRPErrDB_FailAllocBuf; break;
                case EventsCEE.ceGRPErrDB_NoFoundDBproc: text = Resources.EventsCEEGRPErrDB_NoFoundDBproc; break;
                case EventsCEE.ceGRPErrDB_NoSendDBproc: text = Resources.EventsCEEGRPErrDB_NoSendDBproc; break;
                case EventsCEE.ceGRPErrDB_TimeoutSendDB: text = Resources.EventsCEEGRPErrDB_TimeoutSendDB; break;
                case EventsCEE.ceGRPErrDB_BadObject: text = Resources.EventsCEEGRPErrDB_BadObject; break;
                case EventsCEE.ceGRPErrDB_ErrPutDB: text = Resources.EventsCEEGRPErrDB_ErrPutDB; break;
                case EventsCEE.ceGRPErrDB_ErrPutEvnDB: text = Resources.EventsCEEGRPErrDB_ErrPutEvnDB; break;
                case EventsCEE.ceGRPErrDB_ErrPutArchDB: text = Resources.EventsCEEGRPErrDB_ErrPutArchDB; break;
                case EventsCEE.ceGRPErrDB_UnknowTypeData: text = Resources.EventsCEEGRPErrDB_UnknowTypeData; break;
                case EventsCEE.ceGRPErrDB_NoQueueDBproc: text = Resources.EventsCEEGRPErrDB_NoQueueDBproc; break;
                case EventsCEE.ceGRPErrDB_BadArguments: text = Resources.EventsCEEGRPErrDB_BadArguments; break;
                // Both of these members yield the same resource text.
                case EventsCEE.ceGRPErrDB_Thru: text = Resources.EventsCEEGRPErrDB_ED; break;
                case EventsCEE.ceGRPErrDB_ED: text = Resources.EventsCEEGRPErrDB_ED; break;
                case EventsCEE.ceGRPErrDB_ErrUnknow: text = Resources.EventsCEEGRPErrDB_ErrUnknow; break;
                case EventsCEE.ceGRPErrDB_NotSpaceROM: text = Resources.EventsCEEGRPErrDB_NotSpaceROM; break;
                case EventsCEE.ceGRPErrDB_NotSpaceRAM: text = Resources.EventsCEEGRPErrDB_NotSpaceRAM; break;
                case EventsCEE.ceErrTime: text = Resources.EventsCEEErrTime; break;
                case EventsCEE.ceNewCounters: text = Resources.EventsCEENewCounters; break;
                case EventsCEE.ceJrnCorrTime_SEC:
                    // The shift is arithmetic on a signed int, so the parameter is every bit above
                    // the low byte, with the sign kept. A code built as (5 << 8) | type gives 5,
                    // and a negative eventCode gives a negative value.
                    var corrTimeSec = eventCode >> 8;
                    // The resource string is used as a composite format with the parameter as
                    // argument {0}. Its placeholders must match the one argument passed.
                    text = string.Format(Resources.EventsCEEJrnCorrTime_SEC, corrTimeSec);
                    break;
                case EventsCEE.ceInitCom: text = Resources.EventsCEEInitCom; break;
                case EventsCEE.ceJrnSwitchOff: text = Resources.EventsCEEJrnSwitchOff; break;
                case EventsCEE.ceJrnSwitchOn: text = Resources.EventsCEEJrnSwitchOn; break;
                case EventsCEE.ceErrNoData: text = Resources.EventsCEEErrNoData; break;
                case EventsCEE.ceErrChanlCounter: text = Resources.EventsCEEErrChanlCounter; break;
                case EventsCEE.ceJrnOpenLid: text = Resources.EventsCEEJrnOpenLid; break;
                case EventsCEE.ceJrnCloseLid: text = Resources.EventsCEEJrnCloseLid; break;
                case EventsCEE.ceJrnUnAccess: text = Resources.EventsCEEJrnUnAccess; break;
                case EventsCEE.ceJrnUnAccessBlocked: text = Resources.EventsCEEJrnUnAccessBlocked; break;
                case EventsCEE.ceJrnUPhaseANot: text = Resources.EventsCEEJrnUPhaseANot; break;
                case EventsCEE.ceJrnUPhaseAYes: text = Resources.EventsCEEJrnUPhaseAYes; break;
                case EventsCEE.ceJrnUPhaseBNot: text = Resources.EventsCEEJrnUPhaseBNot; break;
                case EventsCEE.ceJrnUPhaseBYes: text = Resources.EventsCEEJrnUPhaseBYes; break;
                case EventsCEE.ceJrnUPhaseCNot: text = Resources.EventsCEEJrnUPhaseCNot; break;
                case EventsCEE.ceJrnUPhaseCYes: text = Resources.EventsCEEJrnUPhaseCYes; break;
                case EventsCEE.ceJrnResPowerOn: text = Resources.EventsCEEJrnResPowerOn; break;
                case EventsCEE.ceJrnResPowerOff: text = Resources.EventsCEEJrnResPowerOff; break;
                case EventsCEE.ceJrnSysTestTrue: text = Resources.EventsCEEJrnSysTestTrue; break;
                case EventsCEE.ceJrnSysTestFalse: text = Resources.EventsCEEJrnSysTestFalse; break;
                case EventsCEE.ceJrnSysTestFalseEEPROM: text = Resources.EventsCEEJrnSysTestFalseEEPROM; break;
                case EventsCEE.ceJrnSysTestFalseRTC: text = Resources.EventsCEEJrnSysTestFalseRTC; break;
                case EventsCEE.ceJrnSysTestFalseI2C: text = Resources.EventsCEEJrnSysTestFalseI2C; break;
                case EventsCEE.ceJrnSysTestLowAccumLev: text = Resources.EventsCEEJrnSysTestLowAccumLev; break;
                // Like most journal entries, this case is not in the GetEventType list. It matches
                // only when the code has no bits set above the member's own value.
                case EventsCEE.ceJrnUpdDate_SEC: text = Resources.EventsCEEJrnUpdDate_SEC; break;
                case EventsCEE.ceJrnChangePasswd: text = Resources.EventsCEEJrnChangePasswd; break;
                case EventsCEE.ceJrnModifProgram: text = Resources.EventsCEEJrnModifProgram; break;
                case EventsCEE.ceJrnVerProgram: text = Resources.EventsCEEJrnVerProgram; break;
                case EventsCEE.ceErrReadDBase: text = Resources.EventsCEEErrReadDBase; break;
                case EventsCEE.ceDiff5sec: text = Resources.EventsCEEDiff5sec; break;
                case EventsCEE.ceErrParamCounter: text = Resources.EventsCEEErrParamCounter; break;
                case EventsCEE.ceErrCounterProf: text = Resources.EventsCEEErrCounterProf; break;
                case EventsCEE.cePO_ResetQueryIED: text = Resources.EventsCEEPO_ResetQueryIED; break;
                case EventsCEE.ceJrnClearProfAndMech: text = Resources.EventsCEEJrnClearProfAndMech; break;
                case EventsCEE.ceEvEndFindTask: text = Resources.EventsCEEEvEndFindTask; break;
                case EventsCEE.ceErrSetupCEE: text = Resources.EventsCEEErrSetupCEE; break;
                case EventsCEE.cePO_UnsupportIED: text = Resources.EventsCEEPO_UnsupportIED; break;
                case EventsCEE.ceIED_ApplyTU: text = Resources.EventsCEEIED_ApplyTU; break;
                case EventsCEE.ceErrEEPROM: text = Resources.EventsCEEErrEEPROM; break;
                case EventsCEE.ceResetMechOut: text = Resources.EventsCEEResetMechOut; break;
                case EventsCEE.ceResetProfiles: text = Resources.EventsCEEResetProfiles; break;
                case EventsCEE.ceResetPassword: text = Resources.EventsCEEResetPassword; break;
                // ceJrnStepCorrRTC_SEC is not in the parameter list, unlike ceJrnStepCorrRTC_MS.
                // Any upper bits in its code stop it from matching, and the result is an empty
                // string.
                case EventsCEE.ceJrnStepCorrRTC_SEC: text = Resources.EventsCEEJrnStepCorrRTC_SEC; break;
                case EventsCEE.ceJrnKoeffTrans: text = Resources.EventsCEEJrnKoeffTrans; break;
                case EventsCEE.ceChange_Period: text = Resources.EventsCEEChange_Period; break;
                // These date and time update entries are plain strings. No value is unpacked from
                // the code for them.
                case EventsCEE.ceJrnUpdDateTime_SEC: text = Resources.EventsCEEJrnUpdDateTime_SEC; break;
                case EventsCEE.ceUpdDateTime_SEC: text = Resources.EventsCEEUpdDateTime_SEC; break;
                case EventsCEE.ceJrnRestarting: text = Resources.EventsCEEJrnRestarting; break;
                case EventsCEE.ceJrnResetWatchdog: text = Resources.EventsCEEJrnResetWatchdog; break;
                case EventsCEE.ceJrnResetStackOverflow: text = Resources.EventsCEEJrnResetStackOverflow; break;
                case EventsCEE.ceJrnResetStackEmpty: text = Resources.EventsCEEJrnResetStackEmpty; break;
                // cePO_StepCorrRTC_SEC is likewise matched only as an exact code and printed
                // without a parameter.
                case EventsCEE.cePO_StepCorrRTC_SEC: text = Resources.EventsCEEPO_StepCorrRTC_SEC; break;
                case EventsCEE.ceEvStartFindTask: text = Resources.EventsCEEEvStartFindTask; break;
                case EventsCEE.ceErrStructAnswer: text = Resources.EventsCEEErrStructAnswer; break;
                case EventsCEE.ceErrConvExtProf: text = Resources.EventsCEEErrConvExtProf; break;
                case EventsCEE.ceErrPO_Algorithm: text = Resources.EventsCEEErrPO_Algorithm; break;
                case EventsCEE.ceCorrSetsCEE: text = Resources.EventsCEECorrSetsCEE; break;
                case EventsCEE.ceReverse: text = Resources.EventsCEEReverse; break;
                case EventsCEE.ceOverCurr: text = Resources.EventsCEEOverCurr; break;
                case EventsCEE.ceErrPLC: text = Resources.EventsCEEErrPLC; break;
                case EventsCEE.ceGRPStateKP_NotSpaceROM: text = Resources.EventsCEEGRPStateKP_NotSpaceROM; break;
                case EventsCEE.ceGRPStateKP_NotSpaceRAM: text = Resources.EventsCEEGRPStateKP_NotSpaceRAM; break;
                case EventsCEE.ceGRPStateKP_NotEnoughRAM: text = Resources.EventsCEEGRPStateKP_NotEnoughRAM; break;
                case EventsCEE.ceGRPStateKP_OkSpaceROM: text = Resources.EventsCEEGRPStateKP_OkSpaceROM; break;
                case EventsCEE.ceGRPStateKP_OkSpaceRAM: text = Resources.EventsCEEGRPStateKP_OkSpaceRAM; break;
                case EventsCEE.ceGRPStateKP_AllowedRAM: text = Resources.EventsCEEGRPStateKP_AllowedRAM; break;
                case EventsCEE.ceGRPStateKP_PowerTS: text = Resources.EventsCEEGRPStateKP_PowerTS; break;
                case EventsCEE.ceGRPStateKP_AbsentPowerTS: text = Resources.EventsCEEGRPStateKP_AbsentPowerTS; break;
                case EventsCEE.ceGRPStateKP_AccessMenu: text = Resources.EventsCEEGRPStateKP_AccessMenu; break;
                case EventsCEE.ceGRPStateKP_ErrCfgHardType: text = Resources.EventsCEEGRPStateKP_ErrCfgHardType; break;
                case EventsCEE.ceGRPActionKP_DeleteTmpFiles: text = Resources.EventsCEEGRPActionKP_DeleteTmpFiles; break;
                case EventsCEE.ceGRPActionKP_ChangeSettings: text = Resources.EventsCEEGRPActionKP_ChangeSettings; break;
                case EventsCEE.ceGRPActionKP_ChangeCfgHardType: text = Resources.EventsCEEGRPActionKP_ChangeCfgHardType; break;
                case EventsCEE.ceMainCover: text = Resources.EventsCEEMainCover; break;
                case EventsCEE.ceMainCoverClose: text = Resources.EventsCEEMainCoverClose; break;
                case EventsCEE.ceJrTC_On: text = Resources.EventsCEEJrTC_On; break;
                case EventsCEE.ceJrTC1_On: text = Resources.EventsCEEJrTC1_On; break;
                case EventsCEE.ceJrTC2_On: text = Resources.EventsCEEJrTC2_On; break;
                case EventsCEE.ceJrTC_Off: text = Resources.EventsCEEJrTC_Off; break;
                case EventsCEE.ceJrTC1_Off: text = Resources.EventsCEEJrTC1_Off; break;
                case EventsCEE.ceJrTC2_Off: text = Resources.EventsCEEJrTC2_Off; break;
                case EventsCEE.ceTC_On: text = Resources.EventsCEETC_On; break;
                case EventsCEE.ceTC1_On: text = Resources.EventsCEETC1_On; break;
                case EventsCEE.ceTC2_On: text = Resources.EventsCEETC2_On; break;
                case EventsCEE.ceTC_Off: text = Resources.EventsCEETC_Off; break;
                case EventsCEE.ceTC1_Off: text = Resources.EventsCEETC1_Off; break;
                case EventsCEE.ceTC2_Off: text = Resources.EventsCEETC2_Off; break;
                case EventsCEE.ceUnderLevelAccess: text = Resources.EventsCEEUnderLevelAccess; break;
                case EventsCEE.cevnReadedFile: text = Resources.EventsCEEvnReadedFile; break;
                case EventsCEE.ceNoiseChan: text = Resources.EventsCEENoiseChan; break;
                case EventsCEE.ceErrDemands: text = Resources.EventsCEEErrDemands; break;
                case EventsCEE.ceGRPStateCEE_AbsentChan1: text = Resources.EventsCEEGRPStateCEE_AbsentChan1; break;
                case EventsCEE.ceGRPStateCEE_AbsentChan2: text = Resources.EventsCEEGRPStateCEE_AbsentChan2; break;
                case EventsCEE.ceGRPStateCEE_AbsentChan3: text = Resources.EventsCEEGRPStateCEE_AbsentChan3; break;
                case EventsCEE.ceGRPStateCEE_AbsentChan4: text = Resources.EventsCEEGRPStateCEE_AbsentChan4; break;
                case EventsCEE.ceGRPStateCEE_AbsentChanQ1: text = Resources.EventsCEEGRPStateCEE_AbsentChanQ1; break;
                case EventsCEE.ceGRPStateCEE_AbsentChanQ2: text = Resources.EventsCEEGRPStateCEE_AbsentChanQ2; break;
                case EventsCEE.ceGRPStateCEE_AbsentChanQ3: text = Resources.EventsCEEGRPStateCEE_AbsentChanQ3; break;
                case EventsCEE.ceGRPStateCEE_AbsentChanQ4: text = Resources.EventsCEEGRPStateCEE_AbsentChanQ4; break;
                case EventsCEE.ceGRPStateCEE_SetTimeGOOD: text = Resources.EventsCEEGRPStateCEE_SetTimeGOOD; break;
                case EventsCEE.ceGRPStateCEE_ErrSave: text = Resources.EventsCEEGRPStateCEE_ErrSave; break;
                case EventsCEE.ceGRPStateCEE_ToWinter: text = Resources.EventsCEEGRPStateCEE_ToWinter; break;
                case EventsCEE.ceGRPStateCEE_ToSummer: text = Resources.EventsCEEGRPStateCEE_ToSummer; break;
                case EventsCEE.ceGRPConfigCEE_ErrCRCcfg: text = Resources.EventsCEEGRPConfigCEE_ErrCRCcfg; break;
                case EventsCEE.ceGRPConfigCEE_ErrCRCtmp: text = Resources.EventsCEEGRPConfigCEE_ErrCRCtmp; break;
                case EventsCEE.ceGRPConfigCEE_ErrPosCRCcfg: text = Resources.EventsCEEGRPConfigCEE_ErrPosCRCcfg; break;
                case EventsCEE.ceGRPConfigCEE_ErrPosCRCtmp: text = Resources.EventsCEEGRPConfigCEE_ErrPosCRCtmp; break;
                case EventsCEE.ceChangeID_CEE:
                    // ceTypeAdr also formats a parameter from the upper bits, so it is in the
                    // GetEventType list as well.
                    var curID = eventCode >> 8;
                    // The ID is the full signed value above the low byte, and it is formatted as
                    // argument {0}.
                    text = string.Format(Resources.EventsCEEChangeID_CEE, curID);
                    break;
                case EventsCEE.ceTypeAdr:
                    // The address type is taken the same way: the whole code shifted right by 8,
                    // with no further mask.
                    var curTypeAdr = eventCode >> 8;
                    text = string.Format(Resources.EventsCEETypeAdr, curTypeAdr);
                    break;
                case EventsCEE.cePO_DiffTimeCEE:
                    // This code packs three fields. Bits 8–11 give a 4-bit value 0–15, bits 12–13
                    // give a 2-bit index, and bit 14 is a flag. For the code 0x5300 | type, this
                    // yields 3, the index is 1, and the flag is 1.
                    var diffTimeCEE = (eventCode >> 8) & 0x0F;
                    // The 2-bit index (0–3) is cast to EventsDiffTimeMinutes and converted to
                    // minutes by ExtensionsDiffTime.GetDiffTimeMinutes. Bits above 14 are ignored
                    // in this case.
                    var diffTimeMin = ExtensionsDiffTime.GetDiffTimeMinutes((EventsDiffTimeMinutes)((eventCode >> 12) & 0x03));
                    // A set bit 14 selects the by-local text and a clear bit selects the by-winter
                    // text. The three pieces fill placeholders {0}, {1} and {2} of the resource
                    // format.
                    var diffTimeCEEFor = ((eventCode >> 14) & 0x01) == 0x01 ? Resources.DiffTimeCEE_ByLocal : Resources.DiffTimeCEE_ByWinter;
                    text = string.Format(Resources.EventsCEEPO_DiffTimeCEE, diffTimeCEE, diffTimeMin, diffTimeCEEFor);
                    break;
                case EventsCEE.ceNowTimeCEE:
                    // The layout is the same as cePO_DiffTimeCEE: bits 8–11 hold the value, bits
                    // 12–13 the minutes index, and bit 14 the season flag.
                    var nowTimeCEE = (eventCode >> 8) & 0x0F;
                    var nowTimeMin = ExtensionsDiffTime.GetDiffTimeMinutes((EventsDiffTimeMinutes)((eventCode >> 12) & 0x03));
                    // Here bit 14 chooses between the summer and winter words, lowercased with
                    // ToLower so they read inside the sentence.
                    var nowSeason = ((eventCode >> 14) & 0x01) == 0x01 ? Resources.Summer.ToLower() : Resources.Winter.ToLower();
                    text = string.Format(Resources.EventsCEENowTimeCEE, nowTimeCEE, nowTimeMin, nowSeason);
                    break;
                case EventsCEE.ceCurProfCEE:
                    // Only two bits are read. Bit 13 chooses between transition and no transition,
                    // and bit 14 chooses the season. Bits 8–12 and anything above 14 do not affect
                    // the text.
                    var transition = ((eventCode >> 13) & 0x01) == 0x01 ? Resources.ThereIsTransition : Resources.NoTransition;
                    var status = ((eventCode >> 14) & 0x01) == 0x01 ? Resources.Summer : Resources.Winter;
                    // The season word is lowercased here rather than when it is chosen, and it
                    // goes into argument {1} after the transition text.
                    text = string.Format(Resources.EventsCEECurProfCEE, transition, status.ToLower());
                    break;
                case EventsCEE.ceJrnCorrTime_MS:
                    // Every millisecond, second and minute correction case from here on formats
                    // the whole upper part of the code (eventCode >> 8) as its single argument.
                    // Any flag bits would be printed as part of the number.
                    var corrTimeMS = eventCode >> 8;
                    text = string.Format(Resources.EventsCEEJrnCorrTime_MS, corrTimeMS);
                    break;
                case EventsCEE.cePO_WaitCorrTime_MS:
                    // The declared type is int, the same type produced by var in the cases above.
                    int time = eventCode >> 8;
                    text = string.Format(Resources.EventsCEEPO_WaitCorrTime_MS, time);
                    break;
                case EventsCEE.cePO_UtilSetTime_MIN:
                    // Minutes for the set-time value come straight from the upper bits, with no
                    // mask or unit conversion.
                    int setTime = eventCode >> 8;
                    text = string.Format(Resources.EventsCEEPO_UtilSetTime_MIN, setTime);
                    break;
                case EventsCEE.ceJrnStepCorrRTC_MS:
                    // The step value is passed as a signed int. A negative code prints a negative
                    // step.
                    int stepCorrection = eventCode >> 8;
                    text = string.Format(Resources.EventsCEEJrnStepCorrRTC_MS, stepCorrection);
                    break;
                case EventsCEE.ceJrnWaitCorrTime_MS:
                    int waitTime = eventCode >> 8;
                    text = string.Format(Resources.EventsCEEJrnWaitCorrTime_MS, waitTime);
                    break;
                case EventsCEE.ceJrnSoftCorrTime_MS:
                    int softTime = eventCode >> 8;
                    text = string.Format(Resources.EventsCEEJrnSoftCorrTime_MS, softTime);
                    break;
                case EventsCEE.ceJrnGlobalCorrTime_SEC:
                    // The global correction value in seconds uses the same shift rule as the other
                    // correction cases.
                    int globalTime = eventCode >> 8;
                    text = string.Format(Resources.EventsCEEJrnGlobalCorrTime_SEC, globalTime);
                    break;
                case EventsCEE.cePO_SoftCorrTime_MS:
                    int softCorrTime = eventCode >> 8;
                    text = string.Format(Resources.EventsCEEPO_SoftCorrTime_MS, softCorrTime);
                    break;
                case EventsCEE.cePO_CorrTime_MS:
                    int corrTime = eventCode >> 8;
                    text = string.Format(Resources.EventsCEEPO_CorrTime_MS, corrTime);
                    break;
                case EventsCEE.cePO_GlobalCorrTime_SEC:
                    // This is the last of the shifted-parameter cases. The remaining cases return
                    // fixed strings again, apart from ceSpecialEvent.
                    int globalCorrTime = eventCode >> 8;
                    text = string.Format(Resources.EventsCEEPO_GlobalCorrTime_SEC, globalCorrTime);
                    break;
                case EventsCEE.ceJrnRestartUser: text = Resources.EventsCEEJrnRestartUser; break;
                case EventsCEE.ceJrnRestartLowPrioTask: text = Resources.EventsCEEJrnRestartLowPrioTask; break;
                case EventsCEE.ceJrnRestartErrFRAM: text = Resources.EventsCEEJrnRestartErrFRAM; break;
                case EventsCEE.ceJrnErrKoefFlash: text = Resources.EventsCEEJrnErrKoefFlash; break;
                case EventsCEE.ceJrnErrCalcData: text = Resources.EventsCEEJrnErrCalcData; break;
                case EventsCEE.ceJrnRestartErrDevClock: text = Resources.EventsCEEJrnRestartErrDevClock; break;
                case EventsCEE.ceJrnErrLowVoltageBat: text = Resources.EventsCEEJrnErrLowVoltageBat; break;
                case EventsCEE.ceJrnErrDevClock: text = Resources.EventsCEEJrnErrDevClock; break;
                case EventsCEE.ceJrnErrLCD: text = Resources.EventsCEEJrnErrLCD; break;
                case EventsCEE.ceJrnErrVoltage: text = Resources.EventsCEEJrnErrVoltage; break;
                // The soev and TODM members are plain strings. They are not in the GetEventType
                // list, so they match only as exact codes.
                case EventsCEE.soevTimeSyncMoreThanOneSec: text = Resources.EventsCEESoevTimeSyncMoreThanOneSec; break;
                case EventsCEE.soevAdminSession: text = Resources.EventsCEESoevAdminSession; break;
                case EventsCEE.soevAdminSessionEnd: text = Resources.EventsCEESoevAdminSessionEnd; break;
                case EventsCEE.soevTUNoAnswer: text = Resources.EventsCEESoevTUNoAnswer; break;
                case EventsCEE.soevTSNoAnswer: text = Resources.EventsCEESoevTSNoAnswer; break;
                case EventsCEE.ceKoeffTrans: text = Resources.EventsCEEKoeffTrans; break;
                case EventsCEE.ceKoeffTransCfg: text = Resources.EventsCEEKoeffTransCfg; break;
                case EventsCEE.ceErrLowVoltageBat: text = Resources.EventsCEEErrLowVoltageBat; break;
                case EventsCEE.ceErrDevClock: text = Resources.EventsCEEErrDevClock; break;
                // The special event reuses the shift rule inline. Its parameter is the whole value
                // above the low byte, passed as argument {0}.
                case EventsCEE.ceSpecialEvent: text = string.Format(Resources.EventsCEESpecialEvent, (eventCode >> 8)); break;
                case EventsCEE.TODMGetCounterInfo: text = Resources.EventsCEETODMGetCounterInfo; break;
                case EventsCEE.TODMCounterInfoReaded: text = Resources.EventsCEETODMCounterInfoReaded; break;
                case EventsCEE.TODMTurnOff: text = Resources.EventsCEETODMTurnOff; break;
                case EventsCEE.TODMStarted: text = Resources.EventsCEETODMStarted; break;
                case EventsCEE.TODMCompleted: text = Resources.EventsCEETODMCompleted; break;
                case EventsCEE.TODMChangeDevice: text = Resources.EventsCEETODMChangeDevice; break;
                // Any type with no case, including a code whose upper bits kept it from being
                // normalised, yields an empty string rather than the Ok text used by
                // GetCEEStatusTextByEvent.
                default: text = string.Empty; break;
            }

            // The switch assigns text on every path, including the default, so a value always
            // exists to return here.
            return text;
        }
    }
}
