/*
 * Turns device interface codes and modification values into groups, in-group numbers and display
 * names. For interfaces, Group and Number read a numeric code: the hundreds digit picks the group
 * and the remainder gives the number, with I41, Service and Optoport handled by name first. For
 * modifications, Group throws on an unmapped value, and GroupOnly turns that into
 * KP_Group.Unknown. KP_ModifConsts holds the English and Russian name strings, and its lookups
 * return an empty string for anything unmapped. The modification switches in Group and
 * GetCommonModifName list the same cases and have to be edited together.
 */
using System;
namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    /// English interface labels used in access tables; GetName is the only lookup here that maps
    /// enum values onto them.
    /// </summary>
    public static class KP_InterfaceConsts
    {
        #region Описание интерфейсов на английском для таблиц доступа
        /// <summary>
        /// Changing one of these strings changes what GetName returns for that interface. The LAN
        /// labels carry a dash ("LAN-1") that the enum member names do not.
        /// </summary>
        public const string I41_EN = "I41";
        
        public const string CAN1_EN = "CAN1";

        public const string CAN2_EN = "CAN2";

        public const string RS232_1_EN = "RS232-1";

        public const string RS232_2_EN = "RS232-2";

        public const string RS232_3_EN = "RS232-3";

        public const string RS485_1_EN = "RS485-1";

        public const string RS485_2_EN = "RS485-2";

        public const string RS485_3_EN = "RS485-3";

        public const string RS485_4_EN = "RS485-4";

        public const string RS485_5_EN = "RS485-5";

        public const string RS485_6_EN = "RS485-6";

        public const string RS485_7_EN = "RS485-7";

        public const string RS485_8_EN = "RS485-8";

        public const string RS485_9_EN = "RS485-9";

        public const string RS485_10_EN = "RS485-10";

        public const string LAN1_EN = "LAN-1";

        public const string LAN2_EN = "LAN-2";

        public const string LAN3_EN = "LAN-3";

        public const string LAN4_EN = "LAN-4";
        #endregion

        /// <summary>
        /// True only for LAN1; the other three LAN ports are false here but true for IsLAN.
        /// </summary>
        public static bool IsFirstLAN(this KP_Interface @interface) { return @interface == KP_Interface.LAN1; }
        
        /// <summary>
        /// Relies on LAN1..LAN4 being consecutive enum values.
        /// </summary>
        public static bool IsLAN(this KP_Interface @interface) { return @interface >= KP_Interface.LAN1 && @interface <= KP_Interface.LAN4; }

        /// <summary>
        /// Service and Optoport have no case, so they fall to the default and get an empty string,
        /// as does any other unlisted value. Callers must handle an empty result.
        /// </summary>
        public static string GetName(KP_Interface @interface)
        {
            // Each case returns the matching constant above, so a new interface needs both a
            // constant and a case here.
            switch (@interface)
            {
                case KP_Interface.I41: return I41_EN;
                case KP_Interface.CAN1: return CAN1_EN;
                case KP_Interface.CAN2: return CAN2_EN;
                case KP_Interface.RS232_1: return RS232_1_EN;
                case KP_Interface.RS232_2: return RS232_2_EN;
                case KP_Interface.RS232_3: return RS232_3_EN;
                case KP_Interface.RS485_1: return RS485_1_EN;
                case KP_Interface.RS485_2: return RS485_2_EN;
                case KP_Interface.RS485_3: return RS485_3_EN;
                case KP_Interface.RS485_4: return RS485_4_EN;
                case KP_Interface.RS485_5: return RS485_5_EN;
                case KP_Interface.RS485_6: return RS485_6_EN;
                case KP_Interface.RS485_7: return RS485_7_EN;
                case KP_Interface.RS485_8: return RS485_8_EN;
                case KP_Interface.RS485_9: return RS485_9_EN;
                case KP_Interface.RS485_10: return RS485_10_EN;
                case KP_Interface.LAN1: return LAN1_EN;
                case KP_Interface.LAN2: return LAN2_EN;
                case KP_Interface.LAN3: return LAN3_EN;
                case KP_Interface.LAN4: return LAN4_EN;
                default: return string.Empty;
            }
        }
    }

    /// <summary>
    /// Classification helpers: the interface group and ordinal come from the numeric code, and the
    /// device group comes from the modification.
    /// </summary>
    public static class ExtensionsKP
    {
        // определение группы в зависимости от интерфейса. ВНИМАНИЕ! Не Enum! Работа через Extension
        // количество групп не фиксированно, обязательно встроить в алгоритм
        public static KP_InterfaceGroup Group(this KP_Interface interfaceKP)
        {
            // These three are matched by name before the numeric rule, so they get their own
            // groups whatever their numeric value is.
            switch (interfaceKP)
            {
                case KP_Interface.I41: return KP_InterfaceGroup.I41;
                case KP_Interface.Service: return KP_InterfaceGroup.Service;
                case KP_Interface.Optoport: return KP_InterfaceGroup.Optoport;
            }

            // Both 3xx and 4xx codes are RS485.
            switch ((int)interfaceKP / 100)
            {
                // Integer division keeps only the hundreds digit. For example, a code of 150 gives
                // 1 (CAN), and a code of 512 gives 5 (LAN).
                case 1: // CAN
                    return KP_InterfaceGroup.CAN;

                case 2: // RS232
                    return KP_InterfaceGroup.RS232;

                case 3: // RS485 (1)
                case 4: // RS485 (2)
                    return KP_InterfaceGroup.RS485;

                case 5: // LAN
                    return KP_InterfaceGroup.LAN;

                // Hundreds digits other than 1 to 5 leave the switch and reach the RS485 return
                // below.
                default:
                    break;
            }

            // An unknown hundreds digit falls back to RS485 instead of throwing.
            return KP_InterfaceGroup.RS485;
        }

        // определение номера устройства в группе (нумерация начинается с 1)
        public static int Number(this KP_Interface interfaceKP)
        {
            // The single-instance interfaces always report number 1, whatever their numeric code.
            switch (interfaceKP)
            {
                case KP_Interface.Service:
                case KP_Interface.I41:
                case KP_Interface.Optoport:
                    return 1;
            }
            // The remainder after dividing by 100 is the in-group number. For example, a code of
            // 305 gives 5, and Group puts that same code in RS485. A code below 100 returns itself
            // unchanged.
            return ((int)interfaceKP) % 100;
        }

        // определение группы в зависимости от конфигурации (только группы)
        // ВНИМАНИЕ! Не Enum! Расширение по отработанному алгоритму
        public static KP_Group GroupOnly(this KP_Modif modif)
        {
            // Unknown is the result whenever Group cannot map the modification.
            KP_Group group = KP_Group.Unknown;

            try
            {
                // Group throws ArgumentOutOfRangeException for any modification outside its case
                // lists. Only that exception type is caught here, so callers that must not throw
                // should use GroupOnly.
                group = modif.Group();
            }
            catch (ArgumentOutOfRangeException)
            {
                group = KP_Group.Unknown;
            }

            return group;
        }

        // определение группы и количества контроллеров в зависимости от конфигурации настроек СПО (группа устройства)
        public static KP_Group Group(this KP_Modif modif)
        {
            // Unlike GroupOnly, this throws for an unmapped modification. GetDefaultCapabilities
            // calls it directly, so an unmapped modification passed there raises the exception.
            switch (modif)
            {
                case KP_Modif.USPD_01_00:
                case KP_Modif.USPD_01_06:
                case KP_Modif.USPD_01_12:
                case KP_Modif.USPD_01_14:
                    return KP_Group.USPD;
                case KP_Modif.CP2_01:
                case KP_Modif.CP2_02:
                case KP_Modif.CP2_03:
                    return KP_Group.CP2;
                case KP_Modif.MP_04_00:
                case KP_Modif.MP_04_01:
                case KP_Modif.MP_04_02:
                case KP_Modif.MP_04_03:
                // Because MP_02_00 sits in the MP group, GetDefaultCapabilities also gives it the
                // MP capability sets.
                case KP_Modif.MP_02_00: // добавлен в группу MP т.к. надо поддерживать отображение нового Common-объекта
                    return KP_Group.MP;
                case KP_Modif.KPR_01M_v5:
                case KP_Modif.KPR_01M_v7:
                case KP_Modif.KPR_01MB:
                    return KP_Group.KPR;
                default:
                    // The offending value goes into the exception as its actual value, and
                    // GroupOnly turns this exception into Unknown.
                    throw new ArgumentOutOfRangeException(nameof(modif), modif, null);
            }
        }
    }

    // константы для всяких разных типов
    public static class KP_ModifConsts
    {
        #region Описание интерфейсов на английском для таблиц доступа
        // ВНИМАНИЕ !!! не фиксированно выше REDEFINE
        public const string MP_Common_EN = "MP";
        /// <summary>
        /// English group-level names, one per KP_Group family.
        /// </summary>
        public const string CP_Common_EN = "CP";
        public const string USPD_Common_EN = "USPD";
        public const string KPR_Common_EN = "KPR";
        /// <summary>
        /// English names for individual modifications. GetMPModifName returns the MP-04 ones; the
        /// other lookups in this class return the Russian constants.
        /// </summary>
        public const string MP_02_EN = "MP-02";
        public const string MP_02_OLD_EN = "MP-02(OLD)";
        public const string MP_04_EN = "MP-04";
        public const string MP_04_00_EN = "MP-04.00";
        public const string MP_04_01_EN = "MP-04.01";
        public const string MP_04_02_EN = "MP-04.02";
        public const string MP_04_03_EN = "MP-04.03";
        public const string MP_04_INV_EN = "MP-04(INV)";
        public const string CP_2_EN = "CP2";
        public const string CP_2_01_EN = "CP2.01";
        public const string CP_2_02_EN = "CP2.02";
        public const string CP_2_03_EN = "CP2.03";
        public const string USPD_01_EN = "USPD-01";
        public const string USPD_01_00_EN = "USPD-01.00";
        public const string USPD_01_06_EN = "USPD-01.06";
        public const string USPD_01_12_EN = "USPD-01.12";
        public const string USPD_01_14_EN = "USPD-01.14";
        public const string KPR01M_EN = "KPR-01M";
        public const string KPR01M_v5_EN = "KPR-01M v5";
        public const string KPR01M_v7_EN = "KPR-01M v7";
        public const string KPR01MB_EN = "KPR-01MB";
        #endregion

        // ВНИМАНИЕ !!! не фиксированно выше REDEFINE
        #region Описание интерфейсов на русском для запроса (RQ) триггера
        public const string MP_Common = "МП";
        /// <summary>
        /// Russian group names. GetCommonModifName returns these, not the English forms.
        /// </summary>
        public const string CP_Common = "ЦП";
        public const string USPD_Common = "УСПД";
        public const string KPR_Common = "КПР";

        /// <summary>
        /// Russian full modification names, returned by GetModifName.
        /// </summary>
        public const string MP_02 = "МП-02";

        public const string MP_02_OLD = "МП-02(OLD)";

        public const string MP_04 = "МП-04";

        public const string MP_04_00 = "МП-04.00";

        public const string MP_04_01 = "МП-04.01";

        public const string MP_04_02 = "МП-04.02";

        public const string MP_04_03 = "МП-04.03";

        public const string MP_04_INV = "МП-04(INV)";

        public const string CP_2 = "ЦП2";

        public const string CP_2_01 = "ЦП2.01";

        public const string CP_2_02 = "ЦП2.02";

        public const string CP_2_03 = "ЦП2.03";

        public const string USPD_01 = "УСПД-01";

        public const string USPD_01_00 = "УСПД-01.00";

        public const string USPD_01_06 = "УСПД-01.06";

        public const string USPD_01_12 = "УСПД-01.12";

        public const string USPD_01_14 = "УСПД-01.14";

        public const string KPR01M = "КПР-01М";

        public const string KPR01M_v5 = "КПР-01М v5";

        public const string KPR01M_v7 = "КПР-01М v7";

        public const string KPR01MB = "КПР-01МБ";
        #endregion

        /// <summary>
        /// Only numbers 0..3 are mapped, to the MP-04 variants. Other numbers return empty.
        /// </summary>
        public static string GetMPModifName(int mNumber)
        {
            // mNumber selects the MP-04 suffix directly: for example, 2 gives "MP-04.02". Negative
            // numbers and numbers above 3 give an empty string.
            switch (mNumber)
            {
                case 0: return KP_ModifConsts.MP_04_00_EN;
                case 1: return KP_ModifConsts.MP_04_01_EN;
                case 2: return KP_ModifConsts.MP_04_02_EN;
                case 3: return KP_ModifConsts.MP_04_03_EN;
                default: return string.Empty;
            }
        }
        
        /// <summary>
        /// Must be kept in line with Group(). Unmapped modifications return an empty string instead
        /// of throwing.
        /// </summary>
        public static string GetCommonModifName(KP_Modif modif)
        {
            // The case lists match Group(KP_Modif) one for one, so each device group maps to one
            // common name: USPD, CP, MP or KPR.
            switch (modif)
            {
                case KP_Modif.USPD_01_00:
                case KP_Modif.USPD_01_06:
                case KP_Modif.USPD_01_12:
                case KP_Modif.USPD_01_14:
                    return KP_ModifConsts.USPD_Common;
                case KP_Modif.CP2_01:
                case KP_Modif.CP2_02:
                case KP_Modif.CP2_03:
                    return KP_ModifConsts.CP_Common;
                case KP_Modif.MP_04_00:
                case KP_Modif.MP_04_01:
                case KP_Modif.MP_04_02:
                case KP_Modif.MP_04_03:
                case KP_Modif.MP_02_00: // добавлен в группу MP т.к. надо поддерживать отображение нового Common-объекта
                    return KP_ModifConsts.MP_Common;
                case KP_Modif.KPR_01M_v5:
                case KP_Modif.KPR_01M_v7:
                case KP_Modif.KPR_01MB:
                    return KP_ModifConsts.KPR_Common;
                // Where Group would throw, this returns empty, so an unmapped modification gives
                // Unknown from GroupOnly and an empty name here.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the Russian full name. Unmapped modifications return an empty string.
        /// </summary>
        public static string GetModifName(this KP_Modif modif)
        {
            // There is one case for each modification that Group maps. MP_02_00 maps to the plain
            // "МП-02" name, not to an MP-04 variant.
            switch (modif)
            {
                case KP_Modif.USPD_01_00: return KP_ModifConsts.USPD_01_00;
                case KP_Modif.USPD_01_06: return KP_ModifConsts.USPD_01_06;
                case KP_Modif.USPD_01_12: return KP_ModifConsts.USPD_01_12;
                case KP_Modif.USPD_01_14: return KP_ModifConsts.USPD_01_14;
                case KP_Modif.CP2_01: return KP_ModifConsts.CP_2_01;
                case KP_Modif.CP2_02: return KP_ModifConsts.CP_2_02;
                case KP_Modif.CP2_03: return KP_ModifConsts.CP_2_03;
                case KP_Modif.MP_02_00: return KP_ModifConsts.MP_02;
                case KP_Modif.MP_04_00: return KP_ModifConsts.MP_04_00;
                case KP_Modif.MP_04_01: return KP_ModifConsts.MP_04_01;
                case KP_Modif.MP_04_02: return KP_ModifConsts.MP_04_02;
                case KP_Modif.MP_04_03: return KP_ModifConsts.MP_04_03;
                case KP_Modif.KPR_01M_v5: return KP_ModifConsts.KPR01M_v5;
                case KP_Modif.KPR_01M_v7: return KP_ModifConsts.KPR01M_v7;
                case KP_Modif.KPR_01MB: return KP_ModifConsts.KPR01MB;
                // An empty string, not an exception, marks an unmapped modification, the same as
                // in GetCommonModifName.
                default: return string.Empty;
            }
        }
    }
}
