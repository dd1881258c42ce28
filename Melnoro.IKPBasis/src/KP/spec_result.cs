using System.ComponentModel;

namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    /// Implicit values 0..5 in declaration order; Description texts give the display strings.
    /// </summary>
    public enum spec_result
    {
        [Description("Выполнено")]
        ok, //=0,	/** ok - код выполнения команды, send_spec_io сделана **/

        [Description("Ошибка")]
        fail,// /** fail - задача ЦП-а вернула ошибку выполнения **/

        [Description("Отказ")]
        not_permit, //	/** not_permit - выполнение запрещено(ожидание завершения недавней  посылки) **/

        [Description("Выполнено(отказ)")]
        not_special_cmd, //	/** not_special_cmd - это не специальная команда **/

        [Description("Выбрано")]
        select_ok, //	/** select - пришел ответ на запрос выбора **/

        [Description("Ошибка Try OID")]
        fail_dio_try_oid //	/** fail_dio_try_oid -  первоначальная ошибка при данном ioa, попробовать старый oid**/
    }
}
