/*
 * Converts channel types to OPC server versions and back.
 */
namespace Melnoro.IKPBasis.Channels
{
    /// <summary>
    /// Дополнение к функционалу типов коммуникаций
    /// </summary>
    public static class CH_Types_Extensions
    {
        /// <summary>
        /// Получить тип OPCType по типу коммуникаций
        /// </summary>
        /// <param name="type">Тип коммуникаций</param>
        /// <returns>Совместимый тип OPC</returns>
        public static OPCType ToOPCType(this CH_Types type)
        {
            // Every type but OPC5, non-OPC ones included, gives OPCv3, so such a type comes back
            // from ToChannelType as OPC3, not as itself.
            return type == CH_Types.OPC5
                ? OPCType.OPCv5
                : OPCType.OPCv3;
        }

        /// <summary>
        /// Получить тип коммуникаций CH_Types по типу OPC
        /// </summary>
        /// <param name="type">Тип OPC</param>
        /// <returns>Совместимый тип коммуникаций</returns>
        public static CH_Types ToChannelType(this OPCType type)
        {
            switch (type)
            {
                case OPCType.OPCv3:
                    return CH_Types.OPC3;
                case OPCType.OPCv5:
                    return CH_Types.OPC5;
                // Only an undefined OPCType number reaches here, and it gives CH_Types.Unknown.
                default:
                    return CH_Types.Unknown;
            }
        }
    }
}
