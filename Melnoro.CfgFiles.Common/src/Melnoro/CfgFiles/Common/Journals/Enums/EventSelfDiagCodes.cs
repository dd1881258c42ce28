namespace Melnoro.CfgFiles.Common.Journals.Enums
{
    // Журнал самодиагностики
    public enum EventSelfDiagCodes
    {
        /// <summary>
        /// Self-diagnostic subset of EventCodes. Each value equals its EventCodes counterpart, for
        /// example err_int232 = 264 and reinit_moduleTUTC = 266.
        /// </summary>
        ev_Undefined = -1,		/* неопределенное событие*/

        ev_service_on = 4,      /* включение сервисного режима                    */
        ev_RAM_need = 5,        /* свободно памяти RAM для работы процесса < 100К */
        ev_NAND_need = 6,       /* свободно памяти flash для сбора сжатых файлов  */

        ev_hard_reset = 14,     /* подключились для сброса пароля                 */
        ev_tu_reboot = 15,      /* перезагрузка системы команд НУУ             */

        ev_selfdiag_ok = 28,    /* состояние аппаратуры  норма                    */
        ev_selfdiag_err = 29,   /* состояние аппаратуры  ошибка                   */
        
        ev_nor_ade7878_ver = 34,/* запись версии ADE7878 во флеш                  */

        ev_battery_low = 37,    /* разряжена батарейка                            */

        ev_wdt_chan_activate = 40, /* активация канала сторожевого таймера         */
        ev_sets_error = 41,     /* ошибки в уставках                              */

        ev_exec_reboot = 47,       /* перезагрузка после загрузки файла конфигурации */
        ev_service_off = 48,       /* выключение сервисного режима */

        hs_start = 64,                  /* HotServer/Start */
        hs_work_mode = 65,              /* HotServer/WorkMode */
        hs_main_role = 66,              /* HotServer/MainRole */
        hs_reserve_role = 67,           /* HotServer/ReserveRole */
        hs_connected_eth = 68,          /* HotServer/ConnectedEth */
        hs_lost_eth = 69,               /* HotServer/LostEth */
        hs_connected_rs232 = 70,        /* HotServer/ConnectedRS232 */
        hs_lost_rs232 = 71,             /* HotServer/LostRS232 */
        hs_shutdown_by_eth = 72,        /* HotServer/ShutdownByEth */
        hs_shutdown_by_rs232 = 73,      /* HotServer/ShutdownByRS232 */
        hs_restart_network = 74,        /* HotServer/RestartNetwork */

        /// <summary>
        /// 264 and 266 match err_int232 and reinit_moduleTUTC in the EventCodes peripheral block
        /// (256 + 8 and 256 + 10).
        /// </summary>
        err_int232 = 264,            /* int232 */
        reinit_moduleTUTC = 266,		/* переинициализация НУУ-ТС */

        /* ********** not found system files   ******************/
        err_notfound_events = 1024,       /* файл событий не найден		*/
        err_notfound_energy,            /* файл энeргии не найден 		*/
        err_notfound_conf,              /* файл конфигурации не найден 		*/
        err_notfound_jrn_soev,          /* файл журнала сообщений 		*/
        err_notfound_jrn_events,        /* файл журнала событий    		*/
        err_notfound_end = 1029,
        /* ********** not create system files  ****************/
        err_notcreate_events = 1088,      /* файл событий не создан    		*/
        err_notcreate_energy,          	/* файл энеогии не создан       	*/
        err_notcreate_conf,          	/* файл конфигурации не создан 		*/
        err_notcreate_jrn,              /* файл журнала сообщений не создан	*/
        err_notcreate_arch,             /* файл архива не создан		*/
        err_notcreate_last_energy,      /* файл последних показаний энергии не создан */
        err_notcreate_end = 1094,
    }
}
