namespace Grid.Measures
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Тип интервала архива или опроса счетчика
    /// </summary>
    [Serializable]
    public enum IntervalType
    {
        /// <summary>
        /// Мгновенное значение
        /// </summary>
        [Description( "Мгновенное значение" )]
        Current,

        /// <summary>
        /// Профиль 1
        /// </summary>
        [Description( "Профиль 1" )]
        Profile1,

        /// <summary>
        /// Профиль 2
        /// </summary>
        [Description( "Профиль 2" )]
        Profile2,

        /// <summary>
        /// Профиль 3
        /// </summary>
        [Description( "Профиль 3" )]
        Profile3,
        
        /// <summary>
        /// Текущий часовой
        /// </summary>
        [Description( "Часовой архив" )]
        Hour, 
        
        /// <summary>
        /// Текущий суточный
        /// </summary>
        [Description( "Суточный архив" )]
        Day,
        
        /// <summary>
        /// Текущий месячный
        /// </summary>
        [Description( "Месячный архив" )]
        Month,
        
        /// <summary>
        /// Текущий декадный
        /// </summary>
        [Description( "Декадный архив" )]
        Decade,

        /// <summary>
        /// Members have implicit values: Current is 0 and Shift is 8, Year is 9. Serialized enums
        /// store the number, so inserting a member shifts later values.
        /// </summary>
        [Description( "Посменный архив" )]
        Shift,

        /// <summary>
        /// Текущий годовой
        /// </summary>
        [Description( "Годовой архив" )]
        Year,
        /// <summary>
        /// Kinds the metering code and reports use that the list lacked; numbered on from Year.
        /// </summary>
        HalfHour,
        SubDay,
        SubMonth,
        Fixed,
        Slice,
        LimitMin,
        LimitMax,
        OverLoad,
        StatusChange,
        Availability
    }
}
