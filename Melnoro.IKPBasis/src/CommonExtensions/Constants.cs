/*
 * Numeric constants grouped as enums so they can be cast to int: tick and time-unit counts, byte
 * sizes, powers of two and ten, object states and value-type codes. Several members are computed
 * from others in the same enum, and C# resolves those references regardless of declaration order.
 */
namespace Melnoro.IKPBasis.CommonExtensions
{
    public enum Ticks
    {
        PerUs    = 10,
        /// <summary>
        /// These match the .NET 100 ns tick: 10 per microsecond and 10 × 1000 = 10 000 per
        /// millisecond.
        /// </summary>
        PerMs    = 10 * 1000
    }

    /// <summary>
    /// Размерность Байт, Килобайт, Мегабайт
    /// </summary>
    public enum FileSize
    {
        Ratio = 1024,
        Kb = 1 * 1024,
        /// <summary>
        /// Mb is Kb × Kb = 1024 × 1024 = 1 048 576.
        /// </summary>
        Mb = Kb * Kb,
    }

    /// <summary>
    /// Количество секунд
    /// </summary>
    public enum Seconds
    {
        Zero = 0,
        InMinute = 60,
        InHour = 60 * InMinute,
        /// <summary>
        /// InDay is 24 × 3600 = 86 400.
        /// </summary>
        InDay = 24 * InHour,
        /// <summary>
        /// 0x7fffffff is 2 147 483 647, the largest value a signed 32-bit seconds count can hold.
        /// </summary>
        From1970_2038 = 0x7fffffff, // для времени из 4 байтов	
        From1970_2013 = 1356998400,
        From1970_2011 = 1293840000,
        From1970_2007 = 1167609600,
        From1970_2004 = 1072915200,
        From1970_2001 = 978307200,
        From1970_2000 = 946684800,
        From1970_1994 = 757382400,
        From1970_1984 = 441763200,
        /// <summary>
        /// Worked check: 4383 days × 86 400 = 378 691 200.
        /// </summary>
        From2004_2016 = 378691200,
    }

    /// <summary>
    /// Состояние объекта
    /// </summary>
    public enum StateOfObject
    {
        Absent  = 0,
        Off     = 1,
        On      = 2,
    }

    /// <summary>
    /// Количесто миллисекунд
    /// </summary>
    public enum Milliseconds
    {
        MsZero = 0,
        MsTick = 1,
        Ms10   = 10,
        Ms50   = 50,
        Ms100  = 100,
        Ms200  = 200,
        Ms500  = 500,
        MsInSecond = 1000,
        MsInMinute = 60 * MsInSecond,
        MsInHour = 60 * MsInMinute,
        /// <summary>
        /// MsInDay is 86 400 000, well inside the int range.
        /// </summary>
        MsInDay = 24 * MsInHour,
    }

    /// <summary>
    /// Количесто минут в часе
    /// </summary>
    public enum Minutes
    {
        InHour_begin = 0,
        /// <summary>
        /// InHour is referenced before it is declared; C# allows this, giving InHour_last 59 and
        /// InHour_end 60.
        /// </summary>
        InHour_last = InHour - 1,
        InHour_end = InHour_begin + InHour,
        InHour = 60,
    }

    /// <summary>
    /// Количесто часов в сутках
    /// </summary>
    public enum Hours
    {
        InDay_begin = 0,
        InDay_last = InDay - 1,
        InDay_end = InDay_begin + InDay,
        InDay = 24,
    }

    /// <summary>
    /// Количесто микросекунд
    /// </summary>
    public enum Microseconds
    {
        InMs = 1000,
        InSecond = InMs * InMs,
    }

    /// <summary>
    /// Количесто наносекунд
    /// </summary>
    public enum Nanoseconds
    {
        InUs = 1000,
        InMs = 1000 * InUs,
        /// <summary>
        /// InSecond is 1 000 000 000, which still fits in an int.
        /// </summary>
        InSecond = 1000 * InMs,
    }

    public enum TwoDegree
    {
        /// <summary>
        /// Names count the exponent: One is 2¹, Ten is 2¹⁰ = 1024, Twenty is 2²⁰ = 1 048 576.
        /// </summary>
        One  =    2,
        Two  =    4,
        Three =   8,
        Four =   16,
        Five =   32,
        Ten  = 1024,
        Twenty = 1024 * 1024,
    }

    public enum TenDegree
    {
        One = 10,
        Two = 10 * One,
        Three = 10 * Two,
        Four = 10 * Three,
        Five = 10 * Four,
        Six = 10 * Five,
        Seven = 10 * Six,
        Eight = 10 * Seven,
        Nine = 10 * Eight,
    }

    /// <summary>
    /// Тип значений переменной (возможно поменять местанми)
    /// </summary>
    public enum TypeValue
    {
        Undefined = -1,
        /// <summary>
        /// begin and tFloat are both 0; the unnumbered members after tFloat count up from it,
        /// giving tDouble 12 and end 13, so inserting a member before end shifts every later
        /// implicit value while AutoIUType stays fixed at 14.
        /// </summary>
        begin = 0,
        tFloat = 0,
        tInt32,
        tUInt16,
        tUInt32,
        tInt16,
        tChar,
        tTime_t,
        tTime_tm,
        tUChar,
        tInt64,
        tBool,
        tBool2b,
        tDouble,
        end,
        AutoIUType = 14,
        Discrete = 15,
        Group = 16,
        GroupIType = 17,
        GroupTIType = 18,
        TIType = 19,
        TSType = 20,
        TUType = 21,
    }
}
