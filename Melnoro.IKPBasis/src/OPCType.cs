using System.ComponentModel;

namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Версия OPC-сервера
    /// </summary>
    public enum OPCType
    {
        /// <summary>
        /// OPC 3 сервер
        /// </summary>
        [Description("VALNEVIA.OPCServerOm3")]
        OPCv3,

        /// <summary>
        /// OPC 5 сервер
        /// </summary>
        [Description("VALNEVIA.OPCServerOm5")]
        OPCv5,
    }
}
