// ReSharper disable InconsistentNaming
namespace Melnoro.Model.Iec870.KPR
{
    /// <summary>
    /// Each member is the Group1 member with the same suffix plus 50. For example, AvgPa 1050 = Pa
    /// 1000 + 50, and AvgU0 1083 = U0 1033 + 50.
    /// </summary>
    public enum IoaAddressingKprGroup3
    {
        AvgPa = 1050,
        AvgPb = 1051,
        AvgPc = 1052,
        AvgPsum = 1053,
        AvgQa = 1054,
        AvgQb = 1055,
        AvgQc = 1056,
        AvgQsum = 1057,
        AvgSa = 1058,
        AvgSb = 1059,
        AvgSc = 1060,
        AvgSsum = 1061,
        AvgUa = 1062,
        AvgUb = 1063,
        AvgUc = 1064,
        /// <summary>
        /// AvgF (1068) is declared ahead of AvgIa to AvgIc (1065–1067), so the listing is not in
        /// numeric order.
        /// </summary>
        AvgF = 1068,
        AvgIa = 1065,
        AvgIb = 1066,
        AvgIc = 1067,
        AvgCosFa = 1069,
        AvgCosFb = 1070,
        AvgCosFc = 1071,
        AvgCosFsum = 1072,
        AvgT = 1073,
        AvgUab = 1075,
        AvgUbc = 1076,
        AvgUca = 1077,
        AvgIn = 1074,
        AvgI1 = 1078,
        AvgI2 = 1079,
        AvgI0 = 1080,
        AvgU1 = 1081,
        AvgU2 = 1082,
        AvgU0 = 1083,
    }
}
