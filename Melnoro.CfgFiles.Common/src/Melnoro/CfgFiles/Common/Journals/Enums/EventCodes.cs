namespace Melnoro.CfgFiles.Common.Journals.Enums
{
    /// <summary>
    /// Codes are grouped in blocks: 0 to 75 for observed events, 256 for peripherals, 512 for
    /// write/read, 768 for crc, 1024 for not found, 1088 for not created and 1280 for threads. Each
    /// *_end marker closes its block.
    /// </summary>
    public enum EventCodes
    {
        ev_Undefined = -1,		/* неопределенное событие*/

        ev_power_on = 0,		/* включение питания прибора                      */
        ev_power_off = 1,		/* выключение питания прибора                     */
        ev_sets_change = 2,		/* изменение уставок (НУУ > 0)                    */
        ev_sets_delete = 3,		/* сброс в ноль уставок                           */
        ev_service_on = 4,      /* включение сервисного режима                    */
        ev_RAM_need = 5,        /* свободно памяти RAM для работы процесса < 100К */
        ev_NAND_need = 6,       /* свободно памяти flash для сбора сжатых файлов  */
        ev_jrn_reset = 7,       /* сброс памяти журнала событий ЖДС              */
        ev_jrn_events = 8,      /* сброс памяти журнала событий ЖЭВ              */
        ev_jrn_hievents = 9,    /* сброс памяти журнала событий ЖСЭВ             */
        ev_energy_reset = 10,   /* сброс текущих показаний в ноль                */
        ev_time_arch_reset = 11,/* сброс времени последнего усреднения            */
        ev_arch_reset = 12,     /* сброс памяти архивов                           */
        ev_energy_autoreset = 13, /* автоматический сброс текущих показаний в ноль  */
        ev_hard_reset = 14,     /* подключились для сброса пароля                 */
        ev_tu_reboot = 15,      /* перезагрузка системы команд НУУ             */
        ev_timecorr_5sec = 16,  /* корректировка времени при отклонении ВУУ > 5c  */

        ev_door_open = 17,      /* открыта дверца ПУ                              */
        ev_door_close = 18,     /* закрыта дверца ПУ                              */
        ev_access_error = 19,   /* недостаточны полномочия пользователя           */

        ev_phaseA_off = 20,     /* исчезновение напряжения фаз ABC                */
        ev_phaseA_on = 21,      /* восстановление напряжения фаз ABC              */
        ev_phaseB_off = 22,     /* исчезновение напряжения фаз B                  */
        ev_phaseB_on = 23,      /* восстановление напряжения фаз B                */
        ev_phaseC_off = 24,     /* исчезновение напряжения фаз C                  */
        ev_phaseC_on = 25,      /* восстановление напряжения фаз C                */

        ev_power_reserve = 26,  /* питание прибора от батареи                     */
        ev_power_normal = 27,   /* переход на питание прибора от сети             */

        ev_selfdiag_ok = 28,    /* состояние аппаратуры  норма                    */
        ev_selfdiag_err = 29,   /* состояние аппаратуры  ошибка                   */
        ev_date_change = 30,    /* корректировка текущего времени                 */
        ev_passwd_change = 31,  /* изменение пароля   */
        ev_mod_programms = 32,  /* обнаружена модификация программ                */
        ev_change_ver = 33,     /* изменение версии                               */
        ev_nor_ade7878_ver = 34,/* запись версии ADE7878 во флеш                  */
        ev_nor_ade7878_crc = 35,/* запись crc ADE7878 во флеш                     */
        ev_nor_serial_crc = 36, /* запись serial+crc во флеш                      */
        ev_battery_low = 37,    /* разряжена батарейка                            */
        ev_battery_ok = 38,     /* батарейка в норме                              */
        ev_kill_reboot = 39,    /* перезагрузка от kill                           */
        ev_wdt_chan_activate = 40, /* активация канала сторожевого таймера         */
        ev_sets_error = 41,     /* ошибки в уставках                              */
        ev_enable_test_mode = 42,/* перевод прибора в режим тестера               */
        ev_error_change_ver = 43,/* ошибка изменения версии при записи  */
        ev_power_mon_activate = 44,/* авария - напряжение аккумулятора < 3.2В */
        ev_obj_err_switch = 45,    /* авария - ошибка в общих настройках     */
        ev_obj_err_UI = 46,        /* авария - ошибка в интерфейсах и протоколах */
        ev_exec_reboot = 47,       /* перезагрузка после загрузки файла конфигурации */
        ev_service_off = 48,       /* выключение сервисного режима */
        ev_sets_err_load = 49,     /* ошибка при чтении конфигурации */
        ev_sets_err_save = 50,     /* ошибка при сохранении конфигурации */
        e_software_update = 51,    /* Обновление программного обеспечения */
        e_kernel_update = 52,      /*  Обновление операционной системы */
        e_tu_1_off = 53,        /* Отключилось питание ТС-1 */
        e_tu_1_on = 54,         /* Включилось питание ТС-1  */
        e_tu_2_off = 55,        /* Отключилось питание ТС-2 */
        e_tu_2_on = 56,         /* Включилось питание ТС-2  */
        ev_low_memory = 57,     /* Критически низкое состояние памяти */
        ev_prog_reboot = 58,    /* Перезагрузка -32сек после обновления*/
        ev_begin_fail_main_power = 59, /* Начало пропадания основного питания */
        ev_end_fail_main_power = 60,    /* Конец пропадания основного питания */
        ev_fail_time_on_start = 61,     /* Неизвестное время при старте */
        ev_kpr01_process_restart = 62,
        ev_lost_data_in_queue = 63,     /* Начало потери данных в очереди */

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
        /// ev_end = 75 is one past the last observed event (hs_restart_network = 74). New events
        /// must go before it, and ev_end must be raised to match.
        /// </summary>
        ev_end = 75,            /* Конец списка наблюдаемых событий */
        /***************** ======= Peripheral Error =================*/
        err_peripheral_begin = 256,
        /// <summary>
        /// Counting up from 256: err_int232 = 264, reinit_moduleTUTC = 266, e_sem_list_ad78 = 270,
        /// and err_peripheral_end = 271 follows it.
        /// </summary>
        err_i2c_ade7878 = err_peripheral_begin,         /* I2C	*/
        noerr_i2c_ade7878,              /* I2C	*/
        err_ssp_ade7878,                /* SSP	*/
        noerr_ssp_ade7878,              /* SSP	*/
        err_can1,                       /* can1 */
        noerr_can1,                     /* can1 */
        err_can2,                       /* can2 */
        noerr_can2,                     /* can2 */
        err_int232,                     /* int232 */
        noerr_int232,                   /* int232 */
        reinit_moduleTUTC,		/* переинициализация НУУ-ТС */
        reinit_ade7878,			/* переинициализация ADE7878 */
        e_sem_nvram,
        e_sem_i2c,
        e_sem_list_ad78,
        err_peripheral_end = 271,
        /******************* write/read error ********************/
        err_write_NAND = 512,           /* запись nand	*/
        /// <summary>
        /// Implicit values: err_write_NVRAM = 513 and err_write_FRAM = 514. The read errors restart
        /// explicitly at 544.
        /// </summary>
        err_write_NVRAM,                /* запись nvram	*/
        err_write_FRAM,                 /* запись fram	*/
        err_read_soev_jrn = 544,        /* чтение жсэв	*/
        err_read_events_jrn,            /* чтение жэв	*/
        err_read_end = 546,
        /************ crc error jrn or conf SOS distort  *******/
        err_crc_jrn = 768,            /* crc ошибка файла журнала		*/
        /// <summary>
        /// Counting up from 768: err_crc_msg = 774, and err_crc_end = 775 stays one past it.
        /// </summary>
        err_crc_evn,                    /* crc ошибка файла событий		*/
        err_crc_arc,                    /* crc ошибка файла архива		*/
        err_crc_pok,                    /* crc ошибка файла последних показаний	*/
        err_crc_conf,                   /* crc ошибка файла конфигурации	*/
        err_crc_cal,                    /* crc ошибка файла калибровки          */
        err_crc_msg,                  /* crc ошибка файла сообщения            */
        err_crc_end = 775,
        /********** not found system files   ******************/
        err_notfound_events = 1024,       /* файл событий не найден		*/
        /// <summary>
        /// Counting up from 1024: err_notfound_jrn_events = 1028, and err_notfound_end = 1029.
        /// </summary>
        err_notfound_energy,            /* файл энeргии не найден 		*/
        err_notfound_conf,              /* файл конфигурации не найден 		*/
        err_notfound_jrn_soev,          /* файл журнала сообщений 		*/
        err_notfound_jrn_events,        /* файл журнала событий    		*/
        err_notfound_end = 1029,
        /* ********** not create system files  ****************/
        err_notcreate_events = 1088,      /* файл событий не создан    		*/
        /// <summary>
        /// Counting up from 1088: err_notcreate_last_energy = 1093, and err_notcreate_end = 1094.
        /// </summary>
        err_notcreate_energy,          	/* файл энеогии не создан       	*/
        err_notcreate_conf,          	/* файл конфигурации не создан 		*/
        err_notcreate_jrn,              /* файл журнала сообщений не создан	*/
        err_notcreate_arch,             /* файл архива не создан		*/
        err_notcreate_last_energy,      /* файл последних показаний энергии не создан */
        err_notcreate_end = 1094,
        /*********** error ==================================== */
        err_thread_begin = 1280,
        /// <summary>
        /// Thread errors count up from 1280: err_autodetect = 1298, then err_thread_end = 1299.
        /// Inserting a member shifts every later code and its kill twin.
        /// </summary>
        err_data_thread = err_thread_begin,       /* вернулся с ошибкой поток      data   */
        err_data_events,	        /* вернулся с ошибкой поток      events */
        err_data_jrn,	                /* вернулся с ошибкой поток      jrn    */
        err_data_arc,	                /* вернулся с ошибкой поток      arc    */
        err_data_oscill,                /* вернулся с ошибкой поток      oscill */
        err_data_chanels,               /* вернулся с ошибкой поток      channels */
        err_data_sets,	                /* вернулся с ошибкой поток      sets */
        err_data_tstu,	                /* вернулся с ошибкой поток      tstu */
        err_data_can,	                /* вернулся с ошибкой поток      can */
        err_test_mode,                  /* вернулся с ошибкой поток      test_mode */
        err_ring,                       /* вернулся с ошибкой поток      ring */
        err_vm,                         /* вернулся с ошибкой поток      vm */
        err_iu,                         /* вернулся с ошибкой поток      iu */
        err_61850,                      /* вернулся с ошибкой поток      61850 */
        err_ntp,                        /* вернулся с ошибкой поток      ntp */
        err_modbus,                     /* вернулся с ошибкой поток      modbus */
        err_asu,                        /* вернулся с ошибкой поток      asu */
        err_dio,                        /* вернулся с ошибкой поток      dio  */
        err_autodetect,                 /* вернулся с ошибкой поток      autodetect */
        err_thread_end = 1299,

        /// <summary>
        /// The offset of 32 maps each thread error to its after-KILL variant, so err_kill_X = err_X
        /// + 32. It must stay at least 20 so the two ranges do not overlap.
        /// </summary>
        err_kill_offfset = 32,
        /// <summary>
        /// 32 + 1280 = 1312. The entries after it count up to err_kill_autodetect = 1330, and
        /// err_kill_thread_end = 1331. Both lists must keep the same order and length.
        /// </summary>
        err_kill_data_thread = (err_kill_offfset + err_data_thread),       /* вернулся с ошибкой поток      data   после KILL */
        err_kill_data_events,		/* вернулся с ошибкой поток      events после KILL */
        err_kill_data_jrn,		/* вернулся с ошибкой поток      jrn    после KILL */
        err_kill_data_arc,		/* вернулся с ошибкой поток      arc    после KILL */
        err_kill_data_oscill,           /* вернулся с ошибкой поток      oscill после KILL */
        err_kill_data_chanels,          /* вернулся с ошибкой поток      channels после KILL */
        err_kill_data_sets,		/* вернулся с ошибкой поток      sets после KILL */
        err_kill_data_tstu,		/* вернулся с ошибкой поток      tstu после KILL */
        err_kill_data_can,		/* вернулся с ошибкой поток      can после KILL */
        err_kill_test_mode,             /* вернулся с ошибкой поток      test_mode после KILL */
        err_kill_ring,                  /* вернулся с ошибкой поток      ring после KILL */
        err_kill_vm,                    /* вернулся с ошибкой поток      vm после KILL */
        err_kill_iu,                    /* вернулся с ошибкой поток      iu после KILL */
        err_kill_61850,                 /* вернулся с ошибкой поток      61850 после KILL */
        err_kill_ntp,                   /* вернулся с ошибкой поток      ntp после KILL */
        err_kill_modbus,                /* вернулся с ошибкой поток      modbus после KILL */
        err_kill_asu,                   /* вернулся с ошибкой поток      asu после KILL */
        err_kill_dio,                   /* вернулся с ошибкой поток      dio  после KILL  */
        err_kill_autodetect,            /* вернулся с ошибкой поток      autodetect после KILL */
        err_kill_thread_end = 1331
    }
}
