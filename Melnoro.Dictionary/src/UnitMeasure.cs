namespace Melnoro.Dictionary
{
    /// <summary>
    /// Категории значений измерений
    /// </summary>
    public enum EnumProperty
    {
        /// <summary>
        /// Не задан
        /// </summary>
        NA = 0x00,

        /// <summary>
        /// Тип Записи ИУ
        /// </summary>
        TypeIURecord = 0x34,

        /// <summary>
        /// Уровень пользовательского доступа ИУ
        /// </summary>
        LevelPassAccess = 0x134,

        /// <summary>
        /// Тип прибора для станции масштабства
        /// Напрмер, используется при передаче документов ИСПИК-СА на площадку ЦДНГ
        /// </summary>
        TypeStation = 0x19B,

        /// <summary>
        /// Режим модификации для MIRC-CPO
        /// </summary>
        ModificatMIRCPORecord = 0x13F,

        /// <summary>
        /// Номер порта для BMRZ04
        /// </summary>
        PortMP04 = 0x197,

        /// <summary>
        /// Номер модификации: КПР01
        /// </summary>
        ModifKPR01 = 0xC2,

        /// <summary>
        /// Номер модификации: MIRC
        /// </summary>
        ModifMIRC = 0xC3,

        /// <summary>
        /// Номер модификации: ModBus
        /// </summary>
        ModifIUModBus = 0xE9,

        /// <summary>
        /// Номер модификации: СЭТ-4ТМ
        /// </summary>
        ModifCET4TM = 0x13B,

        /// <summary>
        /// Номер модификации: MICOM-30
        /// </summary>
        ModifMicom30 = 0x1D7,

        /// <summary>
        /// Номер модификации: МЭК-101
        /// </summary>
        ModifIUMEK101 = 0xE8,

        /// <summary>
        /// Номер модификации: Spa-bus.
        /// </summary>
        ModifIUSpaBus = 0x1CE,

        /// <summary>
        /// Режим дискретной сигнализации: 0 – состоянеи датчиков влияющих на структуру пакета данных; 1 – состоянеи диагностических датчиков
        /// </summary>
        TypeParameterDiscrete = 0xDA,

        /// <summary>
        /// Режим аналоговой сигнализации: 0 – отклонение; 1 – состоянеи диагностических датчиков
        /// </summary>
        TypeParameterAnalog = 0xD9,

        /// <summary>
        /// This member has no description in the source, and nothing in this file tells what it is
        /// used for.
        /// </summary>
        TypeParameterIU = 0x58,
    }

    /// <summary>
    /// Константные объекты, которые имеют ограничения, 
    /// которые нельзя перемещать в другие контейнера (но могу быть удалены).
    /// </summary>
    public enum ObsoleteConstsObjects
    {
        /// <summary>
        /// Группы периодов
        /// </summary>
        MelnoroPeriodsGroups = 200440,

        /// <summary>
        /// Журналы периодов
        /// </summary>
        MelnoroPeriodsJournals = 200441,
    }

    /// <summary>
    /// Типы единиц измерений
    /// </summary>
    public enum UnitMeasure
    {
        /// <summary>
        /// Без еденицы измерения
        /// </summary>
        Empty = 0,

        /// <summary>
        /// Миллисекунды
        /// </summary>
        MC = 1,

        /// <summary>
        /// Секунды
        /// </summary>
        Sec = 2,

        /// <summary>
        /// Минуты
        /// </summary>
        Min = 3,

        /// <summary>
        /// Часы
        /// </summary>
        hour = 4,

        /// <summary>
        /// Дни
        /// </summary>
        day = 5,

        /// <summary>
        /// Недели
        /// </summary>
        week = 6,

        /// <summary>
        /// Месяцы
        /// </summary>
        month = 7,

        /// <summary>
        /// Годы
        /// </summary>
        year = 8,

        /// <summary>
        /// Биты в секунду
        /// </summary>
        Bt = 20,

        /// <summary>
        /// Килобиты в секунду
        /// </summary>
        kBt = 21,

        /// <summary>
        /// Мегабиты в секунду
        /// </summary>
        MBt = 22,

        /// <summary>
        /// Гигабиты в секунду
        /// </summary>
        GBt = 23,

        /// <summary>
        /// Вольт-амперы реактивные
        /// </summary>
        bap = 24,

        /// <summary>
        /// Киловольт-амперы реактивные
        /// </summary>
        kBAp = 25,

        /// <summary>
        /// Вольт-Амперы
        /// </summary>
        BA = 26,

        /// <summary>
        /// Вольт
        /// </summary>
        B = 27,

        /// <summary>
        /// Ампер
        /// </summary>
        A = 28,

        /// <summary>
        /// Киловольт-Амперы
        /// </summary>
        kBA = 29,

        /// <summary>
        /// Киловатт час
        /// </summary>
        kBt_hour = 30,

        /// <summary>
        /// Киловольт-амперы реактивные-Киловатт-час
        /// </summary>
        kBAp_kBt_hour = 31,

        /// <summary>
        /// Импульсы-Киловатт-час
        /// </summary>
        imp_kBt_hour = 32,

        /// <summary>
        /// Импульсы-Киловольт-ампер реактивный-час
        /// </summary>
        imp_kBAp_hour = 33,

        /// <summary>
        /// Киловольт
        /// </summary>
        kB = 34,

        /// <summary>
        /// Герц
        /// </summary>
        hertz = 40,

        /// <summary>
        /// Температура в градусах цельсия
        /// </summary>
        temperature = 41,

        /// <summary>
        /// Байты
        /// </summary>
        bytte = 50,

        /// <summary>
        /// Килобайты
        /// </summary>
        Kbyte = 51,

        /// <summary>
        /// Мегабайты
        /// </summary>
        Mbyte = 52,

        /// <summary>
        /// Гигабайты
        /// </summary>
        Gbyte = 53,

        /// <summary>
        /// Биты
        /// </summary>
        bit = 60,

        /// <summary>
        /// Килобиты
        /// </summary>
        Kbit = 61,

        /// <summary>
        /// Мегабиты
        /// </summary>
        Mbit = 62,

        /// <summary>
        /// Проценты
        /// </summary>
        percent = 70,

        /// <summary>
        /// Ом
        /// </summary>
        Om = 80,

        /// <summary>
        /// Килоом
        /// </summary>
        KOm = 81,

        /// <summary>
        /// Мегаом
        /// </summary>
        MOm = 82

    }
}
