/*
 * Compile-time constants: template name strings and range limits. Because they are const, each
 * value is copied into compiled callers, so a changed value reaches only callers that are rebuilt.
 */
namespace Melnoro.IKPBasis
{
    /// <summary>
    /// The same model can appear under several constants that differ only by prefix, such as
    /// SET4_TM_03_AIIS, SET4_TM_03 and CEE_SET4_TM_03; each value is a distinct string, so prefixed
    /// and bare forms never compare equal.
    /// </summary>
    public static class TemplateName
    {
        #region Счетчики
        public const string A1800           = "АИИС_АЛЬФА_А1800";
        public const string EuroAlpha       = "АИИС_ЕВРОАЛЬФА";
        public const string Alpha           = "АИИС_АЛЬФА";
        /// <summary>
        /// Values mix Cyrillic and Latin letters, as here, so a match needs the exact characters; a
        /// Latin look-alike letter makes a different string.
        /// </summary>
        public const string AlphaPlus       = "АИИС_ALPHAPLUS";
        public const string A1140           = "АИИС_АЛЬФА_А1140";
        public const string A1700           = "АИИС_АЛЬФА_А1700";

        public const string CE102           = "АИИС_CE102";
        public const string CE303           = "АИИС_CE303";

        public const string CE6850          = "АИИС_ЦЭ6850";
        public const string CE6850M         = "АИИС_ЦЭ6850М";

        public const string Merkuriy_230_ART = "АИИС_МЕРКУРИЙ_230_ART";
        public const string Merkuriy_233_ART = "АИИС_МЕРКУРИЙ_233_ART";
        public const string Merkuriy_230_AR = "АИИС_МЕРКУРИЙ_230_AR";

        public const string SET4_TM_02 = "АИИС_СЭТ4_ТМ_02";
        public const string SET4_TM_03_AIIS = "АИИС_СЭТ4_ТМ_03";
        public const string AIIS_PSCH4_TM_05  = "АИИС_ПСЧ_4ТМ_05";

        public const string PSCH3_TM_05 = "АИИС_ПСЧ_3ТМ_05";
        public const string PSCH4_TM_05M = "АИИС_ПСЧ_4ТМ_05М";
        public const string PSCH3_TM_05M = "АИИС_ПСЧ_3ТМ_05М";

        public const string PSCH34_TM_05D = "АИИС_ПСЧ_3_4ТМ_05Д";

        public const string PSCH_3TA = "АИИС_ПСЧ_3ТА";
        public const string PSCH_4TA = "АИИС_ПСЧ_4ТА";


        public const string GAMA300 = "АИИС_GAMA300";
        public const string EPQS    = "АИИС_EPQS";  
        public const string SPODES  = "СПОДЭС";

         /// <summary>
         /// The identifier suffix is not always in the value: OTAN_MODBUS holds no MODBUS text,
         /// while OTAN_DLMS does.
         /// </summary>
         public const string OTAN_MODBUS = "АИИС_ОТАН";
         public const string OTAN_DLMS   = "ОТАН_DLMS";
         public const string DALA_DLMS   = "ДАЛА_DLMS";
        #endregion Счетчики

        public const string VALNEVIA_S01_SLIP = "МИР_С01";
        public const string VALNEVIA_S02_SLIP = "МИР_С02";
        public const string VALNEVIA_S03_SLIP = "МИР_С03";
        public const string VALNEVIA_S07_SLIP = "МИР_С07";
        /// <summary>
        /// S04 and S05 hold no DLMS text, unlike VALNEVIA_S07_DLMS, so values cannot be rebuilt
        /// from identifiers.
        /// </summary>
        public const string VALNEVIA_S04_DLMS = "МИР_С04";
        public const string VALNEVIA_S05_DLMS = "МИР_С05";
        public const string VALNEVIA_S07_DLMS = "DLMS_МИР_С07";

        public const string VALNEVIA_S07_AIIS = "АИИС_МИР_С07";

        #region КПР
        public const string KPR_01              = "КПР_01";
        public const string KPR_01_IEC104       = "КПР_01_МЭК104";

        
        public const string KPR_01MA_IEC101     = "КПР_01МА_МЭК101";
        public const string KPR_01MA_IEC104     = "КПР_01МА_МЭК104";
        public const string KPR_01MA            = "КПР_01МА";
        public const string KPR_01MA_TCP        = "КПР_01МА_TCP";
        #endregion КПР

        #region МВ
        public const string MB_01_TCP = "МВ_01_TCP";
        public const string MB_01     = "МВ_01";
        #endregion

        public const string CEE_SET4_TM_03 = "СЧЕТЧИК_СЭТ4_ТМ_03";
        public const string SET4_TM_03 = "СЭТ4_ТМ_03";
        public const string PSCH4_TM_05 = "ПСЧ4_ТМ_05";
        public const string Merkuriy_230_IU  = "МЕРКУРИЙ_230";
    }

    /// <summary>
    /// Ограничения по диапазонам значений
    /// </summary>
    public static class DicRanges
    {
        public const int MaxCEE = 1000;
        public const int MaxMPModules = 31;

        /// <summary>
        /// Each module limit is its own constant, so changing one of the 31s leaves the others as
        /// they are.
        /// </summary>
        public const int MaxMPUSOModules = 31;
        public const int MaxMPTITModules = 31;
        public const int MaxMPTSModules = 31;
        public const int MaxMPTUModules = 31;
        /// <summary>
        /// A range written as text, not two numbers, so users must parse the [0..12] form
        /// themselves.
        /// </summary>
        public const string TimeZoneLinux = "[0..12]";
    }
}
