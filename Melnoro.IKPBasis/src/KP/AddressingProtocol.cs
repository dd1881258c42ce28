/*
 * Converts the addressing-protocol enum to and from its string forms: a short display name and a
 * type descriptor used in resource files. DLMS is the only value handled separately in each
 * direction, so any other enum value and any unrecognised string resolve to IEC60870.
 */
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;

namespace Melnoro.IKPBasis.KP
{
    public static class AddressingProtocol
    {
        
        private const string ProtocolName_DLMS = "DLMS";
        
        private const string ProtocolName_IEC60870 = "IEC60870";

        private const string ProtocolName_IEC60870_RU = "МЭК60870";

        #region Дескрипторы/типы протоколов в файлах ресурсы
        private const string ProtType_DLMS = "DLMS";
         
        private const string ProtType_IEC60870 = "60870";         
        #endregion
        
        public static string ShortName(KP_AddresingProtocol protocol) // сокращенное имя протокола адресации
        {
            switch (protocol)
            {
                case KP_AddresingProtocol.DLMS: return ProtocolName_DLMS;
                // Every value other than DLMS is shown with the Russian IEC name.
                default: return ProtocolName_IEC60870_RU;
            }
        }

        public static KP_AddresingProtocol DefaultProtocol() // протокол адресации по умолчанию
        {
            return KP_AddresingProtocol.IEC60870;
        }

        public static KP_AddresingProtocol ProtocolByName(string protocolName)
        {
            // The comparison is exact and case-sensitive; "60870", any unknown text and also null
            // fall to the default and give IEC60870.
            switch (protocolName)
            {
                case ProtType_DLMS:
                    return KP_AddresingProtocol.DLMS;
                case ProtType_IEC60870:
                default:
                    return KP_AddresingProtocol.IEC60870;
            }
        }

        /// <summary>
        /// The output of this method parses back to the same protocol through ProtocolByName.
        /// </summary>
        public static string NameByProtocol(KP_AddresingProtocol protocolType)
        {
            switch (protocolType)
            {
                case KP_AddresingProtocol.DLMS: return ProtType_DLMS;
                default: return ProtType_IEC60870;
            }
        }
    }
}
