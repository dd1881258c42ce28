using System.ComponentModel;

namespace Melnoro.IKPBasis.ObjId
{
    /// <summary> Группы для таблиц событий </summary>
    public enum EDGroup
    {
        /// <summary> Любая </summary>
        [Description("Любая группа")]
        Any = -1,

        /// <summary> Событие </summary>
        [Description("Группа событий")]
        Event,

        /// <summary> Измерение </summary>
        [Description("Группа измерений")]
        Mesuare,

        /// <summary> Телеуправление </summary>
        [Description("Группа телеуправления")]
        TU,
        DIN = 3,
    }
}
