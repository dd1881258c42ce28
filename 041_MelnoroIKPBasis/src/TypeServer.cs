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
    }
}
