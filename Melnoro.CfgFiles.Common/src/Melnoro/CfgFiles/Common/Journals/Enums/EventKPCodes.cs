namespace Melnoro.CfgFiles.Common.Journals.Enums
{
    /// <summary>
    /// Subset of EventCodes with the same numeric values, so a code can be cast between the two
    /// enums. Keep any value added here equal to its EventCodes counterpart.
    /// </summary>
    public enum EventKPCodes
    {
        ev_Undefined = -1,		/* неопределенное событие*/

        ev_power_on = 0,		/* включение питания прибора                      */
        ev_power_off = 1,		/* выключение питания прибора                     */
        ev_sets_change = 2,		/* изменение уставок (НУУ > 0)                    */
        ev_sets_delete = 3,		/* сброс в ноль уставок                           */

        ev_jrn_events = 8,      /* сброс памяти журнала событий ЖЭВ              */
        ev_jrn_hievents = 9,    /* сброс памяти журнала событий ЖСЭВ             */
        ev_energy_reset = 10,   /* сброс текущих показаний в ноль                */
        ev_time_arch_reset = 11,/* сброс времени последнего усреднения            */
        ev_arch_reset = 12,     /* сброс памяти архивов                           */

        ev_timecorr_5sec = 16,  /* корректировка времени при отклонении ВУУ > 5c  */

        ev_phaseA_off = 20,     /* исчезновение напряжения фаз ABC                */
        ev_phaseA_on = 21,      /* восстановление напряжения фаз ABC              */
        ev_phaseB_off = 22,     /* исчезновение напряжения фаз B                  */
        ev_phaseB_on = 23,      /* восстановление напряжения фаз B                */
        ev_phaseC_off = 24,     /* исчезновение напряжения фаз C                  */
        ev_phaseC_on = 25,      /* восстановление напряжения фаз C                */

        ev_power_reserve = 26,  /* питание прибора от батареи                     */
        ev_power_normal = 27,   /* переход на питание прибора от сети             */

        ev_passwd_change = 31,  /* изменение пароля   */

        ev_change_ver = 33,     /* изменение версии                               */

        ev_enable_test_mode = 42,/* перевод прибора в режим тестера               */

        ev_power_mon_activate = 44,/* авария - напряжение аккумулятора < 3.2В */
        ev_obj_err_switch = 45,    /* авария - ошибка в общих настройках     */
        ev_obj_err_UI = 46,        /* авария - ошибка в интерфейсах и протоколах */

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
    }
}
