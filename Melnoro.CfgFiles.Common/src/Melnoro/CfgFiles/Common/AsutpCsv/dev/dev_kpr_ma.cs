/*
 * Device type that inherits obj_iu's address conversions unchanged, adding no members of its own.
 */
namespace Melnoro.CfgFiles.Common.AsutpCsv.dev
{
    internal class dev_kpr_ma : obj_iu
    {
        #region constructors

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public dev_kpr_ma()
        {
        }

        #endregion
    }
}
