using System;

namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Класс, хранящий различные константные результаты работы системы
    /// </summary>
    public class SystemResults
    {
        /// <summary>
        /// No such file or directory
        /// </summary>
        public const String NoSuchFileOrDirectory = "No such file or directory";
    }
}
