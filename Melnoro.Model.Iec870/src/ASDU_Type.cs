namespace Melnoro.Model.Iec870
{
    /// <summary>
    /// Идентификаторы типа ASDU (МЭК 60870-5-101/104), которые передают группы измерений.
    /// </summary>
    public enum ASDU_Type : byte
    {
        M_SP_NA_1 = 1,
        M_SP_TA_1 = 2,
        M_DP_NA_1 = 3,
        M_ME_NA_1 = 9,
        M_ME_TA_1 = 10,
        M_ME_NB_1 = 11,
        M_ME_TB_1 = 12,
        M_IT_NA_1 = 15,
        M_SP_TB_1 = 30,
        M_ME_TD_1 = 34,
        M_ME_TE_1 = 35,
        M_IT_TB_1 = 37,
        C_SC_NA_1 = 45,
        C_DC_NA_1 = 46,
    }
}
