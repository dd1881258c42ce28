/*
 * Server link types numbered 0 to 28 without gaps; only the first five carry Description text.
 */
using System.ComponentModel;

namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Тип связи с сервером проекта
    /// </summary>
    public enum TypeServer
    {
        [Description("Сервер ОМЬ")]
        ServerOM = 0,

        [Description("РДУ")]
        RDU = 1,

        [Description("Самотлор")]
        Samotlor = 2,

        [Description("Прософт")]
        Prosoft = 3,

        [Description("TraceMode6")]
        TraceMode6 = 4,
        Belvevik = 5,
        CETC = 6,
        Cees = 7,
        Client = 8,
        IVK = 9,
        IVK2 = 10,
        KAP = 11,
        KTS = 12,
        NORM = 13,
        /// <summary>
        /// None is 14, so the default value 0 is ServerOM; Slave 21 and slave 23 differ only by
        /// letter case, so ignore-case parsing cannot tell them apart.
        /// </summary>
        None = 14,
        NotSelectService = 15,
        NotUsed = 16,
        Nothing = 17,
        OPC = 18,
        OWEN_ROUTER = 19,
        Om = 20,
        Slave = 21,
        Zalmeren = 22,
        slave = 23,
        PU = 24,
        Scada = 25,
        MT = 26,
        Amr_Excel = 27,
        Master = 28,
    }
}
