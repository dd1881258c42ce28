// ReSharper disable InconsistentNaming
namespace Melnoro.Model.Iec870.KPR
{
    /// <summary>
    /// Addresses run without gaps from 9500 to 9535, far above the 900–1463 span the other KPR
    /// groups use.
    /// </summary>
    public enum IoaAddressingKprGroup7
    {
        /// <summary>
        /// The Established block has four members, ending with U1 at 9503. The Negative and
        /// Positive blocks have three each, so they start at 9504 and 9507.
        /// </summary>
        PkeDeviationEstablishedUa = 9500,
        PkeDeviationEstablishedUb = 9501,
        PkeDeviationEstablishedUc = 9502,
        PkeDeviationEstablishedU1 = 9503,

        PkeDeviationNegativeUa = 9504,
        PkeDeviationNegativeUb = 9505,
        PkeDeviationNegativeUc = 9506,

        PkeDeviationPositiveUa = 9507,
        PkeDeviationPositiveUb = 9508,
        PkeDeviationPositiveUc = 9509,

        PkeFlickerPstA = 9510,
        PkeFlickerPstB = 9511,
        PkeFlickerPstC = 9512,

        PkeFlickerUrmsA = 9513,
        PkeFlickerUrmsB = 9514,
        PkeFlickerUrmsC = 9515,

        PkeSymmU1 = 9516,
        PkeSymmU2 = 9517,
        PkeSymmU0 = 9518,
        PkeSymmUK2 = 9519,
        PkeSymmUK0 = 9520,

        PkeSymmI1 = 9521,
        PkeSymmI2 = 9522,
        PkeSymmI0 = 9523,
        PkeSymmIK2 = 9524,
        PkeSymmIK0 = 9525,

        /// <summary>
        /// CalcPower1 to CalcPower6 take 9526–9531, so CalcPowerN equals 9525 plus N.
        /// </summary>
        CalcPower1 = 9526,
        CalcPower2 = 9527,
        CalcPower3 = 9528,
        CalcPower4 = 9529,
        CalcPower5 = 9530,
        CalcPower6 = 9531,

        Aprost = 9532,
        Aobrost = 9533,
        Rprost = 9534,
        Robrost = 9535
    }
}
