/*
 * Maps addressing-table identifiers to their default display names and checks whether a numeric
 * table id falls into the default or the user range. GetDefaultValuesBy picks the tables that
 * matter for a channel protocol and stores each one through AddAddressingType, which drops any
 * type found in the caller's exclusion list. GetAllDefaultValues walks the enum from StartDefault
 * to Energosphere and takes each label from GetName. Nothing is shared between calls, and both
 * builders return a newly created dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;

namespace Melnoro.IKPBasis.KP
{
    public static class AddresingTable
    {
        
        #region Имена таблиц адресации (по умолчанию)

        private const string Table_KPR = "Адреса КПР";

        private const string Table_USPD = "Адреса УСПД";

        private const string Table_Pyramid = "Адреса Пирамида";

        private const string Table_Energosphere = "Адреса Энергосфера";

        private const string Table_ASTUE = "Адреса АСТУЭ";

        private const string Table_MK01 = "Адреса МК-01";

        #endregion
        /// <summary>
        /// A table id is valid when it lies in the default range taken from the enum bounds or in
        /// the user range 100..254, so 255 and anything above it is rejected.
        /// </summary>
        public static bool IsTableID(uint tableID) { return IsDefaultTableID(tableID) || IsUserTableID(tableID); }
        
        /// <summary>
        /// tableID может принимать значения [StartDefault..EndDefault] - [0..99]
        /// </summary>
        public static bool IsDefaultTableID(uint tableID) { return tableID >= (uint) KP_AddresingTable.StartDefault && tableID <= (uint) KP_AddresingTable.EndDefault; }
        
        /// <summary>
        /// tableID может принимать значения [100..254]
        /// </summary>
        public static bool IsUserTableID(uint tableID) { return tableID >= 100u && tableID <= 254u; }
        
        // удобная добавлялка
        public static void AddAddressingType(this Dictionary<KP_AddresingTable, string> dic, KP_AddresingTable type, string name, params KP_AddresingTable[] excludedAddressingType)
        {
            // When the exclusion list contains the requested type, the method returns before
            // touching the dictionary, so an excluded table never gets a name.
            if (!excludedAddressingType.IsNullOrEmpty()  && excludedAddressingType.Contains(type)) return; // исключение
            if (dic == null) dic = new Dictionary<KP_AddresingTable, string>();
            // The indexer overwrites an existing entry rather than throwing, so adding the same
            // type twice keeps the last name.
            dic[type] = name;
        }
        
        // значения по умолчанию
        public static IDictionary<KP_AddresingTable, string> GetDefaultValuesBy(ProtocolChannelCommon protocol, params KP_AddresingTable[] excludedAddressingType)
        {
            var dic = new Dictionary<KP_AddresingTable, string>();

            // Any protocol without a case here falls through the switch and yields an empty
            // dictionary.
            switch (protocol)
            {
                // IEC101 and IEC104 share one branch and get the same four tables, minus any
                // excluded ones.
                case ProtocolChannelCommon.IEC101:
                case ProtocolChannelCommon.IEC104: // нам важны только таблицы адресации (самостоятельно регулируемые)
                    AddAddressingType(dic, KP_AddresingTable.StartDefault,  Table_KPR, excludedAddressingType); // всегда есть КПР
                    AddAddressingType(dic, KP_AddresingTable.USPD,          Table_USPD, excludedAddressingType);
                    AddAddressingType(dic, KP_AddresingTable.Pyramid,       Table_Pyramid, excludedAddressingType);
                    AddAddressingType(dic, KP_AddresingTable.Energosphere,  Table_Energosphere, excludedAddressingType);
                    break;
                // These serial protocols only ever get the KPR table.
                case ProtocolChannelCommon.MODBUS_RTU:
                case ProtocolChannelCommon.MI_120_1:
                case ProtocolChannelCommon.MI_120_3:
                    AddAddressingType(dic, KP_AddresingTable.StartDefault,  Table_KPR, excludedAddressingType); // всегда есть КПР
                    break;
                // DLMS over TCP/HDLC gets only the Pyramid table and no KPR entry.
                case ProtocolChannelCommon.DLMS_TCP_HDLC: // нам важны только таблицы адресации (самостоятельно регулируемые)
                    AddAddressingType(dic, KP_AddresingTable.Pyramid,       Table_Pyramid, excludedAddressingType);
                    break;
            }

            return dic;
        }

        public static IDictionary<KP_AddresingTable, string> GetAllDefaultValues()
        {
            var dic = new Dictionary<KP_AddresingTable, string>();

            // The increment steps the enum's underlying integer, so every value between the two
            // members gets an entry, and a value without a case in GetName gets an empty string.
            for (var i = KP_AddresingTable.StartDefault; i <= KP_AddresingTable.Energosphere; i++)
            {
                dic[i] = GetName(i);
            }

            return dic;
        }
        
        public static string GetName(KP_AddresingTable idTable)
        {
            switch (idTable)
            {
                case KP_AddresingTable.StartDefault: return Table_KPR;
                case KP_AddresingTable.USPD: return Table_USPD;
                case KP_AddresingTable.Pyramid: return Table_Pyramid;
                case KP_AddresingTable.Energosphere: return Table_Energosphere;
                // Values with no case here, including in-between enum numbers, map to an empty
                // name.
                default: return string.Empty;
            }
        }
    }
}
