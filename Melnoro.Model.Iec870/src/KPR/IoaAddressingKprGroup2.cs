// ReSharper disable InconsistentNaming
namespace Melnoro.Model.Iec870.KPR
{
    /// <summary>
    /// Values fall in separate blocks: 900–907, 950–951, 1200–1203, and 1422 on its own.
    /// </summary>
    public enum IoaAddressingKprGroup2
    {
        TC1 = 900,
        TC2 = 901,
        TC3 = 902,
        TC4 = 903,
        TC5 = 904,
        TC6 = 905,
        TC7 = 906,
        TC8 = 907,

        TuOutput1 = 950,
        TuOutput2 = 951,

        /// <summary>
        /// 1422 falls inside Group16's 1405–1425 span, at a value that enum leaves unused.
        /// </summary>
        TsTuModuleState = 1422,

        TS1x2 = 1200,
        TS2x2 = 1201,
        TS3x2 = 1202,
        TS4x2 = 1203,
    }
}
