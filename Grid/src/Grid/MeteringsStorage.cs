namespace Grid
{
    using System;
    using System.Linq.Expressions;

    public enum PointAggregation
    {
        None    = 0,
        Recursive       = 1,
        Max     = 2,
        Min     = 3,
        Sum     = 4,
        Avg     = 5,
        Last    = 6,
        First   = 7
    }

    public enum Aggregation
    {
        None = 0,
        SumAll = 1,
        AvgAll = 2,
        MaxAll = 3,
        MinAll = 4,
        SumAny = 5,
        AvgAny = 6,
        MaxAny = 7,
        MinAny = 8,
        Last = 9,
        First = 10,
        Server = 11,
        SamePeriodLastInterval = 12
    }

    /// <summary>
    /// Serialization stores enum members as their numbers, so renumbering members breaks previously
    /// saved data.
    /// </summary>
    [Serializable]
    public enum ProcessingType // унарные функции, которые можно применить для выборки данных определенного типа
    {
        None = 0, // не выбраны
        Sum = 1, // суммирование
        Avg = 2, // усреднение
        Max = 3, // максимальное значение
        Min = 4, // минимальное значение
        Last = 5, // последнее значение
        First = 6 // первое значение
    }

    /// <summary>
    /// This enum is serialized like ProcessingType, so these numbers must stay fixed too.
    /// </summary>
    [Serializable]
    public enum PeriodUnit
    {
        Seconds = 0,
        Days = 1,
        Months = 2
    }
}
