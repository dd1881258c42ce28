// ReSharper disable InconsistentNaming
namespace Melnoro.Model.Iec870.KPR
{
    /// <summary>
    /// The 45 members cover 1000 to 1044 with no gaps or repeats, but declaration order is not
    /// numeric order. In (1024) is declared after Uca (1027).
    /// </summary>
    public enum IoaAddressingKprGroup1
    {
        Pa = 1000,
        Pb = 1001,
        Pc = 1002,
        Psum = 1003,
        Qa = 1004,
        Qb = 1005,
        Qc = 1006,
        Qsum = 1007,
        Sa = 1008,
        Sb = 1009,
        Sc = 1010,
        Ssum = 1011,
        Ua = 1012,
        Ub = 1013,
        Uc = 1014,
        Ia = 1015,
        Ib = 1016,
        Ic = 1017,
        F = 1018,
        CosFa = 1019,
        CosFb = 1020,
        CosFc = 1021,
        CosFsum = 1022,
        T = 1023,
        Uab = 1025,
        Ubc = 1026,
        Uca = 1027,
        /// <summary>
        /// 1024 fills the slot between T (1023) and Uab (1025). A new member given 1024 would
        /// repeat this value without a compiler error, because C# enums allow duplicate values.
        /// </summary>
        In = 1024,
        I1 = 1028,
        I2 = 1029,
        I0 = 1030,
        U1 = 1031,
        U2 = 1032,
        U0 = 1033,
        AngleUaUb = 1034,
        AngleUaUc = 1035,
        AngleIaUa = 1036,
        AngleIaIb = 1037,
        AngleIaIc = 1038,
        MainUa = 1039,
        MainUb = 1040,
        MainUc = 1041,
        MainIa = 1042,
        MainIb = 1043,
        MainIc = 1044,
    }
}
