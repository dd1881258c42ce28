namespace Melnoro.CfgFiles.Common.Journals.Enums
{
    /// <summary>
    /// Implicit values: ivk1 to ivk8 are 0 to 7, configurator = 8 and controller = 9. Inserting a
    /// source renumbers the ones after it.
    /// </summary>
    public enum EventKPTUSourceEvent
    {
        /* Logged Event Sources */
        ivk1,		/* Сообщение от прибора координации 1 */
        ivk2,		/* Сообщение от прибора координации 2 */
        ivk3,		/* Сообщение от прибора координации 3 */
        ivk4,		/* Сообщение от прибора координации 4 */
        ivk5,		/* Сообщение от прибора координации 5 */
        ivk6,		/* Сообщение от прибора координации 6 */
        ivk7,		/* Сообщение от прибора координации 7 */
        ivk8,		/* Сообщение от прибора координации 8 */
        configurator,   /* Сообщение от конфигуратора */
        controller,	    /* Сообщение от центрального процессора */
    }
}
