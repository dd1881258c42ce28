// ReSharper disable InconsistentNaming
namespace Melnoro.Model.Iec870.KPR
{
    /// <summary>
    /// Only VerUpdate0 has an explicit value, and each later member is one more than the one
    /// before. Inserting or reordering members shifts every value after it.
    /// </summary>
    public enum EServiceCmd
    {
        VerUpdate0 = 0,
        VerUpdate1,
        VerUpdate2,
        VerUpdate3,
        VerUpdate4,
        VerUpdate5,
        VerUpdate6,
        VerUpdate7,
        VerUpdate8,
        VerUpdate9,
        VerUpdate10,
        VerUpdate11,
        VerUpdate12,
        VerUpdate13,
        VerUpdate14,
        VerUpdate15,
        VerUpdate16,
        VerUpdate17,
        VerUpdate18,
        VerUpdate19,

        /// <summary>
        /// Continues the count after VerUpdate19 (19): VerServiceCmd is 20, and the list ends with
        /// netstat_tu at 31.
        /// </summary>
        VerServiceCmd,
        Functions,

        date,
        date_u,
        ifconfig_a,
        ip_addr,
        ip_route,
        netstat_r,

        netstat_a,
        netstat_l,
        ls_Rl_KPR,
        netstat_tu,
    }
}
