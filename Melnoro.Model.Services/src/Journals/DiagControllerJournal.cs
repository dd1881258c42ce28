using Melnoro.CfgFiles.DiagCsv;

namespace Melnoro.Model.Services.Journals
{
    /// <summary>
    /// Builds the type and source text for records of the controller diagnostic journal.
    /// </summary>
    public static class DiagControllerJournal
    {
        public static string EventType(DiagCsvRecord record)
        {
            // Named codes are matched first; any code not handled here falls through to the raw
            // numeric switch below.
            switch (record.Code)
            {
                case DiagCode.MD5Diff://контрольная сумма файла не совпадает
                    return "Отличается контрольная сумма файла " + record.ObjectName;
                case DiagCode.Restored://наличие на диске более старой версии программы
                    return "Восстановление из резервной копии файла " + record.ObjectName;
                case DiagCode.NoRestored://потеряны данные о версии программы(в info.csv)
                    return "Сбой восстановления из резервной копии файла " + record.ObjectName;
                case DiagCode.NotExist://не о чем не сообщается
                    return "На диске отсутствует файл " + record.ObjectName;

                //Аналогично для суммы файла info.csv
                case DiagCode.FailInfo:
                    return "Отличается контрольная сумма файла info.csv";

                case DiagCode.NoStartedPO://сбой старта программы god, плохая версия БИСК 
                    return "Сбой запуска программы " + record.ObjectName;
                case DiagCode.LockupsPO://приводит к перезагрузке МП 
                    return "Зависание программы " + record.ObjectName;
                case DiagCode.OkPO://только сообщение в журнал
                    return "В норме программа " + record.ObjectName;
                case DiagCode.PidChangedPO://только сообщение в журнал (после перепрошивки)
                    return "Перезапуск программы " + record.ObjectName;
                case DiagCode.ZombiePO://только сообщение в журнал (ошибка перепрошивки)
                    return "Сбой выгрузки программы " + record.ObjectName;

                case DiagCode.ErrIO:
                    return "Ошибка ввода/вывода при работе с файлом " + record.ObjectName;
            }
            // Codes 33..51 are hot-reserve events matched by number. Codes 46 and 47 give the same
            // text as 33 and 34 but belong to the "System" journal.
            switch ((int)record.Code)
            {//для ГР
                //журнал «Диагностика»

                //контроллер стал основным
                case 33:
                    return "Переключение к Основной роли";
                //контроллер стал резервным
                case 34:
                    return "Переключение к Резервной роли";
                //связь по сети ЛВС к МП IP = МП3 IP установлена 
                case 35:
                    return "Восстановление связи между МП по LAN";
                //нет связи по сети ЛВС к МП 
                case 36:
                    return "Потеря связи между МП по LAN";


                //связь по сети RS – 232 к МП установлена 
                case 37:
                    return "Восстановление связи между МП по RS232";
                //нет связи по сети RS – 232 к МП 
                case 38:
                    return "Потеря связи между МП по RS232";
                //ПО и ТИ в основном / резервном контроллере 
                case 39:
                    return "ПО синхронизированно между МП";
                //ПО и ТИ в основном / резервном контроллере 
                case 40:
                    return "ПО не синхронизированно между МП";
                //обнаружен новый МП 
                case 41:
                    return "Обнаружен новый МП";
                //новый МП введен в работу 
                case 42:
                    return "Новый МП введен в работу";
                //МП перешел в состояние работы 
                case 43:
                    return "МП перешел в состояние работы";
                //МП перешел в состояние неисправности 
                case 44:
                    return "МП перешел в состояние неисправности";
                //МП перешел в состояние сервис 
                case 45:
                    return "МП перешел в состояние сервис";

                //журнал «Система»

                //Основной  / Резервный 
                case 46:
                    return "Переключение к Основной роли";
                //Основной  / Резервный 
                case 47:
                    return "Переключение к Резервной роли";
                //рабочий режим / сервисный режим АСДУ 
                case 48:
                    return "Переключение в рабочий режим";
                //рабочий режим / сервисный режим АСДУ 
                case 49:
                    return "Переключение в сервисный режим";
                //В сети два контроллера с одинаковыми номерами 
                case 50:
                    return "Одинаковые номера обоих МП";
                //МП перешел в состояние замены МП 
                case 51:
                    return "МП перешел в состояние замены МП";
            }
            // The caller gets this text, never an exception, for any code with no match.
            return "Неизвестный код события";
        }

        public static string EventSource(DiagCsvRecord record)
        {
            // The order of these checks matters: codes up to ErrIO are always
            // diagnostics, even if they also lie in 33..59.
            if ((int) record.Code <= (int) DiagCode.ErrIO)
            {
                return "Диагностика";
            }
            // This range covers 33..59, wider than the codes named in EventType, so 52..59 get the
            // hot-reserve source but the unknown type text.
            if ((int) record.Code >= 33 && (int) record.Code < 60)
            {
                return "Горячее резервирование";
            }
            if (!string.IsNullOrWhiteSpace(record.ObjectName))
            {
                return record.ObjectName;
            }
            return "Контроллер";
        }
    }
}
