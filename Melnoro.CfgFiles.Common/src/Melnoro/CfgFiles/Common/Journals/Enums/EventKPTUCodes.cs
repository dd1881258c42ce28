using System;

namespace Melnoro.CfgFiles.Common.Journals.Enums
{
    /// <summary>
    /// Command results start at 0 and count up to CHN_IVK_TU_ERR_CMD = 6. ok = 200 is far outside
    /// that run.
    /// </summary>
    public enum EventKPTUCodes
    {
        ev_Undefined = -1,

        CHN_IVK_TU_COMMAND = 0,       /* посылка ТУ в иВК (команда)       */
        CHN_IVK_TU_RESULT,      /* получение ответа на ТУ от ВК     */
        CHN_IVK_TU_ERR_IDT,     /* нет ответа с причиной: Identification Type  */
        CHN_IVK_TU_ERR_COT,     /* нет ответа с причиной: Cause Of Transmission  */
        CHN_IVK_TU_ERR_DCO,     /* нет ответа с причиной: Double Command Outputs  */
        CHN_IVK_TU_ERR_IOA,     /* нет ответа с причиной: Information Object Address  */
        CHN_IVK_TU_ERR_CMD,     /* нет ответа с причиной: Command  */
        ok = 200
    }
}
